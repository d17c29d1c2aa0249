// Stand-in for the NGUI plug-in: UICamera, the event system that turns touches into OnPress/OnClick messages to UI objects.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ControlScheme
	{
		Mouse,
		Touch,
		Controller,
	}

	/// <summary>The state of one touch (or mouse button): where it is and which objects it is on.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public GameObject current;
		public GameObject last;
		public GameObject pressed;
		public GameObject dragged;
	}

	/// <summary>The touch whose event is being delivered (set for the duration of the delivery).</summary>
	public static MouseOrTouch currentTouch;
	public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
	public static Camera currentCamera;
	public static ControlScheme currentScheme = ControlScheme.Touch;
	public static Vector2 lastEventPosition;
	public static Vector3 lastWorldPosition;

	static MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };

	/// <summary>The camera that draws the UI: the first UICamera's camera, otherwise the main camera.</summary>
	public static Camera mainCamera
	{
		get
		{
			UICamera ui = FindObjectOfType<UICamera>();
			Camera cam = ui != null ? NGUITools.Peek<Camera>(ui.gameObject) : null;
			return cam != null ? cam : Camera.main;
		}
	}

	public static MouseOrTouch GetMouse(int button) { return mMouse[button]; }

	/// <summary>
	/// Delivers a tap on the object as a finger would: OnPress(true), OnPress(false) and then OnClick are sent to
	/// the object's components, with <see cref="currentTouch"/> describing the touch while they run. An object whose
	/// collider is disabled is not hit, as NGUI's raycast skips it.
	/// </summary>
	public static void Tap(GameObject go)
	{
		if (go == null || !go.activeInHierarchy || System.Array.Exists(go.GetComponents<Collider>(), c => !c.enabled)) return;
		MouseOrTouch touch = new MouseOrTouch();
		touch.current = go;
		touch.pressed = go;
		touch.last = go;
		Camera cam = mainCamera;
		if (cam != null) touch.pos = cam.WorldToScreenPoint(go.transform.position);
		lastEventPosition = touch.pos;
		lastWorldPosition = go.transform.position;
		currentScheme = ControlScheme.Touch;
		currentCamera = cam;

		MouseOrTouch previous = currentTouch;
		currentTouch = touch;
		activeTouches.Add(touch);
		try
		{
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			if (go.activeInHierarchy) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			activeTouches.Remove(touch);
			currentTouch = previous;
		}
	}
}
