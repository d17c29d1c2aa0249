/*
 * Queues outgoing server requests, runs them as pooled transactions a limited number at a time,
 * and hands their results back in the order they were submitted. Callers use Auth or the Send
 * methods. Each one builds a request, queues it and records its id in an ordering list. Each
 * Update finalizes the finished transaction at the head of that list, passes its response to the
 * handler, and starts queued requests while there is room. Setup must run before Start, and Start
 * before Update, because Setup creates the collections and Start supplies the config.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class AlvitiaTransactionEngine {
    
    AlvitiaNetConfig _config;
    Identity _identity;
	AlvitiaEventManager _eventManager;

    AlvitiaEndpoint _endpoint;

    Dictionary<string, string> _constantHeaders;
    /// <summary>
    /// Maps a header name to a function that is read each time a request starts. A function that
    /// returns null or empty adds no header.
    /// </summary>
    Dictionary<string, Func<string>> _dynamicHeaders;
    /// <summary>
    /// Holds the ids of every queued or running request in submission order. Only the id at index 0
    /// may be finalized, which keeps responses in order.
    /// </summary>
    List<string> _orderedTransactions;
	List<AlvitiaTransaction> _inprogressTransactions;
	/// <summary>
	/// Holds finished transactions for reuse. GetTransaction takes from the front and
	/// PutTransaction appends.
	/// </summary>
	List<AlvitiaTransaction> _transactionPool;
	/// <summary>
	/// Finalized results waiting to be passed to their handlers later in the same Update.
	/// </summary>
	List<AlvitiaTransactionAction> _actions;
    /// <summary>
    /// Results that ended as Errored, held until RetryLastTransaction queues them again.
    /// </summary>
    List<AlvitiaTransactionAction> _erroredActions;
	Queue<AlvitiaTransactionRequest> _pendingRequests;
    List<AlvitiaTransactionStat> _stats;

	public AlvitiaTransactionEngine() {
    }

    public bool IsAuthenticated {
        get {
            // Both the token and the account id must be non-empty.
            return !string.IsNullOrEmpty(_identity.AuthToken) && !string.IsNullOrEmpty(_identity.AccountId);
        }
    }

    public Identity Identity {
        get {
            return _identity;
        }
    }

    public List<AlvitiaTransactionStat> Stats {
        get {
            return _stats;
        }
    }

    public int InProgressCount {
        get {
            return _inprogressTransactions.Count;
        }
    }
	
    public int PendingRequestCount {
        get {
            return _pendingRequests.Count;
        }
    }
	/// <summary>
	/// Returns a snapshot copy, so changing it does not affect the engine's own list.
	/// </summary>
	public List<AlvitiaTransaction> InProgress {
        get {
			return new List<AlvitiaTransaction>(_inprogressTransactions);
        }
    }
    public List<AlvitiaTransactionRequest> PendingRequests {
        get {
            return new List<AlvitiaTransactionRequest>(_pendingRequests);
        }
    }

    public void Setup(AlvitiaEventManager eventManager, AlvitiaEndpoint endPoint) {
		_eventManager 				= eventManager;
        _endpoint = endPoint;
        _identity				    = new Identity();
        _constantHeaders            = new Dictionary<string, string>();
        _dynamicHeaders             = new Dictionary<string, Func<string>>();
        _orderedTransactions        = new List<string>();
		_inprogressTransactions 	= new List<AlvitiaTransaction>();
		_pendingRequests 			= new Queue<AlvitiaTransactionRequest>();
		_transactionPool 			= new List<AlvitiaTransaction>();
		_actions					= new List<AlvitiaTransactionAction>();
        _erroredActions             = new List<AlvitiaTransactionAction>();
		_stats					    = new List<AlvitiaTransactionStat>();
    }

    /// <summary>
    /// Tears down running and pooled transactions, then sets every collection and the identity to
    /// null. Start or Update will fail until Setup runs again.
    /// </summary>
    public void Teardown() {
		for (int i=0, iend=_inprogressTransactions.Count;i<iend;i++){
            AlvitiaTransaction request = _inprogressTransactions[i];
            request.Teardown();
        }
        _inprogressTransactions.Clear();
        _inprogressTransactions = null;

		for (int i=0, iend=_transactionPool.Count; i<iend; i++) {
			AlvitiaTransaction req = _transactionPool[i];
			req.Teardown();
		}
		_transactionPool.Clear();
		_transactionPool = null;

        _identity = null;
        _constantHeaders.Clear();
        _constantHeaders = null;
        _dynamicHeaders.Clear();
        _dynamicHeaders = null;
        _orderedTransactions.Clear();
        _orderedTransactions = null;
		_actions.Clear();
		_actions = null;
        _erroredActions.Clear();
        _erroredActions = null;
		_pendingRequests.Clear();
		_pendingRequests = null;
        _stats.Clear();
        _stats = null;
        _endpoint = null;
		_eventManager 				= null;
    }

    public void Start(AlvitiaNetConfig config) {
        _config = config;
        // Overwrites whatever limit the config held with 1, so at most one transaction runs at a
        // time. The caller's config object itself is changed.
        _config.maxRunningTransactions = 1;
        _identity.GameId = _config.gameId;

        // Clearing first means a second Start replaces, rather than adds to, headers set earlier
        // through SetConstantHeader or SetDynamicHeader.
        _constantHeaders.Clear();
        _constantHeaders[AlvitiaHeaders.X_TELNOREN_GameID] = _identity.GameId;
        _dynamicHeaders.Clear();
        // These lambdas read the identity when called, so a request started after authentication
        // carries the stored account id and token.
        _dynamicHeaders[AlvitiaHeaders.AuthUserKey] = () => { return _identity.AccountId; };
        _dynamicHeaders[AlvitiaHeaders.AuthToken] = () => { return _identity.AuthToken; };
        _dynamicHeaders[AlvitiaHeaders.DeviceId] = () => { return _identity.InitialUUID; };
        _dynamicHeaders[AlvitiaHeaders.X_TELNOREN_CASToken] = () => { return _identity.CasToken; };
        _dynamicHeaders[AlvitiaHeaders.X_TELNOREN_AnaylticsID] = () => { return _identity.AnalyticsID; };
    }
    
    public void Update(float dt) {
		
		for (int i=0, iend=_inprogressTransactions.Count ; i<iend ; ++i) {
			AlvitiaTransaction request = _inprogressTransactions[i];

            // This is the position in submission order. A finished transaction that is not first
            // waits until everything before it has finished.
            var requestIndex = _orderedTransactions.IndexOf(request.ID);
            
            if(requestIndex == 0 && request.IsDone) {

                if(_config.useStatTracking) {
                    AlvitiaTransactionStat stat = request.CreateStatFromTransaction();
                    _stats.Add(stat);
                }

                // The stat and the final action are taken before Teardown is called on the
                // transaction, and only after that is it returned to the pool.
                AlvitiaTransactionAction action = request.FinalizeTransaction();
                _actions.Add(action);
                request.Teardown();
                PutTransaction(request);
                _orderedTransactions.RemoveAt(requestIndex);
                _inprogressTransactions.RemoveAt(i);
                // Step back so the element shifted into slot i is checked too, and shrink the
                // bound to match. For example, with order [A, B] and running [A], a finished A
                // leaves both lists, and B becomes first.
                i--;
                iend--;
			}
		}
         
        if (_actions.Count > 0) {
			for (int j=0, jend=_actions.Count;j<jend;j++){
                AlvitiaTransactionAction action = _actions[j];
                // Every handler runs, errored results included. Errored results are also kept for
                // RetryLastTransaction.
                action.request.responseHandler.HandleResponse(action.response);

				if (action.result == AlvitiaTransactionResult.Errored) {
                    
                    _erroredActions.Add(action);
                }
            }
            _actions.Clear();
        }

        if (_inprogressTransactions.Count < _config.maxRunningTransactions) {
            
            // Built once per Update from the config and shared by every transaction started in
            // this pass.
            var transactionConfig = new AlvitiaTransactionConfig() {
                timeout             = _config.retryTimeout,
                maxRetires          = _config.maxRetires,
                webRequestType      = AlvitiaWebRequestType.UnityWebRequest
            };
            
            // With the limit of 1, one request is taken from the queue when nothing is running,
            // and none while a transaction is still running.
            while (_pendingRequests.Count > 0 && _inprogressTransactions.Count != _config.maxRunningTransactions) {	
				
				AlvitiaTransactionRequest request = _pendingRequests.Dequeue();
                // Headers are added when the request starts, not when it is queued, so dynamic
                // values reflect the identity at start time.
                AddHeadersToRequest(request);
				
				AlvitiaTransaction transaction = GetTransaction();
	            transaction.Setup(request, transactionConfig, _eventManager);
			
				_inprogressTransactions.Add(transaction);

            }
             
        }
		
		// Advances every in-progress transaction by dt, including ones started just above.
		for (int i=0, iend=_inprogressTransactions.Count ; i<iend ; ++i) {
			AlvitiaTransaction request = _inprogressTransactions[i];
			request.Update(dt);
		}
    }

    /// <summary>
    /// Replaces any earlier value for the key. It applies to requests started afterwards.
    /// </summary>
    public void SetConstantHeader(string key, string value) {
        _constantHeaders[key] = value;
    }
    
    public void SetDynamicHeader(string key, Func<string> funcValue) {
        _dynamicHeaders[key] = funcValue;
    }
    
    /// <summary>
    /// Queues every errored result again as a fresh request with its own transaction id header,
    /// added to the end of the order. The errored list is then emptied.
    /// </summary>
    public void RetryLastTransaction() {
        
        for (int  i = 0; i< _erroredActions.Count; i++){
            AlvitiaTransactionAction node = _erroredActions[i];
            AlvitiaTransactionRequest result = PrepareNewRequest(node.request);
            _pendingRequests.Enqueue(result);
            _orderedTransactions.Add(result.id); 
        }
        _erroredActions.Clear();
    }
   
    /// <summary>
    /// Anonymous is used unless the type is GameCenter or GooglePlay. For GameCenter the uuid
    /// becomes the platform id, a colon and the uuid, so "p1" and "u9" give "p1:u9". For GooglePlay
    /// the platform id is sent separately as socialId.
    /// </summary>
    public void Auth(AlvitiaAuthType authType, string uuid, string socialPlatformId, Action<Json.Value> onSuccess, Action<AlvitiaHTTPCode, Json.Value> onError) {
        var authNode = AlvitiaAuthTypes.Anonymous;
        var data = new Json.Builder();
        
        switch (authType) {
            case AlvitiaAuthType.GameCenter :
                uuid = socialPlatformId + ':' + uuid;
                authNode = AlvitiaAuthTypes.GameCenter;
            break;
				
			case AlvitiaAuthType.GooglePlay :
				authNode = AlvitiaAuthTypes.GooglePlay;
				data["socialId"] = socialPlatformId;
			break;
        }
        
        _identity.UUID = uuid;
        data["UUID"] = uuid;
        data["type"] = authNode;

        var request = PrepareRequest(AlvitiaServices.Auth, null, null, null, data, new AlvitiaDefaultAuthRequestHandler() {
            identity = _identity,
            onSuccess = onSuccess,
            onError = onError
        });
        
        // The id goes on the ordering list as well as the queue, so Update can keep completions in
        // submission order.
        _pendingRequests.Enqueue(request);
        _orderedTransactions.Add(request.id); 
    }

    public void SendRequest(string service, string path, Json.Value data, Action<Json.Value> onSuccess, Action<AlvitiaHTTPCode, Json.Value> onError) {
        var request = PrepareRequest(service, path, null, null, data, new AlvitiaDefaultTransactionRequestHandler() {
            identity = _identity,
            onSuccess = onSuccess,
            onError = onError
        });
       
        _pendingRequests.Enqueue(request);
        _orderedTransactions.Add(request.id); 
    }
    
	public void SendTransaction(string controller, string action, Json.Value data, Action<Json.Value> onSuccess, Action<AlvitiaHTTPCode, Json.Value> onError) {
        var request = PrepareRequest(AlvitiaServices.Transaction, AlvitiaServices.TransactionPath, controller, action, data, new AlvitiaDefaultTransactionRequestHandler() {
            identity = _identity,
            onSuccess = onSuccess,
            onError = onError
        });
       
        _pendingRequests.Enqueue(request);
        _orderedTransactions.Add(request.id);
    }

    public void SendTransactionRequest(string service, string path, string controller, string action, Json.Value data, Action<Json.Value> onSuccess, Action<AlvitiaHTTPCode, Json.Value> onError) {
        var request = PrepareRequest(service, path, controller, action, data, new AlvitiaDefaultTransactionRequestHandler() {
            identity = _identity,
            onSuccess = onSuccess,
            onError = onError
        });
       
        _pendingRequests.Enqueue(request);
        _orderedTransactions.Add(request.id);
    }

    /// <summary>
    /// The data is cloned before the config's transaction constants are merged in, so the caller's
    /// JSON is left unchanged. Controller and action fields are written only when they are
    /// non-empty. The transaction id is the only header set here, and AddHeadersToRequest adds the
    /// rest at start time.
    /// </summary>
    AlvitiaTransactionRequest PrepareRequest(string service, string path, string controller, string action, Json.Value data, IAlvitiaTransactionResponseHandler responseHandler) {
		
        var request = new AlvitiaTransactionRequest();
		request.responseHandler = responseHandler;

		AlvitiaHost host;
		var hasHost = _endpoint.TryGetServiceHost(service, out host);
		request.host = host;
        request.host.path = path;
        request.action = action;
        request.controller = controller;
        request.data = Json.Factory.Clone(data);
		Json.Merger.Merge(ref request.data, _config.transactionConstants);

        if (!string.IsNullOrEmpty(controller)) {
            request.data["controller"] = Json.Factory.CreateString(controller);
        }

        if (!string.IsNullOrEmpty(action)) {
            request.data["action"] = Json.Factory.CreateString(action);
        }

        request.headers = new Dictionary<string, string>();
        request.headers[AlvitiaHeaders.X_TELNOREN_TransactionId] = request.id;
        return request;

    }
    
    /// <summary>
    /// Reuses the handler, host, controller, action and data of the errored request without cloning
    /// or merging again. It starts a new header dictionary holding only the new transaction id.
    /// </summary>
    AlvitiaTransactionRequest PrepareNewRequest(AlvitiaTransactionRequest req)
    {
                
        var request = new AlvitiaTransactionRequest();
        request.responseHandler = req.responseHandler;
        request.host = req.host;
        request.action = req.action;
        request.controller = req.controller;
        request.data = req.data;
        request.headers = new Dictionary<string, string>();
        request.headers[AlvitiaHeaders.X_TELNOREN_TransactionId] = request.id;
        return request;
    }
    
    /// <summary>
    /// Uses Dictionary.Add, so a constant or dynamic header whose key is already on the request,
    /// such as the transaction id, throws ArgumentException.
    /// </summary>
    void AddHeadersToRequest(AlvitiaTransactionRequest request) {
        if(_constantHeaders.Count > 0) {
            foreach(var constantHeader in _constantHeaders) {
                request.headers.Add(constantHeader.Key, constantHeader.Value);
            }
        }
        if(_dynamicHeaders.Count > 0) {
            foreach(var dynamicHeader in _dynamicHeaders) {
                var value = dynamicHeader.Value.Invoke();
                if(!string.IsNullOrEmpty(value)) {
                    request.headers.Add(dynamicHeader.Key, value);
                }
            }
        }
    }
    
    /// <summary>
    /// Takes the oldest pooled transaction if there is one, else creates a new one. The caller must
    /// call Setup on it before use.
    /// </summary>
    AlvitiaTransaction GetTransaction() {
		AlvitiaTransaction req = null;
		
		if(_transactionPool.Count == 0) {
			req = new AlvitiaTransaction();
		}
		else {
			req = _transactionPool[0];
			_transactionPool.RemoveAt(0);
		}
		
		return req;
	}
	
	/// <summary>
	/// Update returns a transaction to the pool only after calling Teardown on it.
	/// </summary>
	void PutTransaction(AlvitiaTransaction txn) {
		_transactionPool.Add(txn);
	}
}
