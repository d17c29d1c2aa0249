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
		private readonly Dictionary<string, string> _chosenByDevice = new Dictionary<string, string>();
		private readonly HashSet<string> _pendingConflicts = new HashSet<string>();
		private int _nextId = 1;

		public int Count { get { return _byId.Count; } }

		/// <summary>Every account, in the order they were made (PvP opponents and leaderboards).</summary>
		public IEnumerable<Account> All { get { return _byId.Values; } }

		/// <summary>
		/// Body {"UUID", "type": "anonymous"|"googlePlay"|"gameCenter", "socialId"?}. A Google Play
		/// sign-in finds the account of its social id; an unknown social id is attached to the
		/// device's account. Replies {"code", "serverNow", "account_id", "token"}.
		/// When the social id belongs to one account and the device already plays another one
		/// (with a player), and the device has not chosen between the two before, the reply is a
		/// conflict: code 412 with both accounts under error.data (and message.data), each with a
		/// fresh token; the device's choice is settled by its next UserInit (see Resolve).
		/// </summary>
		public JsonObject Auth(JsonObject body, long serverNow)
		{
			string uuid = (string)body["UUID"];
			string type = (string)body["type"] ?? "anonymous";
			string socialId = (string)body["socialId"];
			bool social = type == "googlePlay" && !string.IsNullOrEmpty(socialId);

			if (string.IsNullOrEmpty(uuid))
			{
				return Protocol.Error(400, "UUID missing", serverNow);
			}

			Account bySocial = null;
			Account byDevice = null;
			if (social)
			{
				_bySocialId.TryGetValue(socialId, out bySocial);
			}
			_byUuid.TryGetValue(uuid, out byDevice);

			Account account = bySocial ?? byDevice;
			if (bySocial != null && byDevice != null && bySocial != byDevice && byDevice.User != null)
			{
				string chosen;
				if (_chosenByDevice.TryGetValue(uuid, out chosen) && (chosen == bySocial.Id || chosen == byDevice.Id))
				{
					account = _byId[chosen];
				}
				else
				{
					return Conflict(uuid, byDevice, bySocial, serverNow);
				}
			}

			if (account == null)
			{
				account = new Account { Id = "u" + (_nextId++).ToString("D6"), Uuid = uuid };
				_byId[account.Id] = account;
				_byUuid[uuid] = account;
			}
			if (social && account.SocialId == null && bySocial == null)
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
		/// The two accounts of a device's pending conflict, as GetConflictInfo lists them: the social
		/// (remote) account first, the device's (local) one second, each with its id, token and
		/// state. Null when the device has no pending conflict with this account.
		/// </summary>
		public JsonArray ConflictInfo(Account asking, string localAccountId)
		{
			Account local = Find(localAccountId);
			if (local == null || local == asking)
			{
				return null;
			}
			return new JsonArray
			{
				ConflictSide(asking),
				ConflictSide(local)
			};
		}

		/// <summary>
		/// A UserInit settles the device's choice: the device now plays the account that sent it,
		/// and later social sign-ins on the device go to that account.
		/// </summary>
		public void Resolve(string deviceUuid, Account account)
		{
			Account current;
			if (string.IsNullOrEmpty(deviceUuid) || !_pendingConflicts.Contains(deviceUuid))
			{
				return;
			}
			_pendingConflicts.Remove(deviceUuid);
			_chosenByDevice[deviceUuid] = account.Id;
			if (!_byUuid.TryGetValue(deviceUuid, out current) || current != account)
			{
				_byUuid[deviceUuid] = account;
			}
		}

		private JsonObject Conflict(string uuid, Account local, Account remote, long serverNow)
		{
			local.Token = NewToken();
			remote.Token = NewToken();
			_pendingConflicts.Add(uuid);

			var data = new JsonObject
			{
				["account_A_id"] = local.Id,
				["account_B_id"] = remote.Id,
				["account_B_token"] = remote.Token
			};
			return new JsonObject
			{
				["code"] = 412,
				["serverNow"] = serverNow,
				["error"] = new JsonObject { ["message"] = "account conflict", ["data"] = data },
				["message"] = new JsonObject { ["data"] = data.DeepClone() }
			};
		}

		private static JsonObject ConflictSide(Account account)
		{
			return new JsonObject
			{
				["userKey"] = account.Id,
				["token"] = account.Token,
				["profileData"] = new JsonObject { ["cachedData"] = account.User != null ? account.User.DeepClone() : new JsonObject() }
			};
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
