using UnityEngine;

/// <summary>
/// Add this to a UILabel (NGUI) to manage localization
/// </summary>
[RequireComponent(typeof(UILabel))]
public class LocalizedText : MonoBehaviour
{
	public bool colorText = false;

	/// <summary>
	/// Replaces the label's text, used as a key, with its localized form once at start. Nothing
	/// happens when no app instance exists, so the raw key stays.
	/// </summary>
	private void Start()
	{
		var app = RalveRen.Instance;
		if (app != null)
		{
			var label = GetComponent<UILabel>();
			var text = label.text;
			if (colorText)
			{
				label.text = Helpers.GetLocalizationColor(text, app.GetLocalizationManager());
			}
			else
			{
				label.text = app.GetLocalizationManager().T(text);
			}
		}
	}
}
