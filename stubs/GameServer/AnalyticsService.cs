// Stand-in for the game's analytics collector: takes the batches of Avro-encoded events the client
// uploads (POST dcl/v1/event?uid=...&platform=...) and keeps them per player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// A batch is a multipart/mixed body; each part is "\r\n--{boundary}\r\n\r\n", the event's schema
	/// fingerprint (8 bytes, big-endian) and the event's Avro bytes, and "\r\n--{boundary}--\r\n"
	/// closes it. The reply counts what was received and queued:
	/// {"NoErrors", "EventsInRequest", "EventsQueued", "Errors"}.
	/// </summary>
	public sealed class AnalyticsService
	{
		public sealed class ReceivedEvent
		{
			public string Uid;
			public long Fingerprint;
			public byte[] Payload;
		}

		private readonly List<ReceivedEvent> _events = new List<ReceivedEvent>();

		public static bool Serves(string path)
		{
			return path == "/dcl/v1/event";
		}

		/// <summary>Every event received so far, oldest first.</summary>
		public IReadOnlyList<ReceivedEvent> Events { get { return _events; } }

		public JsonObject Receive(string uid, string contentType, byte[] body)
		{
			int at = contentType != null ? contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) : -1;
			if (at < 0)
			{
				return Reply(0, 0, "no multipart boundary");
			}
			byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + contentType.Substring(at + "boundary=".Length).Trim());
			var parts = new List<byte[]>();
			int start = IndexOf(body, delimiter, 0);
			while (start >= 0)
			{
				int content = start + delimiter.Length;
				if (content + 2 <= body.Length && body[content] == '-' && body[content + 1] == '-')
				{
					break;
				}
				content += 4; // "\r\n\r\n"
				int next = IndexOf(body, delimiter, content);
				int end = next >= 0 ? next : body.Length;
				if (content <= end)
				{
					parts.Add(body.Skip(content).Take(end - content).ToArray());
				}
				start = next;
			}

			int queued = 0;
			foreach (byte[] part in parts.Where(p => p.Length > 8))
			{
				long fingerprint = 0;
				for (int i = 0; i < 8; i++)
				{
					fingerprint = (fingerprint << 8) | part[i];
				}
				_events.Add(new ReceivedEvent { Uid = uid, Fingerprint = fingerprint, Payload = part.Skip(8).ToArray() });
				queued++;
			}
			return Reply(parts.Count, queued, queued == parts.Count ? null : "event without payload");
		}

		private static JsonObject Reply(int inRequest, int queued, string error)
		{
			return new JsonObject
			{
				["NoErrors"] = error == null,
				["EventsInRequest"] = inRequest,
				["EventsQueued"] = queued,
				["Errors"] = error == null ? new JsonArray() : new JsonArray(error)
			};
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
