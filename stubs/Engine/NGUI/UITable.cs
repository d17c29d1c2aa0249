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
		return UIGrid.ChildList(transform, hideInactive, (UIGrid.Sorting)sorting, onCustomSort);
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
