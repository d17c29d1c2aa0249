using UnityEngine;

/// <summary>
/// UILabelURLHandler - let's us attach this to a UILabel to have the URL take us somewhere
/// when the UILabel is clicked.
/// </summary>
public class UILabelURLHandler : MonoBehaviour 
{
	/// <summary>
	/// When a UILabel is clicked, call the URLHandler for the UILabel, if there is one.
	/// </summary>
	public void OnClick()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null)
		{
			// Uses the last touch position, so only a link under the tap is followed. A tap on
			// plain text yields no URL and does nothing.
			string url = label.GetUrlAtPosition(UICamera.lastWorldPosition);
			
			RalveRen app = RalveRen.Instance;
			if (app != null)
			{
				if (!string.IsNullOrEmpty(url))
				{
					app.GetURLHandler().HandleURL(url);
				}
			}
		}	
	}
}
