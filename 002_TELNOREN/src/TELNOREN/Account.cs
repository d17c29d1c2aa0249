/*
 * Account-service requests built on HelperDecorator. The username calls go through the shared
 * SendRequest path and return its transaction id. Device registration instead builds its own JSON
 * body and auth headers from the shared Identity and passes the request straight to MakeRequest,
 * so it returns nothing the caller could match a response against. Registration relies on Identity
 * already holding AccountId and AuthToken, which Auth.GetToken stores on success.
 */
using LitJson;
using UnityEngine;
using Json;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace TELNOREN
{
    public class Account : HelperDecorator
    {
        public Account (ISDK sdk, Identity identity, EndpointManager endpointManager, MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool) : base (sdk, identity, endpointManager, coroutineRunner, dispatcher, wwwPool) { }

        protected override string ServiceName () {
            return "account";
        }

        public string GetUsername (Callback onSuccessCallBack, Errback onErrorCallBack) {
            return SendRequest (onSuccessCallBack, onErrorCallBack, "/account", null, null);
        }

        /// <summary>
        /// Uses the same "/account" path as GetUsername; the two requests differ only in the single
        /// username form field.
        /// </summary>
        public string UpdateUsername (string newName, Callback onSuccessCallBack, Errback onErrorCallBack) {
            var fields = new Dictionary<string, string> ();
            fields.Add ("username", newName);
            return SendRequest (onSuccessCallBack, onErrorCallBack, "/account", fields, null);
        }

        public void RegisterDeviceForNotification (Callback onSuccessCallBack, Errback onErrorCallBack) {
            var json = new Json.Builder ();
            json["os_type"] = _identity.OsType;
            json["device_token"] = _identity.DeviceToken;
            json["device_name"] = _identity.DeviceName;
            json["UUID"] = _identity.UUID;
            // Serialised with the same Json.Writer arguments as GetPlatformBuildVersion, then
            // UTF-8 encoded because ApiRequest takes the body as bytes.
            var body = UTF8Encoding.UTF8.GetBytes (Json.Writer.Write (json, false, "    ", 1024));
            var headers = new Dictionary<string, string> ();
            headers ["auth-user-key"] = _identity.AccountId;
            headers ["auth-token"] = _identity.AuthToken;
            headers ["x-telnoren-game-id"] = _identity.GameId;
            // A fresh tick-based transaction id goes into this header but, unlike with
            // SendRequest, it is not handed back to the caller.
            headers ["x-telnoren-transaction-id"] = MakeTransactionID ();
            var host = _endpointManager.GetServiceHost (ServiceName ());
            var httpReq = new ApiRequest (host.ToString (), "/registerDevice", body, headers);
            MakeRequest (httpReq, onSuccessCallBack, onErrorCallBack, _wwwPool);
        }
    }
}
