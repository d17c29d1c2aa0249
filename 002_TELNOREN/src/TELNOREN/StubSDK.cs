/*
 * No-op ISDK for running game code without a server. Start only records settings and the game id
 * and marks the SDK connected. Auth just sets the logged-in flag, and every request method ignores
 * its arguments and never invokes the callbacks passed to it. Instead, responses are simulated:
 * callers queue success or error bundles with AddSuccess and AddError, and each Update call
 * delivers them. AddRequestsToQueue discards wrappers, so requests built by the helpers never run
 * against this stub.
 */
#define VERBOSE_LOGGING
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Json;
using UnityEngine;

namespace TELNOREN
{
    public class StubSDK : ISDK
    {
        public delegate void Connected (bool isConnected);

        public Identity Identity {
            get { return _identity; }
        }

        public bool IsConnected { get; set; }

        public long RequestTimeoutS { get; set; }

        public bool HeartbeatEnabled { get; set; }

        public HeartBeatMonitor HeartbeatMonitor {
            get { return _heartbeatMonitor; }
        }

        public Dictionary<string, UnhandledExceptionTracker> FailedCalls { get; set; }

        public int ProcessQueueThresholdMs { get; set; }

        public void RegisterWrapper (RequestResponseWrapper wrapper) {}

        public void UnregisterWrapper (RequestResponseWrapper wrapper) {}

        public void AddRequestsToQueue (RequestResponseWrapper wrapper) {}

        /// <summary>
        /// Returns null rather than an empty map, so indexing it throws a NullReferenceException.
        /// </summary>
        public Dictionary<string, bool> ServicesAvailable {
            get {
                return null;
            }
        }

        public Callback OnMessage { get; set; }

        public Errback OnError { get; set; }

        public EventHandler<ReachabilityEvent> OnReachabilityChange { get; set; }
        public EventHandler<MultiDeviceAccountConflictEvent> OnMultiDeviceAccountConflict { get; set; }
        public EventHandler<SimultaneousAccountAccessEvent> OnSimultaneousAccountAccess { get; set; }

        /// <summary>
        /// Created with the instance, so Identity is never null; Start sets only GameId on it, and
        /// the other fields stay null.
        /// </summary>
        private Identity _identity = new Identity();
        private HeartBeatMonitor _heartbeatMonitor = new HeartBeatMonitor();

        private bool _isLoggedIn;
        /// <summary>
        /// Pending simulated responses, kept in insertion order until Update delivers them.
        /// </summary>
        private List<OnSuccessBundle> _successes = new List<OnSuccessBundle>();
        private List<OnErrorBundle> _errors = new List<OnErrorBundle>();

        public EventHandler<ApplicationPauseEvent> OnAppBackgrounded;
        public EventHandler<ApplicationPauseEvent> OnAppForegrounded;

        private Stopwatch _heartbeatStopwatch;

        public StubSDK ()
        {}

        public void AddSuccess (OnSuccessBundle b) {
            _successes.Add (b);
        }

        public void AddError (OnErrorBundle b) {
            _errors.Add (b);
        }

        public void SetServerEnv (string env) {}

        /// <summary>
        /// envConfigPath, headerConstants and coroutineRunner are ignored; the timeout is set to 30
        /// and the queue threshold to 0 whatever the caller wants.
        /// </summary>
        public void Start (string gameId, MonoBehaviour coroutineRunner, string envConfigPath, Value headerConstants, bool heartbeatEnabled) {
            HeartbeatEnabled = heartbeatEnabled;
            IsConnected = true;
            RequestTimeoutS = 30;
            _identity.GameId = gameId;
            ProcessQueueThresholdMs = 0;
        }

        public void Teardown () {}

        public void Update () {
            // Bundles added by a callback while these loops run stay queued for the next Update.
            int successCount = _successes.Count;
            int errorCount = _errors.Count;
            // A callback that throws stops Update before the RemoveRange calls, so every bundle of
            // this pass, including ones already run, is delivered again on the next Update.
            for (int i = 0; i < successCount; i++) {
                var item = _successes[i];
                item.cb (item.httpStatus, item.error, item.response);
            }
            // Errors are delivered after every success of the same pass, whatever order AddSuccess
            // and AddError were called in.
            for (int i = 0; i < errorCount; i++) {
                var item = _errors[i];
                item.cb (item.httpStatus, item.error);
            }
            // Only the bundles present at the start are removed, after both loops, so each runs exactly once.
            if (successCount > 0)
                _successes.RemoveRange (0, successCount);
            if (errorCount > 0)
                _errors.RemoveRange (0, errorCount);
        }

        /// <summary>
        /// Marks the SDK logged in at once; neither callback is invoked and enqueue is ignored, so
        /// code waiting on successCB proceeds only if a bundle is added.
        /// </summary>
        public void Auth (Callback successCB, Errback failCB, bool enqueue = false) {
            _isLoggedIn = true;
        }

        public bool IsLoggedIn () {
            return _isLoggedIn;
        }

        /// <summary>
        /// Like the other request methods below, this does nothing and never calls cb or errBack.
        /// </summary>
        public void GetUsername (Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void RegisterDeviceForNotification (string ostype, string deviceName, string deviceToken, Callback cb, Errback errBack = null) {}

        public void UpdateUsername (string newName, Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void GetProfile (Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void UpdateProfile (Value data, Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void FindProfiles (Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void Fight (Value data, Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void GetLeaderboard (Callback cb, Errback errBack = null, bool enqueue = true) {}

        /// <summary>
        /// Always reports zero connections.
        /// </summary>
        public int GetActiveConnections () {
            return 0;
        }

        public void GetMessages (Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void SendMessage (Value data, Callback cb, Errback errBack = null, bool enqueue = true) {}

        /// <summary>
        /// Reports success for every call without running cb or errBack.
        /// </summary>
        public bool SendTransaction (string controller, string action, Value data, Callback cb, Errback errBack = null) {
            return true;
        }

        public void RegisterWrapperForRetry (RequestResponseWrapper wrapper) {}

        public void RetryLast () {}

        public void OnApplicationPauseEvent (bool isForegroundOrBackground) {}

        public void MultiDeviceAuth (string type, string socialId, Callback cb, Errback errBack = null) {}

        public void GetPlatformBuildVersion (Callback cb, Errback errBack = null, bool enqueue = true) {}

        public void GetTransactionBuildVersion (Callback cb, Errback errBack = null) {}
    }
}
