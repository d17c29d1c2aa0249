/*
 * Defines status-code enums and the contract of a client SDK for network calls. ISDK covers
 * startup and teardown, authentication, profile, leaderboard, messages, transactions and
 * build-version queries. It also covers request wrappers that can be registered, queued and
 * retried, an optional heartbeat, and events for reachability and account conflicts. Results come
 * back through the Callback and Errback delegates, both of which carry an Http status.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


namespace TELNOREN
{
    public enum Err : short
    {
        REQUEST_TIMEOUT = 9408
    }
    
    /// <summary>
    /// Backed by short. Most members use the standard HTTP status number for the same meaning, so a
    /// response's numeric status can be held in this type.
    /// </summary>
    public enum Http : short
    {
        OK = (short)200,
        BAD_REQUEST = (short)400,
        UNAUTHORIZED = (short)401,
        NOT_FOUND = (short)404,
        METHOD_NOT_ALLOWED = (short)405,
        NOT_ACCEPTABLE = (short)406,
        REQUEST_TIMEOUT = (short)408,
        I_AM_A_TEAPOT = (short)418,
        INTERNAL_SERVER_ERROR = (short)500,
        SERVICE_UNAVAILABLE = (short)503,
        GATEWAY_TIMEOUT = (short)504,
        CONNECTION_TIMEOUT = (short)522,
        TEMPORARY_REDIRECT = (short)307,
        FOUND = (short)302,
        MOVED_PERMANENTLY = (short)301,
        PRECONDITION_FAILED = (short)412
    }
		
		public interface ISDK {
			Dictionary<string, UnhandledExceptionTracker> FailedCalls { get; set; }
			
			void AddSuccess(OnSuccessBundle success);
			
			void AddError(OnErrorBundle error);

			void SetServerEnv(string env);
			
			Identity Identity { get; }
			
			bool HeartbeatEnabled { get; }
			
			long RequestTimeoutS { get; set; }
			
			HeartBeatMonitor HeartbeatMonitor { get; }
			/// <summary>
			/// Takes a MonoBehaviour to run coroutines, a path to an environment config, JSON
			/// header constants and a flag that turns the heartbeat on or off.
			/// </summary>
			void Start(string gameId, MonoBehaviour coroutineRunner, string envConfigPath,
			           Json.Value headerConstants, bool heartbeatEnabled);
			
			void Teardown();
			void Update();
			void RegisterWrapper(RequestResponseWrapper wrapper);
			void UnregisterWrapper(RequestResponseWrapper wrapper);
			
			/// <summary>
			/// Registers a wrapper so that RetryLast can resend it, apart from the normal
			/// RegisterWrapper path.
			/// </summary>
			void RegisterWrapperForRetry(RequestResponseWrapper wrapper);
			void RetryLast();
			
			void AddRequestsToQueue(RequestResponseWrapper wrapper);
			
			/// <summary>
			/// Auth defaults to not enqueueing, while the data calls that take an enqueue flag
			/// default it to true. RegisterDeviceForNotification, SendTransaction,
			/// GetTransactionBuildVersion and MultiDeviceAuth take no such flag.
			/// </summary>
			void Auth(Callback successCB, Errback failCB, bool enqueue = false);
			bool IsLoggedIn();
			void GetUsername(Callback cb, Errback errBack = null, bool enqueue = true);
			
			void RegisterDeviceForNotification(string ostype, string deviceName, string deviceToken, 
				Callback cb, Errback errBack = null);
			
			void UpdateUsername(string newName, Callback cb, Errback errBack = null, bool enqueue = true);
			void GetProfile(Callback cb, Errback errBack = null, bool enqueue = true);
			void UpdateProfile(Json.Value data, Callback cb, Errback errBack = null, bool enqueue = true);
			void GetLeaderboard(Callback cb, Errback errBack = null, bool enqueue = true);
			int GetActiveConnections();
			void GetMessages(Callback cb, Errback errBack = null, bool enqueue = true);
			void SendMessage(Json.Value data, Callback cb, Errback errBack = null, bool enqueue = true);
			/// <summary>
			/// Among the request methods, only this one returns a value; the others report only
			/// through callbacks.
			/// </summary>
			bool SendTransaction(string controller, string action, Json.Value data, Callback cb, 
				Errback errBack = null);
			void GetPlatformBuildVersion(Callback cb, Errback errBack = null, bool enqueue = true);
			void GetTransactionBuildVersion(Callback cb, Errback errBack = null);
			void MultiDeviceAuth(string type, string socialId, Callback cb, Errback errBack = null);
			
			Callback OnMessage { get; set; }
			Errback OnError { get; set; }
			EventHandler<ReachabilityEvent> OnReachabilityChange { get; set; }
			EventHandler<MultiDeviceAccountConflictEvent> OnMultiDeviceAccountConflict { get; set; }
			EventHandler<SimultaneousAccountAccessEvent> OnSimultaneousAccountAccess { get; set; }
			void OnApplicationPauseEvent(bool isForegroundOrBackground);
		}
		
		/// <summary>
		/// The success callback receives the status, an error string and the JSON response; Errback
		/// has no response.
		/// </summary>
		public delegate void Callback(Http statusCode, string error, Json.Value response);
		
		public delegate void Errback(Http statusCode, string error);
}
