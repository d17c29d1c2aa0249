/*
 * Shows one alliance's details inside the alliance screen and lets its owner edit them. Setup
 * caches the app services, requests the alliance's info using the AllianceId field of the passed
 * JSON, and subscribes to seven controller events. Teardown detaches those listeners and clears
 * the cached references. Each edit goes out as a controller request, and HandleEvent routes each
 * reply to a callback that updates the view. The info reply chooses the owner or the member
 * layout, and later replies apply the saved description, notice, privacy or emblem. Leaving runs
 * through confirmation popups, and an owner first fetches the member list to decide between
 * disbanding and being told to pass on leadership.
 */
using UnityEngine;
using System.Collections.Generic;
using Json;

public class AllianceInfoHub : BaseAllianceHUB.AllianceViewElement, IEventListener
{
	[SerializeField]
	public UIButton EditEmblemButton;
	[SerializeField]
	public SmartUITexture EmblemTexture;
	
	[SerializeField]
	public UIInput AllianceDescriptionInputText;
	[SerializeField]
	public UIInput AllianceNoticeInputText;
	
	[SerializeField]
	public UIToggle AlliancePrivacy;
	public UILabel AllianceDescriptionCharacterLimit;
	public UILabel AllianceNoticeCharacterLimit;
	public UILabel OwnerUserName;
	public GameObject NoticeForOwners;
	public GameObject DescriptionForOwners;
	public UILabel PrivacyTextForOwner;
	public UIButton GoToMissionButton;
	public UIButton LeaveAllianceButton;
	public UILabel AllianceMembersCount;
	public UILabel AllianceName;
	public UILabel PrivacyTextForMembers;
	public UIScrollView ScrollViewDescription;
	public UIScrollView ScrollViewNotice;

	public static readonly string UpdateAllianceNoticeEventName = "UpdateNoticeName";
	public static readonly string UpdateAllianceDescriptionEventName = "UpdateAllianceDescription";
	public static readonly string UpdateAlliancePrivacyEventName = "UpdateAlliancePrivacy";

	/// <summary>
	/// Starts as white. The owner layout replaces it with the label's own color, and that color is
	/// restored whenever the alliance is public.
	/// </summary>
	private UnityEngine.Color _initialPrivacyTextColor = new UnityEngine.Color(1, 1, 1);

	private RalveRen _app;
	private AllianceConfigManager _configManager;
	private LocalizationManager _loc;
	private AllianceController _controller;
	private EventManager _eventMgr;

	/// <summary>
	/// Set only by OnGetAllianceInfo. Until the info arrives it stays false, so the privacy and
	/// save handlers return early.
	/// </summary>
	private bool _isOwner;
	/// <summary>
	/// Raised only by an owner's leave request. HandleEvent ignores membership replies while it is
	/// false, so replies that arrive at other times open no popups.
	/// </summary>
	private bool _getMembershipInfo;
	private AllianceInfoData _currentAllianceInfo;

	public override void Setup(Value data, RalveRen app)
	{
		_app = app;
		_configManager = _app.GetAllianceConfigManager();
		_loc = _app.GetLocalizationManager();
		_controller = _app.GetAllianceController();
		_eventMgr = _app.GetEventManager();

		// The info comes back through the OnAllianceInfoSuccessAction event, not as a return
		// value.
		_controller.GetAllianceInfo(data["AllianceId"].AsString);

		_eventMgr.AddListener(this, AllianceController.OnAllianceInfoSuccessAction);
		_eventMgr.AddListener(this, AllianceController.OnReturnMembershipInfo);
		_eventMgr.AddListener(this, AllianceController.OnLeaveAlliance);

		_eventMgr.AddListener(this, AllianceController.OnAllianceDescriptionChanged);
		_eventMgr.AddListener(this, AllianceController.OnAllianceNoticeChanged);

		_eventMgr.AddListener(this, AllianceController.OnAlliancePrivacyUpdated);
		_eventMgr.AddListener(this, AllianceController.OnAllianceEmblemUpdated);
	}
	
	public override void Teardown()
	{
		// Teardown without a prior Setup skips detaching and only clears the references.
		if (_eventMgr != null)
		{
			_eventMgr.DetachListener(this, AllianceController.OnAllianceInfoSuccessAction);
			_eventMgr.DetachListener(this, AllianceController.OnReturnMembershipInfo);
			_eventMgr.DetachListener(this, AllianceController.OnLeaveAlliance);

			_eventMgr.DetachListener(this, AllianceController.OnAllianceDescriptionChanged);
			_eventMgr.DetachListener(this, AllianceController.OnAllianceNoticeChanged);

			_eventMgr.DetachListener(this, AllianceController.OnAlliancePrivacyUpdated);
			_eventMgr.DetachListener(this, AllianceController.OnAllianceEmblemUpdated);
		}
		
		_eventMgr = null;
		_currentAllianceInfo = null;
		_controller = null;
		_app = null;
		_configManager = null;
	}

	public void OnGetAllianceInfo(AllianceInfoData allianceInfo)
	{
		_currentAllianceInfo = allianceInfo;
		
		AllianceName.text = _currentAllianceInfo.name;
		// For example, 12 members and a maximum of 50 give "12/50 " followed by the translated
		// members word.
		AllianceMembersCount.text = _currentAllianceInfo.numMembers.ToString() + "/" + _configManager.allianceMaximumMembers.ToString() + " " + _loc.T("tf_members");
		
		if (_app.GetProfile() != null)
		{
			OwnerUserName.text = _currentAllianceInfo.ownerUserName;
		}

		AllianceNoticeInputText.value = _currentAllianceInfo.notice;
		AllianceDescriptionInputText.value = _currentAllianceInfo.description;

		ScrollViewNotice.ResetPosition();
		ScrollViewDescription.ResetPosition();

		// Ownership is decided by matching the alliance's ownerId against the logged-in account
		// id.
		string player = _app.GetAlvitiaNet().TransactionEngine.Identity.AccountId;
		if (_currentAllianceInfo.ownerId == player)
		{
			_isOwner = true;
			AlliancePrivacy.gameObject.SetActive(true);
			PrivacyTextForMembers.gameObject.SetActive(false);
			EditEmblemButton.gameObject.SetActive(true);
			
			EmblemTexture.textureName = _currentAllianceInfo.GetEmblemImage(AllianceEmblemIconType.Symbol);

			AllianceNoticeInputText.characterLimit = _configManager.allianceNoticeCharacterLimit;
			AllianceDescriptionInputText.characterLimit = _configManager.allianceDescriptionCharacterLimit;

			// The counters use the label's current length, for example 40 characters with a limit
			// of 200 gives "40/200".
			AllianceNoticeCharacterLimit.text = AllianceNoticeInputText.label.text.Length.ToString() + "/" + _configManager.allianceNoticeCharacterLimit.ToString();
			AllianceDescriptionCharacterLimit.text = AllianceDescriptionInputText.label.text.Length.ToString() + "/" + _configManager.allianceDescriptionCharacterLimit.ToString();

			DescriptionForOwners.gameObject.SetActive(true);
			NoticeForOwners.gameObject.SetActive(true);

			AlliancePrivacy.value = _currentAllianceInfo.isPrivate;
			PrivacyTextForOwner.gameObject.SetActive(true);
			PrivacyTextForOwner.text = _loc.T("tf_private_alliance");

			// Captures the label's color before any recoloring. A private alliance then shows
			// white text, and a public one keeps the captured color.
			UIWidget privacyTextWidget = PrivacyTextForOwner;
			_initialPrivacyTextColor = privacyTextWidget.color;

			if (AlliancePrivacy.value)
			{
				privacyTextWidget.color = UnityEngine.Color.white;
			}
			else
			{
				privacyTextWidget.color = _initialPrivacyTextColor;
			}

			// An empty description or notice shows a translated "tap to edit" prompt in the label,
			// while the input's value stays empty.
			if (string.IsNullOrEmpty(_currentAllianceInfo.description))
			{
				AllianceDescriptionInputText.label.text = _loc.T("tf_tap_to_edit");
			}
			else 
			{
				AllianceDescriptionInputText.label.text = _currentAllianceInfo.description;
			}

			if(string.IsNullOrEmpty(_currentAllianceInfo.notice))
			{
				AllianceNoticeInputText.label.text = _loc.T("tf_tap_to_edit");
			}
			else
			{
				AllianceNoticeInputText.label.text = _currentAllianceInfo.notice;
			}
		}
		else
		{
			// Members get a read-only view. The toggle and its collider are disabled so it cannot
			// be clicked, the input fields are hidden, and a public or private line replaces the
			// owner's privacy text.
			EditEmblemButton.gameObject.SetActive(false);
			EmblemTexture.textureName = _currentAllianceInfo.GetEmblemImage(AllianceEmblemIconType.Symbol);

			_isOwner = false;
			AlliancePrivacy.enabled = false;
			AlliancePrivacy.GetComponent<Collider>().enabled = false;
			PrivacyTextForOwner.gameObject.SetActive(false);
			PrivacyTextForMembers.text = _currentAllianceInfo.isPrivate ? _loc.T("tf_private_alliance") : _loc.T("tf_public_alliance");

			AllianceDescriptionInputText.label.text = _currentAllianceInfo.description;
			AllianceDescriptionInputText.gameObject.SetActive(false);

			AllianceNoticeInputText.label.text = _currentAllianceInfo.notice;
			AllianceNoticeInputText.gameObject.SetActive(false);

			DescriptionForOwners.gameObject.SetActive(false);
			NoticeForOwners.gameObject.SetActive(false);
		}
	}

	public void OnChangePrivacy()
	{
		if (_app == null)
		{
			return;
		}

		if (_isOwner == false)
		{
			return;
		}

		// Sends a request only when the toggle differs from the stored state. The view is updated
		// later by OnChangePrivacyCallback.
		if (_currentAllianceInfo.isPrivate != AlliancePrivacy.value)
		{
			_controller.ChangeAlliancePrivacy(AlliancePrivacy.value, _currentAllianceInfo.id);
		}
		
	}

	public void OnChangePrivacyCallback(bool privateAlliance)
	{
		// Applies the server's privacy answer to the toggle and the text color. It also stores
		// that answer, so the next OnChangePrivacy compares against it.
		UIWidget privacyTextWidget = PrivacyTextForOwner;

		AlliancePrivacy.value = privateAlliance;
		if (AlliancePrivacy.value)
		{
			privacyTextWidget.color = UnityEngine.Color.white;
		}
		else
		{
			privacyTextWidget.color = _initialPrivacyTextColor;
		}
		_currentAllianceInfo.isPrivate = AlliancePrivacy.value;
	}

	public void OnChangeDescription()
	{
		// Runs while the owner types and refreshes the length counter against the configured
		// limit.
		AllianceDescriptionCharacterLimit.text = AllianceDescriptionInputText.label.text.Length.ToString() + "/"  + _configManager.allianceDescriptionCharacterLimit.ToString();
	}

	public void OnSaveDescription()
	{
		if (_controller == null)
		{
			return;
		}

		if (_isOwner == false)
		{
			return;
		}
		// Sends the label text; the field is updated again only when the
		// OnAllianceDescriptionChanged reply arrives.
		_controller.ChangeAllianceDescription(AllianceDescriptionInputText.label.text, _currentAllianceInfo.id);
	}

	public void OnSaveDescriptionCallBack(string message)
	{
		// The returned text is written to both the label and the input value, so the two stay in
		// step.
		AllianceDescriptionInputText.label.text = message;
		AllianceDescriptionInputText.value = message;
	}

	public void OnChangeNotice()
	{
		AllianceNoticeCharacterLimit.text = AllianceNoticeInputText.label.text.Length.ToString() + "/"  + _configManager.allianceNoticeCharacterLimit.ToString();
	}

	public void OnSaveNotice()
	{
		if (_controller == null)
		{
			return;
		}
		
		if (_isOwner == false)
		{
			return;
		}
		_controller.ChangeAllianceNotice(AllianceNoticeInputText.label.text, _currentAllianceInfo.id);
	}

	public void OnSaveNoticeCallBack(string message)
	{
		AllianceNoticeInputText.label.text = message;
		AllianceNoticeInputText.value = message;
	}

	public void OnGoToMissionClicked()
	{
		var accountId = RalveRen.Instance.GetAlvitiaNet().TransactionEngine.Identity.AccountId;
		// The callback below ignores its result and reads the cached profile's UserData. Missions
		// open only if that data says the player is in an alliance.
		RalveRen.Instance.GetAllianceController().GetUserData(accountId,
		                                                    OnAllianceMissionUserCallback);
	}

	public void OnAllianceMissionUserCallback(Value result)
	{
		AllianceUserData data = _controller.GetAllianceCacheProfile().UserData;
		if(data.inAlliance)
		{
			AllianceMissionHub.Show(BaseAllianceHUB.AllianceTabType.Missions);
		}
	}

	public void OnLeaveAllianceClicked()
	{
		// The alliance name fills the "allianceName" placeholder. Continue runs OnLeaveAlliance,
		// and cancel only closes the popup.
		Helpers.QueueConfirmPopup(_loc.T("tf_confirm_leave_alliance_title"), _loc.T("tf_confirm_leave_alliance_desc",
		                                                                            "allianceName", AllianceName.text),
		                          OnLeaveAlliance,
		                          _loc.T("tf_continue"),
		                          delegate(PopupBehaviour _popup)
		                          {
			_popup.Close();
		},
		_loc.T("tf_cancel"));
	}
	
	public void OnLeaveAlliance(PopupBehaviour popup)
	{
		popup.Close();
		if(_controller == null)
		{
			return;
		}

		// An owner cannot leave directly. The membership list is requested first and handled in
		// OnGetMemberShipCallBack, while a plain member leaves at once.
		if(_isOwner)
		{
			_getMembershipInfo = true;
			_controller.GetMembershipInfo(_currentAllianceInfo.id);
		}
		else
		{
			_controller.LeaveAlliance(_currentAllianceInfo.id);
		}
	}

	public void OnGetMemberShipCallBack(List<AllianceMemberData> memberData)
	{
		_getMembershipInfo = false;
		// Zero members only logs an error. One member offers to disband. Two or more show a popup
		// whose only button closes it, and no leave request is sent.
		if(memberData.Count == 0)
		{
			LoggingManager.LogError("Leaving an empty Alliance!!");
		}
		//Only member, let's disband alliance
		else if(memberData.Count == 1)
		{
			Helpers.QueueConfirmPopup(_loc.T("tf_confirm_disbandalliance_title"), _loc.T("tf_confirm_disbandalliance_desc"),
			                          DisbandAlliance,
			                          _loc.T("tf_continue"),
			                          delegate(PopupBehaviour _popup)
			                          {
				_popup.Close();
			},
			_loc.T("tf_cancel"));

		}
		else
		{
			Helpers.QueueConfirmPopup(_loc.T("tf_leave_alliance_pass_leadership_title"), _loc.T("tf_leave_alliance_pass_leadership_desc"),
			                          delegate(PopupBehaviour _popup)
			                          {
				_popup.Close();
			},
			_loc.T("tf_continue"), null, null, false, false);
		}
	}

	public void DisbandAlliance(PopupBehaviour popup)
	{
		// The popup is closed first; the delete request goes out only while the controller is
		// still cached.
		popup.Close();
		if(_controller != null)
		{
			_controller.DeleteAlliance(_currentAllianceInfo.id);
		}
	}

	/// <summary>
	/// Handles a completed leave: it tracks the event if the app and controller are still set,
	/// opens the not-in-alliance screen on its Join tab, and removes the alliance screen.
	/// </summary>
	public void OnLeaveAllianceCallBack()
	{
		if (_app != null && _controller != null)
		{
			AllianceCacheProfile profile = _controller.GetAllianceCacheProfile();

			_app.GetTrackingManager().TrackDisbandAlliance(profile);
		}

		NotInAllianceHub.Show(BaseAllianceHUB.AllianceTabType.Join);
		if (_app != null)
		{
			_app.GetUIManager().KillLastUI(AllianceHub.UIKey);
		}
	}

	public void OnEmblemPickerClick()
	{
		// Passes the current texture name so the picker preselects it. SetEmblem receives the
		// picker's final choice when it closes.
		AllianceEmblemPickerPopupHub.Show(_app , EmblemTexture.textureName, SetEmblem);
	}

	public void SetEmblem(string emblemName)
	{
		// Only sends the request. The texture changes when OnAllianceEmblemUpdated arrives and
		// reaches OnSetEmblem.
		if (_controller != null)
		{
			AllianceEmblemData data = new AllianceEmblemData();
			data.isPredefined = false;
			data.SetEmblemImage(AllianceEmblemIconType.Symbol, emblemName);
			_controller.ChangeAllianceEmblem(data, _currentAllianceInfo.id);
		}
	}

	public void OnSetEmblem(string emblemName)
	{
		EmblemTexture.SetTextureName(emblemName);
	}

	#region IEventListener implementation
	/// <summary>
	/// Every name is checked independently, and the method returns false in all cases. The string
	/// and bool casts throw if an event carries another type, while the info event yields null
	/// through as.
	/// </summary>
	public virtual bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		if(name.Equals(AllianceController.OnAllianceInfoSuccessAction))
		{
			AllianceInfoData allianceInfo = evt.GetData() as AllianceInfoData;
			OnGetAllianceInfo(allianceInfo);
		}
		if(name.Equals(AllianceController.OnReturnMembershipInfo))
		{
			if(_getMembershipInfo)
			{
				List<AllianceMemberData> membership = (List<AllianceMemberData>) evt.GetData();
				OnGetMemberShipCallBack(membership);
			}
		}
		if(name.Equals(AllianceController.OnLeaveAlliance))
		{
			OnLeaveAllianceCallBack();
		}
		if(name.Equals(AllianceController.OnAllianceDescriptionChanged))
		{
			string response = (string) evt.GetData();
			OnSaveDescriptionCallBack(response);
		}
		if(name.Equals(AllianceController.OnAllianceNoticeChanged))
		{
			string response = (string) evt.GetData();
			OnSaveNoticeCallBack(response);
		}
		if(name.Equals(AllianceController.OnAlliancePrivacyUpdated))
		{
			bool response = (bool) evt.GetData();
			OnChangePrivacyCallback(response);
		}
		if (name.Equals(AllianceController.OnAllianceEmblemUpdated))
		{
			string response = (string) evt.GetData();
			OnSetEmblem(response);
		}
		return false;
	}
	#endregion
}
