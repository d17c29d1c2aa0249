// Stand-in for the game's server: the shape of its JSON replies.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Every reply carries a numeric "code" (200 on success, which the client reads in place of
	/// the HTTP status) and "serverNow" in Unix seconds.
	/// </summary>
	public static class Protocol
	{
		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		/// <summary>
		/// A number from a request or from the state, whichever way it was stored; 0 when missing.
		/// </summary>
		public static long AsLong(JsonNode node)
		{
			JsonValue value = node as JsonValue;
			if (value == null) return 0L;
			long l; int i; double d;
			if (value.TryGetValue(out l)) return l;
			if (value.TryGetValue(out i)) return i;
			if (value.TryGetValue(out d)) return (long)d;
			return 0L;
		}

		public static JsonObject Ok(long serverNow)
		{
			return new JsonObject { ["code"] = 200, ["serverNow"] = serverNow };
		}

		/// <summary>
		/// A failure reply; the message is under "error" and, for transactions, under
		/// "result.error" where the client's callers look for it.
		/// </summary>
		public static JsonObject Error(int code, string message, long serverNow)
		{
			return new JsonObject
			{
				["code"] = code,
				["serverNow"] = serverNow,
				["error"] = new JsonObject { ["message"] = message },
				["result"] = new JsonObject { ["error"] = message }
			};
		}
	}
}
