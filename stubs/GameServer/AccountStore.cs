// Stand-in for the game's server: the accounts, and the auth service that issues ids and tokens.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Accounts by id, by device UUID and by social id. Every auth issues a new token, so a session
	/// that still sends the previous one is refused (the client's simultaneous-access case).
	/// </summary>
	public sealed class AccountStore
	{
		private readonly Dictionary<string, Account> _byId = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> _byUuid = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> _bySocialId = new Dictionary<string, Account>();
		private readonly Dictionary<string, Account> _byEmail = new Dictionary<string, Account>();
		private int _nextId = 1;

		public int Count { get { return _byId.Count; } }

		/// <summary>
		/// Body {"UUID", "type": "anonymous"|"googlePlay"|"gameCenter", "socialId"?}. A Google Play
		/// sign-in finds the account of its social id; an unknown social id is attached to the
		/// device's account. Replies {"code", "serverNow", "account_id", "token"}.
		/// </summary>
		public JsonObject Auth(JsonObject body, long serverNow)
		{
			string uuid = (string)body["UUID"];
			string type = (string)body["type"] ?? "anonymous";
			string socialId = (string)body["socialId"];

			if (string.IsNullOrEmpty(uuid))
			{
				return Protocol.Error(400, "UUID missing", serverNow);
			}

			Account account = null;
			if (type == "googlePlay" && !string.IsNullOrEmpty(socialId))
			{
				_bySocialId.TryGetValue(socialId, out account);
			}
			if (account == null)
			{
				_byUuid.TryGetValue(uuid, out account);
			}
			if (account == null)
			{
				account = new Account { Id = "u" + (_nextId++).ToString("D6"), Uuid = uuid };
				_byId[account.Id] = account;
				_byUuid[uuid] = account;
			}
			if (type == "googlePlay" && !string.IsNullOrEmpty(socialId) && account.SocialId == null)
			{
				account.SocialId = socialId;
				_bySocialId[socialId] = account;
			}

			account.Token = NewToken();

			JsonObject reply = Protocol.Ok(serverNow);
			reply["account_id"] = account.Id;
			reply["token"] = account.Token;
			return reply;
		}

		/// <summary>
		/// The account whose id and current token the request headers carry, else null.
		/// </summary>
		public Account Authenticate(string accountId, string token)
		{
			Account account;
			if (string.IsNullOrEmpty(accountId) || !_byId.TryGetValue(accountId, out account))
			{
				return null;
			}
			return account.Token == token ? account : null;
		}

		public Account Find(string accountId)
		{
			Account account;
			return accountId != null && _byId.TryGetValue(accountId, out account) ? account : null;
		}

		/// <summary>
		/// Ties the e-mail and a salted hash of the password to the account; false when another
		/// account has the e-mail.
		/// </summary>
		public bool RegisterEmail(Account account, string email, string password)
		{
			Account owner;
			if (_byEmail.TryGetValue(email, out owner) && owner != account)
			{
				return false;
			}
			account.Email = email;
			account.PasswordSalt = NewToken();
			account.PasswordHash = Hash(account.PasswordSalt, password);
			_byEmail[email] = account;
			return true;
		}

		/// <summary>
		/// The account that has this e-mail login, if the password matches. When it is another
		/// account than the one signed in, this device's UUID moves to it, so the next auth on the
		/// device signs in to that account.
		/// </summary>
		public Account LoginEmail(Account current, string email, string password)
		{
			Account owner;
			if (!_byEmail.TryGetValue(email, out owner) || owner.PasswordHash != Hash(owner.PasswordSalt, password))
			{
				return null;
			}
			if (owner != current && current.Uuid != null)
			{
				_byUuid[current.Uuid] = owner;
			}
			return owner;
		}

		private static string Hash(string salt, string password)
		{
			return Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(salt + ":" + password)));
		}

		private static string NewToken()
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}
	}
}
