/*
 * Drives the chat window. Setup joins the starting group and builds the top bar, Update polls the
 * current group on a timer, and OnMessageReceived, called through IChatChannelListener, colors
 * incoming messages and writes them into a fixed pool of line objects. Tab and room changes switch
 * _currentGroupID, the key for every controller lookup, then reset the poll cursor and rebuild the
 * log. Setup must run before Update, and Teardown removes this listener and clears the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChatHub : MonoBehaviour, IChatChannelListener
{
    [SerializeField]
    private UIScrollView chatScrollView = null;
    [SerializeField]
    private UITable chatTable = null;
    [SerializeField]
    private UIToggle globalTabToggle = null;
    [SerializeField]
    private UIToggle pvpTabToggle = null;
    [SerializeField]
    private UIToggle allianceTabToggle = null;
    [SerializeField]
    private UISprite flagSprite = null;
    [SerializeField]
    private UILabel currentRoomLabel = null;
    [SerializeField]
    private InspectTooltipHub Inspect = null;
    [SerializeField]
    private UIInput chatInput = null;

    /// <summary>
    /// A pool of line objects used as a ring: _numLines is the next slot to fill and wraps at
    /// _maxChatLines.
    /// </summary>
    private List<ChatLineHub> _chatLines = null;

    private string _currentGroupID = null;
    private RalveRen _app = null;
    private int _numLines = 0;
    /// <summary>
    /// The poll cursor, reset to 0 on each group or room switch.
    /// </summary>
    private long _lastSeenIndex = 0;
    /// <summary>
    /// Counts down to the next poll; it starts at 0, so the first Update polls at once.
    /// </summary>
    private float _timeLeft = 0;
    private UITopBarHub _topBarHub = null;
    private System.Action _onBack = null;
    private int _maxChatLines = 100;
    /// <summary>
    /// Set after the first handled poll error; later failures are then ignored for this hub.
    /// </summary>
    private bool _errored = false;

    private static readonly string ChatLinePrefab = "Prefabs/UI/ChatLineUI";

    public void Setup(RalveRen app, string startingGroupID, System.Action onBack)
    {
        _app = app;
        _onBack = onBack;
        _currentGroupID = null;
        _chatLines = new List<ChatLineHub>();
        _numLines = 0;
        _lastSeenIndex = 0;
        // The pool size and the input limit come from chat config, and ChatLineHub truncates
        // displayed text to the same character count.
        _maxChatLines = _app.GetChatConfigManager().ChatHubMaxLines;
        chatInput.characterLimit = _app.GetChatConfigManager().ChatHubLineCharacterCount;
        chatInput.label.text = _app.GetLocalizationManager().T("tf_chat_hub_input_label");

        // NGUI Table sort order fields are not accurate
        chatTable.sorting = UITable.Sorting.Custom;
        // Ordering by message index stays correct even after ring slots are reused out of child
        // order.
        chatTable.onCustomSort = (Transform a, Transform b) => {
            return CompareChatMessages(a, b);
        };

        // Alliance chat is entered by adding a listener and polling its stored channel, and other
        // groups by a full join. Both paths need a stored record for the group; without one,
        // nothing is joined and no tab is selected.
        if (startingGroupID == ChatConstants.AllianceChatGroup)
        {
            JoinOpenRoom(startingGroupID);
        }
        else
        {
            JoinRoom(startingGroupID);
        }

        SetupTopbar();
    }

    public void Teardown()
    {
        _numLines = 0;
        foreach (ChatLineHub chatLine in _chatLines)
        {
            chatLine.Teardown();
        }
        ChatGroup chatGroup;
        // The listener is removed before _app is cleared, because the removal goes through the
        // controller.
        if (_app.GetChatController().TryGetChatGroup(_currentGroupID, out chatGroup))
        {
            _app.GetChatController().RemoveChannelListener(chatGroup, this);
        }
        _chatLines.Clear();
        _chatLines = null;
        _app = null;
    }

    protected void Update()
    {
        foreach (ChatLineHub chatLine in _chatLines)
        {
            chatLine.UpdateChatTimestamp();
        }

        // Unscaled time keeps polling running even when the game's time scale is 0.
        _timeLeft -= Time.unscaledDeltaTime;
        if (_timeLeft < 0)
        {
            // The poll result only moves _lastSeenIndex; new lines arrive through
            // OnMessageReceived.
            _timeLeft = _app.GetChatController().ChatChannelManager.ChatRoomRefreshTime;
            RefreshChatLog();
        }
    }

    // UI Events
    private void UpdateChatRoomButton()
    {
        ChatGroup chatGroup;
        bool result = _app.GetChatController().TryGetChatGroup(_currentGroupID, out chatGroup);
        if (result)
        {
            currentRoomLabel.text = chatGroup.groupId;
            string flagName;
            // The flag sprite keeps its previous image when no flag is configured for the locale.
            if (_app.GetChatConfigManager().TryGetLocaleFlag(chatGroup.locale, out flagName))
            {
                flagSprite.spriteName = flagName;
            }
        }
    }

    private void RebuildChatLog()
    {
        ClearChatLog();
        ChatGroup chatGroup;
        bool result = _app.GetChatController().TryGetChatGroup(_currentGroupID, out chatGroup);
        if (result)
        {
            _app.GetChatController().FillChatChannelBuffer(chatGroup);
        }
    }

    /// <summary>
    /// Lines are hidden, not destroyed, and _numLines returns to 0, so the next messages reuse the
    /// pool from slot 0.
    /// </summary>
    private void ClearChatLog()
    {
        foreach (ChatLineHub chatLine in _chatLines)
        {
            chatLine.Teardown();
            chatLine.gameObject.SetActive(false);
        }
        _numLines = 0;
    }

    private void UpdateTabs()
    {
        globalTabToggle.value = _currentGroupID == ChatConstants.GlobalChatGroup;
        pvpTabToggle.value = _currentGroupID == ChatConstants.PvPChatGroup;
        allianceTabToggle.value = _currentGroupID == ChatConstants.AllianceChatGroup;
    }

    public void OnChangeTabGlobal()
    {
        this.ChangeChatTab(ChatConstants.GlobalChatGroup);
    }

    public void OnChangeTabPvP()
    {
        this.ChangeChatTab(ChatConstants.PvPChatGroup);
    }

    public void OnChangeTabAlliance()
    {
        this.ChangeChatTab(ChatConstants.AllianceChatGroup);
    }

    /// <summary>
    /// Does nothing when the group is already current or after Teardown; otherwise it resets the
    /// cursor, updates the room label and tabs, and rebuilds the log.
    /// </summary>
    private void ChangeChatTab(string groupID)
    {
        if (_app != null && _currentGroupID != groupID)
        {
            _currentGroupID = groupID;
            _lastSeenIndex = 0;
            UpdateChatRoomButton();
            UpdateTabs();
            RebuildChatLog();
        }
    }

    /// <summary>
    /// Works like ChangeChatTab but first stores chatGroup as the record for its group.
    /// </summary>
    private void ChangeChatGroupTab(ChatGroup chatGroup)
    {
        if (_app != null && _currentGroupID != chatGroup.groupId)
        {
            _currentGroupID = chatGroup.groupId;
            _app.GetChatController().SetChatGroup(_currentGroupID, chatGroup);
            _lastSeenIndex = 0;
            UpdateChatRoomButton();
            UpdateTabs();
            RebuildChatLog();
        }
    }

    /// <summary>
    /// There are three cases: reuse a hidden pooled line, create a new one while the pool is below
    /// the limit, or, with a full pool, overwrite the line at _numLines, which after wrap-around
    /// holds the oldest message. With a limit of 100, slot 99 is followed by slot 0.
    /// </summary>
    public void AddChatLine(ChatMessage msg)
    {
        ChatLineHub chatLine;
        if (_numLines < _chatLines.Count)
        {
            chatLine = _chatLines[_numLines];
            chatLine.gameObject.SetActive(true);
        }
        else if (_chatLines.Count < _maxChatLines)
        {
            Transform tableT = chatTable.transform;
            UnityEngine.Object prefab = Resources.Load(ChatLinePrefab);
            GameObject lineGO = UnityEngine.Object.Instantiate(prefab) as GameObject;
            Transform lineT = lineGO.transform;
            lineT.SetParent(tableT);
            lineT.localPosition = Vector3.zero;
            lineT.localRotation = Quaternion.identity;
            lineT.localScale = Vector3.one;

            chatLine = lineGO.GetComponent<ChatLineHub>();
            _chatLines.Add(chatLine);
        }
        else
        {
            chatLine = _chatLines[_numLines];
        }


        chatLine.Setup(_app, msg, new Action<string, string>(this.InspectCallback));
        _numLines = (_numLines + 1) % _maxChatLines;
        chatTable.Reposition();
        chatScrollView.ResetPosition();
    }

    /// <summary>
    /// Grows the pool toward _numLines + messageCount, capped at _maxChatLines, then fills slots
    /// from _numLines with messages from startMessageIndex on. For example, with a limit of 100, 95
    /// pooled lines, _numLines at 95 and 10 messages, 5 lines are created, messages go to slots 95
    /// to 99 and then 0 to 4, and _numLines ends at 5.
    /// </summary>
    public void AddChatLines(List<ChatMessage> msgs, int startMessageIndex, int messageCount)
    {
        int numLinesNeeded = _numLines + messageCount;
        if (numLinesNeeded > _chatLines.Count && _chatLines.Count < _maxChatLines)
        {
            _chatLines.Capacity = numLinesNeeded;

            Transform tableT = chatTable.transform;
            UnityEngine.Object prefab = Resources.Load(ChatLinePrefab);
            numLinesNeeded -= _chatLines.Count;
            for (int i = 0; i < numLinesNeeded && _chatLines.Count < _maxChatLines; i++)
            {
                GameObject lineGO = UnityEngine.Object.Instantiate(prefab) as GameObject;
                Transform lineT = lineGO.transform;
                lineT.SetParent(tableT);
                lineT.localPosition = Vector3.zero;
                lineT.localRotation = Quaternion.identity;
                lineT.localScale = Vector3.one;

                ChatLineHub newChatLine = lineGO.GetComponent<ChatLineHub>();
                _chatLines.Add(newChatLine);
            }
        }

        for (int i = 0, count = messageCount; i < count; i++)
        {
            ChatLineHub chatLine = _chatLines[_numLines];
            chatLine.gameObject.SetActive(true);

            ChatMessage msg = msgs[i + startMessageIndex];
            chatLine.Setup(_app, msg, new Action<string, string>(this.InspectCallback));
            _numLines = (_numLines + 1) % _maxChatLines;
        }
        chatTable.Reposition();
        chatScrollView.ResetPosition();
    }

    private void InspectCallback(string userId, string characterName)
    {
        // Clicking a line opens the inspect tooltip, whose action loads that user's profile and
        // shows it in the hero library inspect view.
        Inspect.Setup(characterName, userId, "chat_hub_inspect", () => InspectPlayer(userId), null, null);
    }
    
    public void InspectPlayer(string userId)
    {
        _app.GetProfile().PerformInspectProfile(userId, new Action<IProfile>(OpenProfile), null);
    }

    private void OpenProfile(IProfile profile)
    {
        _app.GetHeroLibraryUIController().ShowSuperTeamInspect(profile);
    }

    public void OnChatSubmit()
    {
        string msg = chatInput.value;
        ChatGroup chatGroup;
        if (_app.GetChatController().TryGetChatGroup(_currentGroupID, out chatGroup))
        {
            // The device's system language is sent as the message language, not the group locale.
            // Nothing is sent when the current group has no stored record, and the input is
            // cleared without waiting for the reply.
            _app.GetChatController().SendMessage(chatGroup, msg, Application.systemLanguage.ToString(), new Action<Json.Value>(this.OnChatSendSuccess), new Action<Json.Value>(this.OnChatSendFail));
            _app.GetUISoundManager().PlaySound(_app.GetChatConfigManager().ChatSendSound);
            chatInput.value = string.Empty;
            chatInput.isSelected = false;
        }
    }

    public void OnChatChanged()
    {
    }

    private void OnChatSendSuccess(Json.Value resp)
    {
        // Force refresh after sending
        _timeLeft = 0f;
    }

    private void OnChatSendFail(Json.Value err)
    {

    }

    // Room events
    public void OnChatRoomChanged()
    {
        // Reads the room number from whichever UIInput raised the event; text that is not a number
        // is left in place and ignored.
        string roomStr = UIInput.current.value;
        int roomNumber;
        if (Int32.TryParse(roomStr, out roomNumber))
        {
            UIInput.current.value = string.Empty;
            UIInput.current.isSelected = false;
            ChangeRoom(roomNumber);
        }
    }

    private bool ChangeRoom(int roomNumber)
    {
        Debug.Log("Room Number: " + roomNumber);
        int minRoom, maxRoom;
        // Room limits are looked up per group in chat config; a number outside them shows an error
        // popup and keeps the current room.
        _app.GetChatConfigManager().TryGetRoomNumberRanges(_currentGroupID, out minRoom, out maxRoom);
        if (roomNumber < minRoom || roomNumber > maxRoom)
        {
            LocalizationManager loc = _app.GetLocalizationManager();
            string title = loc.T("tf_chat_error_title");
            string message = loc.T("tf_chat_error_invalid_room_number_desc");
            string close = loc.T("tf_okay");
            Helpers.QueueBasicPopup(
                title,
                message,
                close,
                null,
                true,
                10,
                false,
                null,
                UILayerEnums.ConfirmationLayer
            );
            return false;
        }

        ChatGroup chatGroup;
        if (_app.GetChatController().TryGetChatGroup(_currentGroupID, out chatGroup))
        {
            // ChatGroup is a struct, so the new room number changes only this copy until
            // JoinChatGroup stores it. Choosing the room already in use does nothing and returns
            // false.
            if (chatGroup.roomNumber != roomNumber)
            {
                chatGroup.roomNumber = roomNumber;
                // The log is cleared now, before the join reply arrives.
                ClearChatLog();
                string groupId = chatGroup.groupId;
                _app.GetChatController().JoinChatGroup(chatGroup, this, (Json.Value x) =>
                {
                    // The tab switch runs only after a successful join; when already on this group
                    // the seen index is reset and the log rebuilt here, as ChangeChatTab does nothing.
                    if (_app != null && _currentGroupID == groupId)
                    {
                        _lastSeenIndex = 0;
                        UpdateChatRoomButton();
                        RebuildChatLog();
                    }
                    else
                    {
                        ChangeChatTab(groupId);
                    }
                }, new Action<Json.Value>(this.OnJoinRoomFailed));
                return true;
            }
        }
        return false;
    }

    private void JoinRandomRoom(string groupId)
    {
        // Joins with the profile's chat language and room 0, then selects the tab on success.
        _app.GetChatController().JoinRandomChatGroup(groupId, this, (Json.Value x) =>
        {
            ChangeChatTab(groupId);
        }, new Action<Json.Value>(this.OnJoinRoomFailed));
    }

    private void JoinRoom(string groupId)
    {
        ChatGroup chatGroup;
        if (_app.GetChatController().TryGetChatGroup(groupId, out chatGroup))
        {
            // Joins with the stored record and switches the tab only after the join succeeds.
            RalveRen.Instance.GetChatController().JoinChatGroup(chatGroup, this, (Json.Value x) => {
                ChangeChatTab(groupId);
            }, new Action<Json.Value>(this.OnJoinRoomFailed));
        }
    }

    private void JoinOpenRoom(string groupId)
    {
        ChatGroup chatGroup;
        if (_app.GetChatController().TryGetChatGroup(groupId, out chatGroup))
        {
            // Passes the stored channelId. On success the tab is selected and the cursor is set
            // from the poll result, and poll errors go through the same handler as refresh
            // failures.
            RalveRen.Instance.GetChatController().JoinOpenChatGroup(chatGroup.channelId, this, (long x) => {
                ChangeChatTab(groupId);
                RefreshChatSuccess(x);
            }, new Action<Json.Value>(this.RefreshChatFailure));
        }
    }

    private void OnJoinRoomFailed(Json.Value err)
    {

    }

    private int CompareChatMessages(Transform a, Transform b)
    {
        long chatIndexA = a.GetComponent<ChatLineHub>().MessageIndex;
        long chatIndexB = b.GetComponent<ChatLineHub>().MessageIndex;
        // A higher message index sorts first, so the newest line is on top. For example, indexes
        // 10 and 12 give 12 - 10 = 2, which places 12 before 10.
        return (int)(chatIndexB - chatIndexA);
    }

    private void RefreshChatLog()
    {
        ChatGroup chatGroup;
        if (_app.GetChatController().TryGetChatGroup(_currentGroupID, out chatGroup))
        {
            // The group is captured so that a reply arriving after a tab switch cannot overwrite
            // the new tab's cursor.
            string polledGroupID = _currentGroupID;
            _app.GetChatController().Poll(chatGroup, _lastSeenIndex, RalveRen.Instance.GetChatConfigManager().ChatHubRefreshMessageAmount, (long x) =>
            {
                if (polledGroupID == _currentGroupID)
                {
                    RefreshChatSuccess(x);
                }
            }, new Action<Json.Value>(this.RefreshChatFailure));
        }
    }

    private void RefreshChatSuccess(long lastSeenIndex)
    {
        _lastSeenIndex = lastSeenIndex;
    }

    private void RefreshChatFailure(Json.Value resp)
    {
        // Handles only the first failure that carries an "error" field, matching two message texts
        // by substring; other errors change nothing.
        if (_app != null && !_errored && !resp["error"].IsNull)
        {
            if (resp["error"].AsString.Contains("Not in Alliance"))
            {
                _app.GetEventManager().QueueEvent(new ObjectEvent(ChatConstants.ChatAllianceErrorEvent, null));
                // An alliance-membership error queues the alliance error event and returns to the
                // watchtower UI.
                WatchtowerState.ReturnToWatchtowerUI();
                _errored = true;
            }
            else if (resp["error"].AsString.Contains("ChatService is Down"))
            {
                LocalizationManager loc = _app.GetLocalizationManager();
                Helpers.QueueConfirmPopup(
                    loc.T("tf_chat_server_disabled_title"),
                    loc.T("tf_chat_server_disabled_body"),
                    (PopupBehaviour behaviour) => 
                    {
                        // Closing the service-down popup runs the onBack passed to Setup, which
                        // ChatPopup uses to navigate out of the chat.
                        if (_onBack != null)
                        {
                            _onBack.Invoke();
                        }
                    },
                    loc.T("tf_chat_server_disabled_okay"));
                _errored = true;
            }
        }
    }

    public bool ListenerExists()
    {
        // The listener counts as live only between Setup and Teardown.
        return _app != null;
    }

    public void OnMessageReceived(List<ChatMessage> messages, int newMessageIndex, int newMessageCount)
    {
        if (_app != null)
        {
            // Rank colors apply only on the alliance tab; elsewhere GetChatRankColor gives either
            // the own-player tag or one shared tag.
            bool isAllianceChat = _currentGroupID == ChatConstants.AllianceChatGroup;
            for (int i = 0; i < messages.Count; ++i)
            {
                // Every message in the list is colored, but only newMessageCount messages starting
                // at newMessageIndex are shown.
                messages[i].color = _app.GetChatController().GetChatRankColor(messages[i].userID, isAllianceChat);
            }

            AddChatLines(messages, newMessageIndex, newMessageCount);
        }
    }

    public string GetTopBarName()
    {
        return "tf_chat_topbar_title";
    }

    private void SetupTopbar()
    {
        // The top bar is created once and removed in OnDisable, so re-enabling without a new Setup
        // shows no bar.
        if (_app != null && _topBarHub == null)
        {
            var options = new UITopBarHub.UITopBarParams();
            options.name = _app.GetLocalizationManager().T(GetTopBarName());
            options.currencies = new List<String>();

            _topBarHub = UITopBarHub.Show(options);
        }
    }

    void OnDisable()
    {
        if (_topBarHub != null)
        {
            _topBarHub.Remove();
            _topBarHub = null;
        }
    }
}
