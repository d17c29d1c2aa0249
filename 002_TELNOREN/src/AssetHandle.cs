using System.Collections.Generic;
using UnityEngine;
using System;

///<summary>
///This class represents a handle to a specific asset in the asset manager <br />
///A pseudo-smart pointer
///</summary>
public class AssetHandle<T> : IAssetHandle where T : UnityEngine.Object
{
	/// <summary>
	/// Every handle built on a non-null Asset adds one reference, which Release or the finalizer
	/// later removes.
	/// </summary>
	private Asset _asset = null; //Made private to avoid ducking ref counting
	private List<AssetHandle<GameObject>> _loadedDependencies = null;
	private int _numDependencies = 0;
	
	public AssetHandle(Asset asset)
	{
		_asset = asset;
		if(_asset != null)
		{
			lock(_asset)
			{
				_asset.Ref();
			}
		}
		error = null;
		_loadedDependencies = new List<AssetHandle<GameObject>>();
		if(asset != null && asset.assetDependencies != null)
		{
			_numDependencies = asset.assetDependencies.Length;
		}
		else
		{
			_numDependencies = 0;
		}
	}
	
	/// <summary>
	/// A resource of the wrong type gives a warning and then null, so IsLoaded is false for a type
	/// mismatch as well as for an asset that is not loaded.
	/// </summary>
	public T asset 
	{
		get 
		{
			if(_asset != null)
			{
				T assetRet = _asset.resource as T;
				if(_asset.resource != null && assetRet == null)
				{
					DebugUtils.Warn(false, "AssetHandle of type ", typeof(T), " got back asset of type ", _asset.resource.GetType(), " while loading asset ", _asset.assetName);
					
				}
			}
			
			return _asset != null ? (_asset.resource as T) : null;
		}
	}
	
	public bool IsLoaded
	{
		get
		{
			return asset != null;
		}
	}
	
	public string assetName
	{
		get {return _asset != null ? _asset.assetName : string.Empty;}
	}
	
	public string assetPath
	{
		get {return _asset != null ? _asset.assetPath : string.Empty;}
	}

	public string error
	{
		get;
		set;
	}

	//Get a call back when the asset has been loaded locally in order to load the asset externally
	public Action readyToLoadCB
	{
		get;
		set;
	}

	///<summary>
	///Not meant to be called directly
	///</summary>
	public void DependencyLoaded(AssetHandle<GameObject> handle, object p)
	{
		_loadedDependencies.Add(handle);
		// With 3 dependencies the callback fires when the third arrives, and only once because it
		// is cleared afterwards. With no dependencies it never fires here.
		if(_loadedDependencies.Count == _numDependencies && readyToLoadCB != null)
		{
			readyToLoadCB();
			readyToLoadCB = null;
		}
	}

	public void UnloadDependencies()
	{
		for(int i = 0; i < _loadedDependencies.Count; i++)
		{
			_loadedDependencies[i].Release();
		}
		
		_loadedDependencies.Clear();
	}
	
	///<summary>
	///When this class goes out of scope and is garbage collected, the reference to the asset this class managed will be lost
	///If you attempt to use this class after that point, you will be accessing bad data
	///</summary>
	~AssetHandle()
	{
		if(_asset != null)
		{
			lock(_asset)
			{
				_asset.Unref();
			}
			_asset = null;
		}
	}
	
	/// <summary>
	/// Drops this handle's reference and the references held by its dependency handles. After this
	/// the handle reports no asset.
	/// </summary>
	public void Release()
	{
		if(_asset != null)
		{
			lock(_asset)
			{
				_asset.Unref();
			}
		}
		UnloadDependencies();
		_asset = null;
	}
	
	///<summary>
	///A deep clone of an asset handle will actually lock the assets until the asset handle 
	///and all it's dependencies go out of scope
	///You literally should never need to do this unless you realize you have bad design at the user-end.
	///</summary>
	public AssetHandle<T> Clone()
	{
		// The new handle adds its own reference, and each dependency is cloned too, so the clone
		// keeps everything loaded until it is released as well.
		AssetHandle<T> ret = new AssetHandle<T>(_asset);
		// This dereferences _asset, so cloning a handle built on a null Asset throws here.
		DebugUtils.Assert(_asset.resource != null, "Cloning a handle for ", assetName, " with a null asset. Probably not good.");
		ret.error = error;
		ret._numDependencies = _numDependencies;
		
		for(int i = 0, count = _loadedDependencies.Count; i < count; ++i)
		{
			AssetHandle<GameObject> handle = _loadedDependencies[i];
			ret._loadedDependencies.Add(handle.Clone());
		}
		
		return ret;
	}
	
}
