/// <summary>
/// Drives a running battle: it sets auto mode, hands off to the end-of-battle waiting state, and
/// polls until characters beam in. The three fields hold the beam-in wait between repeated calls to
/// WaitForBeamIn and are reset once the wait completes.
/// </summary>
public class BattleSmokeState : ISmokeToolState {
    private bool _waiting = false;
    private float _startTime = 0.0f;
    private int _lastCharCount = -1;

    public BattleSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus SetAutoMode(bool autoOn) {
        // A visible cutscene is advanced one step per call, and auto mode is set only once no
        // cutscene remains.
        if(SkipCutscene() == TransitionStatus.InProgress) {
            return TransitionStatus.InProgress;
        }

        BattleUIController battleUIController = RalveRen.Instance.GetBattleUIController();
        if(battleUIController != null) {
            // The control is toggled only when its current value differs, so repeating a call with
            // the same value leaves auto mode unchanged.
            if(battleUIController.GetBattleControl(BattleUIController.BattleControl.Auto) != autoOn) {
                battleUIController.BattleControlToggle(BattleUIController.BattleControl.Auto);
            }
            return TransitionStatus.Complete;
        }
        return TransitionStatus.Failed;
    }

    public override TransitionStatus WaitForBattleToEnd() {
        _smokeTool.SetState(_smokeTool.State<WaitForBattleEndSmokeState>());
        return TransitionStatus.Complete;
    }

    public override TransitionStatus WaitForBeamIn(float timeout) {
        if(_waiting == false) {
            _waiting = true;
            // The first call only records a baseline. For example, 3 health bars at the first call
            // and 5 later completes the wait, and so does reaching the timeout with the count
            // still at 3.
            _lastCharCount = UnityEngine.Object.FindObjectsOfType<CharacterHealthBar>().Length;
            _startTime = UnityEngine.Time.realtimeSinceStartup;
            return TransitionStatus.InProgress;
        }

        int curCharCount = UnityEngine.Object.FindObjectsOfType<CharacterHealthBar>().Length;
        if(curCharCount != _lastCharCount || (UnityEngine.Time.realtimeSinceStartup - _startTime) >= timeout) {
            _waiting = false;
            _lastCharCount = -1;
            return TransitionStatus.Complete;
        } else {
            return TransitionStatus.InProgress;
        }
    }

    public override TransitionStatus DebugKillWave() {
        return TransitionStatus.Failed;
    }

}
