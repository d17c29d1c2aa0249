/*
 * Renders one chat message as a label line. ChatLineUtil builds the colored, truncated text, and
 * ChatLineHub holds the message for sorting, inspect clicks and a timestamp that ChatHub refreshes
 * every frame.
 */
using UnityEngine;
using System.Text;
using System;

public static class ChatLineUtil
{
    /// <summary>
    /// A StringBuilder that is passed in gets emptied and reused. Text longer than messageLength is
    /// cut to messageLength - 3 characters plus "...", so 200 characters with a limit of 125 become
    /// 122 characters plus the dots, 125 in all. StripSymbols removes NGUI markup from the body
    /// only, so msg.color alone styles the name.
    /// </summary>
    public static string BuildChatLine(ChatMessage msg, int messageLength, StringBuilder sb = null)
    {
        if (sb == null)
        {
            sb = new StringBuilder();
        }
        else
        {
            sb.Remove(0, sb.Length);
        }
        sb.Append(msg.color).Append(msg.username).Append(":[-] ");
        string messageString = msg.message;
        if (messageString.Length > messageLength)
        {
            messageString = messageString.Substring(0, messageLength - 3) + "...";
        }
        sb.Append(NGUIText.StripSymbols(messageString));
        return sb.ToString();
    }
}

public class ChatLineHub : MonoBehaviour
{
    public UIWidget background;
    public UILabel fullMessageLabel;
    public UILabel timestampLabel;

    private ChatMessage _message;
    private RalveRen _app = null;
    private long _lastTimeDiff = 0;
    private Action<string, string> _inspectCallback;
    private int _messageLength = 125;

    public long MessageIndex
    {
        get { return _message.index; }
    }

    public void Setup(RalveRen app, ChatMessage message, Action<string, string> inspectCallback)
    {
        _app = app;
        _message = message;
        _lastTimeDiff = 0;
        _inspectCallback = inspectCallback;

        _messageLength = _app.GetChatConfigManager().ChatHubLineCharacterCount;
        UpdateChatString();
        UpdateChatTimestamp();
    }

    public void Teardown()
    {
        // Clearing _app makes later timestamp updates show the raw difference instead of formatted
        // text.
        _app = null;
    }

    public void OnChatLineClick()
    {
        if (_inspectCallback != null)
        {
            _inspectCallback(_message.userID, _message.username);
        }
    }

    private void UpdateChatString()
    {
        fullMessageLabel.text = ChatLineUtil.BuildChatLine(_message, _messageLength);
    }

    public void UpdateChatTimestamp()
    {
        long timeAgo = ServerTime.Now - _message.timestamp;
        // The label is rewritten only when the elapsed value changes, which keeps per-frame calls
        // cheap.
        if (_lastTimeDiff != timeAgo)
        {
            _lastTimeDiff = timeAgo;

            if (_app != null)
            {
                timestampLabel.text = TimeHelpers.FormatTimeAgoShort(_app.GetLocalizationManager(), timeAgo, 15);
            }
            else
            {
                timestampLabel.text = timeAgo.ToString();
            }
        }
    }
}
