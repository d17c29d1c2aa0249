/*
 * Shows the defeat screen after a battle. OnEnter keeps the flow data passed as its parameter, and
 * SetupFromBattle uses its battle results to choose the top bar currencies, the tracking tags on
 * the play-again button, and which buttons show and how they are labelled, depending on PvP and on
 * whether the battle belongs to a campaign. The back, home and upgrade handlers each hide the
 * screen and switch the app to the watchtower state with a starting room, adding the encounter's
 * return cutscene when the battle was conquered; _isHandlingPress lets only the first press
 * through. OnExit sets noAnimation on the flow data and calls its close callback.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class DefeatScreenHub : RewardsV2UIController
{
    public static readonly String UIKey = "rewards.ui.defeat";

    public UIGrid buttonGrid;

    public UILabel titleLabel;

    public BattleButton playAgainButton;

    public UITopBarHub topBar;

    public UIButton UpgradeHeroButton;

    public UIButton BackToMapButton;

    public UIButton OptionalHomeButton;

    public UIPanel container;

    /// <summary>
    /// Flow data from OnEnter; SetupFromBattle asserts that it and its battle results are present.
    /// </summary>
    private RewardsV2UIController.RewardsFlowData _data;

    public UIGrid CardPositionGrid;

    public UIScrollView RewardScrollList;

    /// <summary>
    /// Set by SetupFromBattle from the campaign lookup; when false, play-again is hidden,
    /// back-to-map reads close, and back and home switch state with null params.
    /// </summary>
    protected bool _mapAvailable = false;

    protected override void OnEnter(int direction, object param)
    {

        //lets store off some of the data
        _data = param as RewardsV2UIController.RewardsFlowData;

        RalveRen app = RalveRen.Instance;
        SetupFromBattle();

        if (buttonGrid != null)
        {
            buttonGrid.Reposition();
        }

        FTUEManager ftueManager = app.GetFTUEManager();
        // Until the first-time flow is complete, back-to-map and upgrade are disabled.
        if (!ftueManager.IsFTUEComplete())
        {
            BackToMapButton.isEnabled = false;
            if (UpgradeHeroButton != null)
            {
                UpgradeHeroButton.isEnabled = false;
            }
        }
    }

    private void DisplayFTUEArrow()
    {
        FTUEManager ftueManager = RalveRen.Instance.GetFTUEManager();
        // Sends the XPRewardCollected event to the FTUE manager.
        ftueManager.TriggerEvent("XPRewardCollected");
    }

    /// <summary>
    /// Enters the embedded top bar directly with the given currencies and disables all its
    /// colliders, so it only displays values.
    /// </summary>
    private void SetupTopBar(List<String> topBarCurrencies)
    {
        if (topBar != null)
        {
            UITopBarHub.UITopBarParams param = new UITopBarHub.UITopBarParams()
            {
                currencies = topBarCurrencies
            };

            topBar.InvokeOnEnter(0, param);
            foreach (BoxCollider boxCollider in topBar.GetComponentsInChildren<BoxCollider>())
            {
                boxCollider.enabled = false;
            }
        }
    }

    private void SetupFromBattle()
    {
        RalveRen app = RalveRen.Instance;
        List<String> topBarCurrencies = new List<String>() { "Tempus" };

        DebugUtils.Assert(app.GetProtoDB() != null, "DefeatScreenHub: app.GetProtoDB () is null");
        DebugUtils.Assert(_data != null, "DefeatScreenHub: _data is null");
        DebugUtils.Assert(_data.battleResults != null, "DefeatScreenHub: _data.battleResults is null");
        DebugUtils.Assert(_data.battleResults.ScriptedBattleID != null, "DefeatScreenHub: _data.battleResults.ScriptedBattleID is null, _data.battleResults=" + _data.battleResults.ToString());
        ScriptedBattlePrototype battle = app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_data.battleResults.ScriptedBattleID);

        bool isPVP = _data.battleResults.IsPVP;
        // Tracking tags default to the battle type and the battle's prototype id; PvP replaces
        // them with the PvP type and the matchmaking band.
        string st1 = TrackingManager.st1Battle;
        string st2 = battle.ProtoID;

        CampaignPrototype campaign;
        int campaignLevel;
        string campaignRegionID;
        //watchtower state with map we will land on
        _mapAvailable = Helpers.GetCampaignForScriptedBattle(app.GetProtoDB(),
            app.GetCampaignManager(),
            battle.ProtoID,
            out campaign,
            out campaignLevel,
            out campaignRegionID);

        // The top bar shows Tempus plus Stamina for PvP, Tempus plus Energy otherwise.
        if (isPVP)
        {
            topBarCurrencies.Add("Stamina");
            st1 = TrackingManager.st1Pvp;
            st2 = _data.battleResults.MatchmakingBand;

            // hide replay button for pvp defeat, to force to going back to map
            playAgainButton.gameObject.SetActive(false);

            UILabel backToMapLabel = BackToMapButton.gameObject.GetComponentInChildren<UILabel>();
            backToMapLabel.text = "tf_pvp_map";
        }
        else
        {
            topBarCurrencies.Add("Energy");
            if (!_mapAvailable)
            {
                playAgainButton.gameObject.SetActive(false);
            }
        }

        UpgradeHeroButton.gameObject.SetActive(true);
        OptionalHomeButton.gameObject.SetActive(true);

        LocalizationManager loc = app.GetLocalizationManager();

        titleLabel.text = loc.T("tf_defeat");

        playAgainButton.SetupButton(_data.battleResults.ScriptedBattleID, loc.T("tf_play_again"), st1, st2);

        // Overrides the label with close whenever there is no map, including after a PvP defeat.
        if (!_mapAvailable)
        {
            UILabel backToMapLabel = BackToMapButton.gameObject.GetComponentInChildren<UILabel>();
            backToMapLabel.text = "tf_close";
        }

        SetupTopBar(topBarCurrencies);
    }

    protected override void OnExit(int direction)
    {
        // noAnimation is set before the close callback runs, and both happen before the base exit.
        if (_data != null)
        {
            _data.noAnimation = true;
            if (_data.onClose != null)
            {
                _data.onClose(); ;
            }
        }
        base.OnExit(direction);
    }

    public override void OnBack()
    {
        // Only the first of back, home and upgrade runs.
        if (_isHandlingPress)
        {
            return;
        }

        _isHandlingPress = true;
        this.Hide();

        BattleManager battleManager = RalveRen.Instance.GetBattleManager();
        BattleResultData br = battleManager.BattleModel.BattleResults;

        MapWatchtowerRoomParams mapParam = new MapWatchtowerRoomParams();
        // Results come from the battle manager rather than the flow data; the map is told whether
        // the return is from a PvP or a normal battle.
        mapParam.comingBackToMap = br.IsPVP ? ReturningToMapType.FromPvPBattle : ReturningToMapType.FromBattle;

        EncounterTreatmentManager treatment = battleManager.BattleModel.EncounterTreatment;
        // The return cutscene is passed only when the battle was conquered and the encounter names
        // one.
        if (br.Conquered && treatment != null && !string.IsNullOrEmpty(treatment.ReturnToMapCutscene))
        {
            mapParam.cutscene = treatment.ReturnToMapCutscene;
        }

        WatchtowerStateParams watchtowerStateParam = null;
        // Without a campaign map the state switch gets null params and no starting room is named.
        if (_mapAvailable)
        {
            watchtowerStateParam = new WatchtowerStateParams()
            {
                startingRoomUI = RoomUIController.UIKey,
                startingRoomUIParam = new RoomUIController.RoomUIParam()
                {
                    roomName = MapWatchtowerRoom.RoomName,
                    roomParam = mapParam
                },
                UnlockNewChapter = false,
            };
        }

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerStateParam, false);
    }

    /// <summary>
    /// Same as OnBack but with base room params and an empty room name, and no return type is set.
    /// </summary>
    public override void OnGoHome()
    {
        if (_isHandlingPress)
        {
            return;
        }

        _isHandlingPress = true;

        this.Hide();

        BattleManager battleMgr = RalveRen.Instance.GetBattleManager();
        BattleResultData br = battleMgr.BattleModel.BattleResults;

        BaseWatchtowerRoomParams param = new BaseWatchtowerRoomParams();

        EncounterTreatmentManager treatment = battleMgr.BattleModel.EncounterTreatment;
        if (br.Conquered && treatment != null && !string.IsNullOrEmpty(treatment.ReturnToMapCutscene))
        {
            param.cutscene = treatment.ReturnToMapCutscene;
        }

        WatchtowerStateParams watchtowerStateParam = null;
        if (_mapAvailable)
        {
            watchtowerStateParam = new WatchtowerStateParams()
            {
                startingRoomUI = RoomUIController.UIKey, //override base behavior to go to Home
                startingRoomUIParam = new RoomUIController.RoomUIParam()
                {
                    roomName = String.Empty,
                    roomParam = param
                },
                UnlockNewChapter = false,
            };
        }

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerStateParam, false);
    }

    /// <summary>
    /// Opens the hero library; unlike back and home it always passes params, serialized with
    /// ToJsonObject, whether or not a map exists.
    /// </summary>
    public void OnUpgrade()
    {
        if (_isHandlingPress)
        {
            return;
        }

        _isHandlingPress = true;

        this.Hide();
        //take over the param for the heroes room the the cutscene.  It'll work itself out there
        HeroesWatchtowerRoomParams param = new HeroesWatchtowerRoomParams();

        BattleManager battleMgr = RalveRen.Instance.GetBattleManager();
        EncounterTreatmentManager treatment = battleMgr.BattleModel.EncounterTreatment;
        if (battleMgr.BattleModel.BattleResults.Conquered && treatment != null && !string.IsNullOrEmpty(treatment.ReturnToMapCutscene))
        {
            param.cutscene = treatment.ReturnToMapCutscene;
        }

        WatchtowerStateParams watchtowerParam = new WatchtowerStateParams()
        {
            startingRoomUI = HeroLibraryHub.UIKey,
            startingRoomUIParam = param.ToJsonObject(),
            UnlockNewChapter = false,
        };

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerParam, false);
    }
}
