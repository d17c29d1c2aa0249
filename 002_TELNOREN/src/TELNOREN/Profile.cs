/*
 * Profile-service helper: fetching and updating both target "/profiles" through SendRequest and
 * return the transaction id the caller can use to match the response.
 */
using LitJson;
using UnityEngine;
using Json;
using System.Security.Cryptography;

namespace TELNOREN
{
    public class Profile : HelperDecorator
    {
        public Profile (ISDK sdk, Identity identity, EndpointManager endpointManager, MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool) : base (sdk, identity, endpointManager, coroutineRunner, dispatcher, wwwPool) { }

        protected override string ServiceName () {
            return "profile";
        }

        public string GetProfile (Callback onSuccessCallBack, Errback onErrorCallBack) {
            return SendRequest(onSuccessCallBack, onErrorCallBack, "/profiles", null, null);
        }

        public string UpdateProfile(Value data, Callback onSuccessCallBack, Errback onErrorCallBack) {
            // Updates go out as form fields flattened from the top level of data by JsonToFields,
            // not as a JSON body.
            return SendRequest(onSuccessCallBack, onErrorCallBack, "/profiles", JsonToFields(data));
        }
    }
}
