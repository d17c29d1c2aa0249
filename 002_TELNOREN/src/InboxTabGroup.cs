/*
 * Owns the inbox tabs, makes one state object per tab inside the shared state, sets up every tab
 * with its own state, then switches to the requested tab. Switching turns off every other tab
 * before turning on the target and reports the new tab through the callback, and only a change of
 * tab does any of this.
 */
using UnityEngine;

public class InboxTabGroup : MonoBehaviour
{
    [SerializeField] private InboxTabHub[] tabs;
    private System.Action<InboxTab> _onSwitchTab;
    private InboxTab _currentTab;

    public void Setup(RalveRen app, Json.Value state, InboxTab tab, string messageId, System.Action<InboxTab> onSwitchTab)
    {
        _onSwitchTab = onSwitchTab;

        // The tab array and each tab's object are created only if missing, so state kept from an
        // earlier Setup is reused.
        if (state["tabs"].IsEmpty)
        {
            state["tabs"] = Json.Factory.CreateArray(null);
        }

        for (int i = 0; i < tabs.Length; ++i)
        {
            if (state["tabs"][i].IsEmpty)
            {
                state["tabs"][i] = Json.Factory.CreateObject(null);
                if (tabs[i].Type == tab)
                {
                    // Only pass along an external message ID once.
                    state["tabs"][i]["startMessageId"] = Json.Factory.CreateString(messageId);
                }
            }

            tabs[i].Setup(app, state["tabs"][i]);
        }

        SetTab(tab);
    }

    public void Teardown()
    {
        for (int i = 0; i < tabs.Length; ++i)
        {
            tabs[i].Teardown();
        }
    }

    private void SetTab(InboxTab tab)
    {
        if (_currentTab != tab)
        {
            _currentTab = tab;

            for (int i = 0; i < tabs.Length; ++i)
            {
                // All other tabs are switched off before the target is switched on.
                if (tabs[i].Type != tab)
                {
                    tabs[i].SetState(false);
                }
            }

            for (int i = 0; i < tabs.Length; ++i)
            {
                if (tabs[i].Type == tab)
                {
                    tabs[i].SetState(true);
                }
            }

            if (_onSwitchTab != null)
            {
                _onSwitchTab(tab);
            }
        }
    }

    public void OnClickTab(InboxTabHub tab)
    {
        SetTab(tab.Type);
    }

    /// <summary>
    /// Unity editor callback that fills the tab list from child objects when the component is
    /// reset.
    /// </summary>
    private void Reset()
    {
        tabs = GetComponentsInChildren<InboxTabHub>();
    }
}
