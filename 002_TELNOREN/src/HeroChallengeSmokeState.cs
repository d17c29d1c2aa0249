/// <summary>
/// Opens a live challenge by clicking the Go button of the event card whose GameObject name equals
/// cardName, then moves to the campaign map state. If several cards share that name, the last one
/// found is used; no cards, no match, or a refused click gives Failed.
/// </summary>
public class HeroChallengeSmokeState : ISmokeToolState {

    public HeroChallengeSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus GoToLiveChallenge(string cardName) {
        EventCardHubV2[] eventCards = UnityEngine.Object.FindObjectsOfType<EventCardHubV2>();
        if(eventCards != null && eventCards.Length > 0) {
            EventCardHubV2 eventCard = null;
            for(int i = 0; i < eventCards.Length; ++i) {
                if(eventCards[i].gameObject.name == cardName) {
                    eventCard = eventCards[i];
                }
            }
            
            if(eventCard != null && eventCard.ClickGoButton()) {
                _smokeTool.SetState(_smokeTool.State<CampaignMapSmokeState>());
                return TransitionStatus.Complete;
            }
        }

        return TransitionStatus.Failed;
    }
}
