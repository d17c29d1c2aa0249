/*
 * A doubly linked circular list: Add appends at the tail and keeps the tail's Next pointing to the
 * head and the head's Previous pointing to the tail. Find walks the ring once with the comparer,
 * and Contains, Remove and the indexer build on that ring walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public sealed class CircularList<T> : IEnumerable, ICollection<T>, IEnumerable<T>
{
    // Admin

    private Node<T> _head;
    private Node<T> _tail;

    private int _count;
    /// <summary>
    /// The comparer Find uses, and through it Contains and Remove.
    /// </summary>
    private IEqualityComparer<T> _comparer;

    public CircularList()
        : this(EqualityComparer<T>.Default)
    {
    }

    public CircularList(IEqualityComparer<T> comparer)
    {
        _comparer = comparer;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int Count
    {
        get { return _count; }
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

    public void Add(T item)
    {
        Node<T> node = new Node<T>(item);
        node.Previous = _tail;
        // On an empty list _head is still null, so the first node links forward to itself.
        node.Next = _head ?? node;

        if (_head == null)
        {
            _head = node;
        }

        if (_tail != null)
        {
            _tail.Next = node;
        }

        // On the first Add, the node is its own Next and Previous; Previous because _head was set
        // to it just above.
        _head.Previous = node;

        _tail = node;

        _count++;
    }

    public void Clear()
    {
        _head = null;
        _tail = null;
        _count = 0;
    }

    public bool Contains(T item)
    {
        return (Find(item) != null);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException instead of returning false when nothing matches, and
    /// removes only the first match found from _head.
    /// </summary>
    public bool Remove(T item)
    {
        Node<T> node = Find(item);
        if (node == null)
        {
            throw new ArgumentOutOfRangeException();
        }

        // With a single node, both neighbours are the node itself, so these links change nothing;
        // the _count check below then clears _head and _tail.
        node.Previous.Next = node.Next;
        node.Next.Previous = node.Previous;

        if (node == _head)
        {
            _head = node.Next;
        }

        if (node == _tail)
        {
            _tail = node.Previous;
        }

        _count--;

        if (_count == 0)
        {
            _head = null;
            _tail = null;
        }

        return true;
    }

    public Node<T> this[int index]
    {
        get
        {
            // The index is checked against _count, and then Next is followed from _head that many
            // times; index 2 in [a, b, c] returns c's node.
            if (index < 0 || index >= _count)
            {
                throw new ArgumentOutOfRangeException();
            }

            Node<T> node = _head;
            for (int i = 0; i < index; i++)
            {
                node = node.Next;
            }

            return node;
        }
        set
        {
            if (index < 0 || index >= _count)
            {
                throw new ArgumentOutOfRangeException();
            }

            // The setter checks the index and then always throws.
            throw new NotSupportedException();
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        Node<T> node = _head;
        // The loop stops after _count steps because the ring has no null end.
        for (int i = 0; i < _count; i++)
        {
            yield return node.Value;
            node = node.Next;
        }
    }

    public Node<T> Find(T item)
    {
        Node<T> node = _head;
        if (node == null)
        {
            return null;
        }

        // A do-while is used so that _head is tested before the stop condition, which ends the
        // walk on returning to _head.
        do
        {
            if (_comparer.Equals(node.Value, item))
            {
                return node;
            }

            node = node.Next;
        }
        while (node != _head);

        return null;
    }

    public sealed class Node<U>
    {
        // Admin

        internal Node(U value)
        {
            Value = value;
        }

        public Node<U> Next { get; internal set; }

        public Node<U> Previous { get; internal set; }

        public U Value { get; private set; }
    }
}
