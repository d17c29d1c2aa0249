/*
 * Loads UI atlases from asset bundles on demand and keeps one instantiated copy per asset name.
 * The first request for a name registers an entry and starts an asynchronous load. The callback
 * instantiates the loaded prefab and stores its UIAtlas component in that same entry. Until the
 * callback runs, TryGetAtlas returns false, and later calls reuse the pending entry. Teardown
 * releases the handles and destroys the instantiated objects.
 */
using System.Collections.Generic;
using UnityEngine;
public class BundledAtlasManager
{
	private class LoadedAtlas
	{
		public UIAtlas atlasGO;

		public AssetHandle<GameObject> handle;
	}

	private AssetManager _assetManager;

	private Dictionary<string, LoadedAtlas> _loaded = new Dictionary<string, LoadedAtlas>();

	public BundledAtlasManager()
	{
	}

	public void Setup(AssetManager assetManager)
	{
		_assetManager = assetManager;
	}

	public void Teardown()
	{
		foreach (KeyValuePair<string, LoadedAtlas> item in _loaded)
		{
			LoadedAtlas value = item.Value;
			if (value != null)
			{
				if (value.handle != null)
				{
					value.handle.Release();
				}
				value.handle = null;
				if (value.atlasGO != null)
				{
					Object.Destroy(value.atlasGO.gameObject);
				}
				value.atlasGO = null;
			}
		}
		_loaded.Clear();
	}

	public bool TryGetAtlas(string assetName, out UIAtlas atlas)
	{
		Dictionary<string, LoadedAtlas> loaded = _loaded;
		LoadedAtlas loadedAtlas = null;
		loaded.TryGetValue(assetName, out loadedAtlas);
		if (loadedAtlas == null)
		{
			loadedAtlas = LoadAtlas(assetName);
		}
		atlas = loadedAtlas.atlasGO;
		return atlas != null;
	}

	private LoadedAtlas LoadAtlas(string assetName)
	{
		Dictionary<string, LoadedAtlas> loaded = _loaded;
		LoadedAtlas atlas = null;
		loaded.TryGetValue(assetName, out atlas);
		if (atlas == null)
		{
			atlas = new LoadedAtlas();
			// The entry is stored before the load starts, so a request made while the load is
			// pending finds the entry and doesn't start a second load.
			_loaded[assetName] = atlas;
			LoggingManager.Log("BundledAtlasManager: Loading atlas " + assetName);
			_assetManager.LoadAssetAsync(assetName, delegate(AssetHandle<GameObject> handle, object p)
			{
				atlas.handle = handle;
				GameObject asset = atlas.handle.asset;
				GameObject gameObject = Object.Instantiate(asset);
				// The copy is hidden and not saved, so it lives outside the scene until Teardown
				// destroys it.
				gameObject.hideFlags = HideFlags.HideAndDontSave;
				atlas.atlasGO = gameObject.GetComponent<UIAtlas>();
				LoggingManager.Log("BundledAtlasManager: Done loading atlas " + assetName);
				DebugUtils.Assert(atlas.atlasGO != null, "Tried to create UIAtlas from bundle, but it did not have a UIAtlas component: ", assetName);
			}, this, false, false);
		}
		return atlas;
	}
}
