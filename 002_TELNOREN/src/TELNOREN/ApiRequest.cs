/*
 * Describes one outgoing call: its URL, body bytes and header map, plus a RetryAttempts count that
 * starts at zero. Setters are private except RetryAttempts, but the Headers dictionary is shared,
 * and SDK still adds a CAS token to it at dispatch time.
 */
using System.Collections.Generic;

namespace TELNOREN
{
    public class ApiRequest
    {
        public ApiRequest(string host, string servicePath, byte[] postData, Dictionary<string, string> headers)
        {
            Host = host;
            // This is plain concatenation with no separator added. Host "H" and path "/auth" give
            // "H/auth", so paths must carry their leading slash. The full-URL constructor below
            // leaves Host null.
            Url = host + servicePath;
            PostData = postData;
            Headers = headers;
        }

        public ApiRequest(string httpUrl, byte[] postData, Dictionary<string, string> headers)
        {
            Url = httpUrl;
            PostData = postData;
            Headers = headers;
        }

        public int RetryAttempts { get; set; }
        public string Host { get; private set; }

        public string Url { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }
        public byte[] PostData { get; private set; }
    }
}
