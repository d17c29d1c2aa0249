/*
 * Keeps UI "floater" objects positioned over world-space transforms. Binding reparents a floater
 * under this element and records its target transform, a one-bit layer mask and an id that serves
 * as the release handle. Every LateUpdate projects each target through Camera.main to screen
 * space. It shifts the result by the half-screen offset cached in OnEnter and scales it by the
 * UIRoot pixel adjustment. A bitmask of enabled layers decides which floaters are active whenever
 * a layer is toggled. OnEnter must run first, because LateUpdate does nothing while _uiRoot is
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloatersUIController : UIElement
{
	public enum FloaterType
	{
		None,
		Combatant,
		HealthBars,
		FloatingText,
		Other
	}

	private struct TrackedObject
	{
		public Transform transform;
		public GameObject floater;
		public int mask;
		public int id;
		public bool isTimed;
	}

	public const string UIKey = "floaters";

	/// <summary>
	/// All bound floaters, scanned by index in every per-frame and show/hide pass.
	/// </summary>
	private List<TrackedObject> _floaters = new List<TrackedObject>();
	/// <summary>
	/// Scratch list used by HideAll so that entries are removed only after the scan over _floaters
	/// has finished.
	/// </summary>
	private List<TrackedObject> _tempDeleteFloaters = new List<TrackedObject>();
	private int TrackedObjectCounter = 0;
	private int _mask = 0;
	private UIRoot _uiRoot;
	private Vector2 _cachedOffset;

	protected override void OnEnter(int direction, object param)
	{
		_cachedOffset = new Vector2((NGUITools.screenSize.x * 0.5f), (NGUITools.screenSize.y * 0.5f));
		_mask = 0;
		_uiRoot = GameObject.FindObjectOfType<UIRoot>().GetComponent<UIRoot>();
	}

	protected override void OnExit(int direction)
	{
	}

	// Enables a bit from types.
	public void EnableLayer(int mask)
	{
		// The index is masked to 0–31, so EnableLayer(33) sets bit 1, the same bit as
		// EnableLayer(1).
		_mask |= (1 << (mask & 0x1f));
		OnMaskChanged();
	}

	// Disables a bit from types.
	public void DisableLayer(int mask)
	{
		_mask &= ~(1 << mask);
		OnMaskChanged();
	}

	public bool IsLayerActive(int mask)
	{
		return (_mask & (1 << mask)) != 0;
	}

	public void BindFloaterToObject(Transform t, GameObject go, int layerMask, out int releaseHandle, bool isTimed=false)
	{
		if(t == null || go == null)
		{
			LoggingManager.LogError("Unable to bind null floater to null object");
			releaseHandle = -1;
			return;
		}
		go.transform.parent = transform;
		go.transform.localScale = Vector3.one;
		// A new floater is activated whatever the current _mask is. The mask is applied to it only
		// at the next EnableLayer or DisableLayer call.
		go.SetActive(true);
		TrackedObject obj = new TrackedObject();
		obj.transform = t;
		obj.floater = go;
		obj.mask = 1 << layerMask;
		// Ids increase with every bind and are never reused. -1 is returned only when binding
		// fails.
		obj.id = TrackedObjectCounter++;
		obj.isTimed = isTimed;
		
		_floaters.Add(obj);
		releaseHandle = obj.id;
	}

	public void UnbindAllFloatersFromObject(Transform t)
	{
		// Removes only the tracking entries; the floater GameObjects remain in the hierarchy under
		// this element.
		_floaters.RemoveAll(x => x.transform == t);
	}

	public void UnbindFloater(int id)
	{
		_floaters.RemoveAll(x => x.id == id);
	}

	public void FadeAll(float alpha)
	{
		for(int i = 0; i < _floaters.Count; ++i)
		{
			TrackedObject f = _floaters[i];
			UIWidget[] widgets = f.floater.GetComponentsInChildren<UIWidget>();
			foreach(UIWidget widget in widgets)
				widget.alpha = alpha;
		}
	}

	public void HideAll()
	{
		for(int i = 0; i < _floaters.Count; ++i)
		{
			TrackedObject f = _floaters[i];
			
			if(f.floater != null)
				f.floater.SetActive(false);

			// Timed floaters are destroyed on hide rather than kept for a later ShowAll.
			if(f.isTimed)
				_tempDeleteFloaters.Add(f);
		}

		for(int i = 0; i < _tempDeleteFloaters.Count; ++i)
		{
			UnbindFloater(_tempDeleteFloaters[i].id);
			Destroy(_tempDeleteFloaters[i].floater);
		}
		_tempDeleteFloaters.Clear();
	}

	public void ShowAll()
	{
		for(int i = 0; i < _floaters.Count; ++i)
		{
			TrackedObject f = _floaters[i];

			if(f.floater != null)
				f.floater.SetActive(true);
		}
	}

	protected void LateUpdate()
	{
		if(_uiRoot == null)
		{
			return;
		}

		if(_floaters.Count == 0)
		{
			return;
		}

		Camera cam = Camera.main;
		if(cam == null)
		{
			return;
		}

		float currentPixelSizeAdjustment = _uiRoot.GetPixelSizeAdjustment((int)NGUITools.screenSize.y);

		for(int i = 0; i < _floaters.Count; ++i)
		{
			TrackedObject f = _floaters[i];
			// A destroyed target compares equal to null, so its floater is skipped and stays at
			// its last position.
			if(f.transform == null)
			{
				continue;
			}

			// The Vector3 result is narrowed to x,y. For example, on a 1920x1080 screen the offset
			// is (960,540), so a point projected to (1200,700) becomes (240,160) before it is
			// multiplied by the pixel adjustment.
			Vector2 screenPos = cam.WorldToScreenPoint(f.transform.position);

			screenPos -= _cachedOffset;
			f.floater.transform.localPosition = (screenPos *  currentPixelSizeAdjustment);
		}
	}

	private void OnMaskChanged()
	{
		for(int i = 0; i < _floaters.Count; ++i)
		{
			TrackedObject f = _floaters[i];
			// A floater is visible when any bit of its mask matches an enabled layer. Because
			// _mask starts at 0 in OnEnter, the first toggle call hides every floater outside the
			// enabled layers.
			if((f.mask & _mask) == 0)
			{
				f.floater.gameObject.SetActive(false);
			}
			else
			{
				f.floater.gameObject.SetActive(true);
			}
		}
	}
}
