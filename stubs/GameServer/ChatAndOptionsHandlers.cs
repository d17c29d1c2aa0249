// Stand-in for the game's server: chat as profile transactions (ChatController/*), the player's
// chat language, customer-service tickets and the developer profile reset.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// ChatController/{Subscribe, Unsubscribe, Send, Poll, List, Subscriptions, RequestRealtime}
	/// go to the same chat service as the chat endpoints (/subscribe, ...), so a message sent one
	/// way is polled the other; the transaction's result is the chat reply's body.
	/// </summary>
	public sealed partial class TransactionService
	{
		private ChatService _chatService;
		private readonly Dictionary<string, List<JsonObject>> _supportTickets = new Dictionary<string, List<JsonObject>>();

		/// <summary>The chat service shared with the chat endpoints (the host sets it).</summary>
		public ChatService Chat
		{
			get { return _chatService ?? (_chatService = new ChatService()); }
			set { _chatService = value; }
		}

		/// <summary>The tickets an account has sent through UserController/CustomerService.</summary>
		public IReadOnlyList<JsonObject> SupportTickets(string accountId)
		{
			List<JsonObject> list;
			return _supportTickets.TryGetValue(accountId, out list) ? list : new List<JsonObject>();
		}

		private void AddChatAndOptionsHandlers()
		{
			foreach (string action in new[] { "Subscribe", "Unsubscribe", "Send", "Poll", "List", "Subscriptions" })
			{
				string command = action.ToLowerInvariant();
				Add("ChatController/" + action, (a, b, n) => ChatTransaction(command, a, b, n), true);
			}
			Add("ChatController/RequestRealtime", (a, b, n) => ChatTransaction("rt", a, b, n), true);
			Add("ChatController/SetChatLanguage", SetChatLanguage, true);
			Add("UserController/CustomerService", CustomerService, true);
			Add("UserController/ResetProfile", ResetProfile, true);
		}

		private JsonObject ChatTransaction(string command, Account account, JsonObject body, long serverNow)
		{
			JsonNode answer = Chat.Handle(command, account, body, serverNow);
			JsonObject asObject = answer as JsonObject;
			if (asObject != null && Protocol.AsLong(asObject["code"]) != 200)
			{
				return asObject;
			}
			JsonObject reply = Protocol.Ok(serverNow);
			if (asObject != null)
			{
				asObject = (JsonObject)asObject.DeepClone();
				asObject.Remove("code");
				asObject.Remove("serverNow");
				reply["result"] = asObject;
			}
			else
			{
				reply["result"] = answer.DeepClone();
			}
			return reply;
		}

		/// <summary>Body {Language}: kept in the player's chat settings ("Chat": {Language, Enabled}).</summary>
		private JsonObject SetChatLanguage(Account account, JsonObject body, long serverNow)
		{
			string language = (string)body["Language"];
			if (string.IsNullOrEmpty(language))
			{
				return Protocol.Error(400, "Language missing", serverNow);
			}
			JsonObject chat = account.User["Chat"] as JsonObject;
			if (chat == null)
			{
				chat = new JsonObject { ["Enabled"] = true };
				account.User["Chat"] = chat;
			}
			if ((string)chat["Language"] != language)
			{
				chat["Language"] = language;
				Changed(account);
			}
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["Language"] = language };
			return reply;
		}

		/// <summary>
		/// Keeps the ticket (subject, issue, email, device, ...) with the account and answers its
		/// number; a ticket without an issue text or an email to answer to is refused.
		/// </summary>
		private JsonObject CustomerService(Account account, JsonObject body, long serverNow)
		{
			JsonObject reply = Protocol.Ok(serverNow);
			if (string.IsNullOrWhiteSpace((string)body["issue"]) || string.IsNullOrWhiteSpace((string)body["email"]))
			{
				reply["result"] = new JsonObject { ["success"] = false, ["error"] = "tf_customer_service_missing_fields" };
				return reply;
			}
			List<JsonObject> tickets;
			if (!_supportTickets.TryGetValue(account.Id, out tickets))
			{
				tickets = new List<JsonObject>();
				_supportTickets[account.Id] = tickets;
			}
			JsonObject ticket = (JsonObject)body.DeepClone();
			ticket.Remove("controller");
			ticket.Remove("action");
			ticket["ticketId"] = account.Id + "-" + (tickets.Count + 1);
			ticket["receivedAt"] = serverNow;
			tickets.Add(ticket);
			reply["result"] = new JsonObject { ["success"] = true, ["ticketId"] = (string)ticket["ticketId"] };
			return reply;
		}

		/// <summary>The developer reset: the account starts again as a new player of the same name.</summary>
		private JsonObject ResetProfile(Account account, JsonObject body, long serverNow)
		{
			string name = (string)account.User["ProfileData"]["Name"];
			account.User = _players.CreateNewPlayer(account.Id, name, serverNow);
			_allianceOf.Remove(account.Id);
			Changed(account);
			JsonObject reply = Protocol.Ok(serverNow);
			reply["result"] = new JsonObject { ["success"] = true };
			return reply;
		}
	}
}
