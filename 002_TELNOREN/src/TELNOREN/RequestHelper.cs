/*
 * Builds ApiRequest objects for the service helpers and turns a finished WWW into an Http status.
 * Every PrepareRequest overload logs the target and serializes a body: an empty form, form fields,
 * or JSON as UTF-8. Each then starts from the same default headers, taken from the Identity and
 * the transaction id. The CAS token is not among them; SDK adds it with AddCASTokenToHeaders when
 * a queued request is dispatched. GetStatusCode is what HeartBeatMonitor uses to classify a probe.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Json;

namespace TELNOREN
{
    public static class RequestHelper
    {

        /// <summary>
        /// A fresh dictionary is built per call, so callers can add headers without touching
        /// another request's map. Values are copied from Identity as they stand at this moment, and
        /// null values are stored as they are.
        /// </summary>
        private static Dictionary<string, string> GetDefaultRequestHeaders(Identity identity, string transactionId)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary[Constants.AUTH_USER_KEY] = identity.AccountId;
            dictionary[Constants.AUTH_TOKEN] = identity.AuthToken;
            dictionary[Constants.X_TELNOREN_GAME_ID] = identity.GameId;
            dictionary[Constants.X_TELNOREN_TRANSACTION_ID] = transactionId;
            dictionary[Constants.DEVICE_ID] = identity.InitialUUID;
            return dictionary;
        }

        public static void AddCASTokenToHeaders(Dictionary<string, string> headers, Identity identity)
        {
            AddCASTokenToHeaders(headers, identity.CasToken);
        }

        public static void AddCASTokenToHeaders(Dictionary<string, string> headers, string casToken)
        {
            // A null or empty token leaves the dictionary unchanged, so a CAS header set earlier
            // stays in place.
            if (!String.IsNullOrEmpty(casToken))
            {
                headers[Constants.X_TELNOREN_CAS_TOKEN] = casToken;
            }
        }

        public static ApiRequest PrepareRequest(string host, Identity identity, string servicePath, string transactionId)
        {
            LoggingManager.Log("Attempting to call " + host + servicePath);

            WWWForm postData = new WWWForm();
            byte[] serializedData = postData.data;

            Dictionary<string, string> headers = GetDefaultRequestHeaders(identity, transactionId);

            return new ApiRequest(host, servicePath, serializedData, headers);
        }

        public static ApiRequest PrepareRequest(string host, Identity identity, string servicePath, Dictionary<string, string> formFields, string transactionId, Dictionary<string, string> extraHeaders = null)
        {
            LoggingManager.Log("Attempting to call " + host + servicePath);

            //serialize form fields for post
            WWWForm postData = new WWWForm();
            // formFields must not be null, since its Keys are enumerated directly.
            foreach (string key in formFields.Keys)
            {
                // Send null values as empty strings
                string value = String.IsNullOrEmpty(formFields[key]) ? string.Empty : formFields[key];

                postData.AddField(key, value);
            }
            byte[] serializedData = postData.data;

            Dictionary<string, string> headers = GetDefaultRequestHeaders(identity, transactionId);

            // Insert the extra headers
            if (extraHeaders != null)
            {
                foreach (KeyValuePair<string, string> header in extraHeaders)
                {
                    // Indexer assignment lets an extra header replace a default one, for example a
                    // different auth-token value.
                    headers[header.Key] = header.Value;
                }
            }
            return new ApiRequest(host, servicePath, serializedData, headers);
        }

        public static ApiRequest PrepareRequest(string host, Identity identity, string servicePath, Json.Value data, string transactionId)
        {
            LoggingManager.Log("Attempting to call " + host + servicePath);

            //serialize json for post
            byte[] serializedData = System.Text.Encoding.UTF8.GetBytes(Json.Writer.Write(data, false));

            //http headers
            Dictionary<string, string> headers = GetDefaultRequestHeaders(identity, transactionId);
            // This uses Add rather than the indexer, which works because the defaults never
            // include Content-Type; Add would throw if the key were already present.
            headers.Add("Content-Type", "application/json");

            return new ApiRequest(host, servicePath, serializedData, headers);
        }

        /// <summary>
        /// Returns the http status code derived from the HTTPResponse headers. HTTP/1.1 200 OK. Making a crude pattern
        /// match here for the status codes we use. 200OK , 400 watch out for 400XX and 401, 408 <see cref="TELNOREN.Http"/>  500 <see cref="TELNOREN.Http"/>.Replace with a regular expression check at some point.
        /// </summary>
        /// <returns>The http status.</returns>
        /// <param name="headers">Http response headers.</param>
        private static Http GetHttpStatusFromResponseHeaders(Dictionary<string, string> headers)
        {
            if (headers == null)
            {
                return Http.OK;
            }

            if (headers.ContainsKey("LOCATION")) // The location key is present when we receive the httpCode 464XX
            {
                return Http.MOVED_PERMANENTLY;
            }

            if (headers.ContainsKey("RESPCODE"))
            {
                // A non-numeric RESPCODE makes Int32.Parse throw. The Int16 cast keeps the low 16
                // bits: "408" stays 408, but 40001 becomes -25535 before the enum cast.
                int responseCode = Int32.Parse(headers["RESPCODE"]);

                return (Http)(Int16)responseCode;
            }

            return Http.OK;
        }

        public static Http GetStatusCode(WWW httpReq)
        {
            // An unfinished request is reported as SERVICE_UNAVAILABLE rather than waited for.
            if (!httpReq.isDone)
            {
                return Http.SERVICE_UNAVAILABLE;
            }

            if (httpReq.error == null)
            {
                return GetHttpStatusFromResponseHeaders(httpReq.responseHeaders);
            }
            // This is an exact match on the error text; any other error message falls through to
            // the logged BAD_REQUEST branch.
            if (httpReq.error == "couldn't connect to host")
            {
                return Http.NOT_FOUND;
            }
            if (httpReq.error != null)
            {
                LoggingManager.Log("Server Error " + httpReq.error);
                return Http.BAD_REQUEST;
            }

            return Http.REQUEST_TIMEOUT;
        }
    }
}
