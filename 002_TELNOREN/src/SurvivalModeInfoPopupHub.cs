using UnityEngine;

public class SurvivalModeInfoPopupHub : InfoPopupHub
{
    public static readonly string UIKey = "SurvivalModeInfoPopup";

    public static void Show(RalveRen app)
    {
        app.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uiflags=Overlay+PreferBundled&uitransition={1}&uilayer={2}", UIKey, UITransitionManager.Transition.None, UILayerEnums.DefaultPopupLayer));
    }
}
