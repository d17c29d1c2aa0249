/*
 * Queue-backed object pool. GetObject hands out returned instances in FIFO order, or calls the
 * supplied factory when none are queued. PutObject does no reset or duplicate check, so callers
 * prepare objects before returning them.
 */
using System;
using System.Collections.Generic;

public class GenericPool<T>
{
	private Queue<T> _objects;
	private Func<T> _objectGenerator;

	public GenericPool( Func<T> objectGenerator )
	{
		if( objectGenerator == null )
			throw new ArgumentNullException("objectGenerator");

		_objects = new Queue<T>();
		_objectGenerator = objectGenerator;
	}

	public int Count { get { return _objects.Count; } }

	public void Drain() { _objects.Clear(); }

	public T GetObject()
	{
		T retVal;
		if( _objects.Count > 0 )
		{
			retVal = _objects.Dequeue();
			DebugUtils.Assert(retVal != null, "GenericPool dequeued a null object!");
		}
		else
		{
			retVal = _objectGenerator();
			DebugUtils.Assert(retVal != null, "GenericPool generated a null object!");
		}
		return retVal;
	}

	public void PutObject(T item) 
	{
		_objects.Enqueue(item);
	}
}
