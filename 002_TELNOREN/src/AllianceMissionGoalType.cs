/// <summary>
/// Dictates the mission type for the alliance, whether the goal is an individual one, or a global one.
/// </summary>
public enum AllianceMissionGoalType
{
    /// <summary>
    /// The mission is not currently active.
    /// </summary>
    None,

    /// <summary>
    /// A mission consiting of individual goal tasks.
    /// </summary>
    Individual,

    /// <summary>
    /// A mission consisting of total alliance task goals between all members.
    /// </summary>
    Collective,

    /// <summary>
    /// Respresents a placeholder string that will be parsed to display the next active mission type.
    /// </summary>
    Next
}
