/// <summary>
/// Adds no behavior of its own, so every call gives the base class result.
/// </summary>
public class MissionsSmokeState : ISmokeToolState {

    public MissionsSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }
}
