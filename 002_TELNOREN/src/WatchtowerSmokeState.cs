/// <summary>
/// Home screen state: opens the campaign map, the heroes, the store, missions, chat, PvP or the
/// event cards through the watchtower's own buttons and rooms.
/// </summary>
public class WatchtowerSmokeState : ISmokeToolState {

    public WatchtowerSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus GoToCampaignMap() {
        // A popup would swallow the click, so it is dismissed and the call repeated.
        if(TestAndDismissPopup()) {
            return TransitionStatus.InProgress;
        }

        CampaignWatchtowerRoom room = UnityEngine.Object.FindObjectOfType<CampaignWatchtowerRoom>();
        if(room == null) {
            return TransitionStatus.Failed;
        }

        room.OnClick();
        _smokeTool.SetState(_smokeTool.State<CampaignMapSmokeState>());
        return TransitionStatus.Complete;
    }

    public override TransitionStatus GoToHeroesScreen() {
        return ClickWatchtowerButton(watchtowerUI => watchtowerUI.OnHeroesClick(), _smokeTool.State<YearbookSmokeState>());
    }

    public override TransitionStatus GoToStore() {
        return ClickWatchtowerButton(watchtowerUI => watchtowerUI.OnShopClick(), _smokeTool.State<StoreSmokeState>());
    }

    public override TransitionStatus GoToMissionsScreen() {
        return ClickWatchtowerButton(watchtowerUI => watchtowerUI.OnTournamentsAchievementClick(), _smokeTool.State<MissionsSmokeState>());
    }

    public override TransitionStatus GoToChat() {
        return ClickWatchtowerButton(watchtowerUI => watchtowerUI.OnChatClick(), _smokeTool.State<ChatSmokeState>());
    }

    public override TransitionStatus GoToHeroChallenges() {
        return ClickWatchtowerButton(watchtowerUI => watchtowerUI.OnEventsButtonClick(), _smokeTool.State<HeroChallengeSmokeState>());
    }

    /// <summary>
    /// Opens PvP on its rewards tab, the way the watchtower's PvP button does.
    /// </summary>
    public override TransitionStatus GoToPvP() {
        return ClickWatchtowerButton(watchtowerUI => watchtowerUI.OnPvPTop100Click(), _smokeTool.State<PvPSmokeState>());
    }

    /// <summary>
    /// Presses one of the watchtower UI's buttons and moves to nextState. A popup in the way is
    /// dismissed first and the call repeated; with no watchtower UI up the call fails.
    /// </summary>
    private TransitionStatus ClickWatchtowerButton(System.Action<WatchtowerUIController> click, ISmokeToolState nextState) {
        if(TestAndDismissPopup()) {
            return TransitionStatus.InProgress;
        }

        WatchtowerUIController watchtowerUI = UnityEngine.Object.FindObjectOfType<WatchtowerUIController>();
        if(watchtowerUI == null) {
            return TransitionStatus.Failed;
        }

        click(watchtowerUI);
        _smokeTool.SetState(nextState);
        return TransitionStatus.Complete;
    }
}
