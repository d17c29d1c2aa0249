/*
 * Drives a screen listing the heroes of whichever profile HeroLibraryUIController is inspecting,
 * with a text search and three damage-type toggles. Show sets the inspected profile on the
 * controller, then asks the URL handler to display the screen. OnEnter restores the search text
 * from the controller and from the Value args, and OnExit writes any unsubmitted search back into
 * those args as softSearchText. Every filter change goes through setDamageType, which rebuilds the
 * grid through SetupWithAllOwnableCharacters and, for the player's own profile, may start a
 * highlighted FTUE step. While a broadcast of the click-ability event has set _allowClicks to
 * false, most buttons do nothing.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

public class HeroLibraryHub : UIElement, IEventListener
{
	/// <summary>
	/// Holds the parameters passed to OnEnter, or an empty object. OnExit stores softSearchText
	/// here, and OnEnter reads that key to restore text that was typed but not submitted.
	/// </summary>
	private Value _args;

	public static readonly string UIKey = "antfarm.yearbook";

	public GenericHeroSelectorController selector;

	public UILabel SearchText;

	public UILabel NotFoundText;

	public UIInput SearchInputText;

	public UISprite GetMoreFrame;

	public GameObject storeUpsell;

	public UISprite[] AffinityToggle;

	public UISprite[] AffinityToggleIcon;

	private UITopBarHub _topBarHub;

	private RalveRen _app;

	private LocalizationManager _loc;

	private HeroLibraryUIController _controller;

	public float tweenInTime = 0.1f;

	public float TweenSpeed = 2f;

	/// <summary>
	/// Set from the data of the HeroPickerSetClickAbility event. When it is false, back, store,
	/// search and damage-type taps are ignored, and so are hero clicks that are not JustUnlocked.
	/// </summary>
	private bool _allowClicks = true;

	/// <summary>
	/// The localized placeholder of the search field, filled in OnEnter. OnExit and OnSearch
	/// compare against it so the placeholder is never kept as search text.
	/// </summary>
	private string _defaultSearchText = string.Empty;

	public static void Show(IProfile profile)
	{
		// The profile is set before the URL is handled, so that OnEnable and OnEnter see the
		// profile being inspected through the controller.
		RalveRen.Instance.GetHeroLibraryUIController().SetProfileToInspect(profile);
		string theURL = string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.DefaultScreenLayer);
		RalveRen.Instance.GetURLHandler().HandleURL(theURL);
	}

	protected override void OnEnter(int direction, object param)
	{
		_app = RalveRen.Instance;
		_loc = _app.GetLocalizationManager();
		_controller = _app.GetHeroLibraryUIController();
		// Falls back to an empty object, so later lookups such as _args["softSearchText"] always
		// have an object to query.
		_args = (param as Value) ?? Factory.CreateObject();
		FloatersUIController uiFloaters = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if (uiFloaters != null)
		{
			uiFloaters.HideAll();
		}
		_defaultSearchText = _loc.T("tf_search");
		SearchInputText.defaultText = _defaultSearchText;
		NotFoundText.gameObject.SetActive(value: false);
		NotFoundText.text = _loc.T("tf_search_hero_not_found");
		// A committed search from an earlier visit is shown again, because the controller keeps
		// SearchString across visits.
		if (!string.IsNullOrEmpty(_controller.SearchString))
		{
			SearchInputText.value = _controller.SearchString;
			SearchText.text = _controller.SearchString;
		}
		// setDamageType acts as a toggle, and passing it the current value always lands on Unset.
		// The grid is therefore built with only the committed text filter.
		setDamageType(_controller.DamageTypeSorting);
		// softSearchText overrides what the field and label show, but it is not copied into
		// SearchString. The grid built just above stays filtered by the committed search only.
		if (!_args["softSearchText"].IsEmpty)
		{
			string val = _args["softSearchText"].AsString;
			SearchInputText.value = val;
			SearchText.text = val;
		}
		UIPanel pan = GetComponent<UIPanel>();
		// The panel starts fully transparent so the TweenAlpha fade-in begins from zero.
		pan.alpha = 0f;
		TweenAlpha.Begin(base.gameObject, tweenInTime, TweenSpeed);
		GetComponentInChildren<UIScrollView>().ResetPosition();
		_app.GetEventManager().AddListener(this, HeroPickerItemController.HeroPickerSetClickAbilityEventName);
	}

	protected override void OnExit(int direction)
	{
		base.OnExit(direction);
		FloatersUIController uiFloaters = UnityEngine.Object.FindObjectOfType<FloatersUIController>();
		if (uiFloaters != null)
		{
			uiFloaters.ShowAll();
		}
		// The label is kept as softSearchText only when it differs from the committed search, and
		// the placeholder is saved as an empty string instead. If the label equals the committed
		// search, the args are left as they were.
		if (SearchText.text != _controller.SearchString)
		{
			if (SearchText.text != _defaultSearchText)
			{
				_args["softSearchText"] = Factory.CreateString(SearchText.text);
			}
			else
			{
				_args["softSearchText"] = Factory.CreateString(string.Empty);
			}
		}
		_app.GetEventManager().DetachListener(this, HeroPickerItemController.HeroPickerSetClickAbilityEventName);
	}

	public bool HandleEvent(IEvent e)
	{
		if (e.GetName().Equals(HeroPickerItemController.HeroPickerSetClickAbilityEventName))
		{
			// The event data must be a boxed bool, and the cast throws on anything else.
			_allowClicks = (bool)e.GetData();
		}
		return false;
	}

	/// <summary>
	/// Choosing the damage type that is already active clears the filter to Unset. With DamageTypeA
	/// active, tapping A sets Unset and tapping B sets B. The method then rebuilds the grid and
	/// updates the toggle sprites. AffinityToggle and AffinityToggleIcon are indexed in the
	/// enumeration order of UIAnimationUtils.DamageTypeToSprite, so each array needs at least as
	/// many entries as that dictionary.
	/// </summary>
	protected void setDamageType(BattleManager.DamageType value)
	{
		if (_controller.DamageTypeSorting == value)
		{
			_controller.DamageTypeSorting = BattleManager.DamageType.Unset;
		}
		else
		{
			_controller.DamageTypeSorting = value;
		}
		GameObject extraContentCard = null;
		// The store upsell card is passed as an extra first item only when the player's own
		// profile is shown.
		if (_controller.IsMyProfileInspecting())
		{
			extraContentCard = storeUpsell;
		}
		SetupWithAllOwnableCharacters(OnClick, extraContentCard);
		int count = 0;
		foreach (KeyValuePair<BattleManager.DamageType, string> pair in UIAnimationUtils.DamageTypeToSprite)
		{
			// Only the toggle whose key is the active filter is shown. Icons are opaque and in
			// colour when no filter is set. When a filter is set, every icon, the active one
			// included, is half transparent and desaturated.
			AffinityToggle[count].gameObject.SetActive(pair.Key == _controller.DamageTypeSorting);
			AffinityToggleIcon[count].alpha = ((_controller.DamageTypeSorting == BattleManager.DamageType.Unset) ? 1f : 0.5f);
			AffinityToggleIcon[count].Desaturated = !(_controller.DamageTypeSorting == BattleManager.DamageType.Unset);
			count++;
		}
	}

	/// <summary>
	/// The null check on _topBarHub keeps a repeated OnEnable from creating a second bar. OnDisable
	/// removes the bar and clears the field, so the next enable creates a fresh one.
	/// </summary>
	private void OnEnable()
	{
		RalveRen app = RalveRen.Instance;
		if (app != null && _topBarHub == null)
		{
			string name = app.GetLocalizationManager().T("tf_goheroprofile");
			if (!app.GetHeroLibraryUIController().IsMyProfileInspecting())
			{
				// For another player's profile, the title fills the "name" argument of a localized
				// template with that profile's name.
				name = app.GetLocalizationManager().T("tf_goheroprofile_inspect", new string[2]
				{
					"name",
					app.GetHeroLibraryUIController().CurrentProfileInspecting.ProfileData.Name
				});
			}
			UITopBarHub.UITopBarParams parms = new UITopBarHub.UITopBarParams
			{
				name = name,
				includeNativeShare = true,
				currencies = new List<string>()
			};
			_topBarHub = UITopBarHub.Show(parms);
			_topBarHub.gameObject.name += " (Hero Yearbook)";
		}
	}

	private void OnDisable()
	{
		if (_topBarHub != null)
		{
			_topBarHub.Remove();
			_topBarHub = null;
		}
	}

	public void OnClick(HeroPickerItemController.HeroPickerOnClickData data)
	{
		RalveRen app = RalveRen.Instance;
		// Heroes flagged JustUnlocked open even while clicks are blocked. Empty IDs do nothing,
		// and so do IDs that the inspected profile does not own.
		if (app != null && !string.IsNullOrEmpty(data.CharacterID) && (_allowClicks || data.JustUnlocked))
		{
			CharacterInstance character = _controller.CurrentProfileInspecting.CharacterManager.GetCharacterById(data.CharacterID);
			if (character != null)
			{
				UIHeroProfileHub.Show(character.ID, data.JustUnlocked, false);
			}
		}
	}

	public override void OnBack()
	{
		if (_allowClicks)
		{
			// The committed search is cleared before going back, so the next visit is not filtered
			// by text.
			ResetSearchBar();
			_app.GetURLHandler().HandleURL(string.Format("ui://{0}?uikey={1}&n=1&uirollback=destructive&uitransition={2}", "gobackpast", UIKey, UITransitionManager.Transition.FadeOutInViaBlack));
		}
	}

	public void ResetSearchBar()
	{
		SearchText.text = string.Empty;
		_controller.SearchString = SearchText.text;
	}

	public void OnStore()
	{
		if (_allowClicks)
		{
			StoreHub.Show(StoreProductType.Special);
		}
	}

	public void OnSearch()
	{
		if (_allowClicks)
		{
			_args.Remove("softSearchText");
			// Submitting the placeholder stores null, which IsFilteredHero treats as no text
			// filter. Both branches of the toggle in setDamageType yield Unset when given Unset,
			// so this also clears the damage filter and rebuilds the grid.
			_controller.SearchString = (SearchText.text.Equals(SearchInputText.defaultText) ? null : SearchText.text);
			setDamageType(BattleManager.DamageType.Unset);
		}
	}

	public void OnDamageTypeA()
	{
		if (_allowClicks)
		{
			setDamageType(BattleManager.DamageType.DamageTypeA);
		}
	}

	public void OnDamageTypeB()
	{
		if (_allowClicks)
		{
			setDamageType(BattleManager.DamageType.DamageTypeB);
		}
	}

	public void OnDamageTypeC()
	{
		if (_allowClicks)
		{
			setDamageType(BattleManager.DamageType.DamageTypeC);
		}
	}

	/// <summary>
	/// Owned heroes come from the controller already filtered and sorted by power. Each display ID
	/// that is not owned and not filtered out becomes a prototype entry. Unlockable prototypes are
	/// inserted at the front and the rest are appended, so IDs [p1, p2, p3] with only p3 unlockable
	/// give [p3, p1, p2]. For another profile the display IDs are its owned IDs, so the prototype
	/// list stays empty. NotFoundText is shown only when both lists are empty.
	/// </summary>
	public List<HeroPickerItemController> SetupWithAllOwnableCharacters(HeroPickerItemController.OnClick onClickAction, GameObject optionalFirstItem = null)
	{
		float tStart = UnityEngine.Time.realtimeSinceStartup;
		ProtoDBManager protodb = _app.GetProtoDB();
		string[] allProtos = _controller.GetAllDisplayCharacterId();
		List<CharacterInstance> ownedCharacterList = _controller.GetHeroLibraryCharacterInstanceList();
		List<CharacterPrototype> characterPrototypeList = new List<CharacterPrototype>(allProtos.Length);
		for (int count = 0; count < allProtos.Length; count++)
		{
			string protoId = allProtos[count];
			CharacterPrototype prototype = protodb.GetPrototype<CharacterPrototype>(protoId);
			// This scans the owned list once per display ID, so the cost is display IDs times
			// owned heroes.
			bool isOwned = ownedCharacterList.Exists((CharacterInstance character) => character.ProtoID == protoId);
			// IDs with no prototype produce null, and IsFilteredHero rejects null, so those IDs
			// are skipped.
			if (!isOwned && !_controller.IsFilteredHero(prototype))
			{
				if (_controller.CanUnlockCharacter(protoId))
				{
					characterPrototypeList.Insert(0, prototype);
				}
				else
				{
					characterPrototypeList.Add(prototype);
				}
			}
		}
		NotFoundText.gameObject.SetActive(ownedCharacterList.Count + characterPrototypeList.Count == 0);
		float delta = UnityEngine.Time.realtimeSinceStartup - tStart;
		LoggingManager.Log("SetupWithAllOwnableCharacters took " + delta);
		List<HeroPickerItemController> heroControllers = selector.Setup(_controller.CurrentProfileInspecting, onClickAction, characterPrototypeList, ownedCharacterList, optionalFirstItem);
		if (_controller.IsMyProfileInspecting())
		{
			SetupFTUE(heroControllers);
		}
		return heroControllers;
	}

	/// <summary>
	/// Shows at most one FTUE step, checking in order: the first-unlock step, then the gear step,
	/// then an extra unlock step. Each step picks one hero card, attaches a UIHighlight to its
	/// bottom border and makes that highlight current. The click callback forwards the tap to that
	/// card. If no matching card is in the filtered list, no highlight is shown.
	/// </summary>
	private void SetupFTUE(List<HeroPickerItemController> controllers)
	{
		TrackingManager trackingManager = _app.GetTrackingManager();
		ProfileData profileData = _app.GetProfile().ProfileData;
		if (!profileData.HasSeen(FTUESeenFlags.CharacterUnlock) && !profileData.HasSeen(FTUESeenFlags.FTUEEnd))
		{
			// Picks the first card that is ready to unlock, which is -1 when there is none.
			int count = -1;
			for (int i = 0; i < controllers.Count; i++)
			{
				if (controllers[i].IsReadyToUnlock())
				{
					count = i;
					break;
				}
			}
			if (count != -1)
			{
				UIHighlight highlight = controllers[count].bottomBorder.gameObject.AddComponent<UIHighlight>();
				highlight.highlightName = "CharacterUnlockButton";
				UIHighlightControllerParams ftuePara = new UIHighlightControllerParams
				{
					eventManager = _app.GetEventManager(),
					highlight = highlight,
					size = new Vector2(200f, 200f),
					clickCallback = delegate
					{
						// count is captured by this closure and is not changed after the loop, so
						// the callback targets the card found above.
						controllers[count].OnTapToUnlockClicked();
						_app.GetEventManager().TriggerEvent(new ObjectEvent(ImportantFTUEUIController.CloseImportantFTUEPopup, null));
					}
				};
				profileData.TryMarkAsTempSeen("FTUE_ClickFirstHeroUnlockButton", trackingManager);
				ImportantFTUEUIController.Show(_loc.T("ftue_popupwindow_unlock_batman"), UIWidget.Pivot.Top, UILayerEnums.BloopLayer, false);
				_app.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, ftuePara);
			}
		}
		else if (!profileData.HasSeen(FTUESeenFlags.Gear) && !profileData.HasSeen(FTUESeenFlags.FTUEEnd))
		{
			int count = -1;
			for (int j = 0; j < controllers.Count; j++)
			{
				HeroPickerItemController item = controllers[j];
				// Matches one fixed prototype ID. If a search or damage filter hides that hero, no
				// gear step is shown.
				if (item.GetCharacterPrototypeID() == "proto_greenlantern_b")
				{
					count = j;
					break;
				}
			}
			if (count != -1)
			{
				UIHighlight highlight = controllers[count].bottomBorder.gameObject.AddComponent<UIHighlight>();
				highlight.highlightName = "CharacterUnlockButton";
				UIHighlightControllerParams ftuePara = new UIHighlightControllerParams
				{
					eventManager = _app.GetEventManager(),
					highlight = highlight,
					size = new Vector2(200f, 200f),
					clickCallback = delegate
					{
						controllers[count].OnIconClicked();
					}
				};
				profileData.TryMarkAsTempSeen("FTUE_ClickOnHeroForUpgrades", trackingManager);
				_app.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, ftuePara);
			}
		}
		else
		{
			// This step runs only after FTUEExtraBaneEnded has been seen and before
			// FTUEExtraUnlockBaneEnded has been seen.
			if (profileData.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded) || !profileData.HasSeen(FTUESeenFlags.FTUEExtraBaneEnded))
			{
				return;
			}
			int count = -1;
			for (int k = 0; k < controllers.Count; k++)
			{
				HeroPickerItemController item = controllers[k];
				if (item.GetCharacterPrototypeID() == "proto_sinestro_s")
				{
					count = k;
					break;
				}
			}
			if (count != -1)
			{
				UIHighlight highlight = controllers[count].bottomBorder.gameObject.AddComponent<UIHighlight>();
				highlight.highlightName = "CharacterUnlockButton";
				UIHighlightControllerParams ftuePara = new UIHighlightControllerParams
				{
					eventManager = _app.GetEventManager(),
					highlight = highlight,
					size = new Vector2(200f, 200f),
					clickCallback = delegate
					{
						controllers[count].OnTapToUnlockClicked();
					}
				};
				profileData.TryMarkAsTempSeen("FTUE_ClickUnlockBane", trackingManager);
				_app.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, ftuePara);
			}
			else
			{
				// When the target card is absent, this fires the step's ended flag instead of
				// highlighting anything.
				_app.GetFTUEManager().TriggerEvent(FTUESeenFlags.FTUEExtraUnlockBaneEnded, null);
			}
		}
	}
}
