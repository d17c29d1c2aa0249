/// <summary>
/// Container class for data related to finishing an arena encounter.
/// </summary>
public class SimArenaFinishData
{
    /// <summary>
    /// Constructs the object
    /// </summary>
    /// <param name="isConquered">A boolean flag to record if the player won or lost the arena combat encounter.</param>
    public SimArenaFinishData(bool isConquered)
    {
        // Set only once here; the property has a private setter.
        IsConquered = isConquered;
    }

    /// <summary>
    /// True if the arena was conquered, false if it was defeated.
    /// </summary>
    public bool IsConquered { get; private set; }
}
