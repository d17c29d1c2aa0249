/*
 * Keeps the player's chat group records, one per groupId, and forwards join, poll and send
 * requests to a ChatChannelManager using each group's channelId. It also listens to alliance
 * events. Opening an alliance hub stores the alliance group, rank events fill a user-to-rank map
 * used to color names, and the not-in-alliance event clears that map. Chat and feed switches are
 * read from and written to the options manager, and their setters raise change events. Setup must
 * run before any other member, and Teardown detaches the same events it subscribed to.
 */
using System;
using System.Collections.Generic;

public class ChatController : IEventListener
{
    private RalveRen _app = null;
    /// <summary>
    /// These flags are only the defaults the Enable properties pass to the options store when
    /// nothing is saved; nothing writes them.
    /// </summary>
    private bool _chatEnabled = true;
    private bool _chatFeedEnabled = true;
    private bool _chatCombatFeedEnabled = true;
    private ChatChannelManager _chatChannels = null;
    /// <summary>
    /// Holds one ChatGroup per groupId, kept unique by SetChatGroup; every lookup is a linear scan.
    /// </summary>
    private List<ChatGroup> _groups = null;
    /// <summary>
    /// Maps user ID to alliance rank, filled from rank events and emptied when the player is
    /// outside an alliance; read only by GetChatRankColor.
    /// </summary>
    private Dictionary<string, AllianceRank> _userRanks;

    /// <summary>
    /// Event names raised by the setters and SetLanguage, or, for the ranks event, listened to in
    /// HandleEvent.
    /// </summary>
    public static string LocaleChangedEvent = "LocaleChanged";
    public static string EnableChatFeedEvent = "EnableChatFeed";
    public static string EnableChatEvent = "EnableChat";
    public static string AllianceMissionReceivedRanksEvent = "AllianceMissionReceivedRanks";

    public ChatChannelManager ChatChannelManager 
    {
        get{ return _chatChannels; }
    }

    public void Setup(RalveRen app)
    {
        _app = app;
        _groups = new List<ChatGroup>();
        _chatChannels = new ChatChannelManager();
        _userRanks = new Dictionary<string, AllianceRank>();
        // As written, the profile-based chat service is the one handed to the channel manager.
        bool useAlvitiaChat = false;

        if (useAlvitiaChat)
        {
            _chatChannels.Setup(_app, new AlvitiaChatService(_app.GetNetworkManager()));
        }
        else
        {
            _chatChannels.Setup(_app, new ProfileChatService(_app.GetProfile()));
        }

        // Each subscription here is mirrored by a DetachListener call in Teardown, so add or
        // remove event names in both places.
        RalveRen.Instance.GetEventManager().AddListener(this, AllianceHub.AllianceHubInfoEvent);
        RalveRen.Instance.GetEventManager().AddListener(this, "AllianceMissionTabInitEvent");
        RalveRen.Instance.GetEventManager().AddListener(this, AllianceHub.AllianceHubOpenedEvent);
        RalveRen.Instance.GetEventManager().AddListener(this, AllianceMissionHub.AllianceMissionHubOpenedEvent);
        RalveRen.Instance.GetEventManager().AddListener(this, NotInAllianceHub.NotInAllianceHubOpenedEvent);
        RalveRen.Instance.GetEventManager().AddListener(this, AllianceMissionReceivedRanksEvent);
    }

    public void Teardown()
    {
        // After Teardown, _app, _chatChannels and _userRanks are null, so the controller must be
        // set up again before any other member is used.
        _chatChannels.Teardown();
        _chatChannels = null;
        _userRanks.Clear();
        _userRanks = null;
        _app = null;

        RalveRen.Instance.GetEventManager().DetachListener(this, AllianceHub.AllianceHubInfoEvent);
        RalveRen.Instance.GetEventManager().DetachListener(this, "AllianceMissionTabInitEvent");
        RalveRen.Instance.GetEventManager().DetachListener(this, AllianceHub.AllianceHubOpenedEvent);
        RalveRen.Instance.GetEventManager().DetachListener(this, AllianceMissionHub.AllianceMissionHubOpenedEvent);
        RalveRen.Instance.GetEventManager().DetachListener(this, NotInAllianceHub.NotInAllianceHubOpenedEvent);
        RalveRen.Instance.GetEventManager().DetachListener(this, AllianceMissionReceivedRanksEvent);
    }

    /// <summary>
    /// Routes on the event name: hub-opened events store the alliance group, rank events merge
    /// ranks, and the not-in-alliance event clears them; false is returned in every branch.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if ((name == AllianceHub.AllianceHubOpenedEvent) || (name == AllianceMissionHub.AllianceMissionHubOpenedEvent))
        {
            AllianceUserData data = evt.GetData() as AllianceUserData;
            if (data != null)
            {
                // The alliance group is stored with the alliance ID as its channel ID, room 0 and
                // no locale, replacing any earlier alliance record.
                string chatGroupNoRoom = ChatConstants.AllianceChatGroup;
                SetChatGroup(chatGroupNoRoom, new ChatGroup
                {
                    channelId = data.allianceId,
                    groupId = ChatConstants.AllianceChatGroup,
                    locale = string.Empty,
                    roomNumber = 0
                });
            }
        }
        else if ((name == AllianceHub.AllianceHubInfoEvent) || (name == AllianceMissionReceivedRanksEvent))
        {
            // Ranks arrive as a JSON array of objects with "id" and "rank". Entries are merged, so
            // a repeated ID keeps its last rank and users missing from the array keep their old
            // one.
            Json.Value data = evt.GetData() as Json.Value;
            if (!data.IsNull)
            {
                data.ForeachArray((i, v) => 
                {
                    _userRanks[v["id"].AsString] = Json.Converter.AsEnum<AllianceRank>(v["rank"]);
                });
            }
        }
        else if (name == NotInAllianceHub.NotInAllianceHubOpenedEvent)
        {
            // Dropping all ranks makes alliance chat fall back to the unknown-rank tag until new
            // rank data arrives.
            _userRanks.Clear();
        }
        return false;
    }

    /// <summary>
    /// Checks run in order: the local player's own ID first, then non-alliance chat, where every
    /// other user gets one fixed tag, then a rank lookup. ChatHub stores the result as the message
    /// color, which BuildChatLine puts before the username.
    /// </summary>
    public string GetChatRankColor(string userID, bool inAlliance)
    {
        IProfile player = _app.GetProfile();
        if (player.GetID() == userID)
        {
            return "[1EFF00]";
        }

        if (!inAlliance)
        {
            return "[0070DD]";
        }

        if (_userRanks.ContainsKey(userID))
        {
            return UIAnimationUtils.AllianceRankToColor[_userRanks[userID]];
        }

        // If we are in an Alliance and the alliance rank data hasn't been received yet
        return "[808080]";
    }

    /// <summary>
    /// When no record matches, chatGroup is a default struct with null strings and room 0, and the
    /// result is false.
    /// </summary>
    public bool TryGetChatGroup(string groupID, out ChatGroup chatGroup)
    {
        chatGroup = new ChatGroup();
        int index = _groups.FindIndex(x => x.groupId == groupID);
        if (index >= 0)
        {
            chatGroup = _groups[index];
        }
        return index >= 0;
    }

    /// <summary>
    /// Upserts by the groupID argument rather than chatGroup.groupId; every caller shown passes the
    /// same value for both, which keeps one record per group.
    /// </summary>
    public void SetChatGroup(string groupID, ChatGroup chatGroup)
    {
        int index = _groups.FindIndex(x => x.groupId == groupID);
        if (index >= 0)
        {
            _groups[index] = chatGroup;
        }
        else
        {
            _groups.Add(chatGroup);
        }
    }

    /// <summary>
    /// This method and the forwarders below use only the group's channelId; groupId, locale and
    /// room play no part in the channel calls.
    /// </summary>
    public void AddChannelListener(ChatGroup chatGroup, IChatChannelListener listener)
    {
        _chatChannels.AddChatListener(chatGroup.channelId, listener);
    }

    public void RemoveChannelListener(ChatGroup chatGroup, IChatChannelListener listener)
    {
        _chatChannels.RemoveChatListener(chatGroup.channelId, listener);
    }

    public void RemoveAllChannelListeners(ChatGroup chatGroup)
    {
        _chatChannels.RemoveAllChatListeners(chatGroup.channelId);
    }

    public void FillChatChannelBuffer(ChatGroup chatGroup)
    {
        _chatChannels.FillChatChannelBuffer(chatGroup.channelId);
    }

    public void Poll(ChatGroup chatGroup, long lastSeenIndex, int maxMessagesToReturn, Action<long> onSuccess, Action<Json.Value> onError)
    {
        _chatChannels.Poll(chatGroup.channelId, lastSeenIndex, maxMessagesToReturn, onSuccess, onError);
    }

    public void SendMessage(ChatGroup chatGroup, string message, string language, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        _chatChannels.Send(chatGroup.channelId, message, language, onSuccess, onError);
    }

    // Async JoinChatGroup takes a chatGroup and uses groupId; if that exists it closes the old channel.
    // Always will replace with the new chatGroup and open its channelId.
    public void JoinChatGroup(ChatGroup chatGroup, IChatChannelListener listener, Action<Json.Value> onSuccess, Action<Json.Value> onError = null)
    {
        string groupId = chatGroup.groupId;
        ChatGroup cachedChatGroup;
        // The old channel is closed before the record is overwritten, because once SetChatGroup
        // runs its channel ID can no longer be found by groupId.
        if (TryGetChatGroup(groupId, out cachedChatGroup))
        {
            _chatChannels.CloseChat(cachedChatGroup.channelId, false);
        }
        SetChatGroup(groupId, chatGroup);
        // The channel manager reports the joined channel ID, but callers receive Json.Factory.Null
        // instead.
        Action<string> wrapperSuccess = (joinedChannelId) => 
        {
            if (onSuccess != null)
            {
                onSuccess.Invoke(Json.Factory.Null);
            }
        };

        _chatChannels.OpenChat(chatGroup.channelId, listener, wrapperSuccess, onError);
    }

    public void JoinRandomChatGroup(string groupId, IChatChannelListener listener, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        ChatGroup newChatGroup = new ChatGroup();
        newChatGroup.groupId = groupId;
        // The locale comes from the profile's current chat language, and the room is always 0.
        newChatGroup.locale = _app.GetProfile().ChatManager.ChatLanguage;
        newChatGroup.roomNumber = 0;
        JoinChatGroup(newChatGroup, listener, onSuccess, onError);
    }

    /// <summary>
    /// Unlike JoinChatGroup, nothing is opened or closed. The groupId argument is used directly as
    /// the channel ID, the listener is added, and one poll is made from index 0 for up to 100
    /// messages. ChatHub passes a stored channelId here.
    /// </summary>
    public void JoinOpenChatGroup(string groupId, IChatChannelListener listener, Action<long> onSuccess, Action<Json.Value> onError)
    {
        _chatChannels.AddChatListener(groupId, listener);
        _chatChannels.Poll(groupId, 0, 100, onSuccess, onError);
    }

    public void SetLanguage(string language, Action<Json.Value> onSuccess, Action<Json.Value> onError)
    {
        ChatManager chatMgr = _app.GetProfile().ChatManager;
        Action<Json.Value> wrapperSuccess = (json) => 
        {
            // Iterates a copy because SetChatGroup assigns into _groups, and changing a List<T>
            // during a foreach over it throws. Each record keeps its groupId and roomNumber and
            // takes the language read from the profile after the change succeeded.
            foreach (ChatGroup chatGrp in _groups.ToArray())
            {
                SetChatGroup(chatGrp.groupId, new ChatGroup 
                {
                    groupId = chatGrp.groupId,
                    locale = _app.GetProfile().ChatManager.ChatLanguage,
                    roomNumber = chatGrp.roomNumber
                });
            }

            if (onSuccess != null)
            {
                onSuccess(json);
            }

            // Teardown may have cleared _app before the async reply arrives; in that case the
            // event is skipped.
            if (_app != null)
            {
                _app.GetEventManager().TriggerEvent(new ObjectEvent(ChatController.LocaleChangedEvent, null));
            }
        };

        chatMgr.SetChatLanguage(language, wrapperSuccess, onError);
    }

    public bool EnableChat 
    {
        get
        {
            // Reads the saved option and falls back to the field's initial true when nothing is
            // saved.
            bool chatEnabled = _app.GetOptionsManager().GetBool(OptionsManager.ChatKey, _chatEnabled);
            return chatEnabled;
        }
        set 
        {
            if (_app != null)
            {
                _app.GetOptionsManager().SetBool(OptionsManager.ChatKey, value);
                _app.GetEventManager().TriggerEvent(new ObjectEvent(ChatController.EnableChatEvent, null));
            }
        }
    }

    public bool EnableFeedChat
    {
        get
        {
            bool feedChatEnabled = _app.GetOptionsManager().GetBool(OptionsManager.ChatFeedKey, _chatFeedEnabled);
            return feedChatEnabled;
        }
        set
        {
            if (_app != null)
            {
                _app.GetOptionsManager().SetBool(OptionsManager.ChatFeedKey, value);
                _app.GetEventManager().TriggerEvent(new ObjectEvent(ChatController.EnableChatFeedEvent, null));
            }
        }
    }

    public bool EnableCombatFeedChat
    {
        get
        {
            bool combatFeedChatEnabled = _app.GetOptionsManager().GetBool(OptionsManager.ChatCombatFeedKey, _chatCombatFeedEnabled);
            return combatFeedChatEnabled;
        }
        set
        {
            // Unlike the other two setters, this one raises no change event, so listeners must
            // read the value themselves.
            _app.GetOptionsManager().SetBool(OptionsManager.ChatCombatFeedKey, value);
        }
    }
}
