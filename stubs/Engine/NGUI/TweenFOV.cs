// Stand-in for the NGUI plug-in: TweenFOV, which changes the field of view of the object's camera.
using UnityEngine;

public class TweenFOV : UITweener
{
	public float from = 45f;
	public float to = 45f;

	Camera mCam;

	Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = NGUITools.Peek<Camera>(gameObject);
			return mCam;
		}
	}

	public float value
	{
		get { return cachedCamera != null ? cachedCamera.fieldOfView : from; }
		set { if (cachedCamera != null) cachedCamera.fieldOfView = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenFOV Begin(GameObject go, float duration, float to)
	{
		TweenFOV comp = Begin<TweenFOV>(go, duration);
		comp.from = comp.value;
		comp.to = to;
		EndIfInstant(comp);
		return comp;
	}
}
