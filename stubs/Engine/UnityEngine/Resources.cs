// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset, ScriptableObject, AssetBundle, Caching, AsyncOperation): assets read from 002_TELNOREN/Resources; missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }
		public byte[] bytes { get { return _bytes; } }
		public string text
		{
			get
			{
				int skip = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(_bytes, skip, _bytes.Length - skip);
			}
		}
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> _live = new List<ScriptableObject>();
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			_live.Add(so);
			Messages.CallReturning(so, "Awake", null, false);
			Messages.CallReturning(so, "OnEnable", null, false);
			return so;
		}
		public static ScriptableObject CreateInstance(string className)
		{
			Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null);
			return t == null ? null : CreateInstance(t);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool _done;
		internal float _progress;
		public virtual bool isDone { get { return _done; } }
		public virtual float progress { get { return _done ? 1f : _progress; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// Handlers run only from Complete, which the loaders call before returning, so a handler
		/// added afterwards never runs in this stub; Unity calls a handler added after completion
		/// at once.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete()
		{
			_done = true; _progress = 1f;
			Action<AsyncOperation> c = completed;
			if (c != null) c(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object _asset;
		public Object asset { get { return _asset; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
		static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }
		static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		static string FindTextFile(string path)
		{
			string full = Path.Combine(Root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string ext in TextExtensions)
				if (File.Exists(Path.Combine(dir, file + ext))) return Path.Combine(dir, file + ext);
			return null;
		}

		static string NameOf(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

		/// <summary>The asset at the path: a TextAsset when a text file is there; otherwise a blank of the type asked (a blank prefab for GameObject and components).</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string key = path + "|" + (systemTypeInstance == null ? "" : systemTypeInstance.FullName);
			Object cached;
			if (_loaded.TryGetValue(key, out cached) && Object.IsAlive(cached)) return cached;
			Object r = LoadNew(path, systemTypeInstance ?? typeof(Object));
			if (!(r is null)) _loaded[key] = r;
			return r;
		}

		static Object LoadNew(string path, Type type)
		{
			string textFile = FindTextFile(path);
			if (textFile != null && type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(NameOf(path), File.ReadAllBytes(textFile));
			if (type == typeof(TextAsset)) return null;
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				// one blank prefab per path, whatever part of it is asked for
				GameObject prefab;
				if (!_prefabs.TryGetValue(path, out prefab) || !Object.IsAlive(prefab)) _prefabs[path] = prefab = Blanks.Prefab(NameOf(path));
				return type == typeof(Object) || type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
			}
			// A path with no file still gives a blank placeholder here rather than null, unlike
			// Unity, where a missing resource loads as null.
			return Blank(NameOf(path), type);
		}

		internal static Object Blank(string name, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject)) return Blanks.Prefab(name);
			if (typeof(Component).IsAssignableFrom(type)) return Blanks.Prefab(name).GetComponent(type);
			if (typeof(ScriptableObject).IsAssignableFrom(type)) { ScriptableObject so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			return null;
		}

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, null); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r._asset = Load(path, type);
			r.Complete();
			return r;
		}
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		/// <summary>
		/// This stub returns at most the one asset at the exact path, while Unity's LoadAll gives
		/// every asset in the folder.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object { T one = Load<T>(path); return one is null ? new T[0] : new[] { one }; }

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (string k in _loaded.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) _loaded.Remove(k);
			foreach (string k in _prefabs.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) _prefabs.Remove(k);
		}
		/// <summary>
		/// Nothing is freed in this stub; the operation is already done when returned, whereas
		/// Unity's completes on a later frame.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object _asset;
		public Object asset { get { return _asset; } }
		public Object[] allAssets { get; internal set; }
	}

	/// <summary>
	/// A downloaded bundle: its bytes are kept. A bundle that is a zip archive (as the server
	/// stand-in serves its data) holds text assets, one entry each, named after the asset with any
	/// extension but ".blank"; a ".blank" entry is art that is not in the tree, loaded as a blank
	/// placeholder of the asset class the entry names (a blank prefab when it names none); every
	/// other asset is a blank placeholder by name.
	/// </summary>
	public class AssetBundle : Object
	{
		internal byte[] _bytes = new byte[0];
		readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

		public bool isStreamedSceneAssetBundle { get; internal set; }
		public Object mainAsset { get { return LoadAsset(name); } }

		public Object LoadAsset(string assetName) { return LoadAsset(assetName, typeof(Object)); }
		public T LoadAsset<T>(string assetName) where T : Object { return (T)LoadAsset(assetName, typeof(T)); }
		public Object LoadAsset(string assetName, Type type)
		{
			Object o;
			string key = assetName + "|" + type.FullName;
			// A name the bundle lacks still yields a blank placeholder here, where Unity returns
			// null.
			if (!_assets.TryGetValue(key, out o)) _assets[key] = o = ReadTextAsset(assetName, type) ?? Resources.Blank(assetName, BlankClass(assetName, type));
			return o;
		}
		/// <summary>The asset class a ".blank" entry names, when it is the one asked for or a kind of it.</summary>
		Type BlankClass(string assetName, Type type)
		{
			if (_bytes.Length < 4 || _bytes[0] != 'P' || _bytes[1] != 'K') return type;
			using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(_bytes), System.IO.Compression.ZipArchiveMode.Read))
			{
				var entry = zip.Entries.FirstOrDefault(e => string.Equals(e.Name, assetName + ".blank", StringComparison.OrdinalIgnoreCase));
				if (entry == null || entry.Length == 0) return type;
				string className;
				using (var reader = new StreamReader(entry.Open())) className = reader.ReadToEnd().Trim();
				Type named = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null);
				return named != null && type.IsAssignableFrom(named) ? named : type;
			}
		}
		TextAsset ReadTextAsset(string assetName, Type type)
		{
			if (!type.IsAssignableFrom(typeof(TextAsset)) || _bytes.Length < 4 || _bytes[0] != 'P' || _bytes[1] != 'K') return null;
			using (var zip = new System.IO.Compression.ZipArchive(new MemoryStream(_bytes), System.IO.Compression.ZipArchiveMode.Read))
			{
				var entry = zip.Entries.FirstOrDefault(e => string.Equals(Path.GetFileNameWithoutExtension(e.Name), assetName, StringComparison.OrdinalIgnoreCase) && Path.GetExtension(e.Name) != ".blank");
				if (entry == null) return null;
				using (var stream = entry.Open())
				using (var copy = new MemoryStream())
				{
					stream.CopyTo(copy);
					return new TextAsset(assetName, copy.ToArray());
				}
			}
		}
		public AssetBundleRequest LoadAssetAsync(string assetName) { return LoadAssetAsync(assetName, typeof(Object)); }
		public AssetBundleRequest LoadAssetAsync(string assetName, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest { _asset = LoadAsset(assetName, type) };
			r.allAssets = new[] { r._asset };
			r.Complete();
			return r;
		}
		public AssetBundleRequest LoadAllAssetsAsync()
		{
			AssetBundleRequest r = new AssetBundleRequest { allAssets = _assets.Values.ToArray() };
			r._asset = r.allAssets.FirstOrDefault();
			r.Complete();
			return r;
		}
		/// <summary>
		/// Only assets already asked for through LoadAsset are listed here, unlike Unity, which
		/// returns every asset in the bundle.
		/// </summary>
		public Object[] LoadAllAssets() { return _assets.Values.ToArray(); }
		/// <summary>
		/// The argument is ignored, so already loaded objects stay alive even when true, whereas
		/// Unity destroys them.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { _assets.Clear(); _destroyed = true; }
		public static AssetBundle LoadFromMemory(byte[] binary) { return new AssetBundle { _bytes = binary ?? new byte[0] }; }
		public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? new AssetBundle { _bytes = File.ReadAllBytes(path), name = Path.GetFileNameWithoutExtension(path) } : null; }
	}

	/// <summary>The bundle cache: remembers which url/version pairs were downloaded in this run.</summary>
	public static class Caching
	{
		static readonly HashSet<string> _cached = new HashSet<string>();
		public static bool ready { get { return true; } }
		public static int expirationDelay { get; set; }
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static bool IsVersionCached(string url, int version) { lock (_cached) return _cached.Contains(url + "#" + version); }
		internal static void MarkCached(string url, int version) { lock (_cached) _cached.Add(url + "#" + version); }
		public static bool CleanCache() { lock (_cached) _cached.Clear(); return true; }
	}
}
