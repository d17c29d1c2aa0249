// Stand-in for the game's server: the chat service (channels, subscriptions, messages).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// POST /subscribe, /unsubscribe, /send, /poll, /list, /subscriptions with a signed-in
	/// session. Messages are kept per channel and numbered from 1 in the order they were sent;
	/// poll returns the ones after lastSeenIndex. A player sends only to channels they subscribed.
	/// Realtime sockets (/rt) are not offered, so the client stays on polling.
	/// </summary>
	public sealed class ChatService
	{
		/// <summary>Seconds between the client's polls, as the subscribe reply tells it.</summary>
		private const float TickerRefreshTime = 10f;
		private const float ChatRoomRefreshTime = 3f;
		private const int MaxMessagesPerPoll = 50;

		private readonly Dictionary<string, List<JsonObject>> _channels = new Dictionary<string, List<JsonObject>>();
		private readonly Dictionary<string, SortedSet<string>> _subscriptions = new Dictionary<string, SortedSet<string>>();

		public static bool Serves(string command)
		{
			switch (command)
			{
				case "subscribe": case "unsubscribe": case "send": case "poll": case "list": case "subscriptions": case "rt":
					return true;
			}
			return false;
		}

		public JsonNode Handle(string command, Account account, JsonObject body, long serverNow)
		{
			if (account == null)
			{
				return Protocol.Error(401, "not signed in, or signed in elsewhere", serverNow);
			}
			string channel = (string)body["channel"];
			SortedSet<string> subscribed = Subscriptions(account);

			switch (command)
			{
				case "subscribe":
				{
					if (string.IsNullOrEmpty(channel))
					{
						return Protocol.Error(400, "channel missing", serverNow);
					}
					subscribed.Add(channel);
					Messages(channel);
					JsonObject reply = Protocol.Ok(serverNow);
					reply["channel"] = channel;
					reply["TickerRefreshTime"] = TickerRefreshTime;
					reply["ChatRoomRefreshTime"] = ChatRoomRefreshTime;
					return reply;
				}
				case "unsubscribe":
				{
					subscribed.Remove(channel ?? string.Empty);
					JsonObject reply = Protocol.Ok(serverNow);
					reply["channel"] = channel;
					return reply;
				}
				case "send":
				{
					string text = (string)body["msg"];
					if (string.IsNullOrEmpty(channel) || !subscribed.Contains(channel))
					{
						return Protocol.Error(403, "not subscribed to " + channel, serverNow);
					}
					if (string.IsNullOrWhiteSpace(text))
					{
						return Protocol.Error(400, "empty message", serverNow);
					}
					List<JsonObject> messages = Messages(channel);
					var message = new JsonObject
					{
						["channel"] = channel,
						["userID"] = account.Id,
						["name"] = account.User != null ? (string)account.User["ProfileData"]["Name"] : account.Id,
						["msg"] = text,
						["language"] = (string)body["language"],
						["timestamp"] = serverNow,
						["index"] = messages.Count + 1
					};
					messages.Add(message);
					JsonObject reply = (JsonObject)message.DeepClone();
					reply["code"] = 200;
					reply["serverNow"] = serverNow;
					return reply;
				}
				case "poll":
				{
					long lastSeen = Protocol.AsLong(body["lastSeenIndex"]);
					var found = new JsonArray();
					List<JsonObject> messages;
					if (channel != null && _channels.TryGetValue(channel, out messages))
					{
						foreach (JsonObject m in messages.Where(m => Protocol.AsLong(m["index"]) > lastSeen).Take(MaxMessagesPerPoll))
						{
							found.Add(m.DeepClone());
						}
					}
					JsonObject reply = Protocol.Ok(serverNow);
					reply["messages"] = found;
					return reply;
				}
				case "list":
					return new JsonArray(_channels.Keys.OrderBy(k => k).Select(k => (JsonNode)k).ToArray());
				case "subscriptions":
					return new JsonArray(subscribed.Select(k => (JsonNode)k).ToArray());
				default:
					return Protocol.Error(501, "realtime chat is not offered", serverNow);
			}
		}

		private SortedSet<string> Subscriptions(Account account)
		{
			SortedSet<string> set;
			if (!_subscriptions.TryGetValue(account.Id, out set))
			{
				set = new SortedSet<string>();
				_subscriptions[account.Id] = set;
			}
			return set;
		}

		private List<JsonObject> Messages(string channel)
		{
			List<JsonObject> list;
			if (!_channels.TryGetValue(channel, out list))
			{
				list = new List<JsonObject>();
				_channels[channel] = list;
			}
			return list;
		}
	}
}
