/*
 * Holds one chat message parsed from JSON and orders messages by their server index, which is the
 * order ChatChannelManager keeps its buffers in.
 */
using UnityEngine;
using System;

public class ChatMessage : IComparable<ChatMessage> {

	public string userID;
	public string username;
	public string message;
	public long timestamp;
	public long index;
    public string color;

	public ChatMessage() {}

	public int CompareTo(ChatMessage other) {
		// Orders by the difference of the two indices cast to int; for example, 3 against 5 gives
		// -2, so index 3 sorts first.
		return (int)(index - other.index);
	}

	public override int GetHashCode()
	{
		// The hash XORs the hashes of userID, username, message and timestamp, with null or empty
		// strings counting as 0.
		int hashCode = StringHashCode(userID);
		hashCode = hashCode ^ StringHashCode(username);
		hashCode = hashCode ^ StringHashCode(message);
		hashCode = hashCode ^ timestamp.GetHashCode();
		return hashCode;
	}

	private static int StringHashCode(string s) { return string.IsNullOrEmpty(s) ? 0 : s.GetHashCode(); }

	public static ChatMessage FromJson(Json.Value json)
	{
		ChatMessage message = new ChatMessage();
		message.userID = json["userID"].AsString;
		message.username = json["name"].AsString;
		message.message = json["msg"].AsString;
		message.timestamp = json["timestamp"].AsLong;
		message.index = json["index"].AsLong;
		return message;
	}
}
