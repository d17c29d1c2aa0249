/*
 * Runs a queued job in one of two ways: on a .NET ThreadPool worker, or as a Unity coroutine on a
 * given MonoBehaviour one frame later. AlvitiaThreadPool wraps each function and its state into an
 * AlvitiaThreadPoolJob and hands it to the executor that Setup installed. Teardown clears that
 * executor, so QueueWork needs a prior Setup.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Non-Unity thread pool executor
/// </summary>
public sealed class AlvitiaThreadPoolExecutor : IAlvitiaThreadExecutor
{
    public void ExecuteJob(AlvitiaThreadPoolJob job)
    {
        var threadFunc = job.threadFunc;
        // The delegate is copied into a local first, so the closure captures the function itself
        // rather than the job.
        ThreadPool.QueueUserWorkItem(delegate(object x) { threadFunc(x); }, job.state);
    }
}

/// <summary>
/// Coroutine based thread executor
/// </summary>
public sealed class AlvitiaThreadCoroutineExecutor : IAlvitiaThreadExecutor
{
    UnityEngine.MonoBehaviour _coroutineRunner;

    public AlvitiaThreadCoroutineExecutor(UnityEngine.MonoBehaviour coroutineRunner)
    {
        this._coroutineRunner = coroutineRunner;
    }

    public void ExecuteJob(AlvitiaThreadPoolJob job)
    {
        this._coroutineRunner.StartCoroutine(ExecuteCorourtine(job));
    }

    private IEnumerator ExecuteCorourtine(AlvitiaThreadPoolJob job)
    {
        // Yielding null defers the call to the next frame, so the job never runs inside ExecuteJob
        // itself.
        yield return null;

        job.threadFunc(job.state);
    }
}

public class AlvitiaThreadPool
{
    IAlvitiaThreadExecutor _exec;

    /// <summary>
    /// Setup thread pool
    /// </summary>
    public void Setup(IAlvitiaThreadExecutor exec, int maxThreads)
    {
        this._exec = exec;
    }

    /// <summary>
    /// Closes thread pool
    /// </summary>
    public void Teardown()
    {
        this._exec = null;
    }

    /// <summary>
    /// Queue some work
    /// </summary>
    public void QueueWork(Action<object> threadFunc, object state = null)
    {
        this._exec.ExecuteJob(new AlvitiaThreadPoolJob { threadFunc = threadFunc, state = state});
    }
}
