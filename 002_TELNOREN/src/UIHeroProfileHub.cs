using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class UIHeroProfileHub : BaseRoomUIController,IEventListener  
{
	
	public static readonly string UIKey = "hero.profileV2";
	
	/// <summary>
	/// Builds the show URL from these arguments: justUnlocked picks the FadeOutInViaBlack
	/// transition instead of None, and string.Format writes the two bools as "True" or "False".
	/// </summary>
	public static void Show(string characterId,  bool justUnlocked = false, bool superTeamView = false)
	{
		RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&characterID={3}&justUnlocked={4}&superTeamView={5}", 
		                                                        UIKey,
		                                                        justUnlocked ? UITransitionManager.Transition.FadeOutInViaBlack : UITransitionManager.Transition.None,
		                                                        UILayerEnums.DefaultScreenLayer, 
		                                                        characterId,
		                                                        justUnlocked,
		                                                        superTeamView));                                                             
	}
	
	[SerializeField]
	private UILabel characterName;
	[SerializeField]
	private UILabel characterSubname;
	[SerializeField]
	private UILabel powerScore;
	[SerializeField]
	private UISprite classSprite;
	[SerializeField]
	private UISprite fullScreenOpaque;
	[SerializeField]
	private UILabel bioLabel;
	
	[SerializeField]
	private UIAnchor topAnchor;
	
	[SerializeField]
	private HeroRankUpHub rankUpHub;
	
	[SerializeField]
	private HeroAbilitiesHub abilitiesHub;
	
	[SerializeField]
	private LevelUpWidgetVH levelUpWidget;
	
	[SerializeField]
	private LevelUpPanelVH levelUpPanel;
	
	[SerializeField]
	private HeroProfileInspectHub inspectHub;
	
	[SerializeField]
	private HeroGearHub gearPanel;
	
	[SerializeField]
	private UIHeroXpShoppingCart shoppingCart;
	
	[SerializeField]
	private GameObject overlayScrim;
	
	/// <summary>
	/// Holds the prototype id, not the instance id passed to Show; power, rank and next/previous
	/// lookups all key on it.
	/// </summary>
	private string _characterProtoId;
	private RalveRen _app;
	private UITopBarHub _topBar;
	/// <summary>
	/// Set in OnEnter so that OnEnable can tell the first activation from later re-enables.
	/// </summary>
	private bool _isEntered;
	private HeroLibraryUIController _heroLibraryController;
	private bool _superTeamView;
	
	protected override void OnEnter (int direction, object param)
	{
		// The param must be the Json.Value from the show URL; both characterID and superTeamView
		// are read from it.
		Json.Value data = param as Json.Value;
		string id = data["characterID"].AsString;
		_isEntered = true;
		_superTeamView = data["superTeamView"].AsBoolean;

		_app = RalveRen.Instance;
		_heroLibraryController = _app.GetHeroLibraryUIController();
		// The character is looked up on the profile currently being inspected, which may belong to
		// another player.
		CharacterInstance instance = _heroLibraryController.CurrentProfileInspecting.CharacterManager.GetCharacterById(id);
		_characterProtoId = instance.ProtoID;

		
		SetRoom(HeroesWatchtowerRoom.RoomName, new HeroesWatchtowerRoomParams
		        {
			characterID = id
		});
		
		LocalizationManager localize = _app.GetLocalizationManager();

		// Needs _app, _heroLibraryController and _characterProtoId, so it has to stay after the
		// lines that assign them.
		UpdatePowerScore();
		
		characterName.text = localize.T(_app.GetHeroStatsController().GetHeroName(instance.ProtoID, _heroLibraryController.CurrentProfileInspecting));
		characterSubname.text = localize.T(_app.GetHeroStatsController().GetHeroSubName(instance.ProtoID, _heroLibraryController.CurrentProfileInspecting));
		classSprite.spriteName = UIAnimationUtils.DamageTypeToSprite[instance.GetDamageType()];
		bioLabel.text = localize.T("tf_hero_bio");

		// Your own hero gets the rank-up, level-up and XP-cart panels; another player's hero gets
		// only the inspect panel. OnExit branches the same way to decide what to tear down.
		if(_heroLibraryController.IsMyProfileInspecting())
		{
			rankUpHub.Setup(_app, instance);
			levelUpWidget.Setup(_heroLibraryController.CurrentProfileInspecting,localize, _app.GetVFXManager(), _app.GetEventManager(), _app.GetHeroLevelUpController(), _app.GetHeroStatsController(), _characterProtoId);
			levelUpPanel.Setup(instance, _app.GetProtoDB(), localize, _app.GetEventManager(), _app.GetHeroLevelUpController(), _app.GetHeroStatsController());
			shoppingCart.Setup(_app, _app.GetProtoDB(), instance);
			inspectHub.gameObject.SetActive(false);
		}
		else
		{
			rankUpHub.gameObject.SetActive(false);
			levelUpWidget.gameObject.SetActive(false);
			levelUpPanel.gameObject.SetActive(false);
			shoppingCart.gameObject.SetActive(false);
			inspectHub.Setup(_app, instance);
		}
		abilitiesHub.Setup(_app, instance);
		gearPanel.Setup(_app, instance);
	
		// Every name added here is detached again in OnExit; keep the two lists in step when
		// adding events.
		_app.GetEventManager().AddListener(this, "LevelUpToggle");
		_app.GetEventManager().AddListener(this, "GearStatusUpdated");
		_app.GetEventManager().AddListener(this, "LevelUpApplyXP");
		_app.GetEventManager().AddListener(this, "RankUpUpdated");
		_app.GetEventManager().AddListener(this, "BecomedALegend");
		_app.GetEventManager().AddListener(this, "LevelUp");
		_app.GetEventManager().AddListener(this, "StatWindowShownAfterLevelUp");
		_app.GetEventManager().AddListener(this, "RankUpBecomeALegend");
		_app.GetEventManager().AddListener(this, "RankUpBecomeALegendDone");
		
		// Built here because OnEnable skips the top bar before the first entry.
		SetupTopBar();
		
		StartCoroutine(InitHeroProfile());
	}

	public override void OnEntered ()
	{
		// The scrim starts hidden and is only shown between the LevelUp or RankUpBecomeALegend
		// events and their matching done events.
		overlayScrim.SetActive(false);
		_app.GetUIManager().OffsetDepth(overlayScrim, 205);
	}

	System.Collections.IEnumerator InitHeroProfile()
	{
		yield return null; // wait a frame so that FTUE Events may be set up
		
		ProfileData profileData = _app.GetProfile().ProfileData;
		FTUEManager ftue =  _app.GetFTUEManager();
		
		// Only the first unseen step in this chain fires an event, so the order of the checks sets
		// the tutorial order. If every flag is seen, the last branch fires only when the bane flag
		// has been seen.
		if (profileData.HasSeen(FTUESeenFlags.CharacterUnlock) == false)
		{
			ftue.TriggerEvent("GoBackFromHeroProfile", null);
		}
		else if (profileData.HasSeen(FTUESeenFlags.LevelUp) == false)
		{
			ftue.TriggerEvent("OpenLevelUpWidget", null);
		}
		else if (profileData.HasSeen(FTUESeenFlags.TalentTree) == false)
		{
			ftue.TriggerEvent("OpenTalentTree", null);
		}
		else if (profileData.HasSeen(FTUESeenFlags.Gear) == false) // gear
		{

			HeroGearController gearController = _app.GetHeroGearController();
			
			// If any gear piece can be crafted, the craft step opens. Otherwise both the crafted
			// and return-to-battle events are sent so the tutorial can move on.
			if (gearController.IsOneGearCraftable(_characterProtoId, _heroLibraryController.CurrentProfileInspecting))
			{
				ftue.TriggerEvent("GearCraftOpen", null);
			}
			else
			{
				// since the return battle trigger happens in the craftGear controller, we have to send it from here.
				ftue.TriggerEvent("GearCraftedFTUE", null);
				ftue.TriggerEvent("ReturnBattle", null); 
			}
		}
		else if( profileData.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded) )
		{
			ftue.TriggerEvent("BaneReturnBattle", null); 
		}
	}
	
	void OnEnable()
	{
		// don't register on the first entry
		if (_isEntered)
		{
			// Rebuilds the bar that OnDisable removed when the screen is shown again.
			SetupTopBar();
		}
	}

	void OnDisable()
	{
		if (_topBar != null)
		{
			_topBar.Remove();
			_topBar = null;
		}
	}
	
	public void UpdatePowerScore()
	{
		LocalizationManager localize = _app.GetLocalizationManager();
		// The hero's power is formatted with the standard number format for the current culture
		// and inserted as the "amount" argument of the localized string.
		powerScore.text = localize.T("tf_herostats_power", "amount", _app.GetHeroStatsController().GetHeroPower(_characterProtoId, _heroLibraryController.CurrentProfileInspecting).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
	}

	public void SetupTopBar()
	{
		RalveRen app = RalveRen.Instance;
		if (app != null)
		{
			// Removes the old bar first, so that repeated calls from OnEnable or RankUpUpdated
			// leave only one bar.
			if (_topBar != null)
			{
				_topBar.Remove();
			}
			LocalizationManager localize = app.GetLocalizationManager();
						
			List<string> currencies = new List<string>();
			currencies.Add("HeroPoints");
			// Ascension points are shown only once the hero's current rank has reached the rank
			// limit. For example, with a limit of 5, rank 4 shows only HeroPoints.
			if(app.GetHeroRankUpController().GetCurrentRank(_characterProtoId, _heroLibraryController.CurrentProfileInspecting) >= app.GetHeroRankUpController().GetRankHeroLimit())
			{
				currencies.Add("AscensionPoints");
			}
			string title = localize.T("tf_hero_profile");
			// When inspecting another player, the title carries their name and all currencies are
			// cleared, so the bar shows none.
			if(!app.GetHeroLibraryUIController().IsMyProfileInspecting())
			{
				title = localize.T("tf_hero_profile_inspect",
				                               "name", app.GetHeroLibraryUIController().CurrentProfileInspecting.ProfileData.Name);
				currencies.Clear();
			}

			UITopBarHub.UITopBarParams showParams = new UITopBarHub.UITopBarParams
			{
				name = title,
				includeNativeShare = true,
				currencies = currencies				
			};
			_topBar = UITopBarHub.Show(showParams);
			// Appends a suffix to the bar's object name, which makes this screen's bar easy to
			// tell apart in the hierarchy.
			_topBar.gameObject.name = _topBar.gameObject.name+" (Hero Profile)";
		}
	}
	
	/// <summary>
	/// Updates the currencies on the existing bar in place instead of recreating it. Here, legend
	/// status decides whether ascension points appear.
	/// </summary>
	public void UpdateLegendaryTopBar()
	{
		LocalizationManager localize = _app.GetLocalizationManager();
		
		List<string> currencies = new List<string>();
		currencies.Add("HeroPoints");
		if(_app.GetHeroRankUpController().IsALegend(_characterProtoId, _heroLibraryController.CurrentProfileInspecting))
		{
			currencies.Add("AscensionPoints");
		}
		
		UITopBarHub.UITopBarParams showParams = new UITopBarHub.UITopBarParams
		{
			name = localize.T("tf_hero_profile"),
			currencies = currencies
		};
		_topBar.RebuildCurrencies(_app, showParams);
	}

	protected override void OnExit (int direction)
	{
		base.OnExit (direction);

		// Sent before the detach so this screen still hears it: the top anchor, rank-up and
		// abilities panels come back and the opaque cover is hidden.
		_app.GetEventManager().TriggerEvent(new ObjectEvent("LevelUpToggle", false));
		_app.GetEventManager().DetachListener(this, "LevelUpToggle");
		_app.GetEventManager().DetachListener(this, "GearStatusUpdated");
		_app.GetEventManager().DetachListener(this, "LevelUpApplyXP");
		_app.GetEventManager().DetachListener(this, "RankUpUpdated");
		_app.GetEventManager().DetachListener(this, "BecomedALegend");
		_app.GetEventManager().DetachListener(this, "LevelUp");
		_app.GetEventManager().DetachListener(this, "StatWindowShownAfterLevelUp");
		_app.GetEventManager().DetachListener(this, "RankUpBecomeALegend");
		_app.GetEventManager().DetachListener(this, "RankUpBecomeALegendDone");
		
		if(_heroLibraryController.IsMyProfileInspecting())
		{
			levelUpWidget.Teardown();
			levelUpPanel.Teardown();
			rankUpHub.Teardown();
			shoppingCart.Teardown();
		}
		else
		{
			inspectHub.Teardown();
		}
		
		gearPanel.Teardown();
		abilitiesHub.Teardown();
	}
	
	public override void OnBackClicked()
	{
		// Back first closes an open level-up panel and leaves the screen only when none is
		// showing.
		if (levelUpPanel.isActiveAndEnabled)
		{
			levelUpPanel.OnCloseButton();
		}
		else
		{
			_app.GetUIManager().GoBackBy(1, UITransitionManager.FadeOutInViaBlack, null, false, false);
		}
	}
	
	public void RotateHero(Vector2 delta)
	{
		// The horizontal drag is negated before it is passed on as the rotation.
		GetWatchtowerRoom<HeroesWatchtowerRoom>().RotateHero(-delta.x);
	}
	
	public void OnPowerScroreClicked()
	{
		HeroStatsVH.Show(_characterProtoId);
	}
	
	public void OnBioClicked()
	{
		HeroProfileBioHub.Show(_characterProtoId);
	}
	
	public bool HandleEvent(IEvent evt)
	{
		switch(evt.GetName())
		{
		case "LevelUpToggle":
			// The event data must be a bool: true means the level-up view is visible, which hides
			// the profile panels and shows the full-screen cover.
			bool isVisible = (bool)(evt.GetData());
			topAnchor.gameObject.SetActive(!isVisible);
			rankUpHub.gameObject.SetActive(!isVisible);
			abilitiesHub.gameObject.SetActive(!isVisible);
			fullScreenOpaque.gameObject.SetActive(isVisible);
			break;
		case "RankUpBecomeALegend":
		case "LevelUp":
			overlayScrim.SetActive(true);
			break;
		case "RankUpBecomeALegendDone":
		case "StatWindowShownAfterLevelUp":
			overlayScrim.SetActive(false);
			break;
		case "GearStatusUpdated":
			UpdatePowerScore();
			break;
		case "RankUpUpdated":
			SetupTopBar();
			UpdatePowerScore();
			break;
		case "LevelUpApplyXP":
			UpdatePowerScore();
			break;
		case "BecomedALegend":
			rankUpHub.UpdateLegendaryBackGround();
			abilitiesHub.UpdateLegendaryBackGround();
			levelUpWidget.UpdateLegendaryBackGround();
			UpdateLegendaryTopBar();
			break;
		}
		// Returns false for every event, handled or not.
		return false;
	}
	
	public void OnClick()
	{
		GetWatchtowerRoom<HeroesWatchtowerRoom>().TapHero();
	}
	
	public void OnDrag(Vector2 delta)
	{
		RotateHero(delta);
	}

	/// <summary>
	/// Cycles through the hero library normally. In super-team view it uses only the owned
	/// characters of the team at CurrentTeamInspecting.
	/// </summary>
	public List<CharacterInstance> GetOwnedCharacterList()
	{
		List<CharacterInstance> characters = new List<CharacterInstance>();
		if(!_superTeamView)
		{
			characters = _heroLibraryController.GetHeroLibraryCharacterInstanceList();
		}
		else
		{
			int index = _heroLibraryController.CurrentTeamInspecting;
			List<CharacterInstance> ownedCharacters = _heroLibraryController.CurrentProfileInspecting.CharacterManager.OwnedCharacters;
			SuperteamInstance superteam = _heroLibraryController.CurrentProfileInspecting.SuperteamManager.GetSuperteamInstanceByIndex(index);
			
			characters = superteam.GetCharacters(ownedCharacters);
		}
		return characters;
	}

	public void OnNextHeroClicked()
	{
		List<CharacterInstance> characters = GetOwnedCharacterList();

		// If the current hero is not in the list, FindIndex gives -1, so next moves to index 0.
		// With three heroes, next from index 2 goes to 3 and wraps to 0.
		int characterIndex = characters.FindIndex((CharacterInstance t) => 
		                                          {
			return _characterProtoId == t.ProtoID;
		});
		characterIndex++;
		if(characterIndex >= characters.Count){
			characterIndex = 0;
		}
		
		Show(characters [characterIndex].ID, false, _superTeamView);
	}

	public void OnPrevHeroClicked()
	{
		List<CharacterInstance> characters = GetOwnedCharacterList();
		
		int characterIndex = characters.FindIndex((CharacterInstance t) => 
		                                          {
			return _characterProtoId == t.ProtoID;
		});
		// From index 0 this gives -1 and wraps to the last hero. A hero not in the list gives -2,
		// which also wraps to the last hero.
		characterIndex--;
		if(characterIndex < 0){
			characterIndex = characters.Count - 1;
		}
		
		Show(characters [characterIndex].ID, false, _superTeamView);
	}
}
