/*
 * Auth-service requests. GetToken posts a form with the device UUID and login type. It wraps the
 * caller's success callback so the returned account id and token are written into the shared
 * Identity before the caller's code runs, then queues the request through MakeRequest.
 * GetPlatformBuildVersion posts an empty JSON object to the build-version path.
 */
using LitJson;
using UnityEngine;
using Json;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace TELNOREN
{
    public class Auth : HelperDecorator
    {

        public Auth (ISDK sdk, Identity identity, EndpointManager endpointManager, MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool) : base (sdk, identity, endpointManager, coroutineRunner, dispatcher, wwwPool) { }

        protected override string ServiceName () {
            return "auth";
        }

        public void GetToken (SDK sdk, string type, string UUID, string socialID, Callback onSuccessCallBack, Errback onErrorCallBack) {

            var headers = new Dictionary<string, string>();
            headers.Add("x-telnoren-game-id", _identity.GameId);

            // default to anonymous when no login type is specified
            if (string.IsNullOrEmpty(type)) {
                type = "anonymous";
            }
            
            WWWForm form = new WWWForm();
            form.AddField("UUID", UUID);
            form.AddField("type", type);
            // The social id is sent only for the googlePlay type; every other type, including the
            // anonymous default, omits it.
            if (type == "googlePlay") {
                form.AddField("socialId", socialID);
            }

            // If error is non-null this returns before touching Identity and without calling
            // onSuccessCallBack. Each field is copied only when present, so a response without
            // token keeps the previous AuthToken.
            Callback successCallBack = (TELNOREN.Http statusCode, string error, Value response) => {
                if (error != null) {
                    return;
                }

                Value accountId = response["account_id"];
                Value token = response["token"];

                if (!accountId.IsNull) {
                    _identity.AccountId = accountId.AsString;
                }
                if (!token.IsNull) {
                    _identity.AuthToken = token.AsString;
                }

                onSuccessCallBack(statusCode, error, response);
            };

            // The path is the service name itself, so a host of "h:8080" produces a request to
            // "h:8080/" plus "auth".
            var host = _endpointManager.GetServiceHost(ServiceName()) + "/";
            var httpReq = new ApiRequest(host.ToString(), ServiceName(), form.data, headers);
            MakeRequest(httpReq, successCallBack, onErrorCallBack, _wwwPool);
        }

        public void GetPlatformBuildVersion (Callback onSuccessCallBack, Errback onErrorCallBack) {
            var builder = Factory.CreateObject(null);
            var body = UTF8Encoding.UTF8.GetBytes(Json.Writer.Write(builder, false, "    ", 1024));
            var headers = new Dictionary<string, string> ();
            headers.Add ("Content-Type", "application/json");
            var host = _endpointManager.GetServiceHost (ServiceName ());
            var httpReq = new ApiRequest (host, "/getBuildVersion", body, headers);
            MakeRequest (httpReq, onSuccessCallBack, onErrorCallBack, _wwwPool);
        }
    }
}
