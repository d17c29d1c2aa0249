/*
 * Orders UI element controllers so the topmost one can be found. The base class marks itself dirty
 * when an element is added or removed, and re-sorts lazily, only when the next lookup by priority
 * offset arrives. The factory picks the ordering strategy. Both concrete strategies read offsets
 * from the end of their list, so offset 0 is the last entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UISystem
{
public abstract class TargetPrioritizer
{
	protected bool Dirty { get; private set; }

	public UIElementsManager.ElementController GetElementByPriorityOffset(int offset)
	{
		// Sorting waits until a query needs the order, so several adds or removes in a row cost
		// one sort.
		if (Dirty)
		{
			Reprioritize();
			Dirty = false;
		}

		return GetElementByPriorityOffsetInternal(offset);
	}

	public void Add(UIElementsManager.ElementController element)
	{
		if (AddInternal(element))
		{
			Dirty = true;
		}
	}

	public void Remove(UIElementsManager.ElementController element)
	{
		if (RemoveInternal(element))
		{
			Dirty = true;
		}
	}

	protected abstract bool AddInternal(UIElementsManager.ElementController element);
	protected abstract bool RemoveInternal(UIElementsManager.ElementController element);
	protected abstract void Reprioritize();
	protected abstract UIElementsManager.ElementController GetElementByPriorityOffsetInternal(int offset);
}

public static class TargetPrioritizerFactory
{
	public static TargetPrioritizer Create(TargetPrioritizerType type)
	{
		switch (type)
		{
			case TargetPrioritizerType.Naive:
			{
				return new NaiveTargetPrioritizer();
			}

			// Any value other than Naive, unlisted ones included, falls through to the depth-based
			// prioritizer.
			case TargetPrioritizerType.Depth:
			default:
			{
				return new DepthTargetPrioritizer();
			}
		}
	}
}

public class DepthTargetPrioritizer : TargetPrioritizer
{
	private List<UIElementsManager.ElementController> _elements = new List<UIElementsManager.ElementController>();

	protected override bool AddInternal(UIElementsManager.ElementController element)
	{
		// List.Add accepts duplicates, so the same controller can appear twice, and Remove drops
		// only the first copy.
		_elements.Add(element);
		return true;
	}

	protected override bool RemoveInternal(UIElementsManager.ElementController element)
	{
		return _elements.Remove(element);
	}

	protected override void Reprioritize()
	{
		// This should be approximately sorted in array, so an insertion sort will work much better than a generic quick sort most of the time.
		_elements.StableInsertionSort((UIElementsManager.ElementController a, UIElementsManager.ElementController b) => { return b.ShadowElement.Depth.CompareTo(a.ShadowElement.Depth); });
	}

	protected override UIElementsManager.ElementController GetElementByPriorityOffsetInternal(int offset)
	{
		// Offset counts back from the end: with 3 elements, offset 0 reads index 2 and offset 2
		// reads index 0, while offset 3 or -1 returns null.
		if (_elements != null && offset >= 0 && offset < _elements.Count)
		{
			return _elements[_elements.Count - offset - 1];
		}

		return null;
	}
}

public class NaiveTargetPrioritizer : TargetPrioritizer
{
	private List<UIElementsManager.ElementController> _elements = new List<UIElementsManager.ElementController>();

	protected override bool AddInternal(UIElementsManager.ElementController element)
	{
		_elements.Add(element);
		return true;
	}

	protected override bool RemoveInternal(UIElementsManager.ElementController element)
	{
		return _elements.Remove(element);
	}

	/// <summary>
	/// Elements stay in insertion order, so offset 0 is the most recently added controller.
	/// </summary>
	protected override void Reprioritize()
	{
		// do nothing because we are naive
	}

	protected override UIElementsManager.ElementController GetElementByPriorityOffsetInternal(int offset)
	{
		if (_elements != null && offset >= 0 && offset < _elements.Count)
		{
			return _elements[_elements.Count - offset - 1];
		}

		return null;
	}
}
}
