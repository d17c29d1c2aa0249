/*
 * Wraps the AlvitiaNet transaction engine so game code can authenticate, send requests and
 * transactions, and react to network state through registered delegates. Setup must run before
 * anything else, because most members dereference the engine and app it stores. Teardown drops
 * some subscribers and unregisters the event handlers. Outgoing calls are wrapped so blocking ones
 * are tracked as ids, and the id count is broadcast as an event; server time from transaction
 * responses keeps a clock offset. Failures are routed by status code to the reachability,
 * simultaneous-access or multi-device conflict handlers. Social sign-in goes through
 * PlayGamesPlatform, with a periodic task reporting elapsed seconds until PerformSocialAuth
 * cancels it, and falls back to anonymous Login when it does not succeed.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Threading;
using System.Collections.Generic;
using GooglePlayGames;


/// <summary>
/// Implements the managed lifespan pair Setup/Teardown and the Alvitia event handler interface;
/// HandleAlvitiaEvent receives only the two events registered in Setup.
/// </summary>
public class NetworkManager : IManagedLifespan, IAlvitiaEventHandler {
	public delegate void ReachabilityChangedCallback(bool Connected);
	public delegate void MultiDeviceAccountConflictCallback(Json.Value Response);
	public delegate void SimultaneousAccountAccessCallback(Json.Value Response);
	public delegate void AccountIdChangeCallback();
	public delegate void GenericNetworkError(AlvitiaHTTPCode statusCode, string error);

	public delegate void SocialAuthTimeoutCallback();
	public delegate void SocialAuthTrackingCallback(int seconds);
	public delegate void SocialAuthContinuedCallback();

	public static readonly string EventNetworkBlockingConnectionsChanged = "NetworkBlockingConnectionsChanged";

	public static bool HasAuthedThisSession { get; private set; }
	public static bool HasPendingSocialAuth { get; private set; }
	public static bool IsInAccountConflict { get; private set; }
	public bool HasUserDecidedToIgnoreSocialAuth { get; set; }

	/// <summary>
	/// Whole seconds since the Unix epoch; the long cast truncates toward zero, so 1.9 seconds past
	/// the epoch gives 1. DateTime subtraction ignores Kind, so a local-kind time is treated as if
	/// it were UTC.
	/// </summary>
	public long ToUnixTime( DateTime time ) {
		var s = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return (long)(time - s).TotalSeconds;
	}

	/// <summary>
	/// Returns a Utc-kind DateTime, the inverse of ToUnixTime for whole seconds.
	/// </summary>
	public DateTime FromUnixTime( long time ) {
		var s = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return s.AddSeconds(time);
	}

	public bool OfflineMode {
		get { return _offlineMode; }
		set { _offlineMode = value; }
	}

	/// <summary>
	/// Negative values are stored as 0; at 0 the offline simulation answers synchronously instead
	/// of through a Timer.
	/// </summary>
	public int SlowConnectionMs {
		get { return _slowConnectionMs; }
		set { _slowConnectionMs = Mathf.Max( 0, value ); }
	}

	/// <summary>
	/// Stored clamped to 0..100; 0 turns simulated failures off and 100 makes every simulated call
	/// fail.
	/// </summary>
	public int FailConnectionPercent {
		get { return _failConnectionPercent; }
		set { _failConnectionPercent = Mathf.Clamp( value, 0, 100 ); }
	}

	/// <summary>
	/// Reads through _inet, so this throws if Setup has not run or Teardown has cleared the engine.
	/// </summary>
	public bool IsLoggedIn {
		get { return _inet.TransactionEngine.IsAuthenticated; }
	}

	/// <summary>
	/// Write-only, and silently ignored while no engine is attached.
	/// </summary>
	public string ServerEnv {
		set { if ( _inet != null ) { _inet.Endpoint.ServerEnvironment = value; } }
	}

	public string LocalProfileFilename {
		get { return _localProfileFilename; }
		set { _localProfileFilename = value; }
	}

	public bool SocialAuthSuccessful {
		get { return _socialAuthSuccessful; }
		set { _socialAuthSuccessful = value; }
	}

	/// <summary>
	/// Phone clock plus the offset from the last serverNow received; with phone time 1000 and a
	/// delta of 30 this returns 1030. Before any such response the delta is 0 and this equals the
	/// phone clock.
	/// </summary>
	public long CurrentServerTimeUtc {
		get {
			long phoneUtc = ToUnixTime(DateTime.UtcNow);
			long serverUtc = phoneUtc;
			serverUtc += _serverTimeDelta;
			return serverUtc;
		}
	}

	public int ActiveConnectionCount {
		get { return _inet.TransactionEngine.InProgressCount; }
	}

	public int BlockingConnectionCount {
		get { return _activeBlockingConnections.Count; }
	}

	/// <summary>
	/// Unknown counts as unreachable, the same as NotReachable.
	/// </summary>
	public bool IsNetworkReachable {
		get {
			AlvitiaReachability reachability = _inet.NetworkReachability;
			return ((reachability != AlvitiaReachability.NotReachable) && (reachability != AlvitiaReachability.Unknown));
		}
	}

	
	/// <summary>
	/// Runs as an app task every _socialAuthTrackingInterval seconds, so subscribers see 5, 10, 15
	/// and so on. On the sixth tick the total reaches the 30-second threshold and the timeout
	/// callback fires; the flag keeps it from firing again until Teardown resets it.
	/// </summary>
	private void StatTrackSocialAuthTime() {
		_socialAuthSecondsInFlight += _socialAuthTrackingInterval;

		if (socialAuthTrackingCallbacks != null) {
			socialAuthTrackingCallbacks(_socialAuthSecondsInFlight);
		}

		if (_socialAuthSecondsInFlight >= _socialAuthPanicPopupTimeout && !_hasShownSocialAuthTimeout) {
			_hasShownSocialAuthTimeout = true;
			
			if (socialAuthTimeoutCallback != null) {
				socialAuthTimeoutCallback();
			}
		}
	}

	/// <summary>
	/// Stores the app and engine that nearly every other member dereferences. IsInAccountConflict
	/// is static, so resetting it here also affects any other instance.
	/// </summary>
	public void Setup( BaseApp app ) {
		_app = app;
		_inet = app.GetAlvitiaNet();

		_inet.EventManager.AddHandler( this, AlvitiaEvents.PoorNetworkConnection );
		_inet.EventManager.AddHandler( this, AlvitiaEvents.ReachabilityChanged );

		IsInAccountConflict = false;
	}

	/// <summary>
	/// Only the reachability and account-id subscribers are dropped; the other delegates stay
	/// attached. CancelSocialAuthTracking needs _app to cancel the task, so it has to run before
	/// _app is cleared below.
	/// </summary>
	public void Teardown( BaseApp app ) {
		_currentAccountId = null;
		_reachabilityCallbacks = null;
		_accountIdChangeCallbacks = null;
		CancelSocialAuthTracking();
		_hasShownSocialAuthTimeout = false;

		_inet.EventManager.RemoveHandler( this, AlvitiaEvents.PoorNetworkConnection );
		_inet.EventManager.RemoveHandler( this, AlvitiaEvents.ReachabilityChanged );

		_inet = null;
		_app = null;
	}

	/// <summary>
	/// -1 marks that no tracking task is scheduled. The continued callback fires on every call,
	/// even when no task was running.
	/// </summary>
	private void CancelSocialAuthTracking() {
		if (_socialAuthTimerTask != -1) {
			_app.CancelTask( _socialAuthTimerTask );
			_socialAuthTimerTask = -1;
		}

		if (socialAuthContinuedCallback != null) {
			socialAuthContinuedCallback();
		}
	}

	/// <summary>
	/// Drains the queue on the calling (main) thread. The lock is held only while dequeuing, so
	/// each action runs outside it and timer threads can keep queuing; actions added during the
	/// drain run in this same call.
	/// </summary>
	public void Update() {
		while ( true ) {
			Action action;
			lock ( _mainThreadCallbacks ) {
				if ( _mainThreadCallbacks.Count == 0 ) {
					break;
				}
				action = _mainThreadCallbacks.Dequeue();
			}
			action();
		}
	}

	/// <summary>
	/// Called from Timer thread-pool threads in SimulateConnection, which is why the queue is
	/// locked.
	/// </summary>
	private void QueueMainThreadCallback( Action action ) {
		lock ( _mainThreadCallbacks ) {
			_mainThreadCallbacks.Enqueue( action );
		}
	}

	/// <summary>
	/// Delegates are combined with +=, so adding the same handler twice makes it run twice, and
	/// each Remove call takes away one occurrence.
	/// </summary>
	public void AddReachabilityChangedCallback( ReachabilityChangedCallback cb ) {
		_reachabilityCallbacks += cb;
	}

	public void RemoveReachabilityChangedCallback( ReachabilityChangedCallback cb ) {
		_reachabilityCallbacks -= cb;
	}

	public void AddMultiDeviceAccountConflictCallback( MultiDeviceAccountConflictCallback cb ) {
		_multiDeviceConflictCallbacks += cb;
	}

	public void RemoveMultiDeviceAccountConflictCallback( MultiDeviceAccountConflictCallback cb ) {
		_multiDeviceConflictCallbacks -= cb;
	}

	public void AddSimultaneousAccountAccessCallback( SimultaneousAccountAccessCallback cb ) {
		_simultaneousAccountAccessCallbacks += cb;
	}

	public void RemoveSimultaneousAccountAccessCallback( SimultaneousAccountAccessCallback cb ) {
		_simultaneousAccountAccessCallbacks -= cb;
	}

	public void AddGenericErrorCallback( GenericNetworkError cb ) {
		_genericErrors += cb;
	}

	public void RemoveGenericErrorCallback( GenericNetworkError cb ) {
		_genericErrors -= cb;
	}

	public void AddAccountIdChangeCallback( AccountIdChangeCallback cb ) {
		_accountIdChangeCallbacks += cb;
	}

	public void RemoveAccountIdChangeCallback( AccountIdChangeCallback cb ) {
		_accountIdChangeCallbacks -= cb;
	}

	public void SpecifyTransactionRetryTimeout( long s ) {
	}

	/// <summary>
	/// Returns false for every event. The reachability event is converted only when someone is
	/// subscribed, because HandleReachabilityChange would otherwise do nothing but log.
	/// </summary>
	public bool HandleAlvitiaEvent( AlvitiaEvent evt ) {
		string eventName = evt.Name;
		if ( eventName == AlvitiaEvents.PoorNetworkConnection ) {
			_app.GetEventManager().TriggerEvent( new ObjectEvent( PoorNetworkConditionEventName, null ) );
		}
		else if ( eventName == AlvitiaEvents.ReachabilityChanged && _reachabilityCallbacks != null ) {
			AlvitiaReachability reach = (AlvitiaReachability)evt.Param;
			bool reachable = ( ( reach != AlvitiaReachability.NotReachable ) && ( reach != AlvitiaReachability.Unknown ) );
			HandleReachabilityChange( reachable );
		}

		return false;
	}

	/// <summary>
	/// The first non-empty account id is latched; until then logging in and out just updates it.
	/// The latch is not updated on a mismatch, so every later check that sees a different SDK id
	/// fires the change callbacks again.
	/// </summary>
	private void CheckForAccountIdChange() {
		AlvitiaTransactionEngine txn = _inet.TransactionEngine;
		if ( string.IsNullOrEmpty( _currentAccountId ) ) { // ok to log in and out until we get an account id
			_currentAccountId = txn.Identity.AccountId;
		}

		else if ( _currentAccountId != txn.Identity.AccountId ) {
			LoggingManager.Log( "======== Has " + _currentAccountId + "   but SDK has " + txn.Identity.AccountId );

			if ( _accountIdChangeCallbacks != null ) {
				_accountIdChangeCallbacks();
			}
		}
	}

	/// <summary>
	/// Authenticates anonymously with the device UUID only when online and not yet authenticated.
	/// Otherwise it reports OK with an empty JSON object at once. On success the caller's callback
	/// runs before the account-id check; on failure it runs before the status-code routing and the
	/// generic error subscribers.
	/// </summary>
	public void Login( Action<AlvitiaHTTPCode, string, Json.Value> callback ) {
		if ( !_offlineMode && !IsLoggedIn ) {
			AlvitiaTransactionEngine txn = _inet.TransactionEngine;

			LoggingManager.Log("-- Attemping SDK Auth " + txn.Identity.UUID);
			txn.Auth( AlvitiaAuthType.Anonymous, txn.Identity.UUID, null, ( Json.Value resp ) => {
				callback( AlvitiaHTTPCode.OK, null, resp );
				CheckForAccountIdChange();
			}, ( AlvitiaHTTPCode statusCode, Json.Value resp ) => {
				callback( statusCode, string.Empty, resp );

				switch ( statusCode ) {
					// UNKNOWN is treated as lost connectivity and reported to reachability
					// subscribers as disconnected.
					case AlvitiaHTTPCode.UNKNOWN: {
						HandleReachabilityChange( false );
					} break;

					case AlvitiaHTTPCode.UNAUTHORIZED: {
						HandleSimultaneousAccountAccess( resp[ "result" ] );
					} break;

					// Switches the engine identity to account B's id and token from error.data
					// before asking for conflict info, so GetConflictInfo is sent as that account,
					// with the whole error response as its data.
					case AlvitiaHTTPCode.PRECONDITION_FAILED: {
						txn.Identity.AccountId = resp[ "error" ][ "data" ][ "account_B_id" ].AsString;
						txn.Identity.AuthToken = resp[ "error" ][ "data" ][ "account_B_token" ].AsString;

						txn.SendTransaction( "AuthController", "GetConflictInfo", resp,
							( Json.Value authResp ) => {
								HandleMultiDeviceAccountConflict( authResp[ "result" ] );
							},
							( AlvitiaHTTPCode authCode, Json.Value authError ) => {
								LoggingManager.LogError( "GetConflictInfo error " + authCode );
							}
						);
					} break;
				}

				// Generic error subscribers receive the status code and an empty string, not the
				// response body.
				if ( _genericErrors != null ) {
					_genericErrors( statusCode, string.Empty );
				}
			} );
		}

		else {
			LoggingManager.Log("-- Skipping SDK Auth. Offline: " + _offlineMode + "   IsLoggedIn: " + IsLoggedIn);
			callback( AlvitiaHTTPCode.OK, string.Empty, Json.Factory.CreateObject( null ) );
			CheckForAccountIdChange();
		}
	}

	/// <summary>
	/// Reads and writes the engine identity directly; setting it does not touch the id latched by
	/// CheckForAccountIdChange.
	/// </summary>
	public string AccountID {
		get { return _inet.TransactionEngine.Identity.AccountId; }
		set { _inet.TransactionEngine.Identity.AccountId = value; }
	}

	/// <summary>
	/// Each call takes the next id from _nextTransactionUID. Both the offline and online branches
	/// set txnCreated, so the return value is true whenever no exception escapes.
	/// </summary>
	public bool SendRequest( string service, string path, Json.Value data,
		Action<AlvitiaHTTPCode, string, Json.Value> success, Action<AlvitiaHTTPCode, string> failure = null,
		bool blocking = false
	) {
		bool txnCreated = false;
		// Captured by both wrappers; if a callback runs synchronously during the send, this is
		// already true at the registration check below.
		bool txnCompleted = false;
		long currentTransactionId = _nextTransactionUID;
		++_nextTransactionUID;

		// Does not read serverNow itself. It recomputes the offset from the last _serverTime
		// stored by SendTransaction against the current phone clock.
		Action<AlvitiaHTTPCode, string, Json.Value> wrappedSuccess = ( AlvitiaHTTPCode statusCode, string error, Json.Value response ) => {
			if ( _serverTime > 0L ) {
				long phoneUtc = ToUnixTime(DateTime.UtcNow);
				long serverUtc = _serverTime;
				_serverTimeDelta = serverUtc - phoneUtc;
			}

			txnCompleted = true;
			// The Contains check skips ids that were never added (synchronous completion) or were
			// removed by PurgeBlockingTransactions, so no extra count event is raised for them.
			if ( blocking && _activeBlockingConnections.Contains( currentTransactionId ) ) {
				_activeBlockingConnections.Remove( currentTransactionId );
				_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
			}
			success( statusCode, error, response );
		};

		Action<AlvitiaHTTPCode, string> wrappedFail = ( AlvitiaHTTPCode statusCode, string error ) => {
			txnCompleted = true;
			if ( blocking && _activeBlockingConnections.Contains( currentTransactionId ) ) {
				_activeBlockingConnections.Remove( currentTransactionId );
				_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
			}
			if ( failure != null ) {
				failure( statusCode, error );
			}
		};

		if ( _offlineMode ) {
			SimulateConnection( wrappedSuccess, string.Empty, wrappedFail );
			txnCreated = true;
		}
		else {
			txnCreated = true;

			AlvitiaTransactionEngine txn = _inet.TransactionEngine;
			txn.SendRequest( service, path, data, ( Json.Value resp ) => {
				wrappedSuccess( AlvitiaHTTPCode.OK, null, resp );
			}, ( AlvitiaHTTPCode statusCode, Json.Value resp ) => {
				// Same status-code routing as Login, run before the caller's failure handler.
				switch ( statusCode ) {
					case AlvitiaHTTPCode.UNKNOWN: {
						HandleReachabilityChange( false );
					} break;

					case AlvitiaHTTPCode.UNAUTHORIZED: {
						HandleSimultaneousAccountAccess( resp[ "result" ] );
					} break;

					case AlvitiaHTTPCode.PRECONDITION_FAILED: {
						txn.Identity.AccountId = resp[ "error" ][ "data" ][ "account_B_id" ].AsString;
						txn.Identity.AuthToken = resp[ "error" ][ "data" ][ "account_B_token" ].AsString;

						txn.SendTransaction( "AuthController", "GetConflictInfo", resp,
							( Json.Value authResp ) => {
								HandleMultiDeviceAccountConflict( authResp[ "result" ] );
							},
							( AlvitiaHTTPCode authCode, Json.Value authError ) => {
								LoggingManager.LogError( "GetConflictInfo error " + authCode );
							}
						);
					} break;
				}

				// The caller's failure handler receives the serialized failure response as its
				// error text.
				wrappedFail( statusCode, Json.Writer.Write( resp, false, "    ", 1024 ) );
			} );
		}

		// The id is added after the send, and only if no callback has already completed the call.
		if ( txnCreated && blocking && !txnCompleted ) {
			_activeBlockingConnections.Add( currentTransactionId );
			_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
		}
		return txnCreated;
	}

	/// <param name="data">JSON data
	/// bool - blocking - should prevent further user input until this transaction has completed
	/// </param>
	public bool SendTransaction( string controller, string action, Json.Value data,
		Action<AlvitiaHTTPCode, string, Json.Value> success, Action<AlvitiaHTTPCode, string> failure = null,
		bool blocking = false
	) {
		// Mirrors SendRequest, except that its success wrapper also reads serverNow from the
		// response.
		bool txnCreated = false;
		bool txnCompleted = false;
		long currentTransactionId = _nextTransactionUID;
		++_nextTransactionUID;

		Action<AlvitiaHTTPCode, string, Json.Value> wrappedSuccess = ( AlvitiaHTTPCode statusCode, string error, Json.Value response ) => {
			// Every success overwrites _serverTime. Only a positive value updates the offset: a
			// serverNow of 1700 with a phone clock of 1690 gives a delta of 10.
			Json.Value serverNow = response[ "serverNow" ];
			_serverTime = serverNow.AsLong;

			if ( _serverTime > 0L ) {
				long phoneUtc = ToUnixTime(DateTime.UtcNow);
				long serverUtc = _serverTime;
				_serverTimeDelta = serverUtc - phoneUtc;
			}

			txnCompleted = true;
			if ( blocking && _activeBlockingConnections.Contains( currentTransactionId ) ) {
				_activeBlockingConnections.Remove( currentTransactionId );
				_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
			}
			success( statusCode, error, response );
		};

		Action<AlvitiaHTTPCode, string> wrappedFail = ( AlvitiaHTTPCode statusCode, string error ) => {
			txnCompleted = true;
			if ( blocking && _activeBlockingConnections.Contains( currentTransactionId ) ) {
				_activeBlockingConnections.Remove( currentTransactionId );
				_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
			}
			if ( failure != null ) {
				failure( statusCode, error );
			}
		};

		if ( _offlineMode ) {
			SimulateConnection( wrappedSuccess, string.Empty, wrappedFail );
			txnCreated = true;
		}
		else {
			txnCreated = true;

			AlvitiaTransactionEngine txn = _inet.TransactionEngine;
			txn.SendTransaction( controller, action, data, ( Json.Value resp ) => {
				wrappedSuccess( AlvitiaHTTPCode.OK, null, resp );
			}, ( AlvitiaHTTPCode statusCode, Json.Value resp ) => {
				switch ( statusCode ) {
					case AlvitiaHTTPCode.UNKNOWN: {
						HandleReachabilityChange( false );
					} break;

					case AlvitiaHTTPCode.UNAUTHORIZED: {
						HandleSimultaneousAccountAccess( resp[ "result" ] );
					} break;

					case AlvitiaHTTPCode.PRECONDITION_FAILED: {
						txn.Identity.AccountId = resp[ "error" ][ "data" ][ "account_B_id" ].AsString;
						txn.Identity.AuthToken = resp[ "error" ][ "data" ][ "account_B_token" ].AsString;

						txn.SendTransaction( "AuthController", "GetConflictInfo", resp,
							( Json.Value authResp ) => {
								HandleMultiDeviceAccountConflict( authResp[ "result" ] );
							},
							( AlvitiaHTTPCode authCode, Json.Value authError ) => {
								LoggingManager.LogError( "GetConflictInfo error " + authCode );
							}
						);
					} break;
				}

				// As in SendRequest, the caller sees the serialized failure response after the
				// status-code handlers have run.
				wrappedFail( statusCode, Json.Writer.Write( resp, false, "    ", 1024 ) );
			} );
		}

		if ( txnCreated && blocking && !txnCompleted ) {
			_activeBlockingConnections.Add( currentTransactionId );
			_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
		}
		return txnCreated;
	}

	/// <summary>
	/// Drops every tracked id and announces a count of 0. Callbacks of the purged calls later fail
	/// the Contains check and raise no further event.
	/// </summary>
	public void PurgeBlockingTransactions() {
		_activeBlockingConnections.Clear();
		_app.GetEventManager().TriggerEvent( new ObjectEvent( EventNetworkBlockingConnectionsChanged, BlockingConnectionCount ) );
	}

	#region Social platform authentication and overrides
	public void SetOverrideSocialPlatformId( string value ) {
		// No longer support overriding social platform id
	}

	public void SetOverrideSocialPlatformName( string name ) {
		// No longer support overriding platform id
	}

	public void SetSocialAuthEnabled( bool enabled ) {
		// No longer support communication with non-google accounts
	}

	/// <summary>
	/// Requires both this manager's recorded result and the platform's own authenticated state.
	/// </summary>
	public bool IsSocialPlatformAuthenticated {
		get { return _socialAuthSuccessful && Social.localUser.authenticated; }
	}

	public string SocialPlatformId {
		get { return Social.localUser.id; }
	}

	/// <summary>
	/// Empty unless IsSocialPlatformAuthenticated holds.
	/// </summary>
	public string SocialPlatformUsername {
		get {
			return (IsSocialPlatformAuthenticated) ? Social.localUser.userName : string.Empty;
		}
	}

	public void SetSocialPlatformAuthCallback( Action<bool, AlvitiaHTTPCode, Json.Value> authCallback ) {
		_socialAuthCallback = authCallback;
	}

	/// <summary>
	/// On a failed first sign-in this callback receives RetryAuthenticationCallback: passing true
	/// retries the sign-in, and passing false gives up for the session.
	/// </summary>
	public void SetLoginFailureCallback(Action<Action<bool>> loginFailureCallback) {
		_loginFailureCallback = loginFailureCallback;
	}

	/// <summary>
	/// This exists as a way to allow a connected google account to use a new connected google account without re-launching the game
	/// </summary>
	public void ReTriggerFreshPlatformSocialAuth(Action<bool, AlvitiaHTTPCode, Json.Value> authCallback) { 
		// Clearing both flags makes TriggerSocialPlatformAuth take its full authentication path.
		HasAuthedThisSession = false;
		_socialAuthSuccessful = false;
		TriggerSocialPlatformAuth(authCallback);
	}

	/// <summary>
	/// This exists as a way to allow a connected google account to use a new connected google account without messing with too much state
	/// </summary>
	public void ReLaunchWithSocialAuth() {
		HasAuthedThisSession = false;
		_socialAuthSuccessful = false;
		_app.Relaunch();
	}

	/// <summary>
	/// A first sign-in this session, or any sign-in after a success, runs full platform
	/// authentication with the tracking task. After an earlier failure it instead reports that
	/// failure at once and, unless the user chose to ignore sign-in, tries again quietly through
	/// RespondToSubsequentSocialAuth.
	/// </summary>
	public void TriggerSocialPlatformAuth( Action<bool, AlvitiaHTTPCode, Json.Value> authCallback ) {
		LoggingManager.Log("+++++ Social Platform Auth (" + Social.Active.GetType().Name + ") id:" + Social.localUser.id + " +++++");
		_socialAuthCallback = authCallback;
		HasPendingSocialAuth = true;

		if ( !HasAuthedThisSession || _socialAuthSuccessful ) {
			// The returned task id is what CancelSocialAuthTracking later cancels.
			_socialAuthTimerTask = _app.AddTask(StatTrackSocialAuthTime, _socialAuthTrackingInterval, true);

			// PlayGamesPlatform is activated at most once per manager instance, with debug logging
			// only in debug builds.
			if (!_hasActivatedGooglePlay) {
				if (Debug.isDebugBuild) {
					PlayGamesPlatform.DebugLogEnabled = true;
				}
				PlayGamesPlatform.Activate();
				_hasActivatedGooglePlay = true;
			}
			Social.localUser.Authenticate(AuthenticateCallback);
			// Set before the result arrives, so a repeated trigger after a failure takes the else
			// branch.
			HasAuthedThisSession = true;
		}
		else {
			PerformSocialAuth(_socialAuthSuccessful);
			if (!HasUserDecidedToIgnoreSocialAuth) {
				Social.localUser.Authenticate(RespondToSubsequentSocialAuth);
			}
		}
	}
	
	public void SignOutOfSocialAuth() {
		PlayGamesPlatform.Instance.SignOut();
		HasAuthedThisSession = false;
		_socialAuthSuccessful = false;
		_app.Relaunch();
	}
	
	
	/// <summary>
	/// Acts only when the result differs from the stored one. Because of |=, a success can only
	/// raise the flag: a late false after a success leaves it true, but the account-id callbacks
	/// still fire.
	/// </summary>
	private void RespondToSubsequentSocialAuth(bool success) {
		if (success != _socialAuthSuccessful) {
			_socialAuthSuccessful |= success;

			if (_accountIdChangeCallbacks != null) {
				_accountIdChangeCallbacks();
			}
		}
	}

	private void AuthenticateCallback(bool success) {
		// Without a registered failure callback, a failed sign-in goes straight to
		// PerformSocialAuth(false).
		if (!success && _loginFailureCallback != null) {
			_loginFailureCallback(RetryAuthenticationCallback);
		} else {
			PerformSocialAuth(success);
		}
	}

	private void RetryAuthenticationCallback(bool retry) {
		if (retry) {
			// Loops back into AuthenticateCallback, so the failure prompt can repeat until the
			// sign-in succeeds or the user declines.
			Social.localUser.Authenticate(AuthenticateCallback);
		} else {
			HasUserDecidedToIgnoreSocialAuth = true;
			PerformSocialAuth(false);
		}
	}

	private void PerformSocialAuth(bool success) {
		// Stops the elapsed-time task first, which also fires the continued callback.
		CancelSocialAuthTracking();

		// With no pending trigger the result is handled as a subsequent sign-in and no server auth
		// is sent.
		if(!HasPendingSocialAuth) { 
				RespondToSubsequentSocialAuth(success);
				return;
		}

		HasPendingSocialAuth = false;
		_socialAuthSuccessful = success;

		string platformId = Social.localUser.id;
		LoggingManager.Log("Social Platform Auth " + (success ? "success" : "failed") + "   User " + platformId + " - " + SocialPlatformUsername);

		AlvitiaTransactionEngine txn = _inet.TransactionEngine;
		// The first non-empty platform id is latched. A later sign-in with the same id while the
		// engine is still authenticated reports OK with a null response and sends nothing to the
		// server.
		if ( string.IsNullOrEmpty( _currentSocialPlatformId ) ) { // ok to log in and out until we get a platform id
			_currentSocialPlatformId = platformId;
		}

		else if ( _currentSocialPlatformId == platformId && txn.IsAuthenticated )  { // technically if we're still authed w/ the same platformid we can ignore...
			if ( _socialAuthCallback != null ) {
				_socialAuthCallback( success, AlvitiaHTTPCode.OK, null );
				_socialAuthCallback = null;
			}
			return;
		}

		// Server auth uses the device UUID plus the platform id, and is attempted only for a
		// successful sign-in with a non-empty id while online.
		if ( success && !string.IsNullOrEmpty( platformId ) && !_offlineMode ) {
			AlvitiaAuthType authType = AlvitiaAuthType.GooglePlay;

			txn.Auth( authType, txn.Identity.UUID, platformId, ( Json.Value resp ) => {
				string err = null;
				if ( !string.IsNullOrEmpty( err ) ) {
					LoggingManager.LogError( "TriggerSocialPlatformAuth MultiDeviceAuth err: " + err );
				}
				LoggingManager.Log( "TriggerSocialPlatformAuth MultiDeviceAuth resp: " + resp[ "code" ].AsString );

				if ( _socialAuthCallback != null ) {
					_socialAuthCallback( true, AlvitiaHTTPCode.OK, resp );
					_socialAuthCallback = null;
				}

				// Runs after the social callback, so account-id subscribers fire after the caller
				// has seen the result.
				CheckForAccountIdChange();
			}, ( AlvitiaHTTPCode statusCode, Json.Value resp ) => {
				LoggingManager.LogWarning( "TriggerSocialPlatformAuth MultiDeviceAuth err: " + Json.Writer.Write( resp, false, "    ", 1024 ) );

				// UNKNOWN and UNAUTHORIZED only notify their own subscribers and leave
				// _socialAuthCallback set; the conflict path and all other codes report failure
				// through it.
				switch ( statusCode ) {
					case AlvitiaHTTPCode.UNKNOWN: {
						HandleReachabilityChange( false );
					} break;

					case AlvitiaHTTPCode.UNAUTHORIZED: {
						HandleSimultaneousAccountAccess( resp[ "result" ] );
					} break;

					case AlvitiaHTTPCode.PRECONDITION_FAILED: {
						// This path reads account B's id and token from the message field, not
						// from error as Login and the send methods do.
						txn.Identity.AccountId = resp[ "message" ][ "data" ][ "account_B_id" ].AsString;
						txn.Identity.AuthToken = resp[ "message" ][ "data" ][ "account_B_token" ].AsString;

						txn.SendTransaction( "AuthController", "GetConflictInfo", resp,
							( Json.Value authResp ) => {
								HandleMultiDeviceAccountConflict( authResp[ "result" ] );

								if ( _socialAuthCallback != null ) {
									// The caller sees the original status code and response, not
									// the conflict info.
									_socialAuthCallback( false, statusCode, resp );
									_socialAuthCallback = null;
								}
							},
							( AlvitiaHTTPCode authCode, Json.Value authError ) => {
								LoggingManager.LogError( "GetConflictInfo error " + authCode );
								switch ( authCode ) {
									case AlvitiaHTTPCode.UNKNOWN: {
										HandleReachabilityChange( false );
									} break;
								}

								if ( _socialAuthCallback != null ) {
									_socialAuthCallback( false, statusCode, resp );
									_socialAuthCallback = null;
								}
							}
						);
					} break;

					default: {
						if ( _socialAuthCallback != null ) {
							_socialAuthCallback( false, statusCode, resp );
							_socialAuthCallback = null;
						}
					} break;
				}
			} );

		}

		else {
			// Covers a failed sign-in, an empty platform id and offline mode: it falls back to
			// Login and always reports false to the social callback, even when Login itself
			// succeeds.
			LoggingManager.Log( "TriggerSocialPlatformAuth Authentication failed" );

			Login( ( AlvitiaHTTPCode statusCode, string err, Json.Value servResponse ) => {
				string response = Json.Writer.Write( servResponse, true, "    ", 1024 );
				LoggingManager.Log("--- Login " + statusCode + ": " + response + (string.IsNullOrEmpty( err ) ? string.Empty : err) + " ---");

				if ( _socialAuthCallback != null ) {
					_socialAuthCallback( false, statusCode, servResponse );
					_socialAuthCallback = null;
				}

				CheckForAccountIdChange();
			} );
		}
	}

	#endregion
	#region Helpers

	/// <summary>
	/// With a fail percent p above 0, a call succeeds when Random.Range(0, 100), which yields
	/// 0..99, exceeds p; at p = 30 that is 69 of 100 values. A success passes error as its error
	/// text and the parsed response; a failure passes error only.
	/// </summary>
	private void SimulateConnection( Action<AlvitiaHTTPCode, string, Json.Value> success, string response, Action<AlvitiaHTTPCode, string> failure = null, string error = null ) {
		bool doSuccess = ( _failConnectionPercent > 0 ) ? UnityEngine.Random.Range( 0, 100 ) > _failConnectionPercent : true;

		if ( doSuccess ) {
			// When a delay is set, a success arrives after _slowConnectionMs through the
			// main-thread queue, so it runs only once Update is called.
			if ( _slowConnectionMs > 0 ) {
				// The Timer callback runs on a thread-pool thread and queues the success handler
				// for Update on the main thread. The Timer is not kept, so nothing
				// here can cancel it once started.
				new Timer((state) => {
					string[] args = state as string[];

					if(success != null)
						QueueMainThreadCallback( () => success(AlvitiaHTTPCode.OK, args[ 0 ], Json.Parser.Parse( args[ 1 ] )) );
				  }, new string[] { error, response }, _slowConnectionMs, -1 );
			}
			else {
				if ( success != null )
					success( AlvitiaHTTPCode.OK, error, Json.Parser.Parse( response ) );
			}
		}

		else {
			if ( _slowConnectionMs > 0 ) {
				// Delayed failures take twice the delay, so 500 ms gives 1000 ms, and report
				// CONNECTION_TIMEOUT. Immediate failures report INTERNAL_SERVER_ERROR.
				new Timer((state) => {
					if(failure != null)
						QueueMainThreadCallback( () => failure( AlvitiaHTTPCode.CONNECTION_TIMEOUT, state as string ) );
				}, error, _slowConnectionMs * 2, -1 );
			}
			else {
				if(failure != null)
					failure( AlvitiaHTTPCode.INTERNAL_SERVER_ERROR, error );
			}
		}
	}

	/// <summary>
	/// Subscribers are notified before the state is logged.
	/// </summary>
	private void HandleReachabilityChange( bool connected ) {
		if ( _reachabilityCallbacks != null ) {
			_reachabilityCallbacks( connected );
		}

		LoggingManager.Log( "SDK Reachability State Changed to: " + connected );
	}

	private void HandleMultiDeviceAccountConflict( Json.Value response ) {
		// Static, and reset only in Setup.
		IsInAccountConflict = true;
		if ( _multiDeviceConflictCallbacks != null ) {
			_multiDeviceConflictCallbacks( response );
		}
	}

	private void HandleSimultaneousAccountAccess(Json.Value response ) {
		if ( _simultaneousAccountAccessCallbacks != null ) {
			_simultaneousAccountAccessCallbacks( response );
		}
	}
	#endregion


	public static readonly string PoorNetworkConditionEventName = "PoorNetworkConditionEventName";

	private ReachabilityChangedCallback _reachabilityCallbacks = null;
	private MultiDeviceAccountConflictCallback _multiDeviceConflictCallbacks = null;
	private SimultaneousAccountAccessCallback _simultaneousAccountAccessCallbacks = null;
	private AccountIdChangeCallback _accountIdChangeCallbacks = null;
	private GenericNetworkError _genericErrors = null;

	/// <summary>
	/// Set by Setup and cleared by Teardown; most members dereference these without checking for
	/// null.
	/// </summary>
	private BaseApp _app = null;
	private AlvitiaNet _inet = null;

	private string _localProfileFilename = "LocalProfile.txt";

	private int _slowConnectionMs = 0;
	private int _failConnectionPercent = 0;

	private bool _offlineMode = false;

	/// <summary>
	/// _serverTime is the last serverNow received by SendTransaction; _serverTimeDelta is server
	/// seconds minus phone seconds, added to the phone clock by CurrentServerTimeUtc.
	/// </summary>
	private long _serverTime = 0;
	private long _serverTimeDelta = 0;

	private bool _socialAuthSuccessful = false;
	private string _currentAccountId = null;
	private string _currentSocialPlatformId = null;
	private Action<bool, AlvitiaHTTPCode, Json.Value> _socialAuthCallback = null;
	private Action<Action<bool>> _loginFailureCallback = null;

	private bool _enableSocialAuth = true;

	private string _overrideSocialPlatformId = null;
	private string _overrideSocialPlatformName = null;

	/// <summary>
	/// Ids only ever increase, so each in-flight call gets a distinct id in the blocking list.
	/// </summary>
	private long _nextTransactionUID = 0;
	private List<long> _activeBlockingConnections = new List<long>();
	/// <summary>
	/// Shared between Timer thread-pool threads and Update, always accessed under its own lock.
	/// </summary>
	private Queue<Action> _mainThreadCallbacks = new Queue<Action>();

	/// <summary>
	/// With a 5-second interval and a 30-second threshold, the timeout callback fires on the sixth
	/// tick.
	/// </summary>
	private static readonly int _socialAuthTrackingInterval = 5; // seconds
	private static readonly int _socialAuthPanicPopupTimeout = 30; // seconds
	private int _socialAuthTimerTask = -1;
	private int _socialAuthSecondsInFlight = 0;

	/// <summary>
	/// Public fields assigned directly, unlike the private delegates, which are managed through Add
	/// and Remove methods.
	/// </summary>
	public SocialAuthTrackingCallback socialAuthTrackingCallbacks = null;
	public SocialAuthTimeoutCallback socialAuthTimeoutCallback = null;
	public SocialAuthContinuedCallback socialAuthContinuedCallback = null;

	/// <summary>
	/// Keeps the timeout callback to one firing; only Teardown resets it.
	/// </summary>
	private bool _hasShownSocialAuthTimeout = false;

	private bool _hasActivatedGooglePlay = false;
}
