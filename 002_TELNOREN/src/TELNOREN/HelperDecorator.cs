/*
 * Abstract base shared by the service helpers. It holds the injected SDK, Identity, endpoint
 * manager, coroutine runner, dispatcher and WWW pool, and turns a service path plus payload into a
 * queued request. Subclasses supply ServiceName, which selects their host from EndpointManager.
 * SendRequest builds the ApiRequest through RequestHelper and hands it to MakeRequest. MakeRequest
 * wraps it in a RequestResponseWrapper and adds it to the SDK queue. SendRequest then returns the
 * transaction id so callers can match responses.
 */
using LitJson;
using UnityEngine;
using Json;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace TELNOREN
{
        public abstract class HelperDecorator {
                public static readonly int TransactionIDLength = 24;
		protected UnityEngine.MonoBehaviour _coroutineRunner;
		protected ResponseCallbackDispatcher _dispatcher;
		protected EndpointManager _endpointManager;
		protected Identity _identity;
		protected ISDK _sdk;
		protected GenericPool<UnityEngine.WWW> _wwwPool;

		/// <summary>
		/// Leaves every field null; the helpers here all use the six-argument constructor instead.
		/// </summary>
		public HelperDecorator() {}

		public HelperDecorator(ISDK sdk, Identity identity, EndpointManager endpointManager, MonoBehaviour coroutineRunner, ResponseCallbackDispatcher dispatcher, GenericPool<WWW> wwwPool)
		{
			_identity = identity;
			_coroutineRunner = coroutineRunner;
			_dispatcher = dispatcher;
			_endpointManager = endpointManager;
			_sdk = sdk;
			_wwwPool = wwwPool;
		}
                protected abstract string ServiceName();

                /// <summary>
                /// Local-time tick count in uppercase hex, so a count of 255 would read "FF"; ids
                /// follow the clock rather than a counter.
                /// </summary>
                public string MakeTransactionID() {
                        string timestamp = DateTime.Now.Ticks.ToString("X");
                        return timestamp;
                }

                public string SendRequest(Callback onSuccessCallBack, Errback onErrorCallBack, string servicePath, Dictionary<string,string> formFields = null,
                                          Dictionary<string, string> extraHeaders = null)
                {

                        // RequestHelper.PrepareRequest always receives a dictionary: an empty one
                        // when the caller passes null, as GetUsername, GetMessages and
                        // GetLeaderboard do.
                        if (formFields == null) {
                                formFields = new Dictionary<string, string>();
                        }

                        var transactionId = MakeTransactionID ();
                        ApiRequest httpReq = RequestHelper.PrepareRequest(_endpointManager.GetServiceHost(ServiceName()), _identity, servicePath, formFields, transactionId, extraHeaders);

                        MakeRequest(httpReq, onSuccessCallBack, onErrorCallBack, _wwwPool);

                        return transactionId;
                }

                /// <summary>
                /// Overload for a JSON payload: the Json.Value goes to RequestHelper.PrepareRequest
                /// as is, with no extra headers.
                /// </summary>
                public string SendRequest(Callback onSuccessCallBack, Errback onErrorCallBack, string servicePath, Json.Value data)
                {
                        var transactionId = MakeTransactionID();
                        ApiRequest httpReq = RequestHelper.PrepareRequest(_endpointManager.GetServiceHost(ServiceName()), _identity, servicePath, data, transactionId);

                        MakeRequest(httpReq, onSuccessCallBack, onErrorCallBack, _wwwPool);
                        return transactionId;
                }

                /// <summary>
                /// Both wrappers call the caller's callback if one was given and then stop the
                /// wrapper's coroutine, so the coroutine ends even when the caller passed null. The
                /// wrapper is returned for callers that need it; SendRequest discards it and
                /// returns its transaction id instead.
                /// </summary>
                protected RequestResponseWrapper MakeRequest(ApiRequest httpReq, Callback onSuccessCallBack, Errback onErrorCallBack, GenericPool<WWW> wwwPool) {
                        RequestResponseWrapper wrapper = new RequestResponseWrapper (_sdk, _dispatcher, wwwPool);
                        Callback successCallBack = (Http statusCode, string error, Json.Value response) => {
                                if (onSuccessCallBack != null) {
                                        onSuccessCallBack (statusCode, error, response);
                                }
                                wrapper.StopCoroutine ();
                        };

                        Errback errorCallBack = (Http statusCode, string error) => {
                                if (onErrorCallBack != null) {
                                        onErrorCallBack (statusCode, error);
                                }
                                wrapper.StopCoroutine ();
                        };
                        wrapper.ApiRequest = httpReq;
                        wrapper.CoroutineRunner = _coroutineRunner;
                        wrapper.SuccessCallBack = successCallBack;
                        wrapper.ErrorCallBack = errorCallBack;
                        // Queued on the SDK, whose Update sends it in turn.
                        _sdk.AddRequestsToQueue(wrapper);
                        return wrapper;
                }

                /// <summary>
                /// Flattens only the top level of a JSON object into form fields, converting each
                /// member with AsString. The indexer assigns rather than adds, so a repeated key
                /// keeps its last value without throwing.
                /// </summary>
                protected Dictionary<string, string> JsonToFields(Json.Value data) {
                        var formFields = new Dictionary<string, string>();
                        data.ForeachObject( (key, value) => {
                                        formFields[key] = value.AsString;
                                });
                        return formFields;
                }
        }
}
