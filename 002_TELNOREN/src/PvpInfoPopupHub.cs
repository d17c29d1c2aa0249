/// <summary>
/// Opens the PvP info popup through the URL handler as an overlay on the default popup layer,
/// without transition.
/// </summary>
public class PvpInfoPopupHub : InfoPopupHub
{
    public new static readonly string UIKey = "PvPInfoPopup";

    public static void Show(RalveRen app)
    {
        app.GetURLHandler().HandleURL("ui://show?uikey=" + UIKey + "&uirollback=safe&uiflags=Overlay+PreferBundled&uitransition=" + UITransitionManager.Transition.None + "&uilayer=" + UILayerEnums.DefaultPopupLayer);
    }
}
