/// <summary>
/// Handles the post-battle rewards screen, from which the smoke tool can go home or replay the
/// battle. Both transitions first dismiss a level-up popup and return InProgress, so the caller
/// keeps calling until the result is Complete or Failed. A successful transition switches the tool
/// to its next state.
/// </summary>
public class BattleRewardsSmokeState : ISmokeToolState {

    public BattleRewardsSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus GoToHome() {
        // If a level up popup appears, dismiss it
        if(DismissLevelUpScreen()) {
            return TransitionStatus.InProgress;
        }

        RewardsV2UIController rewardsView = UnityEngine.Object.FindObjectOfType<RewardsV2UIController>();
        if(rewardsView != null) {
            rewardsView.OnGoHome();
            _smokeTool.SetState(_smokeTool.State<WatchtowerSmokeState>());
            return TransitionStatus.Complete;
        }

        return TransitionStatus.Failed;
    }

    public override TransitionStatus GoToNextBattle() {
        return TransitionStatus.Failed;
    }

    public override TransitionStatus ReplayBattle() {
        // If a level up popup appears, dismiss it
        if(DismissLevelUpScreen()) {
            return TransitionStatus.InProgress;
        }

        // Replay
        BattleButton[] battleButtons = UnityEngine.Object.FindObjectsOfType<BattleButton>();
        for(int i = 0; i < battleButtons.Length; ++i) {
            // The replay button can have either of two names. The first button with a matching
            // name decides the result, so a disabled match returns InProgress and the search stops
            // there.
            if(battleButtons[i].name == "ReplayButton" || battleButtons[i].name == "Button3") {
                if(battleButtons[i].button.enabled && battleButtons[i].button.isClickEnabled) {
                    battleButtons[i].button.SendMessage("OnClick");
                    _smokeTool.SetState(_smokeTool.State<WaitForBattleStartSmokeState>());
                    return TransitionStatus.Complete;
                } else {
                    return TransitionStatus.InProgress;
                }
            }
        }

        return TransitionStatus.Failed;
    }
}
