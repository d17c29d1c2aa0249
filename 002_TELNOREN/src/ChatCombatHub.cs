/*
 * Combat overlay for chat. Show pushes it as an overlay on the first battle layer, and OnEnter
 * sets it up from the chat controller. With chat disabled it hides the ticker, and the button
 * explains that chat is off. With feed chat and combat feed chat both on, it runs the ticker on
 * the global chat group, and the button shows a chat info popup; otherwise only the ticker is
 * hidden. Each popup has a localized title and description and a continue button that closes it.
 */
using UnityEngine;

public class ChatCombatHub : UIElement {
    public static readonly string UIKey = "rpg.chatHub";

    [SerializeField]
    ChatTickerHub chatTickerHub;

    [SerializeField]
    UIButton chatButton;

    LocalizationManager _loc;

    public static void Show()
    {
        var app = RalveRen.Instance;
        app.GetUIManager().Show(UIKey, null, UIGroupStack.ShowFlag.Overlay, (int)UILayerEnums.FirstBattleShowLayer, null,
                                null, null, true, UISystem.TendrilFlag.NoNavigation);
    }

    protected override void OnEnter(int direction, object param)
    {
        base.OnEnter(direction, param);

        var app = RalveRen.Instance;
        _loc = app.GetLocalizationManager();
        
        if (!app.GetChatController().EnableChat)
        {
            chatTickerHub.gameObject.SetActive(false);
            chatButton.SetSpriteName("icon_combat_chat_default");
            // Handlers are cleared before adding, so entering again does not stack duplicate click
            // handlers.
            chatButton.onClick.Clear();
            chatButton.onClick.Add(new EventDelegate(() => { OnDeactivatedChatClick(); }));
            return;
        }

        if (app.GetChatController().EnableCombatFeedChat && app.GetChatController().EnableFeedChat)
        {
            chatTickerHub.Setup(app, ChatConstants.GlobalChatGroup);
            chatButton.onClick.Clear();
            chatButton.onClick.Add(new EventDelegate(() => { OnChatClick(); }));
        }
        else
        {
            // In this branch the button's click handlers are left as they were.
            chatTickerHub.gameObject.SetActive(false);
        }
    }

    public void OnChatClick()
    {
        GenericConfirmController.ShowPopup(_loc.T("tf_chat_combat_title"),
                                _loc.T("tf_chat_combat_desc"),
                                PopupManager.ClosePopup,
                                _loc.T("tf_continue"));
    }

    public void OnDeactivatedChatClick()
    {
        GenericConfirmController.ShowPopup(_loc.T("tf_chat_combat_deactivated_title"),
                                          _loc.T("tf_chat_combat_deactivated_desc"),
                                          PopupManager.ClosePopup,
                                          _loc.T("tf_continue"));
    }
}
