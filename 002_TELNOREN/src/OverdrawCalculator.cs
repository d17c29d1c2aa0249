using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Utility for measuring average overdraw per pixel. Used by instruments.
/// </summary>
/// <example>
/// MAJOR CAVEAT: Only calculates overdraw on cameras with the OverdrawTool attached AND if this script
/// is attached to a camera which renders last. In general your application should NOT be designed with
/// measurement in mind. So exercise caution, possibly desactivating camera components to enforce
/// order for profiling, must be taken.
/// 
/// Code usage. Done by instruments, but if one were to use code:
/// 		GameObject go = new GameObject( "overdraw calculator" );
/// 		Camera cam = go.AddComponent<Camera> ();
/// 		go.AddComponent<OverdrawCalculator> ();
/// 		go.transform.position = new Vector3 (1000.0f, 1000.0f, 1000.0f);
/// 		cam.depth = 1000.0f; // Make sure that this is the last camera rendered...
/// </example>
public class OverdrawCalculator : MonoBehaviour 
{

		public enum ComputeFrequency
		{
				FrameBased = 0, TimeBased
		}

		public interface OverdrawObserver
		{
				void OnOverdrawChanged (float overdraw);
		}

		public ComputeFrequency Compute {
				get {
						return _computeFreq;
				}
				set {
						_computeFreq = value;
				}
		}

		/* this variable is used for Time based strategy */
		private float _scoreTimeStep = 2f;

		/* TimeBased is adjustable by _scoreTimeStep variable, and is not triggered per scene render but as a function of time */
		private ComputeFrequency _computeFreq = ComputeFrequency.TimeBased;

		/* accumulates time */
		private float _scoreTimeAccumulator;

		/* stores target pixels */
		private Texture2D _screenPixels;

		/* the camera used for score calculation */
		private Camera _calcCamera;

		/* scoring result displayed */
		private Text _textLabel;

		/* observers to signal when overdraw is ready */
		private List<OverdrawObserver> _observers;

		// Use this for initialization
		void Start () 
		{
				// This camera has it's own texture to do calculates on
				_calcCamera = gameObject.AddComponent<Camera> ();

				// The depth keeps this camera last, so it reads what every other camera has drawn.
				_calcCamera.depth = 1000.0f;

				// ! Must be in camera render pipeline order (last)! 
				// Move it out of the way
				transform.position = new Vector3 (1000.0f, 1000.0f, 1000.0f);

				// Set the near clip plane of the computation camera someplace very close.			
				_calcCamera.nearClipPlane = 0.1f;
				// The tiny clip range, placed far from the scene, means this camera draws almost
				// no geometry of its own.
				_calcCamera.farClipPlane = 0.2f;

				// Only clear depth, so the image rendered by the other cameras
				// is kept for the calculation.
				_calcCamera.clearFlags = CameraClearFlags.Depth;

				// Building text canvas
				Canvas tcvs = gameObject.AddComponent<Canvas> ();
				tcvs.renderMode = RenderMode.ScreenSpaceOverlay;

				// these are all copy and pasted from U editor.
				_textLabel = gameObject.AddComponent<Text> ();
			
				//This is the font I want to use
				_textLabel.font = Font.CreateDynamicFontFromOSFont ("Arial", 20);
				_textLabel.fontSize = 50;
				_textLabel.alignment = TextAnchor.MiddleCenter;
				_textLabel.rectTransform.pivot = new Vector2 (0.5f, 1.0f);
				_textLabel.rectTransform.sizeDelta = new Vector2 (500, 100);
				//this is the text displayed as starting point
				//this will be changed every score determined
				_textLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
				_textLabel.verticalOverflow = VerticalWrapMode.Overflow;
				
				_textLabel.rectTransform.anchorMax = new Vector2 (0.5f, 1.0f);
				_textLabel.rectTransform.anchorMin = new Vector2 (0.5f, 1.0f);
				
				_textLabel.rectTransform.anchoredPosition = new Vector2 (0.0f, 0.0f);
				_textLabel.color = Color.white;
				_textLabel.text = "Overdraw: Calculating...";
		}
		
		private Color _savedBgColor;
		private CameraClearFlags _savedClearFlags;

		private void LateUpdate ()
		{
				// Clear every frame to black
				_savedBgColor = Camera.main.backgroundColor;
				Camera.main.backgroundColor = Color.black;
				_savedClearFlags = Camera.main.clearFlags;
				Camera.main.clearFlags = CameraClearFlags.SolidColor;
		}
				
		void OnPostRender ()
		{
				// Restore the camera's background color and the clear
				// flags before we exit.
				Camera.main.backgroundColor = _savedBgColor;
				Camera.main.clearFlags = _savedClearFlags;

				if (_computeFreq == ComputeFrequency.FrameBased) {
						CalculateOverdraw ();
				} else if (_computeFreq == ComputeFrequency.TimeBased) {
						_scoreTimeAccumulator += Time.deltaTime;
						// With the 2 s step, a value arrives about every two seconds. FrameBased
						// computes every frame, which costs a full-screen readback each time.
						if (_scoreTimeAccumulator >= _scoreTimeStep) {
								_scoreTimeAccumulator = 0.0f;
								CalculateOverdraw ();
						}
				}
		}
		
		void CalculateOverdraw ()
		{
				double totalOverdraw = 0.0;
				double x = Screen.width * Screen.height;
				
				// create a readable texture the size of the screen
				// and read the render target into it
				if (_screenPixels == null || _screenPixels.width != Screen.width || _screenPixels.height != Screen.height) {
						if (_screenPixels != null) {
								Destroy (_screenPixels);
						}
						_screenPixels = new Texture2D (Screen.width, Screen.height);
				}
				Rect screenRect = new Rect (0.0f, 0.0f, Screen.width, Screen.height);
				_screenPixels.ReadPixels (screenRect, 0, 0);
				_screenPixels.Apply ();
				
				for (int y = 0; y < Screen.height; y++) {
						for (int x2 = 0; x2 < Screen.width; x2++) {
								Color d = _screenPixels.GetPixel (x2, y);
								// The green channel, from 0 to 1 per pixel, is summed and then
								// averaged over the screen.
								totalOverdraw += d.g;
						}
				}
				//get overdraw percentage with 2 decimal places 
				double Result = (totalOverdraw / x) * 100;
				Result = System.Math.Round (Result, 2);
				string displayOverdraw = "Overdraw: " + Result + "%";
				
				_textLabel.text = displayOverdraw;

				NotifyObservers ((float)Result);
		}

		public void AddObserver(OverdrawObserver observer)
		{
				if (_observers == null) {
						_observers = new System.Collections.Generic.List<OverdrawObserver>();
				}
				if (_observers.Find (it => it == observer) == null) {
						_observers.Add (observer);
				}
		}

		public void RemoveObserver(OverdrawObserver observer)
		{
				if (_observers != null) {
						_observers.Remove (observer);
				}
		}

		private void NotifyObservers(float newOverdraw)
		{
				if (_observers != null) {
						for(int i=0; i<_observers.Count; ++i)
						_observers[i].OnOverdrawChanged(newOverdraw);
				}
		}

}
