using System.Collections.Generic;

/// <summary>
/// Implements a min-priority queue data structure.
/// We can remove the smallest element, and enqueue new elements in the queue. 
/// Uses a min-heap to achieve logarithmic running time on both operations. 
/// </summary>
public class PriorityQueue<T> where T : System.IComparable<T>
{
    /// <summary>
    /// Heap stored in array form: children of i are at 2i+1 and 2i+2, and the smallest element is
    /// at index 0.
    /// </summary>
    List<T> data;
    public PriorityQueue()
    {
        data = new List<T>();
    }

    /// <summary>
    /// Enqueues the specified item with given logarithmic complexity.
    /// </summary>
    public void Enqueue(T item)
    {
        data.Add(item);
        int childIndex = data.Count - 1;
        // Sifts the new item up while it is smaller than its parent; equal items stop, so
        // insertion among ties costs nothing.
        for (int parentIndex = (childIndex - 1)/2;
                childIndex > 0;
                childIndex = parentIndex, parentIndex = (parentIndex - 1)/2)
        {
            if (data[childIndex].CompareTo(data[parentIndex]) >= 0)
                break;
            T tmp = data[childIndex];
            data[childIndex] = data[parentIndex];
            data[parentIndex] = tmp;
        }
    }

    /// <summary>
    /// Dequeues the smallest element in queue with logarithmic complexity.
    /// </summary>
    public T Dequeue()
    {
        // Throws on an empty queue; the last element moves to the root and then sifts down.
        int endIndex = data.Count-1;
        T removedValue = data[0];
        data[0] = data[endIndex];
        data.RemoveAt(endIndex);

        // endIndex now names the last valid index after the removal.
        endIndex--;
        int parentIndex = 0;
        while (true)
        {
            int l = 2*parentIndex + 1;
            if (l > endIndex) break;
            int r = l + 1;
            int childIndex = l;
            if (r <= endIndex)
            {
                if (data[r].CompareTo(data[l]) < 0)
                    childIndex = r;
            }
            // Swaps with the smaller child until the parent is no larger than both children.
            if (data[parentIndex].CompareTo(data[childIndex]) <= 0) break;
            T tmp = data[parentIndex];
            data[parentIndex] = data[childIndex];
            data[childIndex] = tmp;
            parentIndex = childIndex;
        }
        return removedValue;
    }

    /// <summary>
    /// Sifts down only from the root, so it restores order only when the root alone is out of
    /// place.
    /// </summary>
    public void Sort()
    {
        int endIndex = data.Count - 1;
        int parentIndex = 0;
        while (true)
        {
            int l = 2 * parentIndex + 1;
            if (l > endIndex) break;
            int r = l + 1;
            int childIndex = l;
            if (r <= endIndex)
            {
                if (data[r].CompareTo(data[l]) < 0)
                    childIndex = r;
            }
            if (data[parentIndex].CompareTo(data[childIndex]) <= 0) break;
            T tmp = data[parentIndex];
            data[parentIndex] = data[childIndex];
            data[childIndex] = tmp;
            parentIndex = childIndex;
        }
    }

    /// <summary>
    /// Returns the minimum without removing it; throws when empty.
    /// </summary>
    public T Peek()
    {
        return data[0];
    }

    public int Count()
    {
        return (data.Count);
    }

    public override string ToString()
    {
        string msg = string.Empty;
        for (int i = 0; i < data.Count; i++)
            msg += data[i].ToString() + " ";
        msg += "count = " + data.Count;
        return msg;
    }

    public bool Empty
    {
        get
        {
            return (data.Count == 0);
        }
    }

    public void Clear()
    {
        data.Clear();
    }

    /// <summary>
    /// Exposes the internal list; changes made through it can break the heap order.
    /// </summary>
    public List<T> GetList()
    {
        return data;
    }

    /// <summary>
    /// Verify that the queue is consistent. A valid min-heap is sorted such 
    /// that for any value at index i, the values at indices 
    /// 2 * i + 1 and 2 * i + 2 are >= the value at i.  
    /// </summary>
    public bool IsConsistent()
    {
        // Is the queue empty?
        if (data.Count == 0) return true;

        // Iterate through the inner nodes of the tree, 
        // and verify that we are smaller than or equal to both children. 
        int LastIndex = data.Count - 1;
        // Leaf nodes are also visited, but their child checks fail the bounds tests and return
        // nothing.
        for (int i = 0; i < data.Count; i++)
        {
            int LeftChild = 2 * i + 1;
            int RightChild = 2 * i + 2;

            if (LeftChild <= LastIndex)
                if (data[i].CompareTo(data[LeftChild]) > 0) return false;

            if (RightChild <= LastIndex)
                if (data[i].CompareTo(data[RightChild]) > 0) return false;
        }
        return (true);
    }
}
