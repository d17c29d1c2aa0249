using System.Collections.Generic;

///Holds the AI's debug log entries for the CombatBlackboardUI debug display.
///Logging is currently disabled; Clear empties the list.
public class AIDebug
{
    /// <summary>
    /// Static and shared by every caller. It is only emptied through Clear.
    /// </summary>
    public static List<string> debugLogs = new List<string>();

    /// <summary>
    /// The body is empty, so entries are never added through Log.
    /// </summary>
    public static void Log(string log)
    {
    }

    public static void Clear()
    {
        debugLogs.Clear();
    }

}
