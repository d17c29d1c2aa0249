/*
 * Leaderboard-service helper. Its single request sends an empty form to the service root path "/"
 * through HelperDecorator.SendRequest and returns the transaction id for matching the response.
 */
using LitJson;
using UnityEngine;
using Json;
using System.Security.Cryptography;

namespace TELNOREN
{
    public class Leaderboard : HelperDecorator
    {

        public Leaderboard (ISDK sdk, Identity identity, EndpointManager endpointManager, MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool) : base (sdk, identity, endpointManager, coroutineRunner, dispatcher, wwwPool) { }

        protected override string ServiceName () {
            return "leaderboard";
        }

        public string GetLeaderboard (Callback onSuccessCallBack, Errback onErrorCallBack) {
            return SendRequest(onSuccessCallBack, onErrorCallBack, "/", null, null);
        }
    }
}
