/*
 * Shows the panel for a selected PvE map node. Load registers four event listeners and fills the
 * battle and auto-resolve buttons from the node's first battle. It then requests a preview of the
 * node's last battle, and that preview's callback fills the boss and reward grids. The button
 * handlers start a fight through the versus screen, a single auto-resolve, or a multi auto-resolve
 * whose count comes from a popup. HandleEvent shows auto-resolve rewards and then asks for
 * cooldown data, which arrives later as events and is stored so CalculateMaxAutoResolve can cap
 * the multi count. OnExit detaches the same four listeners that Load attaches.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapPanelPvEV2UIController : UIElement, IEventListener
{
    // Prefab Structures ///////////////////////////////////////////

    [SerializeField]
    private UILabel NodeTitle;

    [SerializeField]
    private BattleButton BattleButton;

    [SerializeField]
    private CurrencyButton AutoResolveButton;
    [SerializeField]
    private CurrencyButton MultiAutoResolveButton;

    [SerializeField]
    private UIGrid BossesGrid;

    [SerializeField]
    private UIGrid RewardsGrid;

    [SerializeField]
    private GameObject firstDrop;

    // Vars ////////////////////////////////////////////////////////

    public static readonly string UIKey = "mappanelpve";

    /// <summary>
    /// Set only in Load, so the methods that read _app assume Load has already run.
    /// </summary>
    private RalveRen _app;
    protected MapManager _mapManager;
    /// <summary>
    /// Always the first entry of the node's Battles array. The battle, auto-resolve, cost and
    /// cooldown checks all key on this ID, while the preview uses the last entry.
    /// </summary>
    private string _currentlySelectedBattleID;

    /// <summary>
    /// Starts true and is never changed in this class, so the SetEnableState calls in Load pass
    /// false.
    /// </summary>
    private bool disableButtons = true;

    /// <summary>
    /// The number of auto-resolves chosen in the multi auto-resolve popup. It is reset to 0 before
    /// each popup and written through UpdateSpeedForceAmount.
    /// </summary>
    private int _speedforceAmount = 0;

    /// <summary>
    /// Battle and map cooldown data arrive only through HandleEvent and stay null until then. While
    /// they are null, CalculateMaxAutoResolve skips the matching daily cap.
    /// </summary>
    private OutpostManager.CoolDownData _cooldownData = null;
    private OutpostManager.MapCoolDownData _mapCooldownData = null;

    /// <summary>
    /// Detaches exactly the four event names that Load attaches, so the panel stops receiving them
    /// once it leaves.
    /// </summary>
    protected override void OnExit(int direction)
    {
        _app.GetEventManager().DetachListener(this, MapManager.MapNodeUnfocusEventName);
        _app.GetEventManager().DetachListener(this, OutpostManager.AutoResolveEventName);
        _app.GetEventManager().DetachListener(this, OutpostManager.CoolDownDataEventName);
        _app.GetEventManager().DetachListener(this, OutpostManager.MapCoolDownDataEventName);
    }

    public void Load(RalveRen app, MapManager mapManager, MapPrototype mapProto, string nodeID, MapNode currentNode)
    {
        this._app = app;
        _mapManager = mapManager;
        this._app.GetEventManager().AddListener(this, MapManager.MapNodeUnfocusEventName);
        this._app.GetEventManager().AddListener(this, OutpostManager.AutoResolveEventName);
        this._app.GetEventManager().AddListener(this, OutpostManager.CoolDownDataEventName);
        this._app.GetEventManager().AddListener(this, OutpostManager.MapCoolDownDataEventName);
        // Battles must hold at least one ID. Index 0 picks the battle the buttons act on, and the
        // last index, which is the same one when there is only one, is previewed at the end of
        // Load.
        string[] battleIDs = currentNode.Battles;
        _currentlySelectedBattleID = battleIDs[0];

        ScriptedBattlePrototype currentBattle = this._app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_currentlySelectedBattleID);
        if (currentBattle != null)
        {
            // The plain battle cost is computed here so it can be added to the auto-resolve price
            // shown on the buttons.
            var battleCost = Helpers.GetBattleCost(currentBattle, null);

            this.BattleButton.SetupButton(
                currentBattle.ProtoID,
                this._app.GetLocalizationManager().T("tf_battle_plan"),
                string.Empty,
                string.Empty,
                true
            );

            var autoResolveCost = Helpers.GetBattleAutoResolveCost(currentBattle, null);

            var stateMgr = _app.GetProfile().MapStateManager;
            int rating = stateMgr.GetBattleRatingForBattle(_currentlySelectedBattleID);

            // Auto-resolve is offered only when the battle has an auto-resolve cost and its rating
            // has reached MapStateManager.MaxBattleRating; otherwise both auto-resolve buttons are
            // hidden. MultiAutoResolveButton is optional, hence the null checks.
            if (autoResolveCost.Count <= 0 || rating < MapStateManager.MaxBattleRating)
            {
                this.AutoResolveButton.gameObject.SetActive(false);
                if (MultiAutoResolveButton != null)
                {
                    this.MultiAutoResolveButton.gameObject.SetActive(false);
                }
            }
            else
            {
                this.AutoResolveButton.gameObject.SetActive(true);

                // The label shows the full price of one run: the auto-resolve currencies followed
                // by the normal battle cost.
                autoResolveCost.AddRange(battleCost);

                this.AutoResolveButton.UpdateCurrency(
                    autoResolveCost,
                    this._app.GetLocalizationManager().T("tf_autoresolve"),
                    string.Empty,
                    string.Empty
                );

                if (MultiAutoResolveButton != null)
                {
                    this.MultiAutoResolveButton.gameObject.SetActive(true);
                    this.MultiAutoResolveButton.UpdateCurrency(
                        autoResolveCost,
                        this._app.GetLocalizationManager().T("tf_autoresolve_multi"),
                        string.Empty,
                        string.Empty
                    );
                }
            }

            // With disableButtons at its initial true, all three buttons end up disabled here.
            this.BattleButton.SetEnableState(!disableButtons);
            this.AutoResolveButton.SetEnableState(!disableButtons, true);
            if (MultiAutoResolveButton != null)
            {
                this.MultiAutoResolveButton.SetEnableState(!disableButtons, true);
            }

            this.NodeTitle.gameObject.SetActive(true);
            this.NodeTitle.text = this._app.GetLocalizationManager().T(currentNode.Name);
        }
        else
        {
            LoggingManager.LogError("MapPanelPvEV2UIController: No scriptBattleId");
        }

        // The preview is requested even when the prototype lookup failed. Its callback fills the
        // bosses and rewards asynchronously.
        CreatePreviewBattle(battleIDs[battleIDs.Length - 1]);
    }

    private void OnPreviewBattleSuccess(BattlePreviewInstance preview)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null. A preview
        // that returns after the panel is gone is therefore dropped instead of touching destroyed
        // widgets.
        if (this == null)
        {
            LoggingManager.LogWarning("MapPanelPvEV2UIController: Received OnPreviewBattle when the mapPanel was destroyed");
            return;
        }

        LoggingManager.Log("MapPanelPvEV2UIController: OnPreviewBattle received " + preview.BattleId);
        this.SetupNodeReward(preview);
        this.SetupBosses(preview);
    }

    private void SetupBosses(BattlePreviewInstance preview)
    {
        ProtoDBManager proto = this._app.GetProtoDB();
        // A one-element list is reused: each boss is added, passed to AddCharacterUItoComponent,
        // then cleared, so each call receives only that boss.
        List<CharacterInstance> bosses = new List<CharacterInstance>(1);

        for (int i = 0; i < preview.WaveBosses.Count; i++)
        {
            string bossId = preview.WaveBosses[i];
            // Wave bosses are stored as IDs and resolved against the preview's enemies.
            CharacterInstance boss = preview.GetEnemyById(bossId);
            bosses.Add(boss);

            Helpers.AddCharacterUItoComponent(bosses, proto, this.BossesGrid, boss.ProtoID, boss.Rank, false, false, Helpers.ElementFragmentSize._95, true);
            bosses.Clear();
        }

        this.BossesGrid.Reposition();
        //HACK: In order for UIGrid scroll view to correctly calculate max scroll
        //			   values, need to force it to recalculate bounds after its
        //			   been repositioned
        UIScrollView scrollView = this.BossesGrid.transform.parent.GetComponent<UIScrollView>();
        scrollView.InvalidateBounds();
        scrollView.Scroll(-0.1f);
    }

    public void OnBattleClicked()
    {
        var app = RalveRen.Instance;
        if (app == null)
        {
            return;
        }

        var uiManager = app.GetUIManager();
        // Clicks are ignored while the UI queue is busy or a transition runs, and when the panel
        // has been destroyed. In those cases no button is disabled.
        if (this == null || uiManager == null || uiManager.QueueIsBusy || uiManager.IsTransitioning)
        {
            return;
        }
        // Buttons are disabled before the game state check. If the current state is not a
        // WatchtowerState, the method returns with all three buttons left disabled.
        this.AutoResolveButton.SetEnableState(false, true);
        if (this.MultiAutoResolveButton != null)
        {
            this.MultiAutoResolveButton.SetEnableState(false, true);
        }
        this.BattleButton.SetEnableState(false);

        WatchtowerState state = app.GetGameStateManager().GetCurrentState() as WatchtowerState;
        if (state == null)
        {
            return;
        }

        // The versus screen receives only the selected battle ID, with isBattle set.
        VersusUIHub.VersusScreenParams versusParam = new VersusUIHub.VersusScreenParams
        {
            isBattle = true,
            scriptedBattleID = this._currentlySelectedBattleID,
            app = app,
        };

        VersusUIHub.Show(versusParam);
    }

    /// <summary>
    /// Handed to the speed-force popup as amountUpdateFnc. The stored amount decides whether the
    /// popup's confirm callback does anything.
    /// </summary>
    public void UpdateSpeedForceAmount(int amount)
    {
        _speedforceAmount = amount;
    }

    /// <summary>
    /// Returns the largest number of auto-resolves allowed at once. It takes the minimum of a fixed
    /// ceiling, the battle's daily remainder, the map's cooldown and daily remainder, and what the
    /// player can afford in each currency.
    /// </summary>
    private int CalculateMaxAutoResolve()
    {
        int maxAutoResolve = 10000; // arbitrary max number of auto resolves you can do at once. This is just to make sure that this is never run off constraints
        ScriptedBattlePrototype battle = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_currentlySelectedBattleID);

        // A DailyMaximum of 0 means no battle daily cap, and missing cooldown data skips the cap
        // too.
        if (battle.DailyMaximum != 0 && _cooldownData != null)
        {
            // Each daily refresh adds another full allowance: DailyMaximum 5, one refresh, 7
            // fought gives 5*2-7 = 3. A zero or negative remainder is applied too.
            int dailyRemaining = battle.DailyMaximum * (_cooldownData.DailyRefreshCount + 1) - _cooldownData.DailyBattleFought;
            if (maxAutoResolve > dailyRemaining)
            {
                maxAutoResolve = dailyRemaining;
            }
        }

        CampaignPrototype campaign;
        int unusedIndex;
        string mapId;
        // Finds the campaign and map this battle belongs to. The map index output is not used.
        Helpers.GetCampaignForScriptedBattle(
            _app.GetProtoDB(),
            _app.GetCampaignManager(),
            _currentlySelectedBattleID,
            out campaign,
            out unusedIndex,
            out mapId
        );

        int mapMaximum = campaign.GetCampaignMapForMapID(mapId).DailyMaximum;
        // Any map cooldown replaces the running cap with 1, whatever the battle remainder left.
        // The map remainder and currency limits below can still lower it.
        if (campaign.GetCampaignMapForMapID(mapId).Cooldown > 0)
        {
            maxAutoResolve = 1;
        }

        if (mapMaximum != 0 && _mapCooldownData != null)
        {
            // Like the battle remainder this is applied even when zero or negative, so an
            // exhausted map yields 0 or less.
            int mapRemaining = mapMaximum - _mapCooldownData.DailyBattlesFought;

            if (maxAutoResolve > mapRemaining)
            {
                maxAutoResolve = mapRemaining;
            }
        }

        Profile profile = _app.GetProfile();
        List<Currency> battleCost = Helpers.GetBattleCost(battle);
        // Each currency caps the count at the number of whole runs affordable: 250 held at 60 per
        // battle allows 4.
        foreach (Currency c in battleCost)
        {
            long cAmount = profile.GetCurrency(c.Type);
            int maxCAutoResolve = Mathf.FloorToInt(cAmount / c.Value);
            if (maxAutoResolve > maxCAutoResolve)
            {
                maxAutoResolve = maxCAutoResolve;
            }
        }

        List<Currency> autoCost = Helpers.GetBattleAutoResolveCost(battle);
        // Auto-resolve currencies cap the count the same way. A currency present in both lists is
        // checked against each per-battle amount separately.
        foreach (Currency c in autoCost)
        {
            long cAmount = profile.GetCurrency(c.Type);
            int maxCAutoResolve = Mathf.FloorToInt(cAmount / c.Value);
            if (maxAutoResolve > maxCAutoResolve)
            {
                maxAutoResolve = maxCAutoResolve;
            }
        }

        return maxAutoResolve;
    }

    public void OnMultiAutoResolveClicked()
    {
        // Runs when the popup confirms. It does nothing while the chosen amount is 0; otherwise it
        // disables all three buttons and asks OutpostManager for that many auto-resolves of the
        // selected battle.
        System.Action speedForceCallback = () =>
        {
            if (_speedforceAmount != 0)
            {
                this.AutoResolveButton.SetEnableState(false, true);
                this.MultiAutoResolveButton.SetEnableState(false, true);
                this.BattleButton.SetEnableState(false);

                _app.GetProfile().OutpostManager.MultiAutoResolve(this._currentlySelectedBattleID, _speedforceAmount);
            }

        };

        // Cleared before the popup opens, so an amount from an earlier popup is not reused if no
        // new amount is reported.
        _speedforceAmount = 0;
        ScriptedBattlePrototype battle = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_currentlySelectedBattleID);
        // The per-battle cost shown in the popup has the same currencies as the auto-resolve label
        // built in Load.
        List<Currency> costPerBattle = Helpers.GetBattleCost(battle);
        costPerBattle.AddRange(Helpers.GetBattleAutoResolveCost(battle));

        // maxAmount is computed when the popup is queued, so it reflects the cooldown data and
        // balances held at that moment.
        _app.GetPopupManager().QueuePopup(SpeedForceAmountPopupHub.UIKey,
            new SpeedForceAmountPopupData
            {
                title = _app.GetLocalizationManager().T("tf_autoresolve_multi_title"),
                content = _app.GetLocalizationManager().T("tf_how_many_speedforce"),
                buttonLabel = _app.GetLocalizationManager().T("tf_autoresolve_collect"),
                maxAmount = CalculateMaxAutoResolve(),
                amountUpdateFnc = UpdateSpeedForceAmount,
                costs = costPerBattle
            },
            151,
            10,
            speedForceCallback);
    }

    /// <summary>
    /// A single auto-resolve disables the buttons and sends the request. The result comes back as
    /// AutoResolveEventName in HandleEvent.
    /// </summary>
    public void OnAutoResolveClicked()
    {
        this.AutoResolveButton.SetEnableState(false, true);
        if (this.MultiAutoResolveButton != null)
        {
            this.MultiAutoResolveButton.SetEnableState(false, true);
        }
        this.BattleButton.SetEnableState(false);

        _app.GetProfile().OutpostManager.AutoResolve(this._currentlySelectedBattleID);
    }

    /// <summary>
    /// Adds the first-time rewards to RewardsGrid first, then the regular rewards, each group
    /// sorted with Reward.Compare.
    /// </summary>
    private void SetupNodeReward(BattlePreviewInstance preview)
    {
        List<Reward> firstRewards = new List<Reward>(preview.FirstTimeRewards);
        firstRewards.Sort(Reward.Compare);
        // First-time rewards keep their amounts only for currencies and shards; every other type
        // gets Amount 0.
        firstRewards.ForEach(r => {
            if (r.Type != "Currency" && r.Type != "Shard")
            {
                r.Amount = 0;
            }
        });

        for (int i = 0; i < firstRewards.Count; i++)
        {
            Reward reward = firstRewards[i];
            this.CreateReward(this._app, reward, true);
        }

        List<Reward> rewards = new List<Reward>(preview.BattleRewards);
        // Currency rewards are dropped unless their prototype sets AlwaysShowInBattlePreview. All
        // other types stay.
        rewards.RemoveAll(delegate(Reward x)
        {
            if (x.Type == "Currency")
            {
                CurrencyPrototype currencyProto = this._app.GetProtoDB().GetPrototype<CurrencyPrototype>(x.ID);
                return currencyProto.AlwaysShowInBattlePreview == false;
            }

            return false;
        });
        // Regular rewards keep amounts only for shards.
        rewards.ForEach(r => {
            if (r.Type != "Shard")
            {
                r.Amount = 0;
            }
        });

        ScriptedBattlePrototype battleProto = this._app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(preview.ScriptedBattle);
        // XP is appended after the zeroing pass, so it keeps its amount. It is added before
        // sorting, so it takes its sorted place among the others.
        if (battleProto.XP > 0)
        {
            Reward r = new Reward();
            r.Type = "Currency";
            r.ID = "proto_currency_xp";
            r.Amount = battleProto.XP;
            rewards.Add(r);
        }

        rewards.Sort(Reward.Compare);

        for (int i = 0; i < rewards.Count; i++)
        {
            Reward reward = rewards[i];
            this.CreateReward(this._app, reward, false);
        }

        // The grid's local Y is saved and restored around Reposition, so only its x and z can
        // change.
        float oldY = RewardsGrid.transform.localPosition.y;
        RewardsGrid.Reposition();

        Vector3 newVector = RewardsGrid.transform.localPosition;
        RewardsGrid.transform.localPosition = new Vector3(newVector.x, oldY, newVector.z);
    }

    private void CreateReward(RalveRen app, Reward reward, bool firstTimeReward)
    {
        // A reward without an ID is logged and skipped, and no icon is created.
        if (string.IsNullOrEmpty(reward.ID))
        {
            LoggingManager.LogError("MapPanelPvEV2UIController: Create Reward with no ID");
            return;
        }

        ItemRewardIconHub helper = Helpers.CreateItemUIElementForReward(
            app,
            reward,
            RewardsGrid,
            RewardsGrid,
            Helpers.ElementFragmentSize._95,
            false,
            true);

        if (helper == null)
        {
            LoggingManager.LogError("MapPanelPvEV2UIController: Create Reward did not resolve to an item with reward ID: " + reward.ID);
            return;
        }

        // If the icon has a currency animation, its label is made fully visible.
        CurrencyAnimationController animCont = helper.GetComponentInChildren<CurrencyAnimationController>();
        if (animCont != null)
        {
            animCont.Text.alpha = 1.0f;
        }
        
        //Highlight first time rewards
        if (firstTimeReward)
        {
            // First-time rewards get a clone of firstDrop as a child, centred on the icon at unit
            // scale and activated.
            GameObject newHighlight = GameObject.Instantiate(firstDrop);
            newHighlight.transform.SetParent(helper.gameObject.transform);
            newHighlight.transform.localPosition = Vector3.zero;
            newHighlight.transform.localScale = Vector3.one;
            newHighlight.SetActive(true);
        }
    }

    private void CreatePreviewBattle(string battleId)
    {
        // The auto-resolve buttons are disabled before fetching. OnPreviewBattleSuccess is the
        // callback that fills the grids.
        this.AutoResolveButton.SetEnableState(false, true);
        if (this.MultiAutoResolveButton != null)
        {
            this.MultiAutoResolveButton.SetEnableState(false, true);
        }

        LoggingManager.Log("MapPanelPvEV2UIController: FetchPvEBattlePreview for battleID " + battleId);
        this._app.GetProfile().BattlePreviewManager.FetchPvEBattlePreview(battleId, OnPreviewBattleSuccess);
    }

    #region Event Handling
    /// <summary>
    /// Checks each event name in turn and always returns false.
    /// </summary>
    public bool HandleEvent(IEvent e)
    {
        if (e.GetName() == MapManager.MapNodeUnfocusEventName)
        {
            // Unfocusing a node only hides the title.
            NodeTitle.gameObject.SetActive(false);
        }
        if (e.GetName() == OutpostManager.AutoResolveEventName)
        {
            RalveRen app = RalveRen.Instance;
            BattleResultData data = (e.GetData() as BattleResultData);
            // After the reward screen continues, a pending level-up flag is cleared and the
            // level-up popup is shown once.
            System.Action onContinue = () =>
            {
                if (app.GetProfile().LevelUp)
                {
                    app.GetProfile().LevelUp = false;
                    PlayerLevelUpPopupHub.Show();
                }
            };
            RewardsV2UIController.ShowFromRewards(
                data.Rewards,
                RewardsV2UIController.RewardsFlowType.AutoComplete,
                "tf_auto_resolve_success",
                "tf_auto_resolve_header",
                onContinue);

            // Requests fresh cooldown data for the fought battle. The answer arrives as
            // CoolDownDataEventName.
            app.GetProfile().OutpostManager.GetCoolDownData(data.ScriptedBattleID);
        }

        if (e.GetName() == OutpostManager.CoolDownDataEventName)
        {
            OutpostManager.CoolDownData data = (e.GetData() as OutpostManager.CoolDownData);
            // Battle cooldown data is kept only for the selected battle and only once map cooldown
            // data has been received; otherwise it is ignored.
            if (_mapCooldownData != null && data.BattleInstanceID == _currentlySelectedBattleID)
            {
                _cooldownData = data;
            }
        }
        if (e.GetName() == OutpostManager.MapCoolDownDataEventName)
        {
            // Map cooldown data replaces any earlier value unconditionally.
            _mapCooldownData = (e.GetData() as OutpostManager.MapCoolDownData);
        }
        return false;
    }
    #endregion
}
