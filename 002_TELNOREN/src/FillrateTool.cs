using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tool for measuring screen coverage. A count of unshaded pixels in the main camera viewport.
/// </summary>
/// <example>
/// Setup can only be done through script. Usually used by hardware instruments though. Usage:
/// 		Camera.main.gameObject.AddComponent<FillrateTool>(); //add this to the cameras used for geometry drawing
/// 		FillrateTool.SharedInstance.AddObserver( observer ); //Call this to point to a class listening for fillrate changes
/// 		Cleanup when done:
/// 		FillrateTool.SharedInstance.RemoveObserver( observer );
/// 		Destroy( FillrateTool.SharedInstance );
/// 		FillrateTool.SharedInstance = null;
/// 		
/// </example>
[RequireComponent (typeof (Camera))]
public class FillrateTool : MonoBehaviour 
{
	/// <summary>
	/// Called with the coverage percentage, 0 to 100, after each measurement.
	/// </summary>
	public interface FillrateObserver
	{
		void OnFillrateChanged(float fillrate);
	}

	private static FillrateTool s_sharedInstance = null;
	/// <summary>
	/// This property is settable and never assigned by the tool itself, so callers must set it and
	/// clear it.
	/// </summary>
	public static FillrateTool SharedInstance {
		get { return s_sharedInstance; }
		set { s_sharedInstance = value; }
	}

	private Camera _camera;
	private Shader _fillShader;
	private Texture2D _screenPixels;
	private float _currCoverage;
	/// <summary>
	/// Max and min start at the opposite extremes, so the first reading sets both. Before any
	/// reading they hold float.MinValue and float.MaxValue.
	/// </summary>
	private float _maxCoverage = float.MinValue;
	private float _minCoverage = float.MaxValue;
	private float _accumTime;
	public float updateGapSecs = 1.0f;
	private List<FillrateObserver> _observers;

	// Use this for initialization
	private void Start() 
	{
		_camera = GetComponent<Camera> ();
		_fillShader = Shader.Find ("TELNOREN/Rendering/Utility/FillrateTool");
	}

	private void OnDestroy()
	{
		if (_observers != null) {
			_observers.Clear();
			_observers = null;
		}
		// This clears the replacement shader that OnPreRender set every frame, so the camera goes
		// back to its normal shaders.
		_camera.SetReplacementShader (null, "ShaderType");
		if (_screenPixels != null)
			Destroy (_screenPixels);
	}

	private void OnPreRender()
	{
		// Render geometry with our shader applied to all objects instead of their defaults
		_camera.SetReplacementShader (_fillShader, "ShaderType");
	}

	private void OnPostRender() 
	{
		_accumTime += Time.deltaTime;
		// The check is strictly greater than the gap, so with the 1 s default a reading happens
		// just after each second has passed.
		if( _accumTime > updateGapSecs ) {
			_accumTime = 0.0f;
			CalculateCoverage();
		}
	}

	public void AddObserver(FillrateObserver observer)
	{
		if (_observers == null) {
			_observers = new System.Collections.Generic.List<FillrateObserver>();
		}
		if (!_observers.Contains (observer))
			_observers.Add (observer);
	}

	public void RemoveObserver(FillrateObserver observer)
	{
		if (_observers != null)
			_observers.Remove (observer);
	}

	private void NotifyObservers(float fillrate)
	{
		if (_observers != null) {
			for (int i = 0; i < _observers.Count; ++i)
				_observers [i].OnFillrateChanged (fillrate);
		}
	}

	public float CurrentCoverage {
		get { return _currCoverage; }
	}

	public float MaxCoverage {
		get { return _maxCoverage; }
	}

	public float MinCoverage {
		get { return _minCoverage; }
	}

	private void CalculateCoverage()
	{
		if (_screenPixels == null || _screenPixels.width != Screen.width || _screenPixels.height != Screen.height) {
			// The texture is remade whenever the screen size changes, so it always matches the
			// screen; the old one is destroyed first.
			if (_screenPixels != null)
				Destroy (_screenPixels);
			_screenPixels = new Texture2D (Screen.width, Screen.height);
		}
		Rect screenRect = new Rect (0.0f, 0.0f, Screen.width, Screen.height);
		// ReadPixels reads the target that is active just after this camera rendered, which is the
		// output of the replacement shader.
		_screenPixels.ReadPixels (screenRect, 0, 0);
		_screenPixels.Apply ();

		int pixelCount = 0;
		for (int i = 0; i < Screen.height; ++i) {
			for (int j = 0; j < Screen.width; ++j) {
				Color col = _screenPixels.GetPixel (j, i);
				// A pixel counts as covered when red is greater than green and at least as large
				// as blue.
				if( col.r > col.g && col.r >= col.b ) {
					pixelCount++;
				}
			}
		}

		// Percentage of screen pixels, for example 518400 out of 1920x1080 gives 25.
		_currCoverage = (float)pixelCount/(Screen.width*Screen.height)*100.0f;
		_maxCoverage = Mathf.Max (_maxCoverage, _currCoverage);
		_minCoverage = Mathf.Min (_minCoverage, _currCoverage);

		NotifyObservers (_currCoverage);
	}
}
