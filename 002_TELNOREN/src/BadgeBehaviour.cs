using UnityEngine;
using Json;

/// <summary>
/// Behavior for a UI representation of a badge.  Wrapper around status updates from the BadgeManager.
/// </summary>
public class BadgeBehaviour : MonoBehaviour {
	
	////////////////////////////////////////////////////////////////////////////////
	// Required Variables

	[SerializeField]
	private string nodeName;
	[SerializeField]
	private GameObject root;
	[SerializeField]
	private UILabel label;

	////////////////////////////////////////////////////////////////////////////////
	// Callbacks

	public System.Action<bool> onEnabledStateChanged;

	public System.Action<string> onValueChanged;
	
	////////////////////////////////////////////////////////////////////////////////
	// Public Interface
	public string NodeName { 
		get { return nodeName; }
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is enabled.
	/// </summary>
	/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
	public bool IsEnabled { 
		// Reports the root object's active state, which SetEnabled toggles.
		get { return root.activeSelf; }
	}
	
	/// <summary>
	/// Sets up the badge and querries the value.
	/// </summary>
	public void Setup(IBadgeContext context) {
		
		// Cleared before activation so an old value is not shown until the manager supplies one.
		label.text = string.Empty;
		
		// activate badge
		if(RalveRen.Instance != null)
			RalveRen.Instance.GetBadgeManager().ActivateBadge(this, context);
	}
	
	/// <summary>
	/// Teardown badge.
	/// </summary>
	public void Teardown() {
		
		// dectivate badge
		if(RalveRen.Instance != null)
			RalveRen.Instance.GetBadgeManager().DeactivateBadge(this);
		
		// clear callbacks
		onEnabledStateChanged = null;
		// Callbacks are dropped so a torn-down badge notifies no one.
		onValueChanged = null;
	}
	
	/// <summary>
	/// Refreshs the badge and requeries values.
	/// </summary>
	public void Refresh(IBadgeContext context) {
		if(RalveRen.Instance != null)
			RalveRen.Instance.GetBadgeManager().RefreshBadge(this, context);
	}
	
	/// <summary>
	/// Sets the enabled.
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	public void SetEnabled(bool enabled) {
		root.SetActive(enabled);
		
		if(onEnabledStateChanged != null)
			onEnabledStateChanged(enabled);
	}
	
	/// <summary>
	/// Sets the value.
	/// </summary>
	/// <param name="valueString">Value.</param>
	public void SetValue(string valueString) {
		label.text = valueString;
		
		if(onValueChanged != null)
			onValueChanged(valueString);
	}
	
	////////////////////////////////////////////////////////////////////////////////

	void OnDestroy() {
        // Ensures the manager drops this badge when the object is destroyed.
        Teardown();
    }
}
