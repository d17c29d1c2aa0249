/*
 * Chat service operations on channels: subscribe, unsubscribe, send, poll, list, subscriptions and
 * realtime requests. Each call reports its outcome as a JSON Value through onSuccess or onError.
 */
using System;
using Json;

public interface IChatServiceProvider
{
	void Subscribe(string channelID, Action<Value> onSuccess, Action<Value> onError);

	void Unsubscribe(string channelID, Action<Value> onSuccess, Action<Value> onError);

	void Send(string channelID, string msg, string language, Action<Value> onSuccess, Action<Value> onError);

	/// <summary>
	/// Requests at most maxMessagesToReturn messages, relative to lastSeenTimestamp.
	/// </summary>
	void Poll(string channelID, long lastSeenTimestamp, int maxMessagesToReturn, Action<Value> onSuccess, Action<Value> onError);

	void List(Action<Value> onSuccess, Action<Value> onError);

	void Subscriptions(Action<Value> onSuccess, Action<Value> onError);

	void RequestRealtime(string channelID, Action<Value> onSuccess, Action<Value> onError);
}
