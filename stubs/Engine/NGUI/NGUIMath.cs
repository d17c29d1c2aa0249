// Stand-in for the NGUI plug-in: NGUIMath, the bounds of the widgets under a transform.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>The box around every active widget under the transform, in the transform's own space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 corner in w.localCorners)
			{
				Vector3 p = ToAncestorSpace(w.transform, corner, trans);
				if (!any)
				{
					b = new Bounds(p, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	/// <summary>A point given in the space of t, expressed in the space of its ancestor (walking up the parents).</summary>
	internal static Vector3 ToAncestorSpace(Transform t, Vector3 p, Transform ancestor)
	{
		for (Transform cur = t; cur != null && cur != ancestor; cur = cur.parent)
			p = cur.localPosition + cur.localRotation * Vector3.Scale(cur.localScale, p);
		return p;
	}
}
