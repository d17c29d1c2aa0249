// Stand-in for the NGUI plug-in: UIRoot, the top of the UI hierarchy, which scales screen pixels to UI units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	/// <summary>UI units per screen pixel for the root above the object (1 without a root).</summary>
	public static float GetPixelSizeAdjustment(GameObject go)
	{
		UIRoot root = go != null ? go.GetComponentInParent<UIRoot>() : null;
		return root != null ? root.GetPixelSizeAdjustment(Screen.height) : 1f;
	}

	/// <summary>The stand-in's root is pixel-perfect: one UI unit is one pixel at any screen height.</summary>
	public float GetPixelSizeAdjustment(int height)
	{
		return 1f;
	}
}
