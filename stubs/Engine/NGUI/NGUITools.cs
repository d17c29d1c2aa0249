// Stand-in for the NGUI plug-in: NGUITools, helpers for UI objects (activation, layers, depth, missing components, screen size).
using UnityEngine;

public static class NGUITools
{
	/// <summary>The screen size in pixels.</summary>
	public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

	/// <summary>The component of type T on the object, added first if it has none.</summary>
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	/// <summary>
	/// The component of type T the object already has, or null. The stand-in looks with this so that its own
	/// looking never adds a component to a blank placeholder object (as the engine's GetComponent does there).
	/// </summary>
	internal static T Peek<T>(GameObject go) where T : class
	{
		if (go == null) return null;
		T[] found = go.GetComponents<T>();
		return found.Length > 0 ? found[0] : null;
	}

	/// <summary>Widgets find their panel again after a move in the hierarchy; the stand-in keeps no such link.</summary>
	public static void MarkParentAsChanged(GameObject go) { }

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		if (go == null) return;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
	}

	/// <summary>Puts the object and everything under it on the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		if (go == null) return;
		go.layer = layer;
		SetChildLayer(go.transform, layer);
	}

	/// <summary>Puts everything under the transform (not the transform itself) on the layer.</summary>
	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	/// <summary>Adds the amount to the depth of every widget and panel under the object; 0 when there was none.</summary>
	public static int AdjustDepth(GameObject go, int adjustment)
	{
		if (go == null) return 0;
		int result = 0;
		foreach (UIPanel p in go.GetComponentsInChildren<UIPanel>(true))
		{
			p.depth += adjustment;
			result = 1;
		}
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
		{
			w.depth += adjustment;
			if (result == 0) result = 2;
		}
		return result;
	}

	/// <summary>Destroys the object; a GameObject leaves its parent at once so layouts stop counting it.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}
}
