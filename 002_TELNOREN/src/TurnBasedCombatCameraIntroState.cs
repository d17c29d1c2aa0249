/*
 * Runs the brief intro between being handed a battle and entering TurnBasedCombatState. On entry
 * it starts the arena's music, sets up the scene's encounter nodes, and places the combat camera
 * at the selected layout's intro transform. It then either plays the battle's text scroll or hands
 * off straight away. The BattleInstance is kept in _battle so that a handoff from the text scroll
 * callback can still pass it on, and exiting the state clears it.
 */
using UnityEngine;

public class TurnBasedCombatCameraIntroState : RALTARIOGameState
{
    public static readonly string StateKey = "TurnBasedCombatCameraIntroState";
    public override string Name { get { return StateKey; } }

    private BattleInstance _battle;

    public override void OnStateEntered(object param)
    {
        // The entry parameter is cast to BattleInstance and stored, because the handoff to combat
        // may happen later, from the text scroll callback.
        BattleInstance battle = param as BattleInstance;
        _battle = battle;
        RalveRen app = App;

        // kick off the arena music here before we switch to the real combat state
        ScriptedBattlePrototype prototype = app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battle.ScriptedBattle);
        ArenaPrototype arenaBDO = app.GetProtoDB().GetPrototype<ArenaPrototype>(prototype.Arena);
        MusicManager.MusicTrack arenaTrack = new MusicManager.MusicTrack(arenaBDO.MusicTrackAsset, arenaBDO.MusicVolumePercent);
        app.GetMusicManager().PlayMusic(arenaTrack, true, 3f, true);

        EncounterNodes encounterNodes = UnityEngine.Object.FindObjectOfType<EncounterNodes>();
        // Setup runs before SelectedLayout is read below, and that layout supplies the intro
        // camera transform.
        encounterNodes.Setup(battle, app.GetGlobalConfig());

        CombatCamera cameraController = UnityEngine.Object.FindObjectOfType<CombatCamera>();
        if (cameraController != null)
        {
            // Tactical mode is set even when a text scroll follows. Without a CombatCamera in the
            // scene, every camera step is skipped and the intro still proceeds.
            cameraController.SwitchMode(CombatCameraStrategyKey.Tactical, null);
        }

        // move the camera to position for intro
        TacticalEncounterLayout encounterLayout = encounterNodes.SelectedLayout;
        // Position and rotation are both copied. A layout without an intro transform leaves the
        // camera wherever tactical mode placed it.
        if (cameraController != null && encounterLayout.introCameraPosition != null)
        {
            cameraController.transform.position = encounterLayout.introCameraPosition.position;
            cameraController.transform.rotation = encounterLayout.introCameraPosition.rotation;
        }

        if (!string.IsNullOrEmpty(prototype.TextScroll))
        {
            // switch to zoom mode and snap it before starting the text scroll
            if (cameraController != null)
            {
                CombatCameraZoomStrategy zoomStrategy = cameraController.SwitchMode(CombatCameraStrategyKey.Zoom, null) as CombatCameraZoomStrategy;
                GameObject textScrollNodeGO = GameObject.Find("TextScrollCameraNode");
                // A missing node or component only asserts, so the camera keeps its intro pose
                // while the scroll plays.
                DebugUtils.Assert(textScrollNodeGO != null, "No GameObject named TextScrollCameraNode exists in scene. This is required for text scrolls to look correct.");
                if (textScrollNodeGO != null)
                {
                    CombatCameraNode textScrollCameraNode = textScrollNodeGO.GetComponent<CombatCameraNode>();
                    DebugUtils.Assert(textScrollCameraNode != null, "GameObject TextScrollCameraNode does not have a CombatCameraNode component.");
                    if (textScrollCameraNode != null)
                    {
                        zoomStrategy.Snap(textScrollCameraNode, null);
                    }
                }
            }

            // Here the combat switch is deferred to the scroll's completion callback, while the
            // else branch switches immediately.
            app.GetTextScrollManager().PlayTextScroll(prototype.TextScroll, (System.Action)delegate
            {
                SwitchToCombatState();
            }, true, false);
        }
        else
        {
            SwitchToCombatState();
        }
    }

    public override void OnStateExited()
    {
        _battle = null;
    }

    private void SwitchToCombatState()
    {
        // Guarded on App because this can run from the text scroll callback rather than inside
        // OnStateEntered.
        if (App != null)
            App.SwitchToState(TurnBasedCombatState.StateKey, _battle, false);
    }
}
