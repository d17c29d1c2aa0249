/*
 * Drives a battle button through a request-then-react cycle. SetupButton records the battle, swaps
 * the button's inspector click handlers for ClickHandler and puts the button into a loading look.
 * Nothing leaves that loading look until HandleEvent has received this battle's cooldown data and,
 * when the battle's map has a map set, the map cooldown data too. SetupBattleButton then picks one
 * of three states from the remaining daily plays and refresh limits, redraws the button, and
 * broadcasts BattleButtonUpdatedEvent. ClickHandler repeats the same play count arithmetic to run
 * the original handlers, show an insufficient currency popup, or offer a paid refresh, and Update
 * keeps a countdown live while a refresh is offered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script is attached to battle buttons and is responsible for handling logic and visuals associated with them.
/// </summary>
public class BattleButton : MonoBehaviour, IEventListener
{
    /// <summary>
    /// Payload of BattleButtonUpdatedEvent, pairing the battle id with the state SetupBattleButton
    /// chose; both values are fixed at construction and only readable afterwards.
    /// </summary>
    public class BattleButtonEventData
    {
        private string battleId;
        private BattleButtonUpdateState state;

        public BattleButtonEventData(string id, BattleButtonUpdateState buttonState)
        {
            battleId = id;
            state = buttonState;
        }

        public string BattleId
        {
            get { return battleId; }
        }

        public BattleButtonUpdateState State
        {
            get { return state; }
        }
    }

    /// <summary>
    /// Available means plays remain or the battle has no daily cap; Refreshable means plays are
    /// used up but another refresh is allowed; NoMorePlays means refreshes are disabled
    /// (RefreshMaximum 0) or all of them are used.
    /// </summary>
    public enum BattleButtonUpdateState
    {
        Available,
        Refreshable,
        NoMorePlays
    }

    /// <summary>
    /// Name under which SetupBattleButton triggers its ObjectEvent carrying a
    /// BattleButtonEventData.
    /// </summary>
    public static string BattleButtonUpdatedEvent = "UpdatedBattleButton";

    public UIButton button;
    public UILabel costLabel;
    public UISprite icon;
    public UISprite background;
    public UILabel text;
    public UILabel centeredText;
    public BusyIndicatorController Loading;
    /// <summary>
    /// Currency buttons kept in step with this one: disabled and hidden while loading, enabled only
    /// in the Available state, and disabled again when the map set is locked.
    /// </summary>
    public List<CurrencyButton> SpeedForce = new List<CurrencyButton>();

    // Click handling
    private UIButtonSound.Sound _originalSound;
    /// <summary>
    /// Click handlers assigned to the button before SetupButton replaces the list; ClickHandler
    /// invokes them only once its play and currency checks pass.
    /// </summary>
    private List<EventDelegate> _originalOnClick;
    private UIButtonSound _buttonSound;

    //Cached Data
    private List<Currency> _costs;
    private string _analyticsSt1;
    private string _analyticsSt2;
    private string _battleId;
    private string _displayText;
    private bool _updateTime;
    private bool _ignoreConditions;
    /// <summary>
    /// Set only by HandleEvent for a matching battle id; ClickHandler reads it, and SetupButton
    /// keeps the button unclickable until SetupBattleButton has run with it.
    /// </summary>
    private OutpostManager.CoolDownData _cooldownData;
    private OutpostManager.MapCoolDownData _mapCooldownData;
    /// <summary>
    /// True when the battle's campaign map has a MapSetID; it decides whether battle cooldown data
    /// must wait for map cooldown data and whether the map set lock is checked.
    /// </summary>
    private bool _hasMapSet;


    /// <summary>
    /// Unlike the other methods this does no null checks, so all five widgets must be assigned;
    /// centeredText and SpeedForce are left untouched.
    /// </summary>
    public void SetVisible(bool visible)
    {
        background.enabled = visible;
        costLabel.enabled = visible;
        icon.enabled = visible;
        text.enabled = visible;
        button.enabled = visible;
    }

    /// <summary>
    /// Captures the click sound and click handlers before SetupButton overwrites them, adding a
    /// UIButtonSound to the button when none is found among the children. The two listeners
    /// registered here are removed in OnDestroy.
    /// </summary>
    public void Awake()
    {
        _buttonSound = gameObject.GetComponentInChildren<UIButtonSound>();
        if (!_buttonSound && button != null)
        {
            _buttonSound = button.gameObject.AddComponent<UIButtonSound>();
        }
        if (button != null)
        {
            _originalSound = _buttonSound.ClickSound;
            _originalOnClick = button.onClick;
        }

        RalveRen.Instance.GetEventManager().AddListener(this, OutpostManager.CoolDownDataEventName);
        RalveRen.Instance.GetEventManager().AddListener(this, OutpostManager.MapCoolDownDataEventName);
    }

    /// <summary>
    /// Can be called again to rebind the button. It restores the original click sound, which
    /// ClickHandler may have changed to an out-of-currency sound, and replaces onClick with a
    /// single ClickHandler delegate so the inspector handlers run only through ClickHandler.
    /// </summary>
    public void SetupButton(string battleProtoId, string displayText, string analyticsSt1, string analyticsSt2, bool ignoreConditions = false)
    {
        if (button != null)
        {
            _buttonSound.ClickSound = _originalSound;
            button.onClick = new List<EventDelegate>();
            button.onClick.Add(new EventDelegate(() => ClickHandler()));
            button.isClickEnabled = false;
        }

        _analyticsSt1 = analyticsSt1;
        _analyticsSt2 = analyticsSt2;
        _battleId = battleProtoId;
        // Stops any countdown left over from a previous Refreshable state.
        _updateTime = false;
        _ignoreConditions = ignoreConditions;

        var app = RalveRen.Instance;
        // The answer is handled in HandleEvent, which calls SetupBattleButton.
        app.GetProfile().OutpostManager.GetCoolDownData(battleProtoId);

        CampaignPrototype campaignPrototype;
        int mapIndex;
        string mapProtoId;
        Helpers.GetCampaignForScriptedBattle(app.GetProtoDB(), app.GetCampaignManager(), battleProtoId, out campaignPrototype, out mapIndex, out mapProtoId);
        // Both a campaign and a non-null MapSetID are needed; the map cooldown request is made
        // only in that case.
        _hasMapSet = campaignPrototype != null && campaignPrototype.Maps[mapIndex].MapSetID != null;
        if (_hasMapSet)
        {
            app.GetProfile().OutpostManager.GetMapCoolDownData(campaignPrototype.Maps[mapIndex].MapSetID);
        }

        ScriptedBattlePrototype battleProto = RalveRen.Instance.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleProtoId);
        // ClickHandler checks affordability against this list, while the displayed cost comes from
        // CostManager.GetCost in SetupBattleButton.
        _costs = Helpers.GetBattleCost(battleProto);
        _displayText = displayText;

        if (text != null)
        {
            text.text = string.Empty;
        }
        if (icon != null)
        {
            icon.enabled = false;
        }
        if (costLabel != null)
        {
            costLabel.enabled = false;
        }

        // Loading mode applies only when a BusyIndicatorController is assigned; otherwise the
        // background and currency buttons keep their current state.
        if (Loading != null)
        {
            Loading.gameObject.SetActive(true);

            if (background != null)
            {
                background.enabled = false;
            }
            foreach (var speedF in SpeedForce)
            {
                speedF.SetEnableState(false, true);
                speedF.SetVisible(false);
            }
        }
    }

    /// <summary>
    /// Greys out the background and icon when disabled and toggles clicks. SetupBattleButton calls
    /// it twice: first to enable, then to disable again when the map set is locked.
    /// </summary>
    public void SetEnableState(bool state)
    {
        if (background != null)
        {
            background.Desaturated = !state;
        }
        if (icon != null)
        {
            icon.Desaturated = !state;
        }
        if (button != null)
        {
            button.isClickEnabled = state;
        }
    }
	
	/// <summary>
	/// Ignores clicks while the UI queue is busy or a transition runs, then branches on remaining
	/// plays exactly as SetupBattleButton does.
	/// </summary>
	public void ClickHandler()
	{
        var app = RalveRen.Instance;
		LocalizationManager localizationManager = app.GetLocalizationManager();	
        UIManager uiManager = app.GetUIManager();		
        if (uiManager.QueueIsBusy || uiManager.IsTransitioning)
        {
            return;
        }

        var battleCost = new List<Currency>();

        var proto = app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_cooldownData.BattleInstanceID);

        app.GetCostManager().GetCost(proto.Cost, battleCost);

        // Each refresh grants another DailyMaximum plays. Example: DailyMaximum 3, one refresh,
        // four fought gives 3*2-4 = 2. With DailyMaximum 0 the result is never positive, so the
        // uncapped case is tested separately below.
        int remainingPlays = proto.DailyMaximum * (_cooldownData.DailyRefreshCount + 1) - _cooldownData.DailyBattleFought;
        string storeText = localizationManager.T("tf_store_currency");

        if (remainingPlays > 0 || proto.DailyMaximum == 0)
        {
            if (_ignoreConditions)
            {
                for (int i = 0; i < _originalOnClick.Count; i++)
                {
                    _originalOnClick[i].Execute();
                }
            }
            else
            {

                // Despite its name, checkFailed stays true only when every cost is affordable; it
                // turns false at the first shortfall, which blocks the original handlers.
                bool checkFailed = true;
                for (int i = 0; i < _costs.Count; i++)
                {
                    var cost = _costs[i];
                    bool hasEnough = app.GetProfile().HasEnoughCurrency(cost.Type, cost.Value);
                    if (!hasEnough)
                    {
                        checkFailed = false;
                        // A positive shortfall value selects the out-of-coins sound, any other the
                        // out-of-energy sound; SetupButton restores the original sound on the next
                        // setup.
                        _buttonSound.ClickSound = cost.Value > 0 ? UIButtonSound.Sound.OutOfCoins : UIButtonSound.Sound.OutOfEnergy;
                        app.GetTrackingManager().InsufficientCurrency(_costs, _analyticsSt1, _analyticsSt2);
                        var storeCallback = new Action(() => OnGotoCurrencyStore(cost.Type));
                        // Energy and stamina shortfalls use the energy store callback and label.
                        // PvP gets a plain popup with no store action; every other currency gets a
                        // confirm popup whose accept closes it and opens the store.
                        if (cost.Type == Currency.Energy || cost.Type == Currency.Stamina)
                        {
                            storeCallback = new Action(() => OnGotoEnergyStore(cost.Type));
                            storeText = localizationManager.T("tf_store_energy");
                        }
                        if (cost.Type == Currency.PvP)
                        {
                            Helpers.QueueBasicPopup(localizationManager.T("tf_insufficient_currency_title", new string[] { "0", localizationManager.T("tf_currency_" + cost.Type.ToLower()) }),
                                localizationManager.T("tf_insufficient_currency_body", new string[] { "0", cost.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture), "1", localizationManager.T("tf_currency_" + cost.Type.ToLower()) }), null, null, true);
                        }
                        else
                        {
                            GenericConfirmController.ShowPopup(localizationManager.T("tf_insufficient_currency_title", new string[] { "0", localizationManager.T("tf_currency_" + cost.Type.ToLower()) }),
                                localizationManager.T("tf_insufficient_currency_body", new string[] { "0", cost.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture), "1", localizationManager.T("tf_currency_" + cost.Type.ToLower()) }),
                                popup => { popup.Close(); storeCallback();}, storeText, PopupManager.ClosePopup);
                        }
                        // Only the first unaffordable cost is reported.
                        break;
                    }
                }
                if (checkFailed)
                {
                    for (int i = 0; i < _originalOnClick.Count; i++)
                    {
                        _originalOnClick[i].Execute();
                    }
                }
            }
        }
        else // No plays left
        {        
            // A RefreshMaximum of -1 never enters this branch, so a refresh is always offered; 0
            // forbids refreshing. Example: RefreshMaximum 2 and DailyRefreshCount 2 lands here and
            // shows the wait time from GetDailyMissionTimeLeft.
            if (proto.RefreshMaximum != -1 && (proto.RefreshMaximum == 0 || _cooldownData.DailyRefreshCount >= proto.RefreshMaximum))
            {           
                long lockoutTimeLeft = RalveRen.Instance.GetMissionsController().GetDailyMissionTimeLeft();
                string timeString = Helpers.PrettyPrintTimeString(lockoutTimeLeft);

                Helpers.QueueBasicPopup(localizationManager.T("tf_norefresh_title"), localizationManager.T("tf_norefresh_body", new string[] { "time", timeString }), null, null, true);
            }
            else
            {
                // Prices the next refresh (count + 1); only the first entry of the cost list is
                // checked and shown.
                CostManager.Cost refreshCost = app.GetProgressionDataManager().BattleRefreshCostData.GetRefreshCost(app.GetProtoDB(), _cooldownData.BattleInstanceID, _cooldownData.DailyRefreshCount + 1);

                var reshCost = refreshCost.AsList()[0];

                bool hasEnough = app.GetProfile().HasEnoughCurrency(reshCost);
                if (!hasEnough)
                {
                    _buttonSound.ClickSound = UIButtonSound.Sound.OutOfEnergy;
                    var currency = CurrencyPrototype.GetCurrency(app.GetCharacterAttributeIndex(), app.GetProtoDB(), reshCost.Type);
                    app.GetTrackingManager().InsufficientCurrency(_costs, _analyticsSt1, _analyticsSt2);
                    var storeCallback = new Action(() => OnGotoCurrencyStore(reshCost.Type));
                    GenericConfirmController.ShowPopup(localizationManager.T("tf_insufficient_currency_title", new string[] { "0", localizationManager.T("tf_currency_" + currency.TypeName.ToLower()) }),
                        localizationManager.T("tf_insufficient_currency_body", new string[] { "0", reshCost.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture), "1", localizationManager.T("tf_currency_" + currency.TypeName.ToLower()) }),
                        popup => { popup.Close(); storeCallback(); }, storeText, PopupManager.ClosePopup);
                }
                else
                {
                    var title = localizationManager.T("tf_battlerefresh_info_title");
                    var body = localizationManager.T("tf_battlerefresh_info_body");
                    var submitLabel = localizationManager.T("tf_refresh");
                    var cancelLabel = localizationManager.T("tf_cancel");
                    // Accepting closes the popup and asks OutpostManager to refresh this battle
                    // for the first refresh cost entry.
                    GenericPurchaseController.ShowPopup(title, body, string.Empty, refreshCost.AsList(), popup =>
                    {
                        popup.Close();
                        app.GetProfile().OutpostManager.RefreshBattle(_cooldownData.BattleInstanceID, reshCost);
                    }, submitLabel, PopupManager.ClosePopup, cancelLabel);
                }
            }
        }
	}

    /// <summary>
    /// Opens the store focused on a rank 1 currency reward for the given type; OnGotoEnergyStore
    /// builds the same reward.
    /// </summary>
    public void OnGotoCurrencyStore(string currencyType)
    {
        var currencyReward = new Reward();
        currencyReward.Type = "Currency";
        currencyReward.ID = currencyType;
        currencyReward.Rank = 1;
        StoreHub.Show(currencyReward);
    }

    public void OnGotoEnergyStore(string energyType)
    {
        var currencyReward = new Reward();
        currencyReward.Type = "Currency";
        currencyReward.ID = energyType;
        currencyReward.Rank = 1;
        StoreHub.Show(currencyReward);
    }

    /// <summary>
    /// Order matters: a map cooldown event stores the map data and re-requests battle data, so a
    /// battle event arriving after it passes the gate below. Battle events for other ids are
    /// ignored, and false is always returned.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == OutpostManager.CoolDownDataEventName)
        {
            var coolDownData = evt.GetData() as OutpostManager.CoolDownData;
            // Battle data is only applied once map cooldown data has arrived, unless the battle has
            // no map set. SetupBattleButton only reads _mapCooldownData when there is a map set.
            if ((_mapCooldownData != null || !_hasMapSet) && coolDownData.BattleInstanceID == _battleId)
            {
                _cooldownData = coolDownData;
                SetupBattleButton();
            }
        }
        if(evt.GetName() == OutpostManager.MapCoolDownDataEventName)
        {
            _mapCooldownData = evt.GetData() as OutpostManager.MapCoolDownData;
            // Battle data is re-requested only after SetupButton has given this button a battle
            // id.
            if (!String.IsNullOrEmpty(_battleId))
            {
                RalveRen.Instance.GetProfile().OutpostManager.GetCoolDownData(_battleId);
            }
        }
        return false;
    }

    /// <summary>
    /// Runs every frame while the Refreshable state has set _updateTime, keeping the time until the
    /// end of the day current.
    /// </summary>
    void Update()
    {
        if (_updateTime)
        {
            var app = RalveRen.Instance;
            var localizationManager = app.GetLocalizationManager();
            text.text = TimeHelpers.FormatTimeRemaining(localizationManager, Helpers.GetEndOfDayTimeLeft(app));
        }
    }

    /// <summary>
    /// Leaves loading mode, chooses the button state from _cooldownData, redraws the widgets for
    /// that state and broadcasts it, then applies the map set lock on top.
    /// </summary>
    void SetupBattleButton()
    {
        var app = RalveRen.Instance;
        var localizationManager = app.GetLocalizationManager();

        // Disable invalidated refresh indication
        _updateTime = false;

        // Turn off loading mode
        if (Loading != null)
        {
            Loading.gameObject.SetActive(false);

            if (background != null)
            {
                background.enabled = true;
            }
            foreach (var speedF in SpeedForce)
            {
                speedF.SetVisible(true);
            }
        }

        var battleCost = new List<Currency>();
        var proto = app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_cooldownData.BattleInstanceID);
        app.GetCostManager().GetCost(proto.Cost, battleCost);
        // Same formula as in ClickHandler, so display and click behavior agree.
        int remainingPlays = proto.DailyMaximum * (_cooldownData.DailyRefreshCount + 1) - _cooldownData.DailyBattleFought;

        // Find the daily map maximum for this battle to set the enabled state appropriately
        CampaignPrototype campaignPrototype;
        int mapIndex;
        string mapProtoId;
        Helpers.GetCampaignForScriptedBattle(app.GetProtoDB(), app.GetCampaignManager(), _cooldownData.BattleInstanceID, out campaignPrototype, out mapIndex, out mapProtoId);
        // Stays 0 when no campaign is found or the map has no cap, which turns off the cap test at
        // the end.
        int mapDailyCap = 0;
        if (campaignPrototype != null)
        {
            mapDailyCap = campaignPrototype.GetCampaignMapForMapID(mapProtoId).DailyMaximum;
        }
        
        if (remainingPlays > 0 || proto.DailyMaximum == 0)
        {
            string currentText = _displayText;
            if (proto.DailyMaximum != 0)
            {
                // For example, a display text of "Fight" with two plays left becomes "Fight (2)";
                // uncapped battles show no count.
                currentText += " (" + remainingPlays.ToString() + ")";
            }

            // Only the first currency is shown; with no cost the text, cost label and icon are not
            // updated here.
            if (battleCost.Count > 0)
            {
                Currency cost = battleCost[0];
                var currency = CurrencyPrototype.GetCurrency(app.GetCharacterAttributeIndex(), app.GetProtoDB(), cost.Type);

                if (text != null)
                {
                    text.text = currentText;
                }
                if (costLabel != null)
                {
                    costLabel.enabled = true;
                    if (cost.Value > 0)
                    {
                        costLabel.text = FrameworkUIHelpers.LocalizePrice(localizationManager, cost.Value);
                    }
                    else
                    {
                        costLabel.text = localizationManager.T("tf_cost_free");
                    }
                }
                if (icon != null)
                {
                    icon.enabled = true;
                    icon.spriteName = currency.SpriteName;
                }
            }

            foreach (var speedF in SpeedForce)
            {
                speedF.SetEnableState(true, true);
            }
            var buttonUpdatedData = new BattleButtonEventData(_battleId, BattleButtonUpdateState.Available);
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(BattleButtonUpdatedEvent, buttonUpdatedData));
        }
        else // No plays left
        {
            if (proto.RefreshMaximum != -1 && (proto.RefreshMaximum == 0 || _cooldownData.DailyRefreshCount >= proto.RefreshMaximum))
            {
                // When centeredText exists it replaces the normal text, whose object is hidden.
                if (centeredText != null)
                {
                    centeredText.gameObject.SetActive(true);
                    centeredText.text = localizationManager.T("tf_norefresh_comebacktomorrow");
                    text.gameObject.SetActive(false);
                }
                else if (text != null)
                {
                    text.text = localizationManager.T("tf_norefresh_comebacktomorrow");
                }
                if (icon != null)
                {
                    icon.enabled = false;
                }
                if (costLabel != null)
                {
                    costLabel.enabled = false;
                }

                foreach (var speedF in SpeedForce)
                {
                    speedF.SetEnableState(false, true);
                }
                var buttonUpdatedData = new BattleButtonEventData(_battleId, BattleButtonUpdateState.NoMorePlays);
                RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(BattleButtonUpdatedEvent, buttonUpdatedData));
            }
            else
            {
                CostManager.Cost refreshCost = app.GetProgressionDataManager().BattleRefreshCostData.GetRefreshCost(app.GetProtoDB(), _cooldownData.BattleInstanceID, _cooldownData.DailyRefreshCount + 1);
                var reshCost = refreshCost.AsList()[0];

                // Shows the time until the end of the day, and _updateTime makes Update refresh it
                // each frame.
                if (text != null)
                {
                    text.text = TimeHelpers.FormatTimeRemaining(localizationManager, Helpers.GetEndOfDayTimeLeft(app));
                    _updateTime = true;
                }
                if (costLabel != null)
                {
                    costLabel.enabled = true;
                    // A free refresh leaves whatever text the cost label already had.
                    if (reshCost.Value > 0)
                    {
                        costLabel.text = FrameworkUIHelpers.LocalizePrice(localizationManager, reshCost.Value);
                    }
                }
                var currency = CurrencyPrototype.GetCurrency(app.GetCharacterAttributeIndex(), app.GetProtoDB(), reshCost.Type);
                if (icon != null)
                {
                    // The icon is hidden when the currency lookup returns null.
                    icon.enabled = (currency != null);
                    if (currency != null)
                    {
                        icon.spriteName = currency.SpriteName;
                    }
                }
                foreach (var speedF in SpeedForce)
                {
                    speedF.SetEnableState(false, true);
                }
                var buttonUpdatedData = new BattleButtonEventData(_battleId, BattleButtonUpdateState.Refreshable);
                RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(BattleButtonUpdatedEvent, buttonUpdatedData));
            }
        }
        // The button is clickable and in full color in all three states, so clicks in NoMorePlays
        // and Refreshable still reach ClickHandler's popups.
        if (button != null)
        {
            button.isClickEnabled = true;
            SetEnableState(true);
        }
        // Locks the button while the map set cooldown has not ended or the map's daily cap is
        // reached; for example, a cap of 5 with 5 fought disables it. The state event has already
        // been sent and does not reflect this lock.
        if (_hasMapSet && (_mapCooldownData.CooldownEndTime > ServerTime.Now || (mapDailyCap != 0 && _mapCooldownData.DailyBattlesFought >= mapDailyCap)))
        {
            foreach (var speedF in SpeedForce)
            {
                speedF.SetEnableState(false, true);
            }
            SetEnableState(false);
        }
    }

    /// <summary>
    /// Removes both listeners registered in Awake, skipping this when the RalveRen instance no
    /// longer exists.
    /// </summary>
    void OnDestroy()
    {
        if (RalveRen.Instance != null)
        {
            RalveRen.Instance.GetEventManager().DetachListener(this, OutpostManager.CoolDownDataEventName);
            RalveRen.Instance.GetEventManager().DetachListener(this, OutpostManager.MapCoolDownDataEventName);
        }
    }
}
