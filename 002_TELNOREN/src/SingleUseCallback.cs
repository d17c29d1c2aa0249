/*
 * Wraps an Action of zero, one or two arguments so it runs at most once. Invoke copies the stored
 * delegate, clears the field, then calls the copy, so later calls do nothing and IsUsed becomes
 * true. Because the field is cleared before the call, an Invoke made from inside the callback is
 * also ignored. The static Invoke overloads also do nothing when the wrapper itself is null.
 */
using System;

public class SingleUseCallback
{
	private Action _callback;

	/// <summary>
	/// A null callback makes the wrapper count as used from the start.
	/// </summary>
	public SingleUseCallback(Action callback)
	{
		_callback = callback;
	}

	public bool IsUsed
	{
		get { return _callback == null; }
	}

	public void Invoke()
	{
		if (_callback != null)
		{
			Action callback = _callback;
			_callback = null;

			callback();
		}
	}

	public static void Invoke(SingleUseCallback callback)
	{
		if (callback != null)
			callback.Invoke();
	}
}

public class SingleUseCallback<T1>
{
	private Action<T1> _callback;

	public SingleUseCallback(Action<T1> callback)
	{
		_callback = callback;
	}

	public bool IsUsed
	{
		get { return _callback == null; }
	}

	public void Invoke(T1 p1)
	{
		if (_callback != null)
		{
			Action<T1> callback = _callback;
			_callback = null;

			callback(p1);
		}
	}

	public static void Invoke(SingleUseCallback<T1> callback, T1 p1)
	{
		if (callback != null)
			callback.Invoke(p1);
	}
}

public class SingleUseCallback<T1, T2>
{
	private Action<T1, T2> _callback;

	public SingleUseCallback(Action<T1, T2> callback)
	{
		_callback = callback;
	}

	public bool IsUsed
	{
		get { return _callback == null; }
	}

	public void Invoke(T1 p1, T2 p2)
	{
		if (_callback != null)
		{
			Action<T1, T2> callback = _callback;
			_callback = null;

			callback(p1, p2);
		}
	}

	public static void Invoke(SingleUseCallback<T1, T2> callback, T1 p1, T2 p2)
	{
		if (callback != null)
			callback.Invoke(p1, p2);
	}
}
