using System.Globalization;
using UnityEngine;

/// <summary>
/// Small helpers the screens use to build rows of UI from prefabs and to fill labels and sprites
/// by child name.
/// </summary>
public static class FrameworkUIHelpers
{
	#region Instantiation

	/// <summary>
	/// Makes an instance of prefab (a GameObject or a component of one) under parent, at the
	/// parent's origin with unit scale. With offsetDepth the instance's widgets and panels are
	/// raised above the parent's widget depth so they draw over it.
	/// </summary>
	public static GameObject InstantiateUIPrefabObject(Object prefab, Transform parent, bool offsetDepth = true)
	{
		GameObject source = AsGameObject(prefab);
		if (source == null)
		{
			Debug.LogError("InstantiateUIPrefab: no prefab to instantiate");
			return null;
		}

		GameObject go = Object.Instantiate(source);
		go.name = source.name;
		if (parent != null)
		{
			go.transform.SetParent(parent);
			go.layer = parent.gameObject.layer;
		}
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.SetActive(true);

		if (offsetDepth && parent != null)
		{
			int parentDepth = GetWidgetDepth(parent);
			OffsetWidgetDepths(go, parentDepth + 1);
		}
		return go;
	}

	public static T InstantiateUIPrefab<T>(Object prefab, Component parent, bool offsetDepth = true) where T : Component
	{
		GameObject go = InstantiateUIPrefabObject(prefab, parent == null ? null : parent.transform, offsetDepth);
		return go == null ? null : NGUITools.AddMissingComponent<T>(go);
	}

	public static T InstantiateUIPrefab<T>(Object prefab, GameObject parent = null, bool offsetDepth = true) where T : Component
	{
		return InstantiateUIPrefab<T>(prefab, parent == null ? null : parent.transform, offsetDepth);
	}

	private static GameObject AsGameObject(Object prefab)
	{
		GameObject go = prefab as GameObject;
		if (go == null && prefab is Component)
		{
			go = ((Component)prefab).gameObject;
		}
		return go;
	}

	/// <summary>Adds baseDepth to every widget and panel depth under go.</summary>
	private static void OffsetWidgetDepths(GameObject go, int baseDepth)
	{
		if (baseDepth == 0)
		{
			return;
		}
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0; i < widgets.Length; i++)
		{
			widgets[i].depth += baseDepth;
		}
	}

	#endregion

	#region Depth

	/// <summary>
	/// The depth of the nearest widget on t or above it, or 0 when there is none.
	/// </summary>
	public static int GetWidgetDepth(Transform t)
	{
		for (Transform current = t; current != null; current = current.parent)
		{
			UIWidget[] widgets = current.GetComponents<UIWidget>();
			if (widgets.Length > 0)
			{
				return widgets[0].depth;
			}
		}
		return 0;
	}

	#endregion

	#region Text and sprites

	/// <summary>An amount written with the digit grouping of the current language (1234567 as "1,234,567").</summary>
	public static string LocalizePrice(LocalizationManager localizationManager, long amount)
	{
		CultureInfo culture = LocalizationManager.currentCulture ?? CultureInfo.CurrentCulture;
		return amount.ToString(Files.StandardNumberFormat, culture);
	}

	/// <summary>Sets the text of the label on the child of root named childName (any depth).</summary>
	public static bool SetText(GameObject root, string childName, string text)
	{
		UILabel label = FindChildComponent<UILabel>(root, childName);
		if (label == null)
		{
			return false;
		}
		label.text = text;
		return true;
	}

	/// <summary>Sets the sprite name of the sprite on the child of root named childName (any depth).</summary>
	public static bool SetSprite(GameObject root, string childName, string spriteName)
	{
		UISprite sprite = FindChildComponent<UISprite>(root, childName);
		if (sprite == null)
		{
			return false;
		}
		sprite.spriteName = spriteName;
		return true;
	}

	private static T FindChildComponent<T>(GameObject root, string childName) where T : Component
	{
		if (root == null)
		{
			return null;
		}
		T[] all = root.GetComponentsInChildren<T>(true);
		for (int i = 0; i < all.Length; i++)
		{
			if (all[i].gameObject.name == childName)
			{
				return all[i];
			}
		}
		return null;
	}

	#endregion
}
