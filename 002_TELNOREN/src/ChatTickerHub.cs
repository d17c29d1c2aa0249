/*
 * Ticker that shows one chat message at a time from a chat group, cross-fading through a ring of
 * labels. Setup joins the group and OnJoinSuccess sends the first poll. OnMessageReceived appends
 * new messages in ascending index order, and after the first batch Update swaps messages every
 * display interval and re-polls every refresh interval. The last shown index is kept in
 * PlayerPrefs per group, so a later session resumes from it while it is still recent.
 */
using System.Collections.Generic;
using System.Text;
using Json;
using UnityEngine;

public class ChatTickerHub : MonoBehaviour, IChatChannelListener
{
    public UIWidget chatLineContainer;
    public UILabel[] chatLineBuffer;

    private ChatConfigManager _chatConfigManager;
    private ChatController _chatController;
    private EventManager _eventManager;
    private StringBuilder _chatLineBuffer;
    private ChatGroup _chatGroup;
    private float _displayTimer;
    private float _refreshTimer;
    private int _currentChatLine;
    private long _currentChatIndex;
    private List<ChatMessage> _messageBuffer;
    private string _groupId;
    /// <summary>
    /// Key prefix; the group id is appended and the value holds the index as a decimal string.
    /// </summary>
    private static readonly string CurrentIndexPlayerPref = "CurrentIndexPlayerPref::";

    private bool _firstPollReturned;
	private bool _hasShownFirstMessage;
    private float _displayTime = 5f;

    public void Setup(RalveRen app, string groupId)
    {
        _chatConfigManager = app.GetChatConfigManager();
        _chatController = app.GetChatController();
        _eventManager = app.GetEventManager();
        _chatLineBuffer = new StringBuilder();
		_displayTimer = 0.0f;
		_refreshTimer = 0.0f;
		_currentChatLine = 0;
		_groupId = groupId;
		
        //load from player prefs
        _currentChatIndex = long.Parse(PlayerPrefs.GetString(CurrentIndexPlayerPref + _groupId, "0"));

        _messageBuffer = new List<ChatMessage>();
        _displayTime = _chatConfigManager.ChatTickerDisplayTime;

        // If the group is not found nothing is joined or polled, _firstPollReturned stays false
        // and Update does nothing.
        if (_chatController.TryGetChatGroup(_groupId, out _chatGroup))
        {
            _chatController.JoinChatGroup(_chatGroup, this, OnJoinSuccess);
        }

        // All labels start transparent except the current one, which is shown empty;
        // chatLineBuffer must hold at least one label.
        for (int i = 0, count = chatLineBuffer.Length; i < count; i++) chatLineBuffer[i].alpha = 0.0f;
        chatLineBuffer[_currentChatLine].text = string.Empty;
        chatLineBuffer[_currentChatLine].alpha = 1.0f;

        // The container stays disabled until SwapMessages finds a message to show.
        chatLineContainer.enabled = false;
        SetVisible(_chatConfigManager.ChatEnabled && _chatConfigManager.ChatFeedEnabled, false);
    }

    private void OnJoinSuccess(Value result)
    {
        if (_chatController != null)
        {
            // The refresh timer starts at a full interval because a poll is sent right away.
            _refreshTimer = _chatController.ChatChannelManager.TickerRefreshTime;
            RefreshChatLog();
        }
    }

    public void Teardown()
    {
        if (_chatController != null)
        {
            _chatController.RemoveChannelListener(_chatGroup, this);
        }

        if (_messageBuffer != null) _messageBuffer.Clear();
        _messageBuffer = null;
        _chatLineBuffer = null;
        _chatConfigManager = null;
        _chatController = null;
        _eventManager = null;
    }

    public void SetVisible(bool visible, bool force = false)
    {
        TweenAlpha.Begin(chatLineContainer.gameObject, force ? 0.0f : 0.4f, visible ? 1.0f : 0.0f);
    }

    protected void Update()
    {
        if (_firstPollReturned)
        {
            // Unscaled time keeps the ticker running when the game's time scale is changed.
            _displayTimer -= Time.unscaledDeltaTime;
            if (_displayTimer <= 0.0f)
            {
                // Adding the interval instead of resetting keeps the cadence when a frame
                // overshoots: with a 5 second interval and the timer at -0.1 it becomes 4.9.
                _displayTimer += _displayTime;
                SwapMessages();
            }

            _refreshTimer -= Time.unscaledDeltaTime;
            if (_refreshTimer <= 0.0f)
            {
                _refreshTimer += _chatController.ChatChannelManager.TickerRefreshTime;
                RefreshChatLog();
            }
        }
    }

    private ChatMessage GetNextMessage()
    {
        ChatMessage newMessage = null;

        // Nothing is shown when the buffer is empty or, once a message has been shown, when the
        // current index is already the newest buffered one.
        bool validMessage = _messageBuffer.Count != 0
            && (!_hasShownFirstMessage || _currentChatIndex != _messageBuffer[_messageBuffer.Count - 1].index);

        if (validMessage)
        {
            //iterate backwards through the buffer and find the first message with an index higher than the current index
            if (_hasShownFirstMessage)
            {
                // Starts one before the end because the message after the match is returned; if
                // the current index is not in the buffer, nothing is returned and the index stays
                // put.
                for (var i = _messageBuffer.Count - 2; i >= 0; i--)
                {
                    if (_messageBuffer[i].index == _currentChatIndex)
                    {
                        newMessage = _messageBuffer[i + 1];
                        _currentChatIndex = newMessage.index;
                        //save to player prefs
                        PlayerPrefs.SetString(CurrentIndexPlayerPref + _groupId, _currentChatIndex.ToString());
                        break;
                    }
                }
            }
            else //first time seeing this channel, don't iterate backwards
            {
                // A saved index older than everything buffered is raised to the oldest one: saved
                // 40 with buffered indices 50 to 59 shows message 50.
                if (_currentChatIndex < _messageBuffer[0].index)
                {
                    _currentChatIndex = _messageBuffer[0].index;
                    PlayerPrefs.SetString(CurrentIndexPlayerPref + _groupId, _currentChatIndex.ToString());
                }
                for (var i = _messageBuffer.Count - 1; i >= 0; i--)
                {
                    if (_messageBuffer[i].index == _currentChatIndex)
                    {
                        newMessage = _messageBuffer[i];
                        break;
                    }
                }
            }
            // Set even when the search found nothing, so later calls take the advance-by-one path.
            _hasShownFirstMessage = true;
        }

        //might have not found anything if there was a gap in the polls
        return newMessage;
    }

    private void RefreshChatLog()
    {
        if (_messageBuffer != null && _chatController != null)
        {
            //poll with the last message that we have
            long latestMessageId = _messageBuffer.Count > 0 ? _messageBuffer[_messageBuffer.Count - 1].index : 0;

            _chatController.Poll(_chatGroup,
                                 latestMessageId,
                                 _chatConfigManager.ChatHubRefreshMessageAmount,
                                 null,
                                 RefreshChatFailure
            );
        }
    }

    private void RefreshChatFailure(Value resp)
    {
        //Yeah, we're doing string comparison because the proper error code was not sent down for this error :/
        if (_eventManager != null && !resp["error"].IsNull && resp["error"].AsString.Contains("Not in Alliance"))
        {
            _eventManager.QueueEvent(new ObjectEvent(ChatConstants.ChatAllianceErrorEvent, null));
            WatchtowerState.ReturnToWatchtowerUI();
        }
    }

    private void SwapMessages()
    {
        //grab the next message
        var newMessage = GetNextMessage();
        if (newMessage != null)
        {
            chatLineContainer.enabled = true;

            // Labels are used as a ring: with three labels and the current one at 2, the next is
            // 0.
            var nextChatLine = (_currentChatLine + 1) % chatLineBuffer.Length;
            chatLineBuffer[nextChatLine].text = ChatLineUtil.BuildChatLine(newMessage, _chatConfigManager.ChatTickerLineCharacterCount, _chatLineBuffer);

            // The outgoing label fades out and the incoming one fades in over 0.4 seconds.
            TweenAlpha.Begin(chatLineBuffer[_currentChatLine].gameObject, 0.4f, 0.0f, 1.0f);
            TweenAlpha.Begin(chatLineBuffer[nextChatLine].gameObject, 0.4f, 1.0f, 0.0f);

            _currentChatLine = nextChatLine;
        }
    }

    public bool ListenerExists()
    {
        return _chatController != null;
    }

    public void OnMessageReceived(List<ChatMessage> messages, int newMessageIndex, int newMessageCount)
    {
        if (_chatController != null)
        {
            var isAlliance = _groupId == ChatConstants.AllianceChatGroup;

            // Handles only the new slice, newMessageCount entries starting at newMessageIndex.
            for (int i = newMessageIndex, endIndex = newMessageIndex + newMessageCount; i < endIndex; i++)
            {
                // Only indices above the newest buffered one are kept, so the buffer stays
                // strictly ascending and repeated or older messages from overlapping polls are
                // dropped.
                if (_messageBuffer.Count == 0 || messages[i].index > _messageBuffer[_messageBuffer.Count - 1].index)
                {
                    messages[i].color = _chatController.GetChatRankColor(messages[i].userID, isAlliance);
                    _messageBuffer.Add(messages[i]);
                }
            }

            if (!_firstPollReturned)
            {
                //on the first poll, keep the saved index if it lies within the last ten messages, otherwise start ten messages back
                int startPointIndex = Mathf.Max(_messageBuffer.Count - 10, 0);
                if (_messageBuffer.Count != 0)
                {
                    _currentChatIndex = _currentChatIndex > _messageBuffer[startPointIndex].index
                        && _currentChatIndex <= _messageBuffer[_messageBuffer.Count - 1].index
                        ? _currentChatIndex : _messageBuffer[startPointIndex].index;
                }
                else
                {
                    // With nothing buffered the index resets to 0, and the first-time path in
                    // GetNextMessage later raises it to the oldest message.
                    _currentChatIndex = 0;
                }

                //zero out display so that the message shows ASAP
                _displayTimer = 0.0f;
                _firstPollReturned = true;
            }
        }
    }
}
