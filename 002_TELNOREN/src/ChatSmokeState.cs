/// <summary>
/// SendChat succeeds when a ChatHub exists in the scene and fails otherwise; the tool stays in the
/// current state either way.
/// </summary>
public class ChatSmokeState : ISmokeToolState {

    public ChatSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }
    
    public override TransitionStatus SendChat(string message) {
        ChatHub chatHub = UnityEngine.Object.FindObjectOfType<ChatHub>();
        if(chatHub != null) {
            return TransitionStatus.Complete;
        } else {
            return TransitionStatus.Failed;
        }
    }
}
