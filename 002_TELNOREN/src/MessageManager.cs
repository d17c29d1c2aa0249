/*
 * Holds the player's message list in memory and mirrors local changes to the server. Load rebuilds
 * the list from a JSON array through the app's message template manager. MarkSeenByTime and
 * DeleteMessage update local state first, then send a profile transaction to the
 * "MessageController" server controller. The two-argument constructor registers the manager with
 * the app, and Teardown undoes that and clears the list. The parameterless constructor leaves
 * every field unset.
 */
using System.Collections.Generic;
using Json;

public class MessageManager
{
    List<BaseMessage> _messages;
    RalveRen _app;
    Profile _profile;
    /// <summary>
    /// Time of the previous MarkSeenByTime call, starting at 0.
    /// </summary>
    long _lastCheckedTime;

    public MessageManager(RalveRen app, Profile profile)
    {
        _app = app;
        _profile = profile;
        _messages = new List<BaseMessage>();
        _lastCheckedTime = 0;
        _app.AddManagedContainer<MessageManager>();
        
    }

    public MessageManager()
    {
    }

    public List<BaseMessage> Messages
    {
        get{
            return _messages;
        }
    }

    public static string ServerMessageController = "MessageController";
    public static string ServerDeleteMessage = "DeleteMessage";
    public static string ServerMarkSeenByTime = "MarkSeenByTime";
    public static string ServerMarkSeen = "MarkSeen";
    public static string ServerSendMessageTest = "SendMessageTest";

    public void Teardown()
    {
        _messages.Clear();
        _profile = null;
        _app.RemoveManagedContainer<MessageManager>();
        _app = null;
    }

    public void Load(Value v)
    {
        MessageTemplateManager templates = _app.GetMessageTemplateManager();
        // The list is cleared first, so each Load fully replaces the previous messages with one
        // generated message per array element.
        _messages.Clear();
        v.ForeachArray( (int i, Value value) => {
            BaseMessage message = templates.GenereateMessage(value);
            _messages.Add(message);
        }); 
    }

    public void MarkSeen(string id)
    {
    }

    public void MarkSeenByTime()
    {
        // First we mark the messages as seen     
        foreach(BaseMessage message in _messages)
            message.Seen = true; 
        // Send the request

        Builder data = new Builder();
        // Sends the time of the previous call, which is 0 the first time, and only then records
        // the current server time for the next request.
        data["timestamp"] = _lastCheckedTime;
        _profile.SendProfileTransaction(ServerMessageController, ServerMarkSeenByTime, data, null);
        _lastCheckedTime = ServerTime.Now;
    }

    public void DeleteMessage(string id)
    {
        BaseMessage message = GetMessage(id);
        DebugUtils.Assert(message != null, "unable to find message for deletion!");
        // An unknown id gives a null message, Remove then returns false and no request is sent.
        bool removed = _messages.Remove(message);
        DebugUtils.Assert(removed, "unable to remove message from list");

        if (removed)
        {
            Builder data = new Builder();
            data["id"] = id;
            _profile.SendProfileTransaction(ServerMessageController, ServerDeleteMessage, data, null);
        }
    }

    public int GetSeenCount(bool seen)
    {
        int count = 0;
        for (int i = 0; i < _messages.Count; ++i)
        {
            // Counts messages whose Seen flag equals the argument. For example, with 3 of 5
            // messages seen, GetSeenCount(false) returns 2.
            count += (seen == _messages[i].Seen? 1: 0);
        }
        return count;
    }

    public BaseMessage GetMessage(string id)
    {
        // Returns the first message with a matching ID, or null if none matches.
        BaseMessage message = _messages.Find(delegate(BaseMessage x) 
        {
            return x.ID == id;
        });

        return message;
    }
    
    public void SendMessageTest(string toUserId, string messageType, Value messageData)
    {
        Builder data = new Builder();
        data["toUser"] = toUserId;
        data["messageType"] = messageType;
        // The message payload is wrapped in a new Builder and nested under "messageData".
        data["messageData"] = new Builder(messageData);
        _profile.SendProfileTransaction(ServerMessageController, ServerSendMessageTest, data, (Value v) =>
        {
        });
    }
}
