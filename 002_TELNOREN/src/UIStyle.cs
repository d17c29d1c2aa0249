/*
 * Copies styling from a prefab's UIStyle onto this object's GameObject. UpdateStyle runs only when
 * Style is non-empty and the prefab carries a UIStyle, and CheckAndApplyStyle requires the
 * prefab's concrete type to match this one. Subclasses override ApplyStyle and call UpdateChild,
 * which finds or builds same-named children, styles them in turn and records built ones in the
 * shared list.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UIStyle : MonoBehaviour {
	public bool IsTemplate;
	public bool CopyChild;

	[HideInInspector]
	public string Style = string.Empty;

	public string GetDirectory() {
		return GetType().Name;
	}

	public void UpdateStyle(GameObject styleGobPrefab) {
		var style = styleGobPrefab.GetComponent<UIStyle>();
		if (!string.IsNullOrEmpty(Style) && style != null) {
			CheckAndApplyStyle(style);
		}
	}

	private void CheckAndApplyStyle(UIStyle stylePrefab) {
		if (GetType() == stylePrefab.GetType()) {
			var createdChildList = new List<StyleChild>();
			// The fresh list collects every child created during this one styling pass.
			stylePrefab.ApplyStyle(gameObject, ref createdChildList);
		} else {
			Debug.LogWarning("Style on '" + name + "' does not exists: " + Style);
		}
	}

	public static Transform CreateCopyChild(GameObject styler, GameObject childCopied, ref List<StyleChild> createdChildList) {
		var go = new GameObject();
		var child = go.transform;
		child.name = childCopied.name;

		// Parenting comes before the local values so they are relative to the styler.
		child.transform.SetParent(styler.transform);
		child.transform.localPosition = childCopied.transform.localPosition;
		child.transform.localRotation = childCopied.transform.localRotation;
		child.transform.localScale = childCopied.transform.localScale;

		createdChildList.Add(new StyleChild(go, childCopied));

		return child;
	}

	public virtual void ApplyStyle(GameObject styler, ref List<StyleChild> createdChildList) {

	}

	/// <summary>
	/// Returns false, and changes nothing, unless the source child has both a T and a UIStyle.
	/// </summary>
	public bool UpdateChild<T>(GameObject styler, GameObject childSource, ref List<StyleChild> createdChildList) where T : MonoBehaviour {
		var styles = childSource.GetComponent<UIStyle>();
		if (childSource.GetComponent<T>() == null || styles == null) {
			return false;
		}

		// Children are matched by name, so an existing child with that name is restyled rather
		// than duplicated.
		var c = styler.transform.FindChild(childSource.name);
		bool newlyCreated = false;
		if (c == null) {
			c = CreateCopyChild(styler, childSource, ref createdChildList);
			c.gameObject.AddComponent<T>();
			newlyCreated = true;
		}

		styles.ApplyStyle(c.gameObject, ref createdChildList);

		if (newlyCreated) {
			// Runs after ApplyStyle, so overrides see the child already styled.
			NewlyCreatedChildUpdate(childSource, c);
		}

		return true;
	}

	protected virtual void NewlyCreatedChildUpdate(GameObject childSource, Transform childTarget) {
	}

	/// <summary>
	/// Keeps info of the source of this newly created child
	/// </summary>
	public class StyleChild {
		public GameObject TargetChild;
		public GameObject SourceChild;

		public StyleChild(GameObject childTarget, GameObject childSource) {
			TargetChild = childTarget;
			SourceChild = childSource;
		}
	}
}
