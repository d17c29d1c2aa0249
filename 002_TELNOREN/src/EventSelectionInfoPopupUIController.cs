using UnityEngine;

public class EventSelectionInfoPopupUIController : UIElement
{
	/// <summary>
	/// The same key is used to open the popup and to go back past it.
	/// </summary>
	public static readonly string UIKey = "event.selection.info.popup";

	[Header("Content")]
	[SerializeField]
	private UILabel eventName;

	[SerializeField]
	private UILabel eventDescription;

	[SerializeField]
	private SmartUITexture mainTexture;

	[Header("Sidebar")]
	[SerializeField]
	private UILabel opensInLabel;

	[SerializeField]
	private UISprite glow;

	[Header("Rewards")]
	[SerializeField]
	private UIGrid potentialRewardsGrid;

	[SerializeField]
	private UILabel potentialRewardsLabel;

	[Header("Buttons")]
	[SerializeField]
	private UIButton goButton;

	private RalveRen _app;

	private EventSelectionHelpers.CampaignMapPair _campaignMap;

	private bool _lastOpenState;

	public static void Show(EventSelectionHelpers.CampaignMapPair campaignMap)
	{
		LoggingManager.Log("Opening event info popup variant " + UIKey + " for " + campaignMap.campaign.ProtoID + " affinity " + campaignMap.Map.Affinity);
		// The query names campaignProtoId, mapIndex, openTime and closeTime must match the keys
		// that OnEnter reads.
		RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uiflags=Overlay&uilayer={1}&campaignProtoId={2}&mapIndex={3}&openTime={4}&closeTime={5}", UIKey, UILayerEnums.DefaultPopoverLayer, campaignMap.campaign.ProtoID, campaignMap.mapIndex, campaignMap.openTime, campaignMap.closeTime));
	}

	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		Json.Value value = param as Json.Value;
		DebugUtils.Assert(value != null, "Event info popup needs json arguments");
		string asString = value["campaignProtoId"].AsString;
		DebugUtils.Assert(!string.IsNullOrEmpty(asString), "Proto ID must be passed to event info popup.");
		CampaignPrototype campaign = _app.GetCampaignManager().GetCampaign(asString);
		DebugUtils.Assert(campaign != null, "Event does not exist, ", asString);
		// Rebuilding the pair from the passed times gives the popup the same time window as the
		// card that opened it.
		_campaignMap = new EventSelectionHelpers.CampaignMapPair
		{
			campaign = campaign,
			mapIndex = value["mapIndex"].AsInt,
			openTime = value["openTime"].AsLong,
			closeTime = value["closeTime"].AsLong
		};
		Setup();
		UpdateTimer();
	}

	protected override void OnExit(int direction)
	{
	}

	private void Setup()
	{
		LocalizationManager localizationManager = _app.GetLocalizationManager();
		eventDescription.text = localizationManager.T(_campaignMap.Map.Description);
		eventName.text = localizationManager.T(_campaignMap.Map.Name);
		mainTexture.textureName = _campaignMap.Map.BigImage;
		SetState(_campaignMap.IsOpen(ServerTime.Now));
		// For any other affinity, the glow keeps whatever sprite it already had.
		switch (_campaignMap.Map.Affinity)
		{
		case CampaignAffinity.Mystical:
			glow.spriteName = "sidepanel_colorglow_blue_events_001";
			break;
		case CampaignAffinity.Physical:
			glow.spriteName = "sidepanel_colorglow_red_events_001";
			break;
		case CampaignAffinity.Energy:
			glow.spriteName = "sidepanel_colorglow_green_events_001";
			break;
		}
		SetupPotentialRewards();
	}

	/// <summary>
	/// Builds one reward icon per non-empty reward type. RewardIDs and RewardAmounts are read at
	/// the same index, so they must be at least as long as RewardTypes.
	/// </summary>
	private void SetupPotentialRewards()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(potentialRewardsGrid.transform);
		int rewardCount = 0;
		if (!string.IsNullOrEmpty(_campaignMap.Map.ScriptedBattleID))
		{
			ScriptedBattleRewardsPrototype rewardSummary = _app.GetRewardsManager().GetRewardSummary(_campaignMap.Map.ScriptedBattleID);
			if (rewardSummary != null)
			{
				for (int i = 0; i < rewardSummary.RewardTypes.Length; i++)
				{
					if (!string.IsNullOrEmpty(rewardSummary.RewardTypes[i]))
					{
						if (Reward.IsValidRewardType(rewardSummary.RewardTypes[i]))
						{
							Helpers.CreateItemUIElementForReward(_app, new Reward
							{
								ID = rewardSummary.RewardIDs[i],
								Type = rewardSummary.RewardTypes[i],
								Amount = rewardSummary.RewardAmounts[i],
								Rank = 0
							}, potentialRewardsGrid, potentialRewardsGrid, Helpers.ElementFragmentSize._95, false, false, ~ItemRewardIconHub.DecoratorDisplayMask.Faction, false);
						}
						else
						{
							Debug.LogError("Data Problem: Invalid reward type " + rewardSummary.RewardTypes[i]);
						}
						// Invalid types are still counted, so a summary with only invalid entries
						// shows an empty grid and its label.
						rewardCount++;
					}
				}
			}
		}
		potentialRewardsGrid.gameObject.SetActive(rewardCount > 0);
		potentialRewardsLabel.gameObject.SetActive(rewardCount > 0);
		potentialRewardsGrid.Reposition();
	}

	private void SetState(bool isOpen)
	{
		bool flag = !string.IsNullOrEmpty(_campaignMap.Map.CurrencyID);
		// The go button is shown only while the event is open and needs no currency; this popup
		// has no purchase button.
		goButton.gameObject.SetActive(isOpen && !flag);
		_lastOpenState = isOpen;
	}

	private void Update()
	{
		UpdateTimer();
		// Unlike the card, the popup also requires the map to belong to the current day before it
		// counts as open.
		bool isOpen = _campaignMap.IsOpen(ServerTime.Now) && _campaignMap.BelongsToDay(ServerTime.Now);
		if (_lastOpenState != isOpen)
		{
			SetState(isOpen);
		}
		// Escape is ignored while another popup is being displayed.
		if (Input.GetKeyDown(KeyCode.Escape) && !_app.GetPopupManager().IsDisplayingPopup)
		{
			OnBack();
		}
	}

	/// <summary>
	/// The label has three cases: blank for a past event, "now active" while open, and otherwise
	/// the time until the event opens.
	/// </summary>
	private void UpdateTimer()
	{
		if (_campaignMap != null)
		{
			LocalizationManager localizationManager = _app.GetLocalizationManager();
			if (_campaignMap.BelongsToPast(ServerTime.Now))
			{
				opensInLabel.text = string.Empty;
			}
			else if (_campaignMap.IsOpen(ServerTime.Now))
			{
				opensInLabel.text = localizationManager.T("tf_now_active");
			}
			else
			{
				string key = "tf_event_status_closed";
				long timeRemainingUntilOpens = _campaignMap.GetTimeRemainingUntilOpens(ServerTime.Now);
				opensInLabel.text = localizationManager.T(key, "time", TimeHelpers.FormatTimeRemaining(localizationManager, timeRemainingUntilOpens));
			}
		}
	}

	public void OnClickGoButton()
	{
		if (goButton.isEnabled && goButton.gameObject.activeSelf)
		{
			_campaignMap.Go(_app);
		}
	}

	public override void OnBack()
	{
		// Navigation goes back one step past this popup's key instead of closing it directly.
		_app.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=safe", UIKey));
	}
}
