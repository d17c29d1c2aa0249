/// <summary>
/// Presses the top bar's home button and switches to the watchtower state; unlike the base
/// GoToHome, it does not dismiss a popup first.
/// </summary>
public class HeroProfileSmokeState : ISmokeToolState {
    
    public HeroProfileSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus GoToHome() {
        UITopBarHub topBar = UnityEngine.Object.FindObjectOfType<UITopBarHub>();
        if(topBar == null) {
            return TransitionStatus.Failed;
        } else {
            topBar.OnHomeButtonClicked();
            _smokeTool.SetState(_smokeTool.State<WatchtowerSmokeState>());
            return TransitionStatus.Complete;
        }
    }
    
}
