/*
 * Runs a battle through to its result. Entry makes the battle the outpost manager's current one,
 * subscribes to two events and starts the battle. The drawn view uses the choreography sequencer,
 * while headless battles use a headless view with both sides on AI. When all performances end, it
 * plays victory or defeat music, and BattleEnded fills in the results and hands the model to the
 * outpost manager. A battle-finished event then moves the game to the summary or watchtower state.
 * Exit unsubscribes and clears the battle UI layers.
 */
using System.Collections.Generic;
using UnityEngine;

public class TurnBasedCombatState : RALTARIOGameState, IEventListener {
    public static readonly string StateKey = "TurnBasedCombatState";
    public override string Name { get { return StateKey; } }

    public static readonly string AllCombatPerformanceEndedEventName = "CombatFinished";

    public static readonly string SummaryDefeatMusicTrack = "battleMusicFailure";
    public static readonly string SummaryVictoryMusicTrack = "battleMusicVictory";

    /// <summary>
    /// True whenever a replay string has been set through BattleReplayData; the ready state sets it
    /// to null before switching here, and exit clears it.
    /// </summary>
    public bool IsReplay { get { return _battleReplayData != null; } }
    public string BattleReplayData { set { _battleReplayData = value; } }

    private string _battleReplayData;
    private float _lastInputAt;
    private bool _isSleepAllowed;

    /// <summary>
    /// A left mouse button press or any touch counts as input and refreshes the timestamp. Once
    /// there has been no input for longer than inactiveTimeToAllowSleep, sleep is allowed one time.
    /// For example, with a 30 second limit and the last input at 100 s, sleep is enabled on the
    /// first frame after 130 s. The flag stops it being set again, and later input only moves the
    /// timestamp.
    /// </summary>
    public override void OnUpdate() {
        if (Input.GetMouseButton(0) || Input.touches.Length > 0) {
            _lastInputAt = Time.time;
        }

        if ((Time.time - _lastInputAt > App.GetGlobalConfig().inactiveTimeToAllowSleep) && !_isSleepAllowed) {
            App.SetDeviceCanSleep(true);
            _isSleepAllowed = true;
        }
    }

    /// <summary>
    /// The param must be a BattleInstance, because the cast result is used without a null check.
    /// </summary>
    public override void OnStateEntered(object param) {
        bool isHeadless = App.GetBattleManager().BattleModel.IsBattleHeadless;

        // Add the ambient effects UI controller
        FloatersUIController uiController = GameObject.FindObjectOfType<FloatersUIController>();
        // The floaters controller joins layer 10 only when one is in the scene and the battle is
        // drawn; OnStateExited dismisses that layer.
        if (uiController != null && !isHeadless) {
            App.GetUIManager().AppendToLayer(10, uiController);
        }

        // Each entry restarts the idle timer, so sleep depends only on inactivity during this
        // battle.
        _isSleepAllowed = false;
        _lastInputAt = Time.time;
        BattleInstance battle = param as BattleInstance;

        List<string> attackerInitialMoves = new List<string>();
        List<string> defenderInitialMoves = new List<string>();

        // Both lists stay empty when the scripted battle has no special conditions.
        AddBattleInitialMoves(battle.ScriptedBattle, attackerInitialMoves, defenderInitialMoves);
       
        // Set before the battle starts. BattleEnded's assert message reads the ID from it.
        App.GetProfile().OutpostManager.CurrentBattleInstance = battle;

        // These two subscriptions are removed by name in OnStateExited, so the names here and
        // there must match.
        App.GetEventManager().AddListener(this, OutpostManager.BattleFinishedEventName);
        App.GetEventManager().AddListener(this, AllCombatPerformanceEndedEventName);

        if (IsReplay) {
            // We are watching a replay of someone else's battle.
            if (!isHeadless) {
                App.GetUIManager().QueueReplaceLayer(80, BattleReplayUIController.UIKey);
            }
            Debug.LogError("Playing replays is not supported");
        } else {
            // We are watching a battle simulation.

            if (!isHeadless) {
                App.GetBattleManager().StartNewBattle<ChoreographySequencer, ArenaManager>(battle, attackerInitialMoves, defenderInitialMoves);
            } else {
				// Headless battles overwrite both controllers with the AI V2 type before the
				// battle starts.
				battle.AttackerController = CharacterControllerType.AICharacterControllerV2;
				battle.DefenderController = CharacterControllerType.AICharacterControllerV2;
                App.GetBattleManager().StartNewBattle<HeadlessBattleView, ArenaManager>(battle, attackerInitialMoves, defenderInitialMoves);
            }
        }
    }

    /// <summary>
    /// Appends to the given lists rather than replacing them. Special conditions are looked up by
    /// the scripted battle prototype id.
    /// </summary>
    private void AddBattleInitialMoves(string battleProtoId, List<string> attackerMoves, List<string> defenderMoves)
    {
        BattleSpecialConditionsData battleSpecialConditionsData = App.GetProgressionDataManager().BattleSpecialConditionsData;
        BattleSpecialConditionsData.BattleSpecialConditions battleSpecialConditions = battleSpecialConditionsData.GetBattleSpecialConditions(battleProtoId);
        if (battleSpecialConditions != null)
        {
            attackerMoves.AddRange(battleSpecialConditions.AttackerMoves);
            defenderMoves.AddRange(battleSpecialConditions.DefenderMoves);
        }
    }

    public override void OnStateExited() {
        // Clearing the replay string makes the next entry a live battle unless BattleReplayData is
        // set again.
        _battleReplayData = null;

        App.GetEventManager().DetachListener(this, OutpostManager.BattleFinishedEventName);
        App.GetEventManager().DetachListener(this, AllCombatPerformanceEndedEventName);

        // Ensure the battle ui is gone.
        App.GetUIManager().DismissAllFromLayer(80, false);
        App.GetUIManager().DismissAllFromLayer(10, false);
    }

    /// <summary>
    /// Returns false for every event.
    /// </summary>
    public bool HandleEvent( IEvent evt ) {
        string eventName = evt.GetName();

        if( eventName == OutpostManager.BattleFinishedEventName ) {
            // Layers 150 and 143 are dismissed before the state switch.
            App.GetUIManager().DismissAllFromLayer(150, false);
            App.GetUIManager().DismissAllFromLayer(143, false);

            // The event data must be a BattleResultData; it is cast with as and read below without
            // a null check. The fake-battle path queues one with only Conquered set.
            BattleResultData battleResults = evt.GetData() as BattleResultData;

            if( App.GetBattleManager().BattleModel.IsBattleHeadless ) {
                // Headless battles return to the watchtower instead of the combat summary state.
                App.SwitchToState(WatchtowerState.StateKey, null);
            } else {
                App.SwitchToState(CombatSummaryState.StateKey, null);
            }

            FTUEManager ftueManager = App.GetFTUEManager();

            ProfileData profileData = App.GetProfile().ProfileData;
            // Onboarding follow-ups run only for a conquered battle when the campaign-success
            // trigger does not fire. TriggerEvent acts as well as answers, so the order matters.
            // The fourth-character trigger is tried only after that, and the seen-flag branches
            // only if it also fails.
            if( battleResults.Conquered && !ftueManager.TriggerEvent( FTUETrigger.CampaignBattleSuccessTrigger, null ) ) {
                if( ftueManager.TriggerEvent( FTUETrigger.FourthCharacterVictoryRateMeTrigger, null ) ) {
                    RateMeUIHub.flagForShow( RateMeUIHub.RateMeFourthCharacterTrigger, RateMeUIHub.RateMeFourthCharacterTriggerReason, string.Empty );
                } else if( profileData.HasSeen( FTUESeenFlags.FTUEExtraBaneStarted ) ) {
                    // Once FTUEExtraBaneStarted has been seen, these three flags are marked and
                    // the rate-me prompt is flagged, whichever battle this was.
                    profileData.TryMarkAsSeen( FTUESeenFlags.SecondBattleVictory, App.GetTrackingManager() );
                    profileData.TryMarkAsSeen( FTUESeenFlags.UnlockFourthCharacter, App.GetTrackingManager() );
                    profileData.TryMarkAsSeen( FTUESeenFlags.VictoryAfterFourthCharacter, App.GetTrackingManager() );
                    RateMeUIHub.flagForShow( RateMeUIHub.RateMeFourthCharacterTrigger, RateMeUIHub.RateMeFourthCharacterTriggerReason, string.Empty );
                } else if( battleResults.ScriptedBattleID == FTUEManager.FTUESecondBattleId ) {
                    // The temporary flag is set only when TryMarkAsSeen returns true.
                    if( profileData.TryMarkAsSeen( FTUESeenFlags.SecondBattleVictory, App.GetTrackingManager() ) ) {
                        profileData.TryMarkAsTempSeen( "DisplaySecondBattleVictoryTempFTUE", App.GetTrackingManager() );
                    }
                }
            }
        } else if( eventName == AllCombatPerformanceEndedEventName ) {
            // The event data must be a boxed bool: true selects the victory track and false the
            // defeat track.
            bool playVictoryMusic = (bool)evt.GetData();         
            string musicTrack = ( playVictoryMusic ) ? SummaryVictoryMusicTrack : SummaryDefeatMusicTrack;
            
            MusicManager musicManager = App.GetMusicManager();
            // A missing track only skips the music; BattleEnded still runs.
            if( musicManager.HasMusicTrack( musicTrack ) ) {
                musicManager.PlayMusic( musicManager.GetMusicTrack( musicTrack ), true, 0.1f, false );
            }

            BattleEnded();
        }

        return false;
    }

    /// <summary>
    /// Dismisses any open popup and records tracking. A fake battle then gets a conquered result
    /// queued directly. Any other battle has PvP details filled into the model's results, and the
    /// model is passed to OutpostManager.FinishBattle.
    /// </summary>
    private void BattleEnded() {
        LoggingManager.Log("BATTLE SIM COMPLETE");

        //  Dismiss open popups because the UI controller won't be handling that
        App.GetEventManager().TriggerEvent(new ObjectEvent(PopupManager.DISMISS_CURRENT_POPUP_EVENT));

		OutpostManager manager = App.GetProfile().OutpostManager;
        BattleModel battleModel = App.GetBattleManager().BattleModel;
        BattleInstance battleInstance = battleModel.CurrentBattleInstance;

        // In some cases the original battleInstance may be changed out from under the battle model.
        // All we can do now is go with the last good version we have.
        DebugUtils.Assert(battleInstance != null, "Battle is somehow null; BattleID = ", manager.CurrentBattleInstance.ID);

        // Tracking happens before the fake-battle check, so fake battles are tracked too. The
        // animation speed is rounded to a whole number, for example 1.4 becomes 1.
        App.GetTrackingManager().FinishedBattle(battleModel.BattleResults, battleInstance, battleModel.CachedTrackingAIState, Mathf.RoundToInt(battleModel.GetPlayerPrefsAnimationSpeed()));

        // Fake battles skip FinishBattle. A result with only Conquered set is queued as the
        // battle-finished event, which HandleEvent then treats as a win.
        if( battleInstance.IsFakeBattle ) {
            BattleResultData battleResults = new BattleResultData();
            battleResults.Conquered = true;
            App.GetEventManager().QueueEvent( new ObjectEvent( OutpostManager.BattleFinishedEventName, battleResults ) );

            // Clear he battle data so that we don't give any rewards
            App.GetProfile().OutpostManager.CurrentBattleInstance = null;
            return;
        }

        BattleResultData result = battleModel.BattleResults;

        // For PvP, both names and levels are filled in and victory point counts reset to zero.
        // Each side's leader is the first character of its team, and asserts require both teams to
        // be non-empty.
        result.IsPVP = battleInstance.IsPVP;
        if ( battleInstance.IsPVP )
        {
            result.AttackerName = App.GetProfile().ProfileData.Name;
            result.DefenderName = battleInstance.DefenderUserName;
            result.AttackerLevel = App.GetProfile().ProfileData.Level;
            result.DefenderLevel = battleInstance.DefenderLevel;
            result.AttackerVictoryPointCount = 0;
            result.DefenderVictoryPointCount = 0;

            List<CharacterInstance> defenderTeam = battleInstance.DefenderCharacterData;
            DebugUtils.Assert(defenderTeam.Count > 0, "There is no defenderSuperTeam");
            CharacterInstance defenderTeamLeader = defenderTeam[0];
            result.DefenderLeaderProtoId = defenderTeamLeader.ProtoID;
            result.DefenderLeaderRank = defenderTeamLeader.Rank;

            List<CharacterInstance> attackerTeam = battleInstance.AttackerCharacters;
            DebugUtils.Assert(attackerTeam.Count > 0, "There is no attackerSuperTeam");
            CharacterInstance attackerTeamLeader = attackerTeam[0];
            result.AttackerLeaderProtoId = attackerTeamLeader.ProtoID;
            result.AttackerLeaderRank = attackerTeamLeader.Rank;
        }

        // This path always sets StayAndConquer to false before the model goes to the outpost
        // manager.
        result.StayAndConquer = false;
        App.GetProfile().OutpostManager.FinishBattle( battleModel );
    }


    private void BattlePlaybackEnded() {
        LoggingManager.Log("PLAY BACK COMPLETE");
        App.SwitchToState(WatchtowerState.StateKey, null);
    }
}
