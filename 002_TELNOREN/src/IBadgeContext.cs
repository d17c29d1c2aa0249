/// <summary>
/// Marks the data a badge is evaluated against (a character, a list of missions, ...); each badge
/// input casts it to the context type it expects.
/// </summary>
public interface IBadgeContext
{
}
