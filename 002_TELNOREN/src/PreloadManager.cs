/*
 * Hands out pooled PreloadTask objects: GetTask starts a reused task, and DestroyTask ends it,
 * returns it to the pool and nulls the caller's reference.
 */
using System;
using System.Collections.Generic;

public class PreloadManager
{
	private GenericPool<PreloadTask> _taskPool;

	public void Setup()
	{
		_taskPool = new GenericPool<PreloadTask>(CreateNewTask);
	}

	public void Teardown()
	{
		_taskPool.Drain();
		_taskPool = null;
	}

	public PreloadTask GetTask(RalveRen app, List<string> assetNames, Action<List<AssetHandle<UnityEngine.Object>>> preloadCompleteCallback = null)
	{
		var task = _taskPool.GetObject();
		task.Start(app, assetNames, preloadCompleteCallback);
		return task;
	}

	public void DestroyTask(ref PreloadTask task)
	{
		if (task != null)
		{
			// An incomplete task is logged but still ended, which releases its loaded handles.
			if (!task.Complete)
			{
				LoggingManager.LogError("Returning an incomplete task to the pool");
			}

			task.End();
			_taskPool.PutObject(task);
			task = null;
		}
	}

	private PreloadTask CreateNewTask()
	{
		return new PreloadTask();
	}

}
