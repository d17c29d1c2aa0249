// Stand-in for the NGUI plug-in: UITable, which places its active children in columns sized by their widgets, in order, on Reposition.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public delegate void OnReposition();

	/// <summary>Children per row; 0 = one column.</summary>
	public int columns;
	public Sorting sorting = Sorting.None;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public Comparison<Transform> onCustomSort;
	public OnReposition onReposition;
	/// <summary>Set to have the table reposition on its next frame.</summary>
	public bool repositionNow;

	protected virtual void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow) Reposition();
	}

	public List<Transform> GetChildList()
	{
		Transform t = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}
		Comparison<Transform> cmp = null;
		switch (sorting)
		{
			case Sorting.Alphabetic: cmp = (a, b) => string.CompareOrdinal(a.name, b.name); break;
			case Sorting.Horizontal: cmp = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x); break;
			case Sorting.Vertical: cmp = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y); break;
			case Sorting.Custom: cmp = onCustomSort; break;
		}
		if (cmp != null)
		{
			List<Transform> order = new List<Transform>(list);
			list.Sort((a, b) =>
			{
				int r = cmp(a, b);
				return r != 0 ? r : order.IndexOf(a).CompareTo(order.IndexOf(b));
			});
		}
		return list;
	}

	/// <summary>
	/// Places the children left to right, top to bottom: each column as wide as its widest child, each row as tall as
	/// its tallest, with the padding around every cell.
	/// </summary>
	public void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int cols = columns > 0 ? columns : 1;
		int rows = (list.Count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[list.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Math.Max(rows, 1)];
		for (int i = 0; i < list.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
			Vector3 scale = list[i].localScale;
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x * scale.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y * scale.y);
		}

		float y = 0f;
		for (int row = 0; row < rows; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols && row * cols + col < list.Count; ++col)
			{
				int i = row * cols + col;
				Transform t = list[i];
				Vector3 scale = t.localScale;
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - bounds[i].min.x * scale.x;
				pos.y = -y - padding.y - bounds[i].max.y * scale.y;
				t.localPosition = pos;
				x += colWidth[col] + padding.x * 2f;
			}
			y += rowHeight[row] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}
