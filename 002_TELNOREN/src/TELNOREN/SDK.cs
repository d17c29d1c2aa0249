/*
 * Front object for the client: Start builds the shared Identity, endpoint manager, WWW pool,
 * callback dispatcher, one helper per service and the heartbeat monitor, and every helper receives
 * the same instances. Start must run before the API methods, because the helpers and lists are
 * created there; Teardown drains and drops them again. Update is meant to be called every frame.
 * It first delivers queued success and error bundles, then ticks the heartbeat and dispatcher.
 * After that it dequeues at most one queued request while no serial request is outstanding,
 * updates active wrappers, and removes wrappers and exception trackers that are due for removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Json;

namespace TELNOREN
{
    public class SDK : ISDK
    {
        /// <summary>
        /// Keyed by the MD5 hex of a transaction's data; Transaction.SendTransaction counts
        /// repeated UnhandledExceptionController sends here, and this class prunes entries after 10
        /// seconds.
        /// </summary>
        private Dictionary<string, UnhandledExceptionTracker> _failedCalls;

        private string _endPoint;
        private ResponseCallbackDispatcher _dispatcher;
        private EndpointManager _endpointManager;
        private Identity _identity;

        private Account _accountHelper;
        private Auth _authHelper;
        private Leaderboard _leaderboardHelper;
        private Messaging _messagingHelper;
        private Transaction _transactionHelper;
        private Profile _profileHelper;

        /// <summary>
        /// Non-generic queue of RequestResponseWrapper, drained one item per Update while
        /// _isServerRequestCompleted allows it.
        /// </summary>
        private Queue _requestsQueue;
        private HeartBeatMonitor _heartbeatMonitor;
        private bool _heartbeatEnabled;
        /// <summary>
        /// Filled through AddSuccess and AddError and emptied at the start of each Update after
        /// every bundle has been invoked.
        /// </summary>
        private List<OnSuccessBundle> _successes = new List<OnSuccessBundle>();
        private List<OnErrorBundle> _errors = new List<OnErrorBundle>();
        private List<RequestResponseWrapper> _activeWrappers;
        /// <summary>
        /// Removals are deferred to this list so that UnregisterWrapper, called while
        /// _dispatchActiveWrappers walks _activeWrappers by index, does not shift the list being
        /// iterated.
        /// </summary>
        private List<RequestResponseWrapper> _wrappersToDelete;
        /// <summary>
        /// Single slot: a later RegisterWrapperForRetry overwrites an earlier one, and RetryLast
        /// empties it.
        /// </summary>
        private RequestResponseWrapper _requeueWrapper;
        public EventHandler<ApplicationPauseEvent> OnAppBackgrounded;
        public EventHandler<ApplicationPauseEvent> OnAppForegrounded;
        /// <summary>
        /// Gate for serial dispatch: false from dequeue until the wrapper's completion callback
        /// runs, or until RetryLast forces it back to true.
        /// </summary>
        bool _isServerRequestCompleted;
        private GenericPool<WWW> _wwwPool;

        public delegate void Connected(bool isConnected);

        public void AddSuccess(OnSuccessBundle b)
        {
            _successes.Add(b);
        }

        public void AddError(OnErrorBundle b)
        {
            _errors.Add(b);
        }

        public SDK()
        {
            _endpointManager = new EndpointManager();
            _identity = new Identity();
        }

        public Identity Identity
        {
            get { return _identity; }
        }

        public bool IsConnected { get; set; }

        /// <summary>
        /// A cache of tracked exceptions for circuit breaking deeper directly connected exception cascades.
        /// </summary>
        public Dictionary<string, UnhandledExceptionTracker> FailedCalls
        {
            get { return _failedCalls; }
            set { _failedCalls = value; }
        }

        public bool HeartbeatEnabled
        {
            get { return _heartbeatEnabled; }
        }

        public Json.Value HeaderConstants { get; private set; }

        public long RequestTimeoutS { get; set; }
        public HeartBeatMonitor HeartbeatMonitor
        {
            get { return _heartbeatMonitor; }
        }

        /// <summary>
        /// Verify that we have enough data to call Authenticated TELNOREN Platform methods
        /// </summary>
        /// <returns></returns>
        public bool IsLoggedIn()
        {
            // Transaction.SendTransaction returns null without sending when this is false, so both
            // fields must be set before any transaction.
            return (!string.IsNullOrEmpty(_identity.AuthToken) && !string.IsNullOrEmpty(_identity.AccountId));
        }

        public int ProcessQueueThresholdMs { get; set; }
        public MonoBehaviour CoroutineRunner { get; private set; }
        public Callback OnMessage { get; set; }
        public Errback OnError { get; set; }
        public EventHandler<ReachabilityEvent> OnReachabilityChange { get; set; }
        public EventHandler<MultiDeviceAccountConflictEvent> OnMultiDeviceAccountConflict { get; set; }
        public EventHandler<SimultaneousAccountAccessEvent> OnSimultaneousAccountAccess { get; set; }

        public void Start(string gameId, MonoBehaviour coroutineRunner, string envConfigPath,
                          Json.Value headerConstants = null, bool heartbeatEnabled = false)
        {
            // The pool factory creates WWW objects with an empty URL; helpers and the heartbeat
            // reuse them.
            _wwwPool = new GenericPool<WWW>(() => { return new WWW(string.Empty); });

            _heartbeatEnabled = heartbeatEnabled;
            // An empty object is the default, so SendTransaction can merge HeaderConstants into
            // every payload without a null check.
            HeaderConstants = (headerConstants != null) ? headerConstants : Json.Factory.CreateObject();
            // initial state
            IsConnected = true;

            CoroutineRunner = coroutineRunner;
            _identity.GameId = gameId;
            ProcessQueueThresholdMs = Constants.PROCESS_QUEUE_THRESHOLD_MS;
            _dispatcher = new ResponseCallbackDispatcher();
            _heartbeatMonitor = new HeartBeatMonitor();
            _activeWrappers = new List<RequestResponseWrapper>();
            _wrappersToDelete = new List<RequestResponseWrapper>();
            _accountHelper = new Account(this, _identity, _endpointManager, coroutineRunner, _dispatcher, _wwwPool);
            _authHelper = new Auth(this, _identity, _endpointManager, coroutineRunner, _dispatcher, _wwwPool);
            _leaderboardHelper = new Leaderboard(this, _identity, _endpointManager, coroutineRunner, _dispatcher, _wwwPool);
            _messagingHelper = new Messaging(this, _identity, _endpointManager, coroutineRunner, _dispatcher, _wwwPool);
            _transactionHelper = new Transaction(this, _identity, _endpointManager, coroutineRunner, _dispatcher, _wwwPool);
            _profileHelper = new Profile(this, _identity, _endpointManager, coroutineRunner, _dispatcher, _wwwPool);
            // Runs after the helpers exist and uses the same flag that HeartBeatMonitor.Update
            // later reads through HeartbeatEnabled.
            _heartbeatMonitor.Setup(this, _endpointManager, HeartbeatEnabled, _wwwPool);
            _requestsQueue = new Queue();
            _dispatcher.Init(this);
            _endpointManager.PrepareEndpointDictionary(envConfigPath);
            // The gate opens here, so the first queued request goes out on the next Update.
            _isServerRequestCompleted = true;
            // The platform's name, as BaseApp.GetPlatformName gives it ("Android", "iOS", ...).
            _identity.OsType = Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : Application.platform.ToString();
            _identity.DeviceModel = SystemInfo.deviceModel;
            // Falls back to the model when the device name is null or empty.
            _identity.DeviceName = String.IsNullOrEmpty(SystemInfo.deviceName) ? SystemInfo.deviceModel : SystemInfo.deviceName;
            _failedCalls = new Dictionary<string, UnhandledExceptionTracker>();
        }

        public void Teardown()
        {
            // The pool is drained and dropped, and the helpers are nulled, so Start must run again
            // before any API method is used.
            if (_wwwPool != null) { _wwwPool.Drain(); }
            _wwwPool = null;

            _accountHelper = null;
            _authHelper = null;
            _leaderboardHelper = null;
            _messagingHelper = null;
            _transactionHelper = null;
            _profileHelper = null;

            HeartbeatMonitor.TearDown();
            _heartbeatMonitor = null;
            _dispatcher.TearDown();
            _dispatcher = null;
            _activeWrappers.Clear();
            _activeWrappers = null;
            _wrappersToDelete.Clear();
            _wrappersToDelete = null;
        }

        #region "Update() Functions"

        void _updateLoopHeartBeatMonitor()
        {
            if (_heartbeatMonitor != null)
            {
                _heartbeatMonitor.Update();
            }
        }

        void _updateLoopDispatcher()
        {
            if (_dispatcher != null)
            {
                _dispatcher.Update();
            }
        }

        void _dispatchActiveWrappers()
        {
            if (_activeWrappers != null)
            {
                // The count is re-read each pass, so a wrapper registered during this loop is
                // updated in the same frame.
                for (int i = 0; i < _activeWrappers.Count; i++)
                {
                    if (_activeWrappers[i] != null)
                    {
                        _activeWrappers[i].Update();
                    }
                }
            }
        }

        void _pruneUnregisteredWrappers()
        {
            if (_wrappersToDelete != null)
            {
                for (int i = 0; i < _wrappersToDelete.Count; i++)
                {
                    _activeWrappers.Remove(_wrappersToDelete[i]);
                }
                _wrappersToDelete.Clear();
            }
        }

        /// <summary>
        /// This sends at most one wrapper per frame. A null entry is discarded without closing the
        /// gate.
        /// </summary>
        void _dequeRequestResponseWrappers()
        {
            //We check if the server request has to be made in serial or in parallel model with the _isServerRequestCompleted flag.
            if (_requestsQueue != null && _requestsQueue.Count > 0 && _isServerRequestCompleted)
            {
                var wrapper = (RequestResponseWrapper)_requestsQueue.Dequeue();
                if (wrapper != null)
                {
                    _isServerRequestCompleted = false;
                    if (wrapper.ApiRequest.Headers != null)
                    {
                        // The CAS token is added at dispatch rather than at enqueue time, so a
                        // queued request carries the identity's token as it stands when sent.
                        RequestHelper.AddCASTokenToHeaders(wrapper.ApiRequest.Headers, _identity);
                    }
                    // The completion callback reopens the gate, so with several queued wrappers
                    // the next one waits until this request completes.
                    wrapper.MakeRequest(() => { _isServerRequestCompleted = true; });
                }
            }
        }
        #endregion

        public void SetServerEnv(string env)
        {
            _endpointManager.ServerEnv = env;
        }

        public void AddRequestsToQueue(RequestResponseWrapper wrapper)
        {
            // Wrappers passed before Start are dropped, since the queue does not exist yet.
            if (_requestsQueue != null)
                _requestsQueue.Enqueue(wrapper);
        }

        /// <summary>
        /// Reused each frame to hold a copy of the keys, because removing from a Dictionary while
        /// enumerating its Keys throws InvalidOperationException.
        /// </summary>
        private List<string> tempKeys = new List<string>();
        private void _pruneExpiredUnhandledTrackers()
        {
            if (_failedCalls != null)
            {
                tempKeys.Clear();
                if (_failedCalls.Count > 0)
                {
                    tempKeys.AddRange(_failedCalls.Keys);
                    for (int i = 0; i < tempKeys.Count; i++)
                    {
                        UnhandledExceptionTracker tracker = _failedCalls[tempKeys[i]];
                        // Unix seconds, matching how Transaction stamps a tracker when it first
                        // creates it.
                        TimeSpan span = (DateTime.UtcNow - new DateTime(1970, 1, 1));
                        int seconds = (int)span.TotalSeconds;
                        // Strictly more than 10 seconds: a tracker stamped at 100 is kept at 110
                        // and removed at 111. Null trackers are kept.
                        if (tracker != null && (seconds - tracker.Seconds) > 10L)
                        {
                            LoggingManager.Log("Clearing Unhandled Exception Trackers");
                            _failedCalls.Remove(tempKeys[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To facilitate that the test code is called on the main thread
        /// all callbacks are done within the SDK Update() function call
        /// </summary>
        public void Update()
        {
            // check for responses
            for (int i = 0; i < _successes.Count; i++)
            {
                OnSuccessBundle b = _successes[i];
                // Each callback is isolated, so one throwing does not stop the others or the rest
                // of Update.
                try
                {
                    b.cb(b.httpStatus, b.error, b.response);
                }
                catch(Exception e)
                {
                    LoggingManager.LogError("Error executing success callback: " + e.Message + "\n" + e.StackTrace);
                }
            }
            for (int i = 0; i < _errors.Count; i++)
            {
                OnErrorBundle e = _errors[i];
                try
                {
                    e.cb(e.httpStatus, e.error);
                }
                catch (Exception ex)
                {
                    LoggingManager.LogError("Error executing fail callback: " + ex.Message + "\n" + ex.StackTrace);
                }
            }

            // Clearing after both loops means a bundle added by a callback during the loop is
            // invoked in this same pass and then removed.
            if (_successes.Count > 0)
                _successes.Clear();
            if (_errors.Count > 0)
                _errors.Clear();

            _updateLoopHeartBeatMonitor();
            _updateLoopDispatcher();
            // Dequeue runs before the active-wrapper update, and pruning runs after it, so
            // removals requested during that update take effect in the same frame.
            _dequeRequestResponseWrappers();
            _dispatchActiveWrappers();
            _pruneUnregisteredWrappers();
            _pruneExpiredUnhandledTrackers();
        }

        public void RegisterWrapper(RequestResponseWrapper wrapper)
        {
            _activeWrappers.Add(wrapper);
        }

        public void UnregisterWrapper(RequestResponseWrapper wrapper)
        {
            _wrappersToDelete.Add(wrapper);
        }

        /// <summary>
        /// Only the wrapper given last is kept for RetryLast.
        /// </summary>
        public void RegisterWrapperForRetry(RequestResponseWrapper wrapper)
        {
            _requeueWrapper = wrapper;
        }

        public void RetryLast()
        {
            _isServerRequestCompleted = true; //In case of in-order calls, we need to reset this flag incase we terminate/never get the response.
            IsConnected = true;
            if (_requeueWrapper != null)
            {
                // Re-enqueued once; the slot is cleared so a second RetryLast does nothing until
                // another wrapper is registered.
                AddRequestsToQueue(_requeueWrapper);
                _requeueWrapper = null;
            }
        }

        public void Auth(Callback successCB, Errback failCB, bool enqueue = false)
        {
            // Empty type and social platform id request a token for the device UUID alone.
            _authHelper.GetToken(this, string.Empty, _identity.UUID, string.Empty, successCB, failCB);
        }

        public void MultiDeviceAuth(string type, string socialPlatformID, Callback cb, Errback errBack = null)
        {
            string uuid = string.Empty;
            uuid = _identity.UUID;

            // The success path drops the error string and passes null, so callers see the same
            // shape as from the conflict path below.
            _authHelper.GetToken(this, type, uuid, socialPlatformID, (Http statusCode, string err, Json.Value resp) => {
                cb(statusCode, null, resp);
            }, (Http statusCode, string err) => {
                if (statusCode == Http.PRECONDITION_FAILED)
                {
                    // On PRECONDITION_FAILED the error text is parsed as JSON and must contain
                    // error.data.account_B_id and account_B_token.
                    Json.Value parsedErr = Json.Parser.Parse(err);
                    _identity.AccountId = parsedErr["error"]["data"]["account_B_id"].AsString;
                    // Both fields IsLoggedIn checks are set before SendTransaction, so the
                    // GetConflictInfo transaction is not refused as logged out.
                    _identity.AuthToken = parsedErr["error"]["data"]["account_B_token"].AsString;

                    // The parsed error object itself becomes the transaction payload.
                    SendTransaction("AuthController", "GetConflictInfo", parsedErr, (Http code, string error, Json.Value response) => {
                        if (error != null)
                        {
                            if (errBack != null) errBack(code, error);
                        }
                        else
                        {
                            EventHandler<MultiDeviceAccountConflictEvent> e = OnMultiDeviceAccountConflict;
                            if (e != null)
                            {
                                // Listeners receive only response["result"], while cb receives the
                                // full response.
                                e(this, new MultiDeviceAccountConflictEvent(response["result"]));
                            }
                            cb(code, null, response); //hack to convert from "err" to "success"
                        }
                    }, (Http errCode, string errString) => { if (errBack != null) errBack(errCode, errString); });
                }
                else
                {
                    if (errBack != null) errBack(statusCode, err);
                }
            });
        }

        public void GetPlatformBuildVersion(Callback cb, Errback errBack = null, bool enqueue = true)
        {
            _authHelper.GetPlatformBuildVersion(cb, errBack);
        }
        public void GetUsername(Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                // The helper is called with null callbacks only to obtain the request id; the real
                // callbacks are attached to the dispatcher under that id. The other enqueue
                // branches below follow the same pattern.
                string id = _accountHelper.GetUsername(null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _accountHelper.GetUsername(cb, errBack);
            }
        }
        public void RegisterDeviceForNotification(string ostype, string deviceName, string deviceToken, Callback cb, Errback errBack = null)
        {
            // Validation happens before any request: a missing token or OS type reports
            // BAD_REQUEST through errBack, if given, and returns.
            if (String.IsNullOrEmpty(deviceToken))
            {
                if (errBack != null) errBack(Http.BAD_REQUEST, "Validation error from SDK : DeviceToken is null or empty");
                return;
            }
            if (String.IsNullOrEmpty(ostype))
            {
                if (errBack != null) errBack(Http.BAD_REQUEST, "Validation error from SDK : Device Type is null or empty");
                return;
            }

            // The token is stored on Identity before the helper call, so the helper reads it from
            // there.
            _identity.DeviceToken = deviceToken;
            _accountHelper.RegisterDeviceForNotification(cb, errBack);
        }
        public void UpdateUsername(string newName, Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                string id = _accountHelper.UpdateUsername(newName, null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _accountHelper.UpdateUsername(newName, cb, errBack);
            }
        }
        public void GetProfile(Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                string id = _profileHelper.GetProfile(null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _profileHelper.GetProfile(cb, errBack);
            }
        }

        public void UpdateProfile(Json.Value data, Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                string id = _profileHelper.UpdateProfile(data, null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _profileHelper.UpdateProfile(data, cb, errBack);
            }
        }
        public void GetLeaderboard(Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                string id = _leaderboardHelper.GetLeaderboard(null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _leaderboardHelper.GetLeaderboard(cb, errBack);
            }
        }
        public int GetActiveConnections()
        {
            return _dispatcher.GetActiveConnections();
        }
        public void GetMessages(Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                string id = _messagingHelper.GetMessages(null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _messagingHelper.GetMessages(cb, errBack);
            }
        }

        public void SendMessage(Json.Value data, Callback cb, Errback errBack = null, bool enqueue = true)
        {
            if (enqueue)
            {
                string id = _messagingHelper.SendMessage(data, null, null); //dummy calls to get to id
                _dispatcher.AddCallbacks(id, cb, errBack);
            }
            else
            {
                _messagingHelper.SendMessage(data, cb, errBack);
            }
        }

        public void GetTransactionBuildVersion(Callback cb, Errback errBack = null)
        {
            Json.Value obj = Json.Factory.CreateObject();
            SendTransaction("UserController", "GetTransactionBuildVersion", obj, (Http statusCode, string error, Json.Value response) => {
                if (error != null)
                {
                    // An error in the success callback is passed through with a null response.
                    cb(statusCode, error, null);
                }
                else
                {
                    cb(statusCode, null, response);
                }
            }, errBack);
        }

        public bool SendTransaction(string controller, string action, Json.Value data, Callback cb, Errback errBack = null)
        {

            // The clone keeps the caller's object unchanged, since Transaction.SendTransaction
            // writes controller and action keys into the data it receives.
            Json.Value completeData = Json.Factory.Clone(data);
            Json.Merger.Merge(ref completeData, HeaderConstants);
            LoggingManager.Log("[SEND] " + controller + ":" + action + " = " + Json.Writer.Write(completeData, true));
            string transactionId = _transactionHelper.SendTransaction(controller, action, completeData, cb, errBack);
            // This returns false only when no id comes back, such as when not logged in. An
            // UnhandledExceptionController send that is suppressed on its third repeat returns an
            // empty string, which still counts as true.
            return transactionId != null;
        }

        public void OnApplicationPauseEvent(bool isForegroundOrBackground)
        {
            // true raises OnAppBackgrounded with this as sender; false raises OnAppForegrounded
            // with a null sender.
            if (isForegroundOrBackground)
            {
                if (OnAppBackgrounded != null)
                {
                    OnAppBackgrounded(this, new ApplicationPauseEvent(isForegroundOrBackground));
                }
            }
            if (!isForegroundOrBackground)
            {
                ApplicationPauseEvent e = new ApplicationPauseEvent(isForegroundOrBackground);
                if (e != null && OnAppForegrounded != null)
                {
                    OnAppForegrounded(null, e);
                }
            }
        }
    }

    /// <summary>
    /// One entry per repeated UnhandledExceptionController payload: Seconds is the Unix time of the
    /// first send, and Count is the number of attempts. Once Count exceeds 2, further sends are
    /// skipped until pruning removes the entry.
    /// </summary>
    public class UnhandledExceptionTracker
    {
        public long Seconds;
        public int Count;
    }
}
