//-----------------------
//  The bundle cache 
//-----------------------

using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Reference-counted cache of loaded AssetBundles keyed by path. A bundle whose count drops to zero
/// is only queued, and it is unloaded on the next Update unless it was claimed again in between.
/// </summary>
public class BundleCache
{
	public class BundleInstance
	{
		public string path;
		public string name;
		public AssetBundle bundle;
		public int refCount;

		public BundleInstance()
		{
			path = string.Empty;
			name = string.Empty;
		}

		public void Unload()
		{
			if( bundle != null )
			{
				bundle.Unload(true);
				bundle = null;
			}
		}
	}

	private Dictionary<string,BundleInstance> _cachedBundles;
	private List<BundleInstance> _unloadList;
	
	public BundleCache()
	{
	}

	/// <summary>
	/// Must run before any other call, since Contains, Add and the ref-count methods all expect the
	/// dictionary and list to exist.
	/// </summary>
	public void Setup()
	{
		_cachedBundles = new Dictionary<string, BundleInstance>();
		_unloadList = new List<BundleInstance>();
	}

	/// <summary>
	/// Unloads both cached and queued bundles, including the objects loaded from them, then nulls
	/// the collections, so Setup must run again before reuse.
	/// </summary>
	public void Teardown()
	{
		if( _cachedBundles != null )
		{
			foreach( KeyValuePair<string,BundleInstance> p in _cachedBundles )
			{
				BundleInstance p2 = p.Value;
				if( p2 != null )
				{
					p2.Unload();
				}
			}

			_cachedBundles.Clear();
		}
		_cachedBundles = null;

		if( _unloadList != null )
		{
			foreach( BundleInstance entry in _unloadList )
			{
				// they'd be null if added twice
				if( entry != null )
				{
					entry.Unload();
				}
			}

			_unloadList.Clear();
		}
		_unloadList = null;
	}

	public bool Contains(string path)
	{
		return _cachedBundles.ContainsKey(path);
	}

	public AssetBundle GetCachedBundle(string path)
	{
		BundleInstance inst = GetBundleInstance(path);

		return inst == null ? null : inst.bundle;
	}	

	/// <summary>
	/// Keeps the first bundle stored for a path and ignores later Adds for it. New entries start at
	/// refCount 0, so callers follow with IncRefCount.
	/// </summary>
	public void Add(string path, AssetBundle bundle)
	{
		BundleInstance found = GetBundleInstance(path);
		if( found == null )
		{
			found = new BundleInstance();
			found.path = path;
			found.bundle = bundle;
			found.name = path;
			found.refCount = 0;

			_cachedBundles.Add(path, found);
		}
	}

	/// <summary>
	/// The path must already be in the cache, because the found entry is incremented directly.
	/// </summary>
	public void IncRefCount(string path)
	{
		BundleInstance found = GetBundleInstance(path);
		found.refCount++;

		// it shouldn't ever get incremented twice, but just in case, we remove it if it were planning
		// to be rempoved in the next Update()
		lock( _unloadList )
		{
			if( _unloadList.Contains(found) )
			{
				_unloadList.Remove(found);
			}
		}
	}

	public void DecRefCount(string path)
	{
		BundleInstance found = GetBundleInstance(path);
		if( found != null )
		{
			// A path that is already queued for unload is not decremented again.
			for( int i = 0; i < _unloadList.Count; i++ )
			{
				if( _unloadList[i].path == path )
				{
					return;
				}
			}

			DebugUtils.Assert(found.refCount > 0, "Calling DecRefCount on a bundle that already has a refCount of 0: ", path);
			found.refCount--;
			// Example: a count of 1 drops to 0 here and the entry is queued; a matching
			// IncRefCount before Update lifts it back to 1 and removes it from the queue.
			if( found.refCount == 0 )
			{
				found.refCount = 0;
				lock( _unloadList )
				{
					_unloadList.Add(found);
				}
			}
		}
	}

	public void Update()
	{
		if( _unloadList.Count == 0 )
		{
			return;
		}

		lock( _unloadList )
		{
			foreach( BundleInstance bundle in _unloadList )
			{
				// we need to check refCount here to see whether it was incremented since it was added to 
				// unloadList.  We can't do this above since it's possible when it's added it to unloadList
				// we get another IncRefCount call before we do this Unload.
				if( bundle.refCount != 0 )
					continue;
			
				bundle.Unload();
				// Removing the entry means the next load of this path has to fetch and Add the
				// bundle again.
				_cachedBundles.Remove(bundle.path);
			}
			
			_unloadList.Clear();
		}

	}

	private BundleInstance GetBundleInstance(string path)
	{
		if( path == null || string.IsNullOrEmpty(path) || _cachedBundles == null )
		{
			return null;
		}

		BundleInstance instance = null;
		_cachedBundles.TryGetValue(path, out instance);
		return instance;
	}

	private void ReportStats()
	{
	}
}
