/*
 * Periodically probes the transaction service to track connectivity. SDK builds it in Start, hands
 * over itself, the endpoint manager and the shared WWW pool through Setup, and calls Update every
 * frame. Once more than HEARTBEAT_ELAPSED_TIME_S seconds have passed since the last probe, Update
 * starts a coroutine on the SDK's CoroutineRunner. The coroutine fetches the transaction URL with
 * a pooled WWW and classifies it through RequestHelper.GetStatusCode. It writes SDK.IsConnected
 * and raises OnReachabilityChange only when the state flips, then returns the WWW to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace TELNOREN
{
    public class HeartBeatMonitor
    {
        /// <summary>
        /// Time.time of the last probe, or of Start; Update compares it against the 30 second
        /// threshold.
        /// </summary>
        private float _lastHeartbeatAt;
        private bool _running;
        private SDK _sdk;
        private bool _isEnabled;
        private EndpointManager _endpointManager;
        private GenericPool<WWW> _wwwPool;

        public bool IsEnabled
        {
            get { return _isEnabled; }
        }

        public HeartBeatMonitor()
        {
            _lastHeartbeatAt = 0;
        }

        public void Setup(SDK sdk, EndpointManager endpointManager, bool isEnabled, GenericPool<WWW> pool)
        {
            _sdk = sdk;
            _endpointManager = endpointManager;
            _isEnabled = isEnabled;
            if (IsEnabled)
            {
                Start();
            }
            _wwwPool = pool;
        }

        public void TearDown()
        {
            if (IsEnabled)
            {
                Stop();
            }
            _wwwPool = null;
        }

		public void Update()
		{
			if (_running)
			{
				// The timestamp is reset before the coroutine starts, so a probe still pending
				// does not spawn another one every frame. Started at 100 s, probes fire on the
				// first frames past 130 s, 160 s and so on.
				if (_sdk.HeartbeatEnabled && ((Time.time - _lastHeartbeatAt) > Constants.HEARTBEAT_ELAPSED_TIME_S))
				{
					_lastHeartbeatAt = Time.time;

                    _sdk.CoroutineRunner.StartCoroutine(MakeHeartbeatRequest());

				}
			}
		}

		/// <summary>
		/// Make a heartbeat request to the Transaction Service. The request is composed of the header, but with 
        /// no data or action.
		/// </summary>
		/// <returns></returns>
		IEnumerator MakeHeartbeatRequest()
		{
			yield return null;

			// Substring(1) drops the leading slash, so the host lookup gets "transaction" and the
			// path "/transaction" is then appended.
			string url = _endpointManager.GetServiceHost(Constants.TRANSACTION_SERVICE_PATH.Substring(1))
			             + Constants.TRANSACTION_SERVICE_PATH;
			WWW request = _wwwPool.GetObject();
			request.InitWWW(url, null, null);

			while (!request.isDone)
			{				
				yield return null;
			}

            Http httpStatus = RequestHelper.GetStatusCode(request);
            // Only OK counts as reachable; SERVICE_UNAVAILABLE, BAD_REQUEST, NOT_FOUND or any
            // header-derived code marks the service down.
            if (httpStatus == Http.OK)
            {
                if (!_sdk.IsConnected && httpStatus != Http.REQUEST_TIMEOUT)
                {
                    _sdk.IsConnected = true;
                    if (_sdk.OnReachabilityChange != null)
                    { _sdk.OnReachabilityChange(this, new ReachabilityEvent(true)); }
                }
            }
            else
            {
                if (_sdk.IsConnected)
                {
                    _sdk.IsConnected = false;
                    if (_sdk.OnReachabilityChange != null)
                    { _sdk.OnReachabilityChange(this, new ReachabilityEvent(false)); }
                }
            }
            _wwwPool.PutObject(request);
		}

		private void Start()
		{
			_running = true;
			// Starting the clock here delays the first probe by the full threshold instead of
			// firing on the first Update.
			_lastHeartbeatAt = Time.time;
		}

		private void Stop()
		{
			_running = false;
		}
	}   
}
