/// <summary>
/// Holds one shared, read-only static string field and nothing else.
/// </summary>
public class CombatEvents
{
    public static readonly string CAMERA_1 = string.Empty;
}
