/// <summary>
/// The UI layer of the game's own screens, for panels added beside them.
/// </summary>
public static class AppShellLayer
{
	public static readonly int Game = (int)UILayerEnums.DefaultScreenLayer;
}
