// Stand-in for the NGUI plug-in: UIGrid, which places its active children in fixed-size cells, in order, on Reposition.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public delegate void OnReposition();

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	/// <summary>Which point of the laid-out block sits on the grid's origin.</summary>
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	/// <summary>Cells per row (horizontal) or per column (vertical); 0 = one line.</summary>
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public Comparison<Transform> onCustomSort;
	public OnReposition onReposition;
	/// <summary>Set to have the grid reposition on its next frame.</summary>
	public bool repositionNow;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow) Reposition();
	}

	/// <summary>The children to lay out (active ones when hideInactive), sorted by the sorting rule.</summary>
	public List<Transform> GetChildList()
	{
		return ChildList(transform, hideInactive, sorting, onCustomSort);
	}

	/// <summary>A container's children to lay out, sorted by the rule (UITable's rules are the same).</summary>
	internal static List<Transform> ChildList(Transform t, bool hideInactive, Sorting sorting, Comparison<Transform> onCustomSort)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}
		switch (sorting)
		{
			case Sorting.Alphabetic: Sort(list, (a, b) => string.CompareOrdinal(a.name, b.name)); break;
			case Sorting.Horizontal: Sort(list, (a, b) => a.localPosition.x.CompareTo(b.localPosition.x)); break;
			case Sorting.Vertical: Sort(list, (a, b) => b.localPosition.y.CompareTo(a.localPosition.y)); break;
			case Sorting.Custom: if (onCustomSort != null) Sort(list, onCustomSort); break;
		}
		return list;
	}

	/// <summary>A stable sort: children that compare equal keep their hierarchy order.</summary>
	static void Sort(List<Transform> list, Comparison<Transform> cmp)
	{
		List<Transform> copy = new List<Transform>(list);
		list.Sort((a, b) =>
		{
			int r = cmp(a, b);
			return r != 0 ? r : copy.IndexOf(a).CompareTo(copy.IndexOf(b));
		});
	}

	public Transform GetChild(int index)
	{
		List<Transform> list = GetChildList();
		return index < list.Count ? list[index] : null;
	}

	/// <summary>Makes the transform a child of the grid and lays the grid out again.</summary>
	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		Reposition();
	}

	/// <summary>Takes the transform out of the grid (it leaves the grid's hierarchy) and lays the rest out again.</summary>
	public bool RemoveChild(Transform t)
	{
		if (t == null || t.parent != transform) return false;
		t.parent = null;
		Reposition();
		return true;
	}

	/// <summary>Places the children in order, cell by cell, line by line, then shifts the block to the pivot.</summary>
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0, y = 0, maxX = 0, maxY = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			pos.x = x * cellWidth;
			pos.y = -y * cellHeight;
			t.localPosition = pos;
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (arrangement == Arrangement.Horizontal)
			{
				if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
			}
			else
			{
				if (++y >= maxPerLine && maxPerLine > 0) { y = 0; ++x; }
			}
		}

		if (pivot != UIWidget.Pivot.TopLeft && list.Count > 0)
		{
			Vector2 po = UIWidget.GetPivotOffset(pivot);
			float dx = -po.x * maxX * cellWidth;
			float dy = (1f - po.y) * maxY * cellHeight;
			foreach (Transform t in list)
			{
				Vector3 pos = t.localPosition;
				pos.x += dx;
				pos.y += dy;
				t.localPosition = pos;
			}
		}
		if (onReposition != null) onReposition();
	}
}
