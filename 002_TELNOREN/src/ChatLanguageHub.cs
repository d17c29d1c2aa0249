/*
 * Popup for choosing the chat language. Show queues it through the popup manager with its data.
 * OnEnter builds one button per supported language from a template, highlights the current chat
 * language and lays out the grid. A click sends the choice to the chat controller and closes the
 * popup on success; on failure it stays open.
 */
using System;
using UnityEngine;

public class ChatLanguageHub : PopupBehaviour
{
    public static readonly string UIKey = "chatlanguage.popup";
    private RalveRen _app;
    public UIWidget LanguageTemplate;
    public UIGrid LanguageGrid;

    public static void Show(string language, int importance = 100, Action onClosed = null)
    {
        RalveRen.Instance.GetPopupManager().QueuePopup(
                UIKey,
                new ChatLanguageUIData(language, importance),
                150,
                importance,
                onClosed,
                false,
                "watchtowerPopupSequence",
                false
            );
    }

    protected override void Setup(IPopupData _data, bool permanent)
    {

        base.Setup(_data, permanent);
    }

    protected override void OnEnter(int direction, object _param)
    {
        base.OnEnter(direction, _param);
        _app = RalveRen.Instance;

        var localeMgr = _app.GetLocalizationManager();
        var languageList = localeMgr.GetSupportedLanguage();
        var currentLocale = _app.GetProfile().ChatManager.ChatLanguage;

        // Besides index 0, an entry named "Chinese" at any later index is skipped as well.
        for(var i = 1; i < languageList.Count; i++)     // skip index 0, don't do chinese
        {
            if (languageList[i] == "Chinese") {
                continue;
            }
            var language = languageList[i];

            var languageItem = Instantiate(LanguageTemplate.gameObject) as GameObject;
            languageItem.transform.SetParent(LanguageGrid.transform);
            languageItem.transform.localScale = Vector3.one;
            languageItem.SetActive(true);
            // The label shows the translation of the lowercased language name, which is used as
            // the key.
            languageItem.GetComponentInChildren<UILabel>().text = localeMgr.T(language.ToLower());

            string localeFlagSpriteName;
            // The flag sprite is set only when the chat config has one for this language;
            // otherwise the template's sprite stays.
            if(_app.GetChatConfigManager().TryGetLocaleFlag(language, out localeFlagSpriteName))
            {
                languageItem.transform.FindChild("Flag").GetComponent<UISprite>().spriteName = localeFlagSpriteName;
            }

            // The lambda captures the loop-local language, so each button passes its own name.
            languageItem.GetComponent<UIButton>().onClick.Add(new EventDelegate(() => OnClick(language)));

            if (currentLocale == language) {
                languageItem.GetComponent<UIButton>().SetSpriteName("container_settings_box_highlight");
            }
        }

        // Repositions after all items are added so the grid lays them out together.
        LanguageGrid.Reposition();
    }

    protected override void OnExit(int direction)
    {
        base.OnExit(direction);
        // _app is cleared here, so OnClick works only while the popup is entered.
        _app = null;
    }

    public void OnClick(string language)
    {
        _app.GetChatController().SetLanguage(language, new Action<Json.Value>(onSuccessChatLanguage), new Action<Json.Value>(onFailChatLanguage));
    }

    private void onSuccessChatLanguage(Json.Value v) {
        OnBack();
    }

    private void onFailChatLanguage(Json.Value v) {
    }

    private class ChatLanguageUIData : IPopupData
    {
        public ChatLanguageUIData(string language, int importance)
        {
            Language = language;
            Importance = importance;
        }

        public string Language { get; private set; }

        public int Importance { get; private set; }
    }
}
