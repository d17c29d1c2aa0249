using UnityEngine;

/// <summary>
/// One tab of the inbox: its button (with a selected look) and the content it shows while
/// selected. A tap on the button asks the tab group to select it.
/// </summary>
public class InboxTabHub : MonoBehaviour
{
	#region Fields

	[SerializeField] private InboxTab type = InboxTab.Mail;
	[SerializeField] private InboxTabContentHub content;
	[SerializeField] private GameObject selectedLook;
	[SerializeField] private GameObject unselectedLook;

	#endregion

	public InboxTab Type { get { return type; } }

	public bool Selected { get; private set; }

	/// <summary>Sets up the tab's content with its kept state; the tab starts unselected.</summary>
	public void Setup(RalveRen app, Json.Value state)
	{
		Selected = false;
		ShowLook(false);
		if (content != null)
		{
			content.Intialize();
			content.Setup(app, state);
		}
	}

	public void Teardown()
	{
		if (content != null)
		{
			content.Teardown();
		}
	}

	/// <summary>Selects or deselects the tab: its look and whether its content shows.</summary>
	public void SetState(bool selected)
	{
		Selected = selected;
		ShowLook(selected);
		if (content != null)
		{
			content.SetActive(selected);
		}
	}

	/// <summary>The tab's button was tapped.</summary>
	public void OnClick()
	{
		InboxTabGroup group = GetComponentInParent<InboxTabGroup>();
		if (group != null)
		{
			group.OnClickTab(this);
		}
	}

	private void ShowLook(bool selected)
	{
		if (selectedLook != null)
		{
			selectedLook.SetActive(selected);
		}
		if (unselectedLook != null)
		{
			unselectedLook.SetActive(!selected);
		}
	}
}
