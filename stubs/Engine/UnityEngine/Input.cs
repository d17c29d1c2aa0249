// Stand-in for the Unity engine (UnityEngine.Input, Touch, KeyCode, TouchScreenKeyboard): plain input state that the start program sets between frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
	public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _wasHeld = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
		static readonly HashSet<string> _buttons = new HashSet<string>(), _wasButtons = new HashSet<string>(), _buttonsDown = new HashSet<string>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		static Touch[] _touches = new Touch[0], _nextTouches = new Touch[0];
		static string _pendingString = "", _inputString = "";

		#region Fed by the start program
		public static void SetKey(KeyCode key, bool held) { if (held) _held.Add(key); else _held.Remove(key); }
		public static void SetButton(string buttonName, bool held) { if (held) _buttons.Add(buttonName); else _buttons.Remove(buttonName); }
		public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }
		/// <summary>The touches of the next frame.</summary>
		public static void SetTouches(params Touch[] touches) { _nextTouches = touches ?? new Touch[0]; }
		public static void TypeString(string s) { _pendingString += s; }
		#endregion

		/// <summary>Turns what was set since the last frame into this frame's state.</summary>
		internal static void BeginFrame()
		{
			_down.Clear(); _up.Clear();
			foreach (KeyCode k in _held) if (!_wasHeld.Contains(k)) _down.Add(k);
			foreach (KeyCode k in _wasHeld) if (!_held.Contains(k)) _up.Add(k);
			_wasHeld.Clear(); _wasHeld.UnionWith(_held);
			_buttonsDown.Clear();
			foreach (string b in _buttons) if (!_wasButtons.Contains(b)) _buttonsDown.Add(b);
			_wasButtons.Clear(); _wasButtons.UnionWith(_buttons);
			_touches = _nextTouches;
			// a touch that ended is gone the frame after
			_nextTouches = _nextTouches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				.Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
			_inputString = _pendingString; _pendingString = "";
		}

		public static bool GetKey(KeyCode key) { return _held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static bool GetButton(string buttonName) { return _buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return _buttonsDown.Contains(buttonName); }
		/// <summary>
		/// An axis that was never set gives 0 here, but Unity throws an ArgumentException for an
		/// axis not set up in the input settings. GetAxisRaw below also returns this same stored
		/// value, while in Unity GetAxis is smoothed and GetAxisRaw is not.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return _axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static bool anyKey { get { return _held.Count > 0; } }
		public static bool anyKeyDown { get { return _down.Count > 0; } }
		public static Vector3 mousePosition { get; set; }
		public static string inputString { get { return _inputString; } }
		public static bool multiTouchEnabled { get; set; } = true;
		/// <summary>
		/// This is always true here, whatever the platform, while Unity reports whether the device
		/// supports touch.
		/// </summary>
		public static bool touchSupported { get { return true; } }
		public static int touchCount { get { return _touches.Length; } }
		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static Touch GetTouch(int index) { return _touches[index]; }
	}

	/// <summary>The on-screen keyboard: its text and state are set by the start program.</summary>
	public class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }
		public static bool isSupported { get { return true; } }
		public static TouchScreenKeyboard Current { get; private set; }
		public string text { get; set; }
		public bool active { get; set; }
		public bool done { get; set; }
		public bool wasCanceled { get; set; }
		public TouchScreenKeyboardType type { get; private set; }
		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false, false); }
		/// <summary>
		/// Only the text and keyboard type are kept here; autocorrection, multiline, secure and
		/// alert are ignored, whereas Unity hands them to the platform keyboard.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
		{
			return Current = new TouchScreenKeyboard { text = text ?? "", active = true, type = keyboardType };
		}
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return Open(text, keyboardType, autocorrection, multiline, secure, alert);
		}
	}
}
