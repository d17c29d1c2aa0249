// Stand-in for the Unity engine (UnityEngine.SceneManagement): scene files are not in the tree, so a loaded scene is a blank one:
// a root object named after it holding only what a new engine scene has, a camera tagged MainCamera.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal string _name;
		internal int _handle;
		public string name { get { return _name; } }
		public string path { get { return "Assets/Scenes/" + _name + ".unity"; } }
		/// <summary>
		/// Always -1 here, even for a scene loaded by build index, while Unity gives the scene's
		/// index in the build list.
		/// </summary>
		public int buildIndex { get { return -1; } }
		/// <summary>
		/// Stays true for a scene that has been unloaded, because its handle is kept, while Unity
		/// reports false once the scene unloads.
		/// </summary>
		public bool isLoaded { get { return _handle != 0; } }
		public int handle { get { return _handle; } }
		public bool IsValid() { return _handle != 0; }
		public int rootCount { get { return GetRootGameObjects().Length; } }
		public GameObject[] GetRootGameObjects() { return GameObject.SceneRoots().ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
		public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
		public override bool Equals(object o) { return o is Scene && ((Scene)o)._handle == _handle; }
		public override int GetHashCode() { return _handle; }
	}

	public static class SceneManager
	{
		static Scene _active = new Scene { _name = "Boot", _handle = 1 };
		static int _nextHandle = 2;
		/// <summary>The root of the active loaded scene: blank art, like a missing prefab.</summary>
		internal static GameObject _activeRoot;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static int sceneCount { get { return 1; } }
		public static Scene GetActiveScene() { return _active; }
		public static Scene GetSceneByName(string name) { return _active._name == name ? _active : new Scene(); }
		/// <summary>
		/// Never switches scenes: it returns true only for the scene that is already active, while
		/// Unity makes any loaded scene the active one.
		/// </summary>
		public static bool SetActiveScene(Scene scene) { return scene == _active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene("Scene" + sceneBuildIndex, mode); }
		/// <summary>Loads at the start of the next frame, as the engine does.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			FrameLoop.AtFrameStart(() => DoLoad(sceneName, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync("Scene" + sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			Action wait = null;
			wait = () =>
			{
				// held at 90% while the caller keeps activation back
				if (!op.allowSceneActivation) { op._progress = 0.9f; FrameLoop.AtNextFrame(wait); return; }
				DoLoad(sceneName, mode);
				op.Complete();
			};
			FrameLoop.AtFrameStart(wait);
			return op;
		}

		static void DoLoad(string sceneName, LoadSceneMode mode)
		{
			Scene old = _active;
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject root in GameObject.SceneRoots().ToList())
					if (!root._dontDestroyOnLoad) root.DestroyNow();
				UnityAction<Scene> unloaded = sceneUnloaded;
				if (unloaded != null) unloaded(old);
			}
			Scene scene = new Scene { _name = sceneName, _handle = _nextHandle++ };
			GameObject sceneRoot = new GameObject(sceneName);
			sceneRoot._blank = true;
			GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
			cam.AddComponent<Camera>();
			cam.transform.SetParent(sceneRoot.transform, false);
			if (mode == LoadSceneMode.Single)
			{
				_active = scene;
				_activeRoot = sceneRoot;
				Time.LevelLoaded();
				UnityAction<Scene, Scene> changed = activeSceneChanged;
				if (changed != null) changed(old, scene);
			}
			UnityAction<Scene, LoadSceneMode> loaded = sceneLoaded;
			if (loaded != null) loaded(scene, mode);
		}
	}
}
