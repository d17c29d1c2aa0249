/// <summary>
/// Adds no fields; uses only the base cutscene parameter and its Json handling.
/// </summary>
public class SurvivalModeWatchtowerRoomParams : BaseWatchtowerRoomParams
{
}
