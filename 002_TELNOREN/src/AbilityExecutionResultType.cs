using System.Linq;

/// <summary>
/// Where there some sort of result considered from performing the ability.
/// </summary>
public enum AbilityExecutionResultType
{
    /// <summary>
    /// Target was successfully acted upon.
    /// </summary>
    Hit,

    /// <summary>
    /// Critical Hit had occurred.
    /// </summary>
    CriticalHit,

    /// <summary>
    /// The target was not acted upon. There is nothing to act on, or the target is survived.
    /// </summary>
    Miss,

    /// <summary>
    /// No one was hit because no legal targets where available.
    /// </summary>
    NoTargets,

    /// <summary>
    /// The Target was Immune to positive effects caused by the ability.
    /// </summary>
    PositiveImmune,

    /// <summary>
    /// The Target was Immune to negative effects caused by the ability.
    /// </summary>
    NegativeImmune
}
