using System;
using Json;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

namespace TELNOREN
{
    /// <summary>
    /// Transaction Service Helper Class. Sends Transaction Requests to Transaction Service    
    /// </summary>
    public class Transaction : HelperDecorator
    {
        public Transaction(ISDK sdk, Identity identity, EndpointManager endpointManager,
                        MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool)
        : base(sdk, identity, endpointManager, coroutineRunner, dispatcher, wwwPool)
        {

        }

        ///Gets the Service Name for the class.
        ///
        protected override string ServiceName()
        {
            return "transaction";
        }

        /// <summary>
        /// Hex MD5 of the compact JSON, used only as a dedup key. For example, 16 hash bytes give
        /// 32 lowercase hex characters.
        /// </summary>
        private string _computeHash(Json.Value data)
        {
            // step 1, calculate MD5 hash from input
            byte[] dataString = Encoding.UTF8.GetBytes(Json.Writer.Write(data, false));
            byte[] hash;
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                hash = md5.ComputeHash(dataString);
            }

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates a transaction requests and posts it to the transaction service.
        /// </summary>
        /// <param name="controller">Controller.</param>
        /// <param name="action">Action.</param>
        /// <param name="data">Data.</param>
        /// <param name="onSuccessCallBack">On success call back.</param>
        /// <param name="onErrorCallBack">On error call back.</param>
        public string SendTransaction(string controller, string action, Json.Value data, Callback onSuccessCallBack, Errback onErrorCallBack = null)
        {
            // A null return tells the caller the request was never sent because there is no auth
            // token or account id.
            if (!_sdk.IsLoggedIn())
            {
                return null;
            }

            // Controller and action are written into data before hashing, so identical payloads
            // sent to different actions get different keys.
            data["controller"] = Json.Factory.CreateString(controller);
            data["action"] = Json.Factory.CreateString(action);

            //UnhandledExceptionController Circuit Breaker
            if(controller.Equals(Constants.UnhandledExceptionController))
            {
                TimeSpan span = (DateTime.UtcNow - new DateTime(1970, 1, 1));
                int seconds = (int) span.TotalSeconds;//Get Seconds from 1970

                string key = _computeHash(data);
                UnhandledExceptionTracker tracker = null;
                if(_sdk.FailedCalls.TryGetValue(key, out tracker))
                {
                    tracker.Count++;

                    if(tracker.Count > 2)
                    {
                        return string.Empty;
                    }

                    _sdk.FailedCalls[key] = tracker;
                }
                else
                {
                    tracker = new UnhandledExceptionTracker();
                    tracker.Count += 1;
                    tracker.Seconds = seconds;

                    _sdk.FailedCalls.Add(key, tracker);
                }
            }

            string id = SendRequest(onSuccessCallBack, onErrorCallBack, Constants.TRANSACTION_SERVICE_PATH, data);
            return id;
        }

    }
}
