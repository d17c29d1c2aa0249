/// <summary>
/// The normal conditions do not need the Combat Ability Advantage to determine viability. Whereas the
/// Advantage/Disadvantage option require the Combat Ability Advantage to determine.
/// </summary>
public enum AIConditionType
{
    None = 0,
    Highest = 3,
    Lowest = 4,
    Advantage = 1,
    Disadvantage = 2
}
