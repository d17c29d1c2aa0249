/*
 * Screen wrapper for the login-bonus calendar. Entering sets up and activates the content hub;
 * exiting deactivates and tears it down, then runs the callback handed to Show. Back and close
 * requests are ignored while the hub hides its close button.
 */
using System;
using UnityEngine;

/// <summary>
/// Client behavior for the actual UI itself
/// </summary>
public class LoginBonuses : UIElement
{
    public const string UIKey = "login.bonuses.ui";

    [SerializeField] private LoginBonusesContentHub content = null;

    /// <summary>
    /// Static, so the callback given to Show survives until OnExit.
    /// </summary>
    private static Action pendingOnClose = null;

    protected override void OnEnter(int direction, object param)
    {
        content.Setup(RalveRen.Instance);
        content.OnBecameActive();
    }

    protected override void OnExit(int direction)
    {
        content.OnBecameInactive();
        content.Teardown();

        // Cleared before it runs, so it fires at most once, and a callback that calls Show again
        // keeps its new callback.
        Action onClose = pendingOnClose;
        pendingOnClose = null;
        if (onClose != null)
        {
            onClose();
        }
    }

    public override void OnBack()
    {
        if (content.CloseButton.gameObject.activeSelf && RalveRen.Instance != null)
        {
            RalveRen.Instance.GetURLHandler().HandleURL(
                string.Format("ui://gobackpast?uikey={0}&n=1&uirollback=destructive&uitransition={1}", UIKey, UITransitionManager.Transition.FadeOutInViaBlack)
            );
        }
    }

    public override void Close()
    {
        if (content.CloseButton.gameObject.activeSelf)
        {
            base.Close();
        }
    }

    public static void Show(Action onClose = null)
    {
        pendingOnClose = onClose;
        // Opens the screen through the URL handler with a fade through black, always adding it to
        // the default screen layer.
        RalveRen.Instance.GetURLHandler().HandleURL(string.Format(
            "ui://show?uikey={0}&uirollback=safe&uitransition={1}&uilayer={2}&uicommandmode={3}",
            UIKey,
            UITransitionManager.Transition.FadeOutInViaBlack,
            UILayerEnums.DefaultScreenLayer,
            "alwaysadd"
        ));
    }
}
