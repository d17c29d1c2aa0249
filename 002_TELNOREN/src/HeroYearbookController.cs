using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeroYearbookController : BaseRoomUIController, IEventListener
{
    public GenericHeroSelectorController selector;
    public UILabel SearchText;
    public UILabel NotFoundText;
    public UIInput SearchInputText;
    public UISprite GetMoreFrame;
    public GameObject storeUpsell;

    /// <summary>
    /// Current affinity filter, where Unset means no filter; it changes only through setDamageType,
    /// which toggles it.
    /// </summary>
    private BattleManager.DamageType _damageType = BattleManager.DamageType.Unset;
    /// <summary>
    /// Per-visit state: OnEnter reads the keys searchText, softSearchText and damageType from it,
    /// and filter changes write them back, so the screen's filters persist between visits.
    /// </summary>
    private Json.Value _args;    

    /// <summary>
    /// Both arrays are indexed in the enumeration order of UIAnimationUtils.DamageTypeToSprite, so
    /// each needs at least as many entries as that map.
    /// </summary>
    public UISprite[] AffinityToggle;
    public UISprite[] AffinityToggleIcon;

    private UITopBarHub _topBarHub;

    public static readonly string UIKey = "antfarm.yearbook";

    public float tweenInTime = 0.1f;
    public float TweenSpeed = 2.0f;

    /// <summary>
    /// Set from the HeroPickerSetClickAbility event data; while it is false the screen's buttons
    /// ignore input.
    /// </summary>
    private bool _allowClicks = true;

    /// <summary>
    /// Text of the last search actually run; this value, not the live input, drives filtering. It
    /// starts empty, and an empty string matches every name because any string contains it.
    /// </summary>
    private string _lastExecutedSearchText = string.Empty;

    /// <summary>
    /// Localized placeholder text, also used to tell an untouched input apart from typed text.
    /// </summary>
    private string _defaultSearchText = string.Empty;

    /// <summary>
    /// Opens the screen by URL. uikey selects this UI, the transition fades through black and the
    /// layer is the default screen layer. Any room parameters are flattened into extra query pairs
    /// joined with '&amp;'.
    /// </summary>
    public static void Show(HeroesWatchtowerRoomParams roomParam = null)
    {
        string url = string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}",
            UIKey, UITransitionManager.Transition.FadeOutInViaBlack, UILayerEnums.DefaultScreenLayer);
        if (roomParam != null) 
        {
            url += '&' + StringlyTypedJsonHelper.JsonObjectToQueryString(roomParam.ToJsonObject());
        }
        RalveRen.Instance.GetURLHandler().HandleURL(url);
    }

    protected override void OnEnter(int direction, object param)
    {
        // A missing or non-Json param yields an empty object, so the key lookups below can still
        // run.
        _args = (param as Json.Value) ?? Json.Factory.CreateObject(null);

        _defaultSearchText = RalveRen.Instance.GetLocalizationManager().T("tf_search");
        SearchInputText.defaultText = _defaultSearchText;
        NotFoundText.gameObject.SetActive(false);
        NotFoundText.text = RalveRen.Instance.GetLocalizationManager().T("tf_search_hero_not_found");

        // An executed search restores both the filter and the visible input text.
        if(_args["searchText"].IsEmpty == false)
        {
            _lastExecutedSearchText = _args["searchText"].AsString;
            SearchInputText.value = _lastExecutedSearchText;
            SearchText.text = _lastExecutedSearchText;
        }
        // setDamageType also builds the list, so it runs after the search text is restored, and
        // the list is then filtered by both the search and the affinity.
        if (_args["damageType"].IsEmpty)
        {
            this.setDamageType(BattleManager.DamageType.Unset);
        }
        else
        {
            this.setDamageType(Json.Converter.AsEnum<BattleManager.DamageType>(_args["damageType"]));
        }
        // softSearchText is text that was typed but never searched. It is put back into the input
        // and label but not into _lastExecutedSearchText, so it does not filter anything.
        if(!_args["softSearchText"].IsEmpty)
        {
            string searchText = _args["softSearchText"].AsString;
            SearchInputText.value = searchText;
            SearchText.text = searchText;
        }
        
        // The panel starts fully transparent and tweens its alpha in over tweenInTime, and the
        // scroll view is reset to its start.
        UIPanel panel = GetComponent<UIPanel>();
        panel.alpha = 0f;
        TweenAlpha.Begin(this.gameObject, tweenInTime, TweenSpeed);
		this.GetComponentInChildren<UIScrollView>().ResetPosition();
        
        // Paired with DetachListener in OnExit.
        RalveRen.Instance.GetEventManager().AddListener(this, HeroPickerItemController.HeroPickerSetClickAbilityEventName);
    }

    protected override void OnExit(int direction)
    {
        base.OnExit(direction);

        // Text typed but not searched is saved as softSearchText for the next visit. If the label
        // still shows the placeholder, an empty string is stored instead, so the placeholder is
        // not restored as if it were typed text.
        if(SearchText.text != _lastExecutedSearchText)
        {
            if(SearchText.text != _defaultSearchText)
            {
                _args["softSearchText"] = Json.Factory.CreateString(SearchText.text);
            }
            else
            {
                _args["softSearchText"] = Json.Factory.CreateString(string.Empty);
            }
        }        

        RalveRen.Instance.GetEventManager().DetachListener(this, HeroPickerItemController.HeroPickerSetClickAbilityEventName);
    }

    public bool HandleEvent(IEvent e)
    {
        if (e.GetName().Equals(HeroPickerItemController.HeroPickerSetClickAbilityEventName))
        {
            // The event data must be a bool; the cast throws otherwise.
            _allowClicks = (bool)e.GetData();
        }
        return false;
    }

    /// <summary>
    /// Toggles the affinity filter: passing the current value clears it back to Unset, and any
    /// other value selects it. Example: with filter A, OnDamageTypeA gives Unset; with filter A,
    /// OnDamageTypeB gives B. The result is stored in _args as the enum name, the list is rebuilt,
    /// and the toggle visuals are updated.
    /// </summary>
    protected void setDamageType(BattleManager.DamageType value)
    {
        if (_damageType == value)
        {
            _damageType = BattleManager.DamageType.Unset;
        }
        else
        {
            _damageType = value;
        }
        _args["damageType"] = Json.Factory.CreateString(_damageType.ToString());

        SetupWithAllOwnableCharacters(OnClick, storeUpsell);
            
        int i = 0;
        // Only the toggle matching the selected type is shown. With no filter every icon has full
        // alpha and saturation; otherwise every icon is dimmed to 0.5 and desaturated.
        foreach (KeyValuePair<BattleManager.DamageType,string> pair in UIAnimationUtils.DamageTypeToSprite)
        {            
            AffinityToggle[i].gameObject.SetActive(pair.Key == _damageType);
            AffinityToggleIcon[i].alpha = (_damageType == BattleManager.DamageType.Unset) ? 1f : 0.5f;
            AffinityToggleIcon[i].Desaturated = !(_damageType == BattleManager.DamageType.Unset);

            ++i;
        }
    }   

    void OnEnable()
    {
        RalveRen app = RalveRen.Instance;
        // The top bar is created once per enable. The null check stops a second bar while one is
        // live, and OnDisable clears the field so the next enable builds a new one.
        if (app != null && _topBarHub == null)
        {
            UITopBarHub.UITopBarParams hubParams = new UITopBarHub.UITopBarParams()
            {
                name = app.GetLocalizationManager().T("tf_goheroprofile")
                ,currencies = new List<string>()
            };
            _topBarHub = UITopBarHub.Show(hubParams);
            _topBarHub.name += " (Hero Yearbook)";
            
        }
    }

    void OnDisable()
    {
        if (_topBarHub != null)
        {
            _topBarHub.Remove();
            _topBarHub = null;
        }
    }

    /// <summary>
    /// Opens the hero profile for the tapped character. It needs an app and a non-empty
    /// CharacterID. A just-unlocked hero opens even while clicks are blocked, and a character not
    /// found in the profile is ignored.
    /// </summary>
    public void OnClick(HeroPickerItemController.HeroPickerOnClickData data)
    {
        RalveRen app = RalveRen.Instance;
        if (app != null && !string.IsNullOrEmpty(data.CharacterID))
        {
            if (_allowClicks || data.JustUnlocked){
                var charInstance = app.GetProfile().CharacterManager.GetCharacterById(data.CharacterID);
                if (charInstance != null)
                {
                    UIHeroProfileHub.Show(charInstance.ID, data.JustUnlocked);
                }
                    
            }
        }
    }

    public override void OnBackClicked()
    {
        if(_allowClicks){
            // Goes back one step (n=1) from this screen with a destructive rollback, using the
            // same fade as Show.
            var url = string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}",
                UIKey, UITransitionManager.Transition.FadeOutInViaBlack);
            RalveRen.Instance.GetURLHandler().HandleURL(url);
        }
    }

    public void OnStore()
    {
        if(_allowClicks){
            StoreHub.Show(StoreProductType.Special);
        }
    }

    public void OnSearch()
    {
        if(_allowClicks){
            // Running a search commits the input text, drops any saved soft text and clears the
            // affinity filter. setDamageType(Unset) always ends at Unset, whatever the current
            // filter, and it also rebuilds the list.
            _lastExecutedSearchText = SearchText.text;
            _args["searchText"] = Json.Factory.CreateString(SearchText.text);
            _args.Remove("softSearchText");
            setDamageType(BattleManager.DamageType.Unset);            
        }            
    }

    public void OnDamageTypeA()
    {
        if(_allowClicks){
            setDamageType(BattleManager.DamageType.DamageTypeA);
        }
    }

    public void OnDamageTypeB()
    {
        if(_allowClicks){
            setDamageType(BattleManager.DamageType.DamageTypeB);
        }
    }

    public void OnDamageTypeC()
    {
        if(_allowClicks){
            setDamageType(BattleManager.DamageType.DamageTypeC);
        }
    }

    /// <summary>
    /// Returns true when the character should be left out and false when it passes the filters; a
    /// null character returns true, so the caller leaves it out. The search applies only if the
    /// executed text differs from the input's placeholder, and it matches case-insensitively
    /// against the localized name and subname. Example: a search for "ka" keeps a hero whose
    /// subname is "Kai" and hides one named "Lor" with subname "Mira". A set affinity then hides
    /// any character of another damage type.
    /// </summary>
    public bool IsDisplayHeroProto(CharacterInstance charInstance)
    {
        if (charInstance == null)
        {
            //indicating failure to find a character instance with id in Profile. assume display
            return true;
        }
        
        string name = RalveRen.Instance.GetLocalizationManager().T(charInstance.GetPrototype().name).ToLower();
        string subName = RalveRen.Instance.GetLocalizationManager().T(charInstance.GetPrototype().subname).ToLower();
        var searchText = _lastExecutedSearchText.ToLower();
        if ((_lastExecutedSearchText != SearchInputText.defaultText)
            && !name.Contains(searchText) && !subName.Contains(searchText))
        {
            return true;
        }
        // Search by affinity
        if ((_damageType != BattleManager.DamageType.Unset)
            && (charInstance.GetDamageType() != _damageType))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies the same filters to a prototype but with the opposite sense, where true means show.
    /// A null prototype returns false, and the damage type comes from proto.damageType rather than
    /// from a character instance.
    /// </summary>
    public bool ShouldDisplayHeroProto(CharacterPrototype proto)
    {
        if (proto == null)
        {
            return false;
        }
        
        string name = RalveRen.Instance.GetLocalizationManager().T(proto.name).ToLower();
        string subName = RalveRen.Instance.GetLocalizationManager().T(proto.subname).ToLower();
        var searchText = _lastExecutedSearchText.ToLower();
        if ((_lastExecutedSearchText != SearchInputText.defaultText)
            && !name.Contains(searchText)
            && !subName.Contains(searchText))
        {
            return false;
        }
        // Search by affinity
        if ((_damageType != BattleManager.DamageType.Unset)
            && (proto.damageType != _damageType))
        {
            return false;
        }            
        return true;
    }

    /// <summary>
    /// Applies the current filters to the owned characters, toggles the not-found label and logs
    /// the elapsed time. It then runs whichever first-time-user highlight step matches the
    /// profile's seen flags over the controller list it returns.
    /// </summary>
    public List<HeroPickerItemController> SetupWithAllOwnableCharacters(
        HeroPickerItemController.OnClick onClickAction, GameObject optionalFirstItem = null)
    {
        float start = Time.realtimeSinceStartup;
        ProtoDBManager protoDb = RalveRen.Instance.GetProtoDB();
        string[] ownableHeroes = RalveRen.Instance.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();

        List<string> ownedCharactersBeforeSearching = new List<string>();
        List<CharacterInstance> ownedCharacters = RalveRen.Instance.GetProfile().CharacterManager.OwnedCharacters;

        List<CharacterInstance> resultOwnedCharacters = new List<CharacterInstance>();

        // Walks the owned characters from last to first, so the collected lists are in reverse
        // profile order. Each character kept records its ProtoID, which later excludes that
        // prototype from the ownable pass.
        for (int i = ownedCharacters.Count - 1; i >= 0; --i)
        {
            if (!IsDisplayHeroProto(ownedCharacters[i]))
            {
                var proto = ownedCharacters[i].GetPrototype();
                ownedCharactersBeforeSearching.Add(proto.ProtoID);
                resultOwnedCharacters.Add(ownedCharacters[i]);
            }
        }

        // The not-found label shows when no owned character passes the filters.
        NotFoundText.gameObject.SetActive(ownedCharactersBeforeSearching.Count == 0);

        for (int i = 0; i < ownableHeroes.Length; ++i)
        {
            string ownableHero = ownableHeroes[i];
            if (!ownedCharactersBeforeSearching.Contains(ownableHero))
            {
                CharacterPrototype proto = protoDb.GetPrototype<CharacterPrototype>(ownableHero);
                if (ShouldDisplayHeroProto(proto))
                {
                }
            }
        }

        // Elapsed wall-clock seconds, measured with realtimeSinceStartup so the time scale does
        // not affect it.
        float end = Time.realtimeSinceStartup - start;
        LoggingManager.Log("SetupWithAllOwnableCharacters took " + end);

        List<HeroPickerItemController> controllers = new List<HeroPickerItemController>();

        TrackingManager tracker = RalveRen.Instance.GetTrackingManager();
        ProfileData profileData = RalveRen.Instance.GetProfile().ProfileData;

        // At most one FTUE branch runs, checked in order. The first runs while neither
        // CharacterUnlock nor FTUEEnd has been seen. The second runs once CharacterUnlock is seen
        // but Gear and FTUEEnd are not. The third runs when FTUEExtraBaneEnded is seen but
        // FTUEExtraUnlockBaneEnded is not.
        if (!profileData.HasSeen(FTUESeenFlags.CharacterUnlock) && !profileData.HasSeen(FTUESeenFlags.FTUEEnd))
        {
            // Highlight the first unlock button in the chain
            for (int i = 0; i < controllers.Count; ++i)
            {
                if (controllers[i].IsReadyToUnlock())
                {
                    // The highlight is attached to the item's bottom border and named
                    // CharacterUnlockButton.
                    UIHighlight highlight = controllers[i].bottomBorder.gameObject.AddComponent<UIHighlight>();
                    highlight.highlightName = "CharacterUnlockButton";

                    var hParams = new UIHighlightControllerParams()
                    {
                        eventManager = RalveRen.Instance.GetEventManager(),
                        highlight = highlight,
                        size = new Vector2(200, 200),
                        clickCallback = delegate
                        {
                            // The loop breaks right after building this callback, so the shared
                            // loop variable i still holds the matched index when the callback
                            // later runs.
                            controllers[i].OnTapToUnlockClicked();
                            // Firing this event makes the ImportantFTUEUIController shown below
                            // hide itself through its HandleEvent.
                            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(
                                ImportantFTUEUIController.CloseImportantFTUEPopup, null));
                        },
                    };

                    // Marks the step as temporarily seen, shows the popup at the top of BloopLayer
                    // without a portrait, then makes the highlight current.
                    profileData.TryMarkAsTempSeen("FTUE_ClickFirstHeroUnlockButton", tracker);
                    ImportantFTUEUIController.Show(RalveRen.Instance.GetLocalizationManager().T("ftue_popupwindow_unlock_batman"),
                        UIWidget.Pivot.Top, UILayerEnums.BloopLayer, false);
                    RalveRen.Instance.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, hParams);
                    break;
                }
            }
        }
        else if (!profileData.HasSeen(FTUESeenFlags.Gear) && !profileData.HasSeen(FTUESeenFlags.FTUEEnd))
        {
            // Highlight Hal's hero item
            for (int i = 0; i < controllers.Count; ++i)
            {
                HeroPickerItemController ctrl = controllers[i];
                if (ctrl.GetCharacterPrototypeID() == "proto_greenlantern_b")
                {
                    UIHighlight highlight = controllers[i].bottomBorder.gameObject.AddComponent<UIHighlight>();
                    highlight.highlightName = "CharacterUnlockButton";
                    
                    var hParams = new UIHighlightControllerParams()
                    {
                        eventManager = RalveRen.Instance.GetEventManager(),
                            highlight = highlight,
                            size = new Vector2(200, 200),
                            clickCallback = delegate
                            {
                                controllers[i].OnIconClicked();
                            },
                    };

                    profileData.TryMarkAsTempSeen("FTUE_ClickOnHeroForUpgrades", tracker);
                    RalveRen.Instance.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, hParams);
                    break;
                }
            }
        }
        // Highlight the Bane unlock button once the extra Bane tutorial has ended.
        else if (!profileData.HasSeen(FTUESeenFlags.FTUEExtraUnlockBaneEnded) && profileData.HasSeen(FTUESeenFlags.FTUEExtraBaneEnded))
        {
            // Records whether a matching item that is ready to unlock was highlighted.
            bool tutDone = false;

            for (int i = 0; i < controllers.Count; ++i)
            {
                HeroPickerItemController ctrl = controllers[i];

                if (ctrl.GetCharacterPrototypeID() == "proto_sinestro_s" && controllers[i].IsReadyToUnlock())
                {
                    UIHighlight highlight = controllers[i].bottomBorder.gameObject.AddComponent<UIHighlight>();
                    highlight.highlightName = "CharacterUnlockButton";

                    var hParams = new UIHighlightControllerParams()
                    {
                        eventManager = RalveRen.Instance.GetEventManager(),
                        highlight = highlight,
                        size = new Vector2(200, 200),
                        clickCallback = delegate
                        {
                            controllers[i].OnTapToUnlockClicked();
                        },
                    };

                    tutDone = true;

                    profileData.TryMarkAsTempSeen("FTUE_ClickUnlockBane", tracker);
                    RalveRen.Instance.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, hParams);
                    break;
                }
            }

            // With no eligible item, the FTUE manager is sent the step's end flag directly instead
            // of a highlight being shown.
            if (!tutDone)
            {
                RalveRen.Instance.GetFTUEManager().TriggerEvent(FTUESeenFlags.FTUEExtraUnlockBaneEnded, null);
            }
        }

        return controllers;   
    }
}
