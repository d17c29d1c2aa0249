using UnityEngine;

/// <summary>
/// The inbox screen: mail, news and forums in tabs. Show opens it on a tab, optionally on one
/// message; the tabs' scroll and selection state is kept while the game runs, so the inbox
/// reopens where the player left it.
/// </summary>
public class InboxUIHub : UIElement
{
	public static readonly string UIKey = "inbox";

	/// <summary>What the screen opens on.</summary>
	public class Params
	{
		public InboxTab tab = InboxTab.Mail;
		public string messageId;
	}

	#region Fields

	[SerializeField] private InboxTabGroup tabGroup;

	/// <summary>The tabs' state, kept between visits.</summary>
	private static Json.Value _state;

	private InboxTab _currentTab;

	#endregion

	public InboxTab CurrentTab { get { return _currentTab; } }

	/// <summary>Opens the inbox on a tab (and message), going back to it if it is already open; otherwise it opens over the screens below, which the back button returns to.</summary>
	public static void Show(InboxTab tab = InboxTab.Mail, string messageId = null)
	{
		Params param = new Params { tab = tab, messageId = messageId };
		RalveRen.Instance.GetUIManager().GoBackToUIWithNewDataOrCreate(UIKey, param, UIGroupStack.ShowFlag.None, (int)UILayerEnums.DefaultScreenLayer, true, UITransitionManager.FadeOutInViaBlack);
	}

	protected override void OnEnter(int direction, object param)
	{
		Params p = param as Params ?? new Params();
		if (_state == null)
		{
			_state = new Json.Builder();
		}
		_currentTab = p.tab;
		if (tabGroup != null)
		{
			tabGroup.Setup(RalveRen.Instance, _state, p.tab, p.messageId, tab => _currentTab = tab);
		}
	}

	protected override void OnExit(int direction)
	{
		if (tabGroup != null)
		{
			tabGroup.Teardown();
		}
	}

	public override void OnBack()
	{
		RalveRen.Instance.GetUIManager().GoBackBy(1, UITransitionManager.FadeOutInViaBlack);
	}
}
