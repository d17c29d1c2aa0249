/*
 * Waiting state between picking a battle and running it. InitializeState records the battle and
 * chooses its arena scene, and entry clears two UI layers and fades to black. OnUpdate moves on at
 * once for headless battles, or otherwise once the server callback has set the flag. Headless
 * battles then go straight to combat, and the rest go to the camera intro.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TurnBasedCombatReadyState : RALTARIOGameState {
    public static readonly string StateKey = "TurnBasedCombatReadyState";
    public override string Name { get { return StateKey; } }

    public static readonly string NoneOverrideArena = "none";
    public override string SceneID { get { return _sceneName; } }

    private bool _serverResponded;
    private CombatCamera _camera;
    private string _sceneName;
    private string _battleReplayDataId;
    private BattleInstance _battle;

    private List<string> _preloadCharacterList = new List<string>();

    /// <summary>
    /// Every field is reset first, so a null battle, as OnStateExited passes, leaves no battle and
    /// no scene. Headless battles also keep a null scene.
    /// </summary>
    public void InitializeState( BattleInstance battle ) {
        _battle = battle;
        _sceneName = null;
        _battleReplayDataId = null;
        _preloadCharacterList.Clear();

        if( battle != null && !App.GetBattleManager().BattleModel.IsBattleHeadless ) {
            // An animation speed stored as zero is set back to 1 before the battle loads.
            if( Mathf.Approximately(App.GetOptionsManager().GetFloat( OptionsManager.AnimationSpeedKey, 1.0f ), 0.0f ) ) {
                App.GetOptionsManager().SetFloat( OptionsManager.AnimationSpeedKey, 1.0f );
            }

            ScriptedBattlePrototype scriptedBattle = App.GetProtoDB().GetPrototype<ScriptedBattlePrototype>( battle.ScriptedBattle );
            ArenaPrototype arenaProto = App.GetProtoDB().GetPrototype<ArenaPrototype>( scriptedBattle.Arena );

            _sceneName = arenaProto.SceneAsset;
            string debugOverride = App.GetGlobalConfig().arenaDebugOverrideScene;
            // The config override replaces the arena scene unless it is empty or the literal
            // "none".
            if( !string.IsNullOrEmpty( debugOverride ) && !debugOverride.Equals( NoneOverrideArena ) ) {
                _sceneName = App.GetGlobalConfig().arenaDebugOverrideScene;
            }
        }
    }

    public override void OnStateEntered(object param) {
        App.GetUIManager().DismissAllFromLayer(80, false);
        App.GetUIManager().DismissAllFromLayer(60, false);

        App.GetFadeToColor().FadeOut(Color.black, -1.0f);
    }

    public override void OnStateExited() {
        InitializeState(null);
    }

    public override void OnUpdate() {
        if (App.GetBattleManager().BattleModel.IsBattleHeadless) {
            SwitchToCombatState();
        } else if (_serverResponded) {      
            // The flag is cleared before switching, so one server response leads to one switch.
            _serverResponded = false;
            SwitchToCombatState();
        }
    }

    public void OnStartBattleServerCallResponse() {
        _serverResponded = true;
    }

    private void SwitchToCombatState() {
        TurnBasedCombatState combatState = App.GetGameStateManager().GetState<TurnBasedCombatState>(TurnBasedCombatState.StateKey);
        combatState.BattleReplayData = null;

        // A battle without a scripted battle id is swapped for the outpost manager's instance with
        // the same ID. A null battle only logs a warning and is passed on as null.
        if( _battle == null ) {
            LoggingManager.LogWarning( "TurnBasedCombatReadyState: SwitchToCombatState - battle is null" );
        } else if( _battle.ScriptedBattle == null ) {
			OutpostManager manager = App.GetProfile().OutpostManager;
			_battle = manager.GetBattleInstanceById( _battle.ID );
		}

        // Headless battles go straight to combat. Other battles go to the replay state when a
        // replay id is set and to the camera intro when it is not.
        if (App.GetBattleManager().BattleModel.IsBattleHeadless) {
            App.SwitchToState(TurnBasedCombatState.StateKey, _battle, false);
            return;
        }

        if (string.IsNullOrEmpty(_battleReplayDataId)) {
            App.SwitchToState(TurnBasedCombatCameraIntroState.StateKey, _battle, false);
        } else {
            App.SwitchToState(TurnBasedCombatReplayState.StateKey, _battle, false);
        }
    }
}
