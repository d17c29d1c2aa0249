/*
 * Chat channel listener. OnMessageReceived gets the full message list plus the index and count of
 * the new messages.
 */
using System.Collections.Generic;

public interface IChatChannelListener
{
	bool ListenerExists();

	void OnMessageReceived(List<ChatMessage> messages, int newMessageIndex, int newMessageCount);
}
