/// <summary>
/// Parameterizes the initial setup of the Watchtower, via WatchtowerState.
/// </summary>
public class WatchtowerStateParams {
    public string startingRoomUI;
    public object startingRoomUIParam;
	/// <summary>
	/// Starts the watchtower with the expand animation.
	/// </summary>
	public bool UnlockNewChapter; // Just to start watchtower with the expand animation cause new chapter has unlocked
}
