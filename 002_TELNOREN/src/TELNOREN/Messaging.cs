/*
 * Messaging-service helper: reading and sending both use the "/messaging" path through
 * HelperDecorator.SendRequest and return its transaction id.
 */
using LitJson;
using UnityEngine;
using Json;
using System.Security.Cryptography;

namespace TELNOREN
{
    public class Messaging : HelperDecorator
    {
        public Messaging(ISDK sdk, Identity identity, EndpointManager endpointManager, MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool) : base(sdk, identity, endpointManager, coroutineRunner, dispatcher, wwwPool) { }

        protected override string ServiceName () {
            return "messaging";
        }

        public string GetMessages (Callback onSuccessCallBack, Errback onErrorCallBack) {
            return SendRequest(onSuccessCallBack, onErrorCallBack, "/messaging", null, null);
        }
        
        public string SendMessage(Value data, Callback onSuccessCallBack, Errback onErrorCallBack) {
            // Only the top-level members of data become form fields, each converted with AsString
            // by JsonToFields; nothing is sent as a JSON body.
            return SendRequest(onSuccessCallBack, onErrorCallBack, "/messaging", JsonToFields(data));
        }
    }
}
