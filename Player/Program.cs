// The start: does what the Unity player does for the game's boot scene, and nothing more. It makes
// the scene's AppProxy object, runs the engine stand-in's frame loop, and stands in for the screen
// and the touch screen through commands read one a line from standard input or from the file given
// as an argument. An argument that names a game state class (e.g. ChoreographyToolState,
// AssetViewerState) is the scene's default state instead of the hub, as in the tool scenes:
//   frames N               run N frames
//   wait S                 run frames for S seconds
//   screen                 print the active objects under the UI root: label texts, sprites, buttons
//   tap NAME               tap the object named NAME, or found by the path A/B/C
//   call NAME METHOD [ARG] send METHOD (with ARG) to the object's components
//   quit
// Lines starting with # are comments.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using UnityEngine;

using Object = UnityEngine.Object;

internal static class Program
{
	/// <summary>
	/// The boot scene's default state: the hub.
	/// </summary>
	private const string DefaultState = "WatchtowerState";

	private static int Main(string[] args)
	{
		string state = Array.Find(args, a => typeof(RALTARIOGameState).IsAssignableFrom(typeof(AppProxy).Assembly.GetType(a)));
		string file = Array.Find(args, a => a != state);
		TextReader input = file != null ? new StreamReader(file) : Console.In;

		CreateBootScene(state ?? DefaultState);

		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}

			Console.WriteLine("> " + line);
			bool goOn;
			try
			{
				goOn = Execute(Tokenize(line));
			}
			catch (Exception ex)
			{
				Console.WriteLine("! " + ex);
				goOn = true;
			}
			Console.Out.Flush();
			if (FrameLoop.QuitRequested)
			{
				Console.WriteLine("(the application quit)");
				break;
			}
			if (!goOn)
			{
				break;
			}
		}

		// Web requests may still run on other threads; the program ends here all the same.
		Console.Out.Flush();
		Environment.Exit(0);
		return 0;
	}

	/// <summary>
	/// The boot scene holds one object with the app proxy (its default state set to the hub, or to
	/// the tool scene's state) and the components the code finds on it or looks up in the scene
	/// (Swrve, the analytics uploader); the KTPlay prefab it names is missing art.
	/// </summary>
	internal static void CreateBootScene(string defaultState = DefaultState)
	{
		GameObject boot = new GameObject("AppProxy");
		boot.AddComponent<SwrveComponent>();
		boot.AddComponent<selvavia.AvroWrapper>();
		boot.AddComponent<FancyFontMapper>();
		AppProxy proxy = boot.AddComponent<AppProxy>();
		proxy.defaultState = defaultState;
		proxy._ktPlayObjectPrefab = Resources.Load("Prefabs/KTPlay") as GameObject;
	}

	internal static bool Execute(List<string> words)
	{
		string command = words[0].ToLowerInvariant();
		switch (command)
		{
			case "frames":
				FrameLoop.Run(ParseInt(words, 1));
				return true;

			case "wait":
				FrameLoop.RunFor(ParseFloat(words, 1));
				return true;

			case "screen":
				PrintScreen();
				return true;

			case "tap":
				Tap(Argument(words, 1));
				return true;

			case "call":
				Call(Argument(words, 1), Argument(words, 2), words.Count > 3 ? words[3] : null);
				return true;

			case "quit":
				return false;

			default:
				Console.WriteLine("! unknown command: " + command);
				return true;
		}
	}

	#region Screen

	private static void PrintScreen()
	{
		List<Transform> roots = UIRoots();
		if (roots.Count == 0)
		{
			Console.WriteLine("(no UI root)");
			return;
		}

		foreach (Transform root in roots)
		{
			Print(root, 0);
		}
	}

	private static void Print(Transform t, int depth)
	{
		GameObject go = t.gameObject;
		if (!go.activeInHierarchy)
		{
			return;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append(' ', depth * 2).Append(go.name);
		foreach (Component c in go.GetComponents<Component>())
		{
			UILabel label = c as UILabel;
			UISprite sprite = c as UISprite;
			UIButton button = c as UIButton;
			if (label != null && label.enabled)
			{
				sb.Append("  label=\"").Append(label.text).Append('"');
			}
			else if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName))
			{
				sb.Append("  sprite=").Append(sprite.spriteName);
			}
			else if (button != null)
			{
				sb.Append(button.isEnabled ? "  [button]" : "  [button, disabled]");
			}
			else if (c is UIElement)
			{
				sb.Append("  [").Append(c.GetType().Name).Append(']');
			}
		}
		Console.WriteLine(sb.ToString());

		for (int i = 0; i < t.childCount; i++)
		{
			Print(t.GetChild(i), depth + 1);
		}
	}

	/// <summary>
	/// The UI root is the object that carries the UI camera, as the UI manager finds it.
	/// </summary>
	private static List<Transform> UIRoots()
	{
		List<Transform> roots = new List<Transform>();
		foreach (UICamera cam in Object.FindObjectsOfType<UICamera>())
		{
			if (!roots.Contains(cam.transform))
			{
				roots.Add(cam.transform);
			}
		}
		return roots;
	}

	#endregion

	#region Touch

	private static void Tap(string name)
	{
		GameObject target = Find(name);
		if (target == null)
		{
			Console.WriteLine("! nothing active named " + name);
			return;
		}

		// A touch reaches the UI only through an enabled UI camera; while input is blocked they are off.
		UICamera[] cameras = Object.FindObjectsOfType<UICamera>();
		if (cameras.Length > 0 && !Array.Exists(cameras, c => c.enabled))
		{
			Console.WriteLine("! input is blocked; the tap on " + PathOf(target.transform) + " went nowhere");
			return;
		}

		UICamera.Tap(target);
		Console.WriteLine("tapped " + PathOf(target.transform));
	}

	private static void Call(string name, string method, string arg)
	{
		GameObject target = Find(name);
		if (target == null)
		{
			Console.WriteLine("! nothing active named " + name);
			return;
		}

		if (arg == null)
		{
			target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			target.SendMessage(method, ParseValue(arg), SendMessageOptions.DontRequireReceiver);
		}
		Console.WriteLine("sent " + method + " to " + PathOf(target.transform));
	}

	/// <summary>
	/// The first active object, in screen order, whose name is NAME, or whose own name and parents'
	/// names end with the path A/B/C; objects under the UI root come first.
	/// </summary>
	internal static GameObject Find(string nameOrPath)
	{
		string[] path = nameOrPath.Split('/');

		List<Transform> candidates = new List<Transform>();
		foreach (Transform root in UIRoots())
		{
			Collect(root, candidates);
		}
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			if (t.gameObject.activeInHierarchy && !candidates.Contains(t))
			{
				candidates.Add(t);
			}
		}

		foreach (Transform t in candidates)
		{
			if (Matches(t, path))
			{
				return t.gameObject;
			}
		}
		return null;
	}

	private static void Collect(Transform t, List<Transform> into)
	{
		if (!t.gameObject.activeInHierarchy)
		{
			return;
		}
		into.Add(t);
		for (int i = 0; i < t.childCount; i++)
		{
			Collect(t.GetChild(i), into);
		}
	}

	private static bool Matches(Transform t, string[] path)
	{
		for (int i = path.Length - 1; i >= 0; i--)
		{
			if (t == null || t.gameObject.name != path[i])
			{
				return false;
			}
			t = t.parent;
		}
		return true;
	}

	private static string PathOf(Transform t)
	{
		string path = t.gameObject.name;
		for (Transform p = t.parent; p != null; p = p.parent)
		{
			path = p.gameObject.name + "/" + path;
		}
		return path;
	}

	#endregion

	#region Parsing

	/// <summary>
	/// Splits on spaces; double quotes keep a name with spaces together.
	/// </summary>
	internal static List<string> Tokenize(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = new StringBuilder();
		bool quoted = false;
		bool any = false;
		foreach (char c in line)
		{
			if (c == '"')
			{
				quoted = !quoted;
				any = true;
			}
			else if (char.IsWhiteSpace(c) && !quoted)
			{
				if (any)
				{
					words.Add(word.ToString());
					word.Clear();
					any = false;
				}
			}
			else
			{
				word.Append(c);
				any = true;
			}
		}
		if (any)
		{
			words.Add(word.ToString());
		}
		return words;
	}

	private static string Argument(List<string> words, int index)
	{
		if (words.Count <= index)
		{
			throw new ArgumentException(words[0] + ": argument " + index + " missing");
		}
		return words[index];
	}

	private static int ParseInt(List<string> words, int index)
	{
		return int.Parse(Argument(words, index), CultureInfo.InvariantCulture);
	}

	private static float ParseFloat(List<string> words, int index)
	{
		return float.Parse(Argument(words, index), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A whole number goes as an int, a decimal as a float, true/false as a bool, anything else as
	/// text.
	/// </summary>
	private static object ParseValue(string arg)
	{
		int i;
		float f;
		bool b;
		if (int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
		{
			return i;
		}
		if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
		{
			return f;
		}
		if (bool.TryParse(arg, out b))
		{
			return b;
		}
		return arg;
	}

	#endregion
}
