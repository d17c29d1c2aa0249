using System;
using System.Diagnostics.CodeAnalysis;

[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Legacy code, opened a loosing battle. To be fixed.")]
public class BattleUIRootController : UIElement
{
    public static readonly string UIKey = "battle.ui.root";

    [SuppressMessage("Microsoft.Performance", "CA1822:DeclareMethodsAsStatic", Justification = "Legacy code, opened a loosing battle. To be fixed.")]
    public static void Show()
    {
        // The query asks for safe rollback and always-add command mode; only the key and layer are
        // filled in.
        var url = String.Format(
            "ui://show?uikey={0}&uirollback=safe&uilayer={1}&uicommandmode=alwaysadd",
            UIKey,
            UILayerEnums.DefaultHUDLayer
        );
        RalveRen.Instance.GetURLHandler().HandleURL(url);
    }
}
