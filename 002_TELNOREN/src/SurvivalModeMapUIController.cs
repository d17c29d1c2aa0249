/*
 * Runs the survival mode map screen. OnEnter caches the app and localization managers, then builds
 * the screen in a fixed order: it spawns map markers for every threat node, fills the hero picker,
 * and sets the threat level frame. One frame later it builds the reward and event card lists.
 * Event cards and map markers are matched by node proto ID, so selecting an event highlights its
 * marker and opens the info card, while ShowRewards swaps the info card for the reward panel.
 * While the screen is shown it listens for three survival mode messages and refreshes the rollover
 * timer every frame. OnExit detaches the listeners and clears the cached app.
 */
using System;
using System.Collections.Generic;
using UISystem;
using UnityEngine;

public class SurvivalModeMapUIController : BaseRoomUIController, IEventListener
{
    [Header("Active Threats")]
    private SurvivalModeMapMarkerUIController[] mapMarkers;
    /// <summary>
    /// Every marker object spawned by RefreshMapUI, both real and copies, so three per node. The
    /// next refresh destroys all of them before spawning new ones.
    /// </summary>
    private List<GameObject> _spawnedMarkerObjects = new List<GameObject>();
    public UIWidget mapTexture;
    public UIWidget mapReferenceSprite;
    public UICenterOnChild centerOnChildScript;
    public GameObject MapMarkerTemplate;

    [Header("Rewards")]
    public GameObject RewardCardTemplate;
    public UIGrid RewardGrid;
    public UIScrollView RewardScrollView;
    public UISprite RewardBG;
    public TweenPosition RewardTween;
    public UILabel allNodesCompleteLabel;
    public UIButton RewardButton;

    [Header("Events")]
    public GameObject EventCardTemplate;
    public UIGrid EventGrid;
    public UIScrollView EventScrollView;
    public GameObject EventInfoCard;

    [Header("Timer")]
    [SerializeField] private UILabel timeRemainingLabel = null;
    /// <summary>
    /// Starts at -1, so the first Update that sees any other time value writes the label.
    /// </summary>
    private long _lastTimeRemaining = -1;

    [Header("Extras")]
    [SerializeField] private UILabel threatDescription = null;
    [SerializeField] private UILabel threatSubDescription = null;
    [SerializeField] private UISprite threatFrame = null;
    [SerializeField] private UISprite threatFrameLeft = null;
    [SerializeField] private UISprite threatFrameRight = null;

    [Header("-TEMPORARY-")]
    [SerializeField] private UILabel temporaryInfoLabel = null;

    /// <summary>
    /// Filter for the hero picker. Unset shows every damage type. setDamageType toggles it, and
    /// PopulatePickerGrid and UpdateAffinityToggles read it.
    /// </summary>
    private BattleManager.DamageType _damageType;
    private RalveRen _app;
    private LocalizationManager _loc;
    /// <summary>
    /// Loaded in OnEnter before PopulatePickerGrid, which instantiates it once per listed hero.
    /// </summary>
    private GameObject _pickerItemPrefab;

    public static readonly string UIKey = "SurvivalModeMapUI";
    public static readonly string UIKey_4_3 = "SurvivalModeMapUI_4_3";

    // filter buttons
    public UISprite[] AffinityToggle;
    public UISprite[] AffinityToggleIcon;

    public UIScrollView heroScrollView;
    public UIGrid heroScrollGrid;
    public UILabel noCharactersLabel;
    /// <summary>
    /// Rebuilt by each PopulatePickerGrid call. KillToolTips walks it to close open tooltips.
    /// </summary>
    private List<HeroPickerItemController> PickerGridCharacters;
    private List<SurvivalModeMapEventCardUIController> eventCardList;
    /// <summary>
    /// Proto ID last passed to OnEventClicked, stored even when that call returns early.
    /// ShowRewards uses it to reopen that event when the reward panel is already showing.
    /// </summary>
    private string _lastClickedEvent = string.Empty;


    private void Awake()
    {

    }

    /// <summary>
    /// Chooses the 4:3 layout key when the screen has that aspect ratio, and otherwise the default
    /// key. It then asks the URL handler to show the screen with a safe rollback and a long fade
    /// through black.
    /// </summary>
    public static void Show()
    {
        bool ratio_4_3 = AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3;
        string uiKey = UIKey;
        if (ratio_4_3)
        {
            uiKey = UIKey_4_3;
        }
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}", uiKey, UITransitionManager.Transition.FadeOutInViaBlackLongIn, UILayerEnums.DefaultScreenLayer));
    }

    /// <summary>
    /// _app and _loc are set first because RefreshMapUI, the picker and the threat info all read
    /// them. RefreshMapUI runs before the deferred lists are built, since PopulateEventList ends by
    /// calling OnEventClicked, which walks mapMarkers.
    /// </summary>
    protected override void OnEnter(int direction, object param)
    {
        _app = RalveRen.Instance;
        _loc = _app.GetLocalizationManager();


        SetRoom(SurvivalModeWatchtowerRoom.RoomName, new SurvivalModeWatchtowerRoomParams());
        AddScreenAdornments();

        RefreshMapUI();

        // The reward and event lists are built one frame after entry, not during this call.
        StartCoroutine(_app.DoAfterFrames(1, () =>
        {
            PopulateRewardList();
            PopulateEventList();
        }));

        if (_app != null)
        {
            // These three subscriptions are matched by the DetachListener calls in OnExit.
            // HandleEvent receives the messages.
            _app.GetEventManager().AddListener(this, SurvivalModeManager.SurvivalModeOpenedMessage);
            _app.GetEventManager().AddListener(this, SurvivalModeManager.SurvivalModeClosedMessage);
            _app.GetEventManager().AddListener(this, SurvivalModeManager.SurvivalModeRolledOverMessage);
        }
        
        // Starting a drag on the hero list closes every hero tooltip through KillToolTips. The
        // finish handler does nothing.
        heroScrollView.onDragStarted += OnStartScrollingSuperheroesList;
        heroScrollView.onDragFinished += OnFinishScrollingSuperheroesList;
        _pickerItemPrefab = Resources.Load(Files.heroPrefab_95) as GameObject;
        PopulatePickerGrid();
        UpdateAffinityToggles();

        UpdateThreatsInfo();

        FloatersUIController floatersUIController = FindObjectOfType<FloatersUIController>();
        if (floatersUIController != null)
        {
            floatersUIController.HideAll();
        }

        // Fires the tutorial trigger after the screen is fully built.
        _app.GetFTUEManager().TriggerEvent(FTUETrigger.EnterRedAlertsTrigger, null);
    }

    /// <summary>
    /// Detaches the three message listeners and shows the floaters that OnEnter hid. Setting _app
    /// to null makes Update and RefreshMapUI return early until the screen is entered again.
    /// </summary>
    protected override void OnExit(int direction)
    {
        if (_app != null)
        {
            _app.GetEventManager().DetachListener(this, SurvivalModeManager.SurvivalModeOpenedMessage);
            _app.GetEventManager().DetachListener(this, SurvivalModeManager.SurvivalModeClosedMessage);
            _app.GetEventManager().DetachListener(this, SurvivalModeManager.SurvivalModeRolledOverMessage);

            FloatersUIController floatersUIController = FindObjectOfType<FloatersUIController>();
            if (floatersUIController != null)
            {
                floatersUIController.ShowAll();
            }

            _app = null;
        }
    }

    /// <summary>
    /// Rebuilds the rollover timer text only when the manager's TimeRemaining value changes, so it
    /// avoids formatting and localizing on every frame.
    /// </summary>
    private void Update()
    {
        if (_app == null)
        {
            return;
        }
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();
        if (mgr == null)
        {
            return;
        }

        long timeRemaining = mgr.TimeRemaining;
        if (_loc != null && timeRemaining != _lastTimeRemaining)
        {
            string timestamp = TimeHelpers.FormatTimeRemaining(_app.GetLocalizationManager(), timeRemaining);
            // The pair "0", timestamp fills placeholder 0 of the localized string with the
            // formatted time.
            timeRemainingLabel.text = _loc.T("tf_survival_mode_map_rollover_timer", new string[] { "0", timestamp });
            _lastTimeRemaining = timeRemaining;
        }
    }

    /// <summary>
    /// First jumps the reward list to one end, then shifts it down by whole grid cells based on
    /// progress. For example, with 4 cleared nodes the offset is -1, so it moves 3 cells, or 1 cell
    /// on 4:3 screens, where the offset is -3. With 0 cleared nodes the move is negative. When
    /// restrictWithinPanel is set, RestrictWithinBounds then clamps the result back inside the
    /// panel.
    /// </summary>
    private void ScrollToReward(int clearedNodes)
    {
        // account for empty space at top by scrolling instead to max
        RewardScrollView.SetDragAmount(0, 1, false);
        // The shift is applied only when the view can actually scroll: either drag is not disabled
        // when the content fits, or the content overflows vertically.
        if (!RewardScrollView.disableDragIfFits || RewardScrollView.shouldMoveVertically)
        {
            int offset = -1;
            if (AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3)
            {
                offset = -3;
            }
            Vector3 relative = (Vector3.down * RewardGrid.cellHeight * (clearedNodes + offset));
            RewardScrollView.MoveRelative(relative);
            if (RewardScrollView.restrictWithinPanel)
            {
                RewardScrollView.RestrictWithinBounds(true);
            }
        }
    }

    /// <summary>
    /// Destroys every marker spawned by the last refresh, then spawns one real marker and two
    /// offset copies per node. Each one is set up with the same ThreatNode. It does nothing when
    /// _app is null, which is the case after OnExit.
    /// </summary>
    private void RefreshMapUI()
    {
        if (_app == null)
        {
            return;
        }
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();
        if (mgr == null)
        {
            return;
        }

        for (int k = 0; k < _spawnedMarkerObjects.Count; k++)
        {
            if (_spawnedMarkerObjects[k] != null)
            {
                Destroy(_spawnedMarkerObjects[k]);
            }
        }
        _spawnedMarkerObjects.Clear();
        List<SurvivalModeMapMarkerUIController> controllers = new List<SurvivalModeMapMarkerUIController>();
        for (int i = 0; i < mgr.TotalNodes; ++i)
        {
            SurvivalModeManager.ThreatNode node = mgr.GetNodeByIndex(i);
            ThreatNodePrototype proto = node.PrototypeNode;
            SurvivalModeMapMarkerUIController controller = SpawnMarker(proto.xPosition, proto.yPosition);
            List<SurvivalModeMapMarkerUIController> fakeControllers = SpawnFakeMarkers(proto.xPosition, proto.yPosition);
            // Setup runs after SpawnMarker has parented and positioned the object, so the marker
            // is already placed on the map texture.
            controller.Setup(_app, node);
            controllers.Add(controller);
            _spawnedMarkerObjects.Add(controller.gameObject);
            for (int j = 0; j < fakeControllers.Count; j++)
            {
                _spawnedMarkerObjects.Add(fakeControllers[j].gameObject);
                fakeControllers[j].Setup(_app, node);
            }
        }
        // mapMarkers is replaced on every refresh, and markers from earlier refreshes are
        // destroyed above.
        mapMarkers = controllers.ToArray();
    }

    /// <summary>
    /// Maps the node's normalized position onto the reference sprite. x becomes width*2*xPos and y
    /// becomes height*yPos - height/2, so yPos 0 to 1 spans the sprite height centred on zero. For
    /// example, width 100, height 200, xPos 0.25 and yPos 0.75 give (50, 50). height/2 is integer
    /// division.
    /// </summary>
    private SurvivalModeMapMarkerUIController SpawnMarker(float xPos, float yPos)
    {
        GameObject go = Instantiate(MapMarkerTemplate);
        go.transform.SetParent(mapTexture.transform);
        float xCoord = mapReferenceSprite.width * 2 * xPos;
        float yCoord = mapReferenceSprite.height * yPos - mapReferenceSprite.height / 2;
        go.transform.localPosition = new Vector3(xCoord, yCoord, 0);
        go.transform.localScale = Vector3.one;
        go.SetActive(true);

        return go.GetComponent<SurvivalModeMapMarkerUIController>();
    }

    /// <summary>
    /// Spawns two copies of a node's marker. They use mapTexture's size rather than the reference
    /// sprite's, and sit one third of the texture width to the left and right of width/3*xPos. For
    /// example, width 900 and xPos 0.5 give x = 150 - 300 = -150 and 150 + 300 = 450. Both copies
    /// share the same y.
    /// </summary>
    private List<SurvivalModeMapMarkerUIController> SpawnFakeMarkers(float xPos, float yPos)
    {
        List<SurvivalModeMapMarkerUIController> controllerList = new List<SurvivalModeMapMarkerUIController>();

        //spawn on the left
        GameObject goL = Instantiate(MapMarkerTemplate);
        goL.transform.SetParent(mapTexture.transform);
        // mapTexture.width / 3 is integer division, so a width of 1000 gives 333.
        float xCoordL = mapTexture.width / 3 * xPos - (mapTexture.width / 3);
        float yCoordL = mapTexture.height * yPos - mapTexture.height / 2;
        goL.transform.localPosition = new Vector3(xCoordL, yCoordL, 0);
        goL.transform.localScale = Vector3.one;
        goL.SetActive(true);

        GameObject goR = Instantiate(MapMarkerTemplate);
        goR.transform.SetParent(mapTexture.transform);
        float xCoordR = mapTexture.width / 3 * xPos + (mapTexture.width / 3);
        goR.transform.localPosition = new Vector3(xCoordR, yCoordL, 0);
        goR.transform.localScale = Vector3.one;
        goR.SetActive(true);

        controllerList.Add(goL.GetComponent<SurvivalModeMapMarkerUIController>());
        controllerList.Add(goR.GetComponent<SurvivalModeMapMarkerUIController>());

        return controllerList;
    }

    /// <summary>
    /// Always starts a battle with a single hero.
    /// </summary>
    public void OnBattleClicked()
    {
        int numHeroes = 1;
        _app.GetSurvivalModeManager().StartBattle(numHeroes);
    }

    /// <summary>
    /// The opened and closed messages rebuild only the map markers; the reward and event lists stay
    /// as they are. The rollover message queues a popup, and its accept button calls Show, which
    /// reloads this screen. The method returns false in every case.
    /// </summary>
    public bool HandleEvent(IEvent evnt)
    {
        if (evnt.GetName() == SurvivalModeManager.SurvivalModeOpenedMessage)
        {
            RefreshMapUI();
        }
        if (evnt.GetName() == SurvivalModeManager.SurvivalModeClosedMessage)
        {
            RefreshMapUI();
        }
        if (evnt.GetName() == SurvivalModeManager.SurvivalModeRolledOverMessage)
        {
            Action refreshMap = () =>
            {
                Show();
            };
            Helpers.QueueBasicPopup(_loc.T("tf_survival_mode_rollover_popup_title"),
                _loc.T("tf_survival_mode_rollover_popup_desc"),
                _loc.T("tf_survival_mode_rollover_popup_refresh"),
                 refreshMap,
                 closeOnAccept: true,
                 layer: UILayerEnums.ConfirmationLayer);
        }
        return false;
    }

    /// <summary>
    /// Navigates back one screen past this panel with a destructive rollback and a fade through
    /// black.
    /// </summary>
    public override void OnBack()
    {
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", PanelId, UITransitionManager.Transition.FadeOutInViaBlack));
    }


    /// <summary>
    /// Opens the top bar overlay only when the screen adornments tendril does not already hold one.
    /// This keeps a second bar from stacking up when the screen is re-entered.
    /// </summary>
    private void AddScreenAdornments()
    {
        UIScreenTendril uIScreenTendril = TendrilCollection.GetTendril<UIScreenTendril>("Screen Adornments");
        if (!uIScreenTendril.HasElementWithId(UITopBarHub.UIKey))
        {
            uIScreenTendril.OpenOverlay(UITopBarHub.UIKey, new UITopBarHub.UITopBarParams
            {
                name = _app.GetLocalizationManager().T("tf_watchtower_alert_system"),
                includeNativeShare = true,
                currencies = new List<string>
                {
                    Currency.HeroPoints
                }
            }, 140, null, TendrilFlag.None, null);
        }
    }

    public override void OnBackClicked()
    {
        OnBack();
    }

    #region InlinePicker Functionality

    /// <summary>
    /// Clears the grid, then adds one picker item for each unlocked owned hero that matches the
    /// damage type filter. Heroes are ordered by SortCharacter. The empty label is switched on
    /// first and switched off as soon as one item is added, so it stays visible only when nothing
    /// passed the filters.
    /// </summary>
    public void PopulatePickerGrid()
    {
        FrameworkHelpers.ClearChildrenUnderRootObject(heroScrollGrid.transform);

        Profile profile = _app.GetProfile();
        noCharactersLabel.gameObject.SetActive(true);

        // Sorts a copy of the owned list, so the character manager's own list order is left
        // unchanged.
        List<CharacterInstance> instances = new List<CharacterInstance>(profile.CharacterManager.OwnedCharacters);

        instances.Sort(SortCharacter);


        PickerGridCharacters = new List<HeroPickerItemController>();
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();

        for (int i = 0, ie = instances.Count; i < ie; i++)
        {
            CharacterInstance instance = instances[i];
            if (!instance.IsUnlocked())
            {
                continue;
            }

            // With the filter Unset, every damage type passes.
            if (_damageType != BattleManager.DamageType.Unset && instance.GetDamageType() != _damageType)
            {
                continue;
            }

            HeroPickerItemController item = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(_pickerItemPrefab, heroScrollGrid, false);
            item.Setup(gameObject, instance, false, false, true);
            item.drag.scrollView = heroScrollView;
            item.transform.parent = heroScrollGrid.transform;

            item.RemoveShardBar();

            // show current health bars and damage (if applicable)
            CharacterStatusData status = mgr.PlayerData.TryGetCharacterStatus(instance.ID);
            if (status != null)
            {
                // Bars are fractions of max HP at the hero's current rank and level. For example,
                // Health 300 and Shields 50 with max HP 1000 give 0.3 and 0.05. A hero with no
                // stored status is shown at full health with no shields.
                float maxHp = instance.GetMaxHP(instance.Rank, instance.Level);
                item.ShowHealthBars(status.Health / maxHp, status.Shields / maxHp);
                if (status.IsDead)
                {
                    item.SetDesaturated(true);
                }
            }
            else
            {
                item.ShowHealthBars(1, 0);
            }

            // set full health tooltip
            item.SetupHealthTooltip();

            PickerGridCharacters.Add(item);

            noCharactersLabel.gameObject.SetActive(false);
        }

        // Repositions the grid and invalidates the scroll bounds so the scroll view measures the
        // new items.
        heroScrollGrid.repositionNow = true;
        heroScrollGrid.Reposition();
        heroScrollView.InvalidateBounds();
        heroScrollView.Scroll(-0.001f);
    }

    /// <summary>
    /// Orders heroes so that live ones come before dead ones; a hero with no stored status counts
    /// as live. Ties are broken by power, highest first, then by name. For example, x at power 500
    /// and y at 700 gives 700 - 500 = 200, which is positive, so y sorts first.
    /// </summary>
    private int SortCharacter(CharacterInstance x, CharacterInstance y)
    {
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();
        CharacterStatusData statusX = mgr.PlayerData.TryGetCharacterStatus(x.ID);
        CharacterStatusData statusY = mgr.PlayerData.TryGetCharacterStatus(y.ID);
        bool xLive = true, yLive = true;
        if (statusX != null && statusX.IsDead)
        {
            xLive = false;
        }
        if (statusY != null && statusY.IsDead)
        {
            yLive = false;
        }

        if (xLive && !yLive)
        {
            return -1;
        }
        else if (!xLive && yLive)
        {
            return 1;
        }

        int c = y.GetPower() - x.GetPower();
        if (c == 0)
        {
            c = x.GetName().CompareTo(y.GetName());
        }
        return c;
    }


    private void OnFinishScrollingSuperheroesList()
    {
    }

    private void OnStartScrollingSuperheroesList()
    {
        KillToolTips();
    }

    /// <summary>
    /// Calls PickerGridCharacters, so it needs PopulatePickerGrid to have run first.
    /// </summary>
    private void KillToolTips()
    {
        for (int i = 0, ie = PickerGridCharacters.Count; i < ie; i++)
        {
            PickerGridCharacters[i].tooltip.ForceCloseTooltip();
        }
    }

    #endregion

    /// <summary>
    /// Walks DamageTypeToSprite in its enumeration order and pairs the i-th entry with
    /// AffinityToggle[i] and AffinityToggleIcon[i]. Both arrays need at least as many elements as
    /// the dictionary has entries. Only the selected type's toggle is shown.
    /// </summary>
    private void UpdateAffinityToggles()
    {
        int i = 0;
        foreach (KeyValuePair<BattleManager.DamageType, string> pair in UIAnimationUtils.DamageTypeToSprite)
        {
            if (pair.Key == _damageType)
            {
                AffinityToggle[i].gameObject.SetActive(true);
            }
            else
            {
                AffinityToggle[i].gameObject.SetActive(false);
            }
            // Every icon, including the selected one, is shown at full alpha and in colour when
            // there is no filter. When any filter is set, every icon is shown at half alpha and
            // desaturated.
            AffinityToggleIcon[i].alpha = (_damageType == BattleManager.DamageType.Unset) ? 1 : 0.5f;
            AffinityToggleIcon[i].Desaturated = (_damageType != BattleManager.DamageType.Unset);

            i++;
        }
    }

    public void OnDamageTypeA()
    {
        setDamageType(BattleManager.DamageType.DamageTypeA);
    }

    public void OnDamageTypeB()
    {
        setDamageType(BattleManager.DamageType.DamageTypeB);
    }

    public void OnDamageTypeC()
    {
        setDamageType(BattleManager.DamageType.DamageTypeC);
    }

    /// <summary>
    /// Pressing the active type's button again clears the filter back to Unset. Any other type
    /// replaces the current filter. The picker and toggles are then rebuilt to match.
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

        PopulatePickerGrid();
        UpdateAffinityToggles();
    }
    /// <summary>
    /// Creates one reward card per node, from the highest tier down to tier 1. Card i gets tier i+1
    /// and is marked cleared when i is less than NumNodesCleared. For example, with 5 nodes and 2
    /// cleared, tiers 5, 4 and 3 are uncleared and tiers 2 and 1 are cleared. The grid is then laid
    /// out and scrolled toward the current tier, and the reward panel background is hidden.
    /// </summary>
    public void PopulateRewardList()
    {
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();
        if (mgr == null)
        {
            return;
        }
        int clearedNodes = mgr.NumNodesCleared;
        for (int i = mgr.TotalNodes - 1; i >= 0; --i)
        {
            GameObject go = Instantiate(RewardCardTemplate);
            go.transform.SetParent(RewardGrid.transform);
            go.transform.localPosition = new Vector3(i, 0, 0);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            bool cleared = i < clearedNodes;
            
            go.GetComponent<SurvivalModeMapRewardUIController>().Setup(_app, i + 1, cleared);
        }

        RewardGrid.Reposition();
        RewardScrollView.ResetPosition();
        ScrollToReward(clearedNodes);
        RewardBG.gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates one event card per node in one of three states. Cleared cards get no click handler.
    /// When some other node is engaged, the card is locked and a click shows a locked popup.
    /// Otherwise a click selects the event. An EngagedNode of -1 means no node is engaged, so every
    /// uncleared card is clickable.
    /// </summary>
    public void PopulateEventList()
    {
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();
        if (mgr == null)
        {
            return;
        }
        eventCardList = new List<SurvivalModeMapEventCardUIController>();
        string firstNodeId = string.Empty;
        int numClearedNodes = 0;
        for (int i = 0; i < mgr.TotalNodes; i++)
        {
            int index = i;
            SurvivalModeManager.ThreatNode node = mgr.GetNodeByIndex(index);
            GameObject go = Instantiate(EventCardTemplate);
            SurvivalModeMapEventCardUIController script = go.GetComponent<SurvivalModeMapEventCardUIController>();

            script.Setup(_app, node, index);
            eventCardList.Add(script);
            UIButton button = go.GetComponent<UIButton>();
            button.onClick.Clear();
            if (node.Cleared)
            {
                numClearedNodes++;
                script.SetCleared();
            }
            else if (mgr.EngagedNode != -1 && mgr.EngagedNode != index)
            {
                script.SetLocked();
                button.onClick.Add(new EventDelegate(() =>
                {
                    // SHOW LOCKED
                    Helpers.QueueBasicPopup(_loc.T("tf_survival_map_locked_popup_title"),
                        _loc.T("tf_survival_map_locked_popup_desc"),
                        _loc.T("tf_survival_map_locked_popup_button"),
                        null,
                        closeOnAccept: true,
                        layer: UILayerEnums.ConfirmationLayer);
                }));
            }
            else
            {
                // node is declared inside the loop, so each lambda keeps its own node's proto ID.
                button.onClick.Add(new EventDelegate(() => OnEventClicked(node.NodeProtoId)));

                if (mgr.EngagedNode == index)
                {
                    firstNodeId = node.NodeProtoId;
                }
            }
        }
        // Cards are parented to the grid only after sorting, and each one's local x is set to its
        // sorted position before the grid repositions them.
        eventCardList.Sort(SortEventCard);
        for (int i = 0; i < eventCardList.Count; i++)
        {
            GameObject go = eventCardList[i].gameObject;
            go.transform.SetParent(EventGrid.transform);
            go.transform.localPosition = new Vector3(i, 0, 0);
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
        }

        EventGrid.Reposition();
        EventScrollView.ResetPosition();
        EventScrollView.SetDragAmount(0, 0, false);

        // When any node is still uncleared, the first sorted card is selected, which is the
        // engaged node if there is one. When all nodes are cleared, no branch sets firstNodeId, so
        // the reward panel is shown and its button is disabled instead.
        if (eventCardList.Count > 0 && numClearedNodes != mgr.TotalNodes)
        {
            firstNodeId = eventCardList[0].GetNodeID();
        }

        if (!string.IsNullOrEmpty(firstNodeId))
        {
            // The 0.5 delay is passed on to the info card's slide-in tween.
            OnEventClicked(firstNodeId, 0.5f);
        }
        else
        {
            ShowRewards();
            RewardButton.isEnabled = false;
        }

    }

    public void RepositionEventGrid()
    {
        EventGrid.Reposition();
        EventScrollView.ResetPosition();
    }

    /// <summary>
    /// Orders cards with the engaged node first, then uncleared before cleared, then by the
    /// ScriptedBattle string in each node's BattleJson using string.CompareTo.
    /// </summary>
    private int SortEventCard(SurvivalModeMapEventCardUIController x, SurvivalModeMapEventCardUIController y)
    {
        if (x.GetNodeIndex() == y.GetNodeIndex())
        {
            return 0;
        }

        // Always floats to placed first if it's the current engaged node
        if (x.GetNodeIndex() == _app.GetSurvivalModeManager().EngagedNode)
        {
            return -1;
        }
        if (y.GetNodeIndex() == _app.GetSurvivalModeManager().EngagedNode)
        {
            return 1;
        }

        // Then cleared nodes
        if (x.IsCleared() && !y.IsCleared())
        {
            return 1;
        }
        if (y.IsCleared() && !x.IsCleared())
        {
            return -1;
        }

        // Then alphabetically sorted by proto id
        return x.GetNode().BattleJson["ScriptedBattle"].AsString.CompareTo(y.GetNode().BattleJson["ScriptedBattle"].AsString);
    }

    /// <summary>
    /// Counts how many of the cleared tiers, 1 to NumNodesCleared, are special. That count picks
    /// the frame sprites and the threat level text: none when every node is cleared, easy for 0,
    /// medium for 1, hard for 2 or more. For example, 3 cleared tiers with only tier 2 special
    /// gives medium.
    /// </summary>
    public void UpdateThreatsInfo()
    {
        SurvivalModeManager mgr = _app.GetSurvivalModeManager();
        if (mgr == null)
        {
            return;
        }
        int numNodesTotal = mgr.TotalNodes;
        int numNodesCleared = mgr.NumNodesCleared;
        SurvivalRewardsManager rewardMgr = _app.GetSurvivalRewardsManager();
        int numSpecialRewards = 0;
        for (int i = 0; i < mgr.NumNodesCleared; i++)
        {
            if (rewardMgr.IsTierSpecial(i + 1))
            {
                numSpecialRewards++;
            }
        }
        // Subdescription
        threatSubDescription.text = _loc.T("tf_survival_mode_threats_cleared_info", new string[] { "0", numNodesCleared.ToString(), "1", numNodesTotal.ToString() });

        // Threat level
        // None (ie, all clear)
        if (numNodesCleared == mgr.TotalNodes)
        {
            threatFrame.spriteName = "frame_survival_none_mid";
            threatFrameLeft.spriteName = "frame_survival_none_edge";
            threatFrameRight.spriteName = "frame_survival_none_edge";
            threatDescription.text = _loc.T("tf_survival_mode_threat_level_cleared");
        }
        // Low -- no special rewards earned
        else if (numSpecialRewards < 1)
        {
            threatFrame.spriteName = "frame_survival_easy_mid";
            threatFrameLeft.spriteName = "frame_survival_easy_edge";
            threatFrameRight.spriteName = "frame_survival_easy_edge";
            threatDescription.text = _loc.T("tf_survival_mode_threat_level_easy");
        }
        // Medium -- one special reward earned
        else if (numSpecialRewards < 2)
        {
            threatFrame.spriteName = "frame_survival_med_mid";
            threatFrameLeft.spriteName = "frame_survival_med_edge";
            threatFrameRight.spriteName = "frame_survival_med_edge";
            threatDescription.text = _loc.T("tf_survival_mode_threat_level_med");
        }
        // Hard -- two or more special rewards earned
        else
        {
            threatFrame.spriteName = "frame_survival_hard_mid";
            threatFrameLeft.spriteName = "frame_survival_hard_edge";
            threatFrameRight.spriteName = "frame_survival_hard_edge";
            threatDescription.text = _loc.T("tf_survival_mode_threat_level_hard");
        }
    }
    /// <summary>
    /// Selects the card whose proto ID matches and deselects the others. It then finds the matching
    /// real marker, centres the map on it, fills the info card and replays the info card's slide-in
    /// after the given delay.
    /// </summary>
    public void OnEventClicked(string protoID, float delay = 0f)
    {
        _lastClickedEvent = protoID;
        int nodeIndex = -1;
        SurvivalModeMapMarkerUIController node = null;
        for (int i = 0; i < eventCardList.Count; i++)
        {
            if (eventCardList[i].GetProtoID() == protoID)
            {
                // Already selected, do not process
                if (!eventCardList[i].IsCleared() && !eventCardList[i].isSelected)
                {
                    eventCardList[i].SetSelected(true);
                    nodeIndex = eventCardList[i].GetNodeIndex();
                }
                else
                {
                    return;
                }
            }
            else
            {
                eventCardList[i].SetSelected(false);
            }
        }
        for (int i = 0; i < mapMarkers.Length; i++)
        {
            // When more than one marker shares the proto ID, the last one found becomes the
            // selected marker. Non-matching markers are deselected.
            if (mapMarkers[i].nodeProtoId == protoID)
            {
                node = mapMarkers[i];
            }
            else
            {
                mapMarkers[i].Deselect();
            }
        }

        if (node != null)
        {
            node.PlaySelectedAnim();
            
            centerOnChildScript.CenterOn(node.transform);
            SurvivalModeMapEventInfoUIController script = EventInfoCard.GetComponent<SurvivalModeMapEventInfoUIController>();
            script.Setup(_app, node.threatNode, nodeIndex);

            // The reward panel and the info card are never shown together; showing one hides the
            // other.
            RewardBG.gameObject.SetActive(false);
            EventInfoCard.gameObject.SetActive(true);
            TweenPosition infoCardTween = EventInfoCard.GetComponent<TweenPosition>();
            infoCardTween.delay = delay;
            infoCardTween.ResetToBeginning();
            infoCardTween.PlayForward();
        }
    }
    /// <summary>
    /// Works as a toggle between the panels. When the reward panel is hidden, it deselects every
    /// card and marker, hides the info card and slides the reward panel in. When the panel is
    /// already showing, it reopens the last clicked event; that card was deselected here, so
    /// OnEventClicked will not return early for it unless the node is cleared.
    /// </summary>
    public void ShowRewards()
    {
        if (!RewardBG.gameObject.activeSelf)
        {
            for (int i = 0; i < eventCardList.Count; ++i)
            {
                eventCardList[i].SetSelected(false);
                // Uses the same index for event cards and mapMarkers. Both hold one entry per
                // node, though the cards are in sorted order and the markers in node order.
                mapMarkers[i].Deselect();
            }
            EventInfoCard.gameObject.SetActive(false);
            RewardBG.gameObject.SetActive(true);
            RewardTween.delay = 0f;
            RewardTween.ResetToBeginning();
            RewardTween.PlayForward();

            // With every node cleared, the reward list is replaced by the all-complete label and a
            // cleared popup is queued.
            if (_app.GetSurvivalModeManager().NumNodesCleared == _app.GetSurvivalModeManager().TotalNodes)
            {
                RewardScrollView.gameObject.SetActive(false);
                allNodesCompleteLabel.gameObject.SetActive(true);
                Helpers.QueueBasicPopup(_loc.T("tf_survival_map_cleared_popup_title"),
                _loc.T("tf_survival_map_cleared_popup_desc"),
                _loc.T("tf_survival_map_cleared_popup_button"),
                null,
                closeOnAccept: true,
                layer: UILayerEnums.ConfirmationLayer);
            }
            else
            {
                RewardScrollView.gameObject.SetActive(true);
                allNodesCompleteLabel.gameObject.SetActive(false);
            }
        }
        else if (!string.IsNullOrEmpty(_lastClickedEvent))
        {
            OnEventClicked(_lastClickedEvent);
        }
    }

    /// <summary>
    /// Opens the survival mode info popup, passing the cached app.
    /// </summary>
    public void InfoButtonPress()
    {
        SurvivalModeInfoPopupHub.Show(_app);
    }
}
