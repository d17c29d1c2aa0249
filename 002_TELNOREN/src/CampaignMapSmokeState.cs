/// <summary>
/// Presses the FightButton on the campaign map and moves to the superteam state. It returns
/// InProgress while that button exists but cannot be clicked, and Failed when no button has that
/// name.
/// </summary>
public class CampaignMapSmokeState : ISmokeToolState {

    public CampaignMapSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus GoToSuperTeamScreen() {
        // Go to the next quest
        BattleButton[] battleButtons = UnityEngine.Object.FindObjectsOfType<BattleButton>();
        for(int i = 0; i < battleButtons.Length; ++i) {
            if(battleButtons[i].name == "FightButton") {
                if(battleButtons[i].button.enabled && battleButtons[i].button.isClickEnabled) {
                    battleButtons[i].button.SendMessage("OnClick");
                    _smokeTool.SetState(_smokeTool.State<SuperTeamSmokeState>());
                    return TransitionStatus.Complete;
                } else {
                    return TransitionStatus.InProgress;
                }
            }
        }

        return TransitionStatus.Failed;
    }
}
