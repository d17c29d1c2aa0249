// Stand-in for the game's server: one player account as the server keeps it.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// An account: the id and current token that auth issued, the device and social ids it is known
	/// by, and the player's state ("user"), created by the first UserInit and changed by later
	/// transactions. Version counts the changes; it is the state's Meta.Version and the CAS token.
	/// </summary>
	public sealed class Account
	{
		public string Id;
		public string Token;
		public string Uuid;
		public string SocialId;
		public string Email;
		public string PasswordSalt;
		public string PasswordHash;
		public JsonObject User;
		public int Version;
		public readonly List<JsonObject> Devices = new List<JsonObject>();
		public readonly List<JsonObject> ReportedErrors = new List<JsonObject>();
	}
}
