/*
 * Loads a list of assets asynchronously, tracking the names still pending and collecting the
 * returned handles until none remain, then calls the completion callback once with that list. A
 * scheduled app task logs the pending names if loading takes long; it is cancelled on completion
 * or End. End releases every held handle and resets state so the object can be reused.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class PreloadTask
{
	private int? _taskId;
	private RalveRen _app;
	private bool _complete = true;
	private List<string> _pending = new List<string>();
	private List<AssetHandle<UnityEngine.Object>> _preloadedAssets = new List<AssetHandle<UnityEngine.Object>>();
	private Action<List<AssetHandle<UnityEngine.Object>>> _preloadCompleteCallback;

	public List<string> GetPending()
	{
		return _pending;
	}

	/// <summary>
	/// Asynchronously preload a List of assets (will preload dependencies).
	/// </summary>
	/// <param name='assets'>
	/// A List of assets.
	/// </param>
	/// <param name='preloadCompleteCallback'>
	/// Called when all assets are loaded.
	/// </param>
	public void Start(RalveRen app, List<string> assets, Action<List<AssetHandle<UnityEngine.Object>>> preloadCompleteCallback = null)
	{
		if (!_complete || _taskId.HasValue)
		{
			Debug.LogError("Trying to start a PreloadTask that had not previously completed");
		}

		_app = app;
		_complete = false;

		// A null or empty list completes at once and calls back synchronously with the empty
		// handle list.
		if (assets == null || assets.Count == 0)
		{
			// No work to do, return;
			_complete = true;
			if (preloadCompleteCallback != null)
			{
				preloadCompleteCallback(_preloadedAssets);
			}
		}
		else
		{
			_preloadCompleteCallback = preloadCompleteCallback;

			var am = app.GetAssetManager();

			// All names become pending before any load starts, so a load that reports back during
			// the loop cannot drop the count to zero early.
			foreach (var assetName in assets)
			{
				_pending.Add(assetName);
			}

			foreach (var assetName in assets)
			{
				am.LoadAssetAsync<UnityEngine.Object>(assetName, this.MarkAssetComplete, null);
			}

			_taskId = app.AddTask(() =>
			{
				if (_pending.Count > 0)
				{
					StringBuilder builder = new StringBuilder();
					foreach (var item in _pending)
					{
						builder.Append((builder.Length > 0 ? ", " : string.Empty) + item);
					}
					var assetListStr = "Preload task has detected long wait for asset download: " + builder.ToString();
					LoggingManager.LogWarning(assetListStr);
				}
			}, 45L);
		}
	}

	public void End()
	{
		// The completion callback received this same list, so its handles are released and it is
		// emptied here.
		_preloadedAssets.ForEach(x => x.Release());
		_preloadedAssets.Clear();
		_pending.Clear();
		if (_taskId.HasValue
			&& _app != null)
		{
			_app.CancelTask(_taskId.Value);
		}
		_taskId = null;
		_complete = true;
		_preloadCompleteCallback = null;
		_app = null;
	}

	public void MarkAssetComplete(AssetHandle<UnityEngine.Object> handle, object param)
	{
		// A handle whose name is not pending, such as one arriving after End cleared the list, is
		// released at once; duplicate names each hold one pending slot.
		if (!_pending.Remove(handle.assetName))
		{
			handle.Release();
			return;
		}
		_preloadedAssets.Add(handle);

		if (_pending.Count == 0)
		{
			_complete = true;
			if (_taskId.HasValue
				&& _app != null)
			{
				_app.CancelTask(_taskId.Value);
			}
			_taskId = null;

			if (_preloadCompleteCallback != null)
			{
				_preloadCompleteCallback(_preloadedAssets);
				_preloadCompleteCallback = null;
			}
		}
	}

	public bool Complete
	{
		get
		{
			return _complete;
		}
	}
}
