/*
 * Thread pool job: a callback that takes an object, plus the state object to pass to it.
 */
using System;

public struct AlvitiaThreadPoolJob
{
	public Action<object> threadFunc;

	public object state;
}
