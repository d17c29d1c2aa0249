using System;
using Json;

/// <summary>
/// The chat service reached through the player's profile: each call is one profile transaction
/// to the server's ChatController, carrying the same fields as the chat service requests
/// ("channel", "msg", "language", "lastSeenIndex", "maxMessages"), and the transaction's result
/// is passed on as the reply. Profile transactions carry the player's identity and apply any
/// profile changes the server sends back.
/// </summary>
public sealed class ProfileChatService : IChatServiceProvider
{
	#region Constants

	public static readonly string ServerChatController = "ChatController";
	public static readonly string ServerSubscribe = "Subscribe";
	public static readonly string ServerUnsubscribe = "Unsubscribe";
	public static readonly string ServerSend = "Send";
	public static readonly string ServerPoll = "Poll";
	public static readonly string ServerList = "List";
	public static readonly string ServerSubscriptions = "Subscriptions";
	public static readonly string ServerRequestRealtime = "RequestRealtime";

	#endregion

	#region Private fields

	private Profile _profile;

	#endregion

	public ProfileChatService(Profile profile)
	{
		_profile = profile;
	}

	#region IChatServiceProvider

	public void Subscribe(string channelID, Action<Value> onSuccess, Action<Value> onError)
	{
		Builder data = new Builder();
		data["channel"] = channelID;
		Send(ServerSubscribe, data, onSuccess, onError);
	}

	public void Unsubscribe(string channelID, Action<Value> onSuccess, Action<Value> onError)
	{
		Builder data = new Builder();
		data["channel"] = channelID;
		Send(ServerUnsubscribe, data, onSuccess, onError);
	}

	public void Send(string channelID, string msg, string language, Action<Value> onSuccess, Action<Value> onError)
	{
		Builder data = new Builder();
		data["channel"] = channelID;
		data["msg"] = msg;
		data["language"] = language;
		Send(ServerSend, data, onSuccess, onError);
	}

	public void Poll(string channelID, long lastSeenIndex, int maxMessagesToReturn, Action<Value> onSuccess, Action<Value> onError)
	{
		Builder data = new Builder();
		data["channel"] = channelID;
		data["lastSeenIndex"] = lastSeenIndex;
		data["maxMessages"] = maxMessagesToReturn;
		Send(ServerPoll, data, onSuccess, onError);
	}

	public void List(Action<Value> onSuccess, Action<Value> onError)
	{
		Send(ServerList, new Builder(), onSuccess, onError);
	}

	public void Subscriptions(Action<Value> onSuccess, Action<Value> onError)
	{
		Send(ServerSubscriptions, new Builder(), onSuccess, onError);
	}

	public void RequestRealtime(string channelID, Action<Value> onSuccess, Action<Value> onError)
	{
		Builder data = new Builder();
		data["channel"] = channelID;
		Send(ServerRequestRealtime, data, onSuccess, onError);
	}

	#endregion

	/// <summary>
	/// Without a profile ready to send, the error callback hears so at once; a failed transaction
	/// reports its error, or a string saying so when the server gave none.
	/// </summary>
	private void Send(string action, Builder data, Action<Value> onSuccess, Action<Value> onError)
	{
		if (_profile == null || !_profile.Ready)
		{
			if (onError != null)
			{
				onError(Factory.CreateString("profile not ready"));
			}
			return;
		}

		_profile.SendProfileTransaction(ServerChatController, action, data, (Value result) =>
		{
			if (onSuccess != null)
			{
				onSuccess(result);
			}
		}, (Value error) =>
		{
			if (onError != null)
			{
				onError((error == null || error.IsNull) ? Factory.CreateString("chat request failed") : error);
			}
		});
	}
}
