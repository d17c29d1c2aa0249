/// <summary>
/// Adds no overrides, so every behavior here takes the base class default.
/// </summary>
public class PvPSmokeState : ISmokeToolState {
    public PvPSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }
}
