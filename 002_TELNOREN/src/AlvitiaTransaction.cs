/*
 * Runs one POST request through an IAlvitiaWebRequest as a small state machine driven by Update.
 * In the Idle state the first tick sends the request; InProgress watches for completion, stalls
 * and timeouts; Finished means the response has been read and parsed. Setup must come before
 * Update and resets every counter, so one instance can be set up again for a new request. When a
 * request stalls past the timeout, it is aborted and resent until the retry limit is reached, and
 * a PoorNetworkConnection event fires on the first retry. FinalizeTransaction and
 * CreateStatFromTransaction read the outcome; Teardown releases the web request.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class AlvitiaTransaction {
	DateTime			_startTime;
	DateTime			_endTime;
	int					_numRetries;
	int					_maxRetries;
	int					_numTimeouts;
	float				_timeInProgress;
	float				_timeout;
	long				_bytesSent;
	long				_bytesReceived;
	AlvitiaTransactionState	_state;
	AlvitiaTransactionResult _result;
	
    AlvitiaTransactionRequest _request;
	AlvitiaTransactionResponse _response;

	AlvitiaWebRequestType		_webRequestType;
	IAlvitiaWebRequest			_webRequest;

	AlvitiaEventManager		_eventManager;
    long _lastBytesUploaded;
    long _lastBytesDownloaded;

	public AlvitiaTransaction() {
	}

    public string ID {
        get {
            return _request.id;
        }
    }

	public AlvitiaHost Host {
		get {
			return _request.host;
		}
	}
	
	public float Progress {
		get {
			return _webRequest.Progress;
		}
	}
	
	public long BytesUploaded {
		get {
			return _webRequest.BytesUploaded;
		}
	}
	
	public long BytesDownloaded {
		get {
			return _webRequest.BytesDownloaded;
		}
	}
	
	public DateTime StartTime {
		get {
			return _startTime;
		}
	}
	
	public DateTime EndTime {
		get {
			return _endTime;
		}
	}

	public AlvitiaTransactionResult Result {
		get {
			return _result;
		}
	}

	public bool IsDone {
		get {
			return _state == AlvitiaTransactionState.Finished;
		}
	}
	
	public int NumRetries {
		get {
			return _numRetries;
		}
	}
	
	public int NumTimeouts {
		get {
			return _numTimeouts;
		}
	}
	
	public void Setup(AlvitiaTransactionRequest request, AlvitiaTransactionConfig config, AlvitiaEventManager eventManager) {
		_eventManager			= eventManager;
        _request                = request;
		_state					= AlvitiaTransactionState.Idle;
		_result					= AlvitiaTransactionResult.Unknown;
		// FromFileTime(0) marks start and end as unset until SendTransaction and
		// OnTransactionFinished stamp them with DateTime.Now.
		_startTime 				= DateTime.FromFileTime(0);
		_endTime				= DateTime.FromFileTime(0);
		// The response is created here and pre-filled with the request's host, controller and
		// action, so it keeps the request's identity whatever the outcome.
		_response				= new AlvitiaTransactionResponse();
		_response.host			= _request.host;
		_response.controller	= _request.controller;
		_response.action		= _request.action;
		_numRetries				= 0;
		_numTimeouts			= 0;
		_timeInProgress			= 0.0f;
		_bytesSent				= 0;
		_bytesReceived			= 0;
        _lastBytesUploaded      = 0;
        _lastBytesDownloaded    = 0;
        _webRequest             = null;

        _maxRetries				= config.maxRetires;
		_timeout				= config.timeout;
		_webRequestType			= config.webRequestType;
	}
	
	/// <summary>
	/// Tears down the web request before dropping it, then drops request and response;
	/// CreateStatFromTransaction treats a null response as zero codes and empty text.
	/// </summary>
	public void Teardown() {
		_eventManager = null;
        if (_webRequest != null) {
            _webRequest.Teardown();
            _webRequest = null;
        }
        _request = null;
        _response = null;
	}
	
	/// <summary>
	/// Aborts the web request and finalises at once, so the transaction ends in Finished with
	/// whatever response data the request held.
	/// </summary>
	public void Abort() {
		_webRequest.Abort();
		OnTransactionFinished();
	}
	
	public void Update(float dt) {
		switch (_state) {
			case AlvitiaTransactionState.Idle:
				SendTransaction();
			break;
			
			case AlvitiaTransactionState.InProgress:
                
                long uploaded = _webRequest.BytesUploaded;
                long downloaded = _webRequest.BytesDownloaded;
                // Any change in uploaded or downloaded bytes resets the idle timer, so the timeout
                // measures time without progress rather than total duration.
                if (uploaded != _lastBytesUploaded || downloaded != _lastBytesDownloaded) {
                    _timeInProgress = 0.0f;
                    _lastBytesUploaded = uploaded;
                    _lastBytesDownloaded = downloaded;
                }

				_timeInProgress += dt;
				bool finished = _webRequest.IsDone;
				
				if (finished) {
					OnTransactionFinished();
				}
				else if (_timeInProgress > _timeout) {
					// Subtracting the timeout instead of zeroing keeps the overshoot. Example:
					// with timeout 10 and the timer at 10.3 after a tick, the next attempt starts
					// at 0.3.
					_timeInProgress -= _timeout;
					++_numTimeouts;
					
					// A timeout that finds the retry count already at the limit ends the
					// transaction. Example with a limit of 2: the first and second timeouts retry,
					// the third aborts, leaving 3 timeouts and 2 retries.
					if (_numRetries == _maxRetries) {
						_webRequest.Abort();
						OnTransactionFinished();
					}
					else {
						++_numRetries;
						
                        // Both counters rise together on every retry, so this condition holds only
                        // on the first retry and the event fires once per transaction.
                        if(_numRetries == 1 || _numTimeouts == 1) {
                            _eventManager.TriggerEvent(new AlvitiaEvent(AlvitiaEvents.PoorNetworkConnection, _request.id));
                        }

						// The stalled request is aborted and replaced by a new one with the same
						// headers and timeout, and the body is sent again.
						_webRequest.Abort();
						CreateWebRequest();
						SendWebRequest();
					}
				}
			break;
		}
	}
	
	public AlvitiaTransactionAction FinalizeTransaction() {
		AlvitiaTransactionAction action = new AlvitiaTransactionAction() {
			result 		= _result,
			request 	= _request,
            response    = _response
        };
		
		return action;
	}
	
	void SendTransaction() {
		_timeInProgress = 0.0f;
		
		CreateWebRequest();
		_state = AlvitiaTransactionState.InProgress;
		// The start time is stamped on the first send only; retries do not move it, so the
		// recorded duration includes every attempt.
		_startTime = DateTime.Now;
		
		SendWebRequest();
	}
	
	void CreateWebRequest() {
		_webRequest = AlvitiaWebRequestFactory.Create(_webRequestType, _request.host);
		_webRequest.Method = AlvitiaHTTPMethods.Post;
		_webRequest.Timeout = _timeout;
		
		if (_request.headers != null) {
			foreach (var header in _request.headers) {
				_webRequest.SetRequestHeader(header.Key, header.Value);
			}
		}
	}
	
	void SendWebRequest() {
		// The body is serialised to JSON and encoded as UTF-8 on every send, including retries.
		var data = Json.Writer.Write(_request.data, false, "    ", 1024);
		
		var bytes = System.Text.Encoding.UTF8.GetBytes(data);
		_webRequest.Send(bytes);
	}

	void OnTransactionFinished() {
		_endTime = DateTime.Now;
		_bytesSent = _webRequest.BytesUploaded;

		var responseData = _webRequest.ResponseData;
		// transactionResponseCode starts as the HTTP status and is replaced by the body's "code"
		// field when that field is numeric. responseCode starts as OK and is replaced by a numeric
		// "ir_code" field. Fields that are missing or not numeric leave the defaults in place.
		if (responseData != null) {
			_bytesReceived = responseData.Length;
			var responseString = System.Text.Encoding.UTF8.GetString(responseData);	
			
			try {
				_response.result = Json.Parser.Parse(responseString);
				_response.responseCode = AlvitiaResponseCode.OK;
		        _response.transactionResponseCode = _webRequest.ResponseCode;
				
		        var transactionResponseCode = _response.result["code"];
		        if (transactionResponseCode.IsNumber) {
	                _response.transactionResponseCode = (AlvitiaHTTPCode)transactionResponseCode.AsInt;
		        }
		        var alvitiaResponseCode = _response.result["ir_code"];
		        if (alvitiaResponseCode.IsNumber) {
	                _response.responseCode = (AlvitiaResponseCode)alvitiaResponseCode.AsInt;
		        }
			}
			catch (Json.Parser.ParseException) {	
				// Text that fails to parse is treated the same as a missing body: a Null result
				// with bad-request codes.
				_response.result 					= Json.Factory.Null;
				_response.responseCode				= AlvitiaResponseCode.ERROR_BAD_REQUEST;
				_response.transactionResponseCode	= AlvitiaHTTPCode.BAD_REQUEST;
			}
		}
		else {
			_response.result 					= Json.Factory.Null;
			_response.responseCode				= AlvitiaResponseCode.ERROR_BAD_REQUEST;
			_response.transactionResponseCode	= AlvitiaHTTPCode.BAD_REQUEST;
		}
		
		_response.headers					= _webRequest.ResponseHeaders;
		_response.error                     = _webRequest.Error;
		_response.httpResponseCode			= _webRequest.ResponseCode;
		
		_state = AlvitiaTransactionState.Finished;
		
		// A transport error decides first and marks the result Errored even when the body parsed.
		// Otherwise the transaction code alone picks Success (OK) or Failed (any other value).
		if (_webRequest.IsError) {
			_result = AlvitiaTransactionResult.Errored;
			return;
		}
		
		if (_response.transactionResponseCode == AlvitiaHTTPCode.OK) {
			_result = AlvitiaTransactionResult.Success;
		}
		else {
            _result = AlvitiaTransactionResult.Failed;
		}
	}

    /// <summary>
    /// Builds a snapshot for display. Codes and error text fall back to zero and empty once
    /// Teardown has nulled the response. Both header maps are copied into new dictionaries, so
    /// later changes to the live maps do not show in the snapshot.
    /// </summary>
    public AlvitiaTransactionStat CreateStatFromTransaction() {
        
        AlvitiaTransactionStat stat = new AlvitiaTransactionStat() {
            id                      = _request.id,
            host                    = _request.host,
            controller              = _request.controller,
            action                  = _request.action,
            startTime               = _startTime,
            endTime                 = _endTime,
            bytesSent               = _bytesSent,
            bytesReceived           = _bytesReceived,
            responseCode            = (AlvitiaResponseCode)(_response == null ? 0 : (int)_response.responseCode),
            httpResponseCode        = (AlvitiaHTTPCode)(_response == null ? 0 : (int)_response.httpResponseCode),
            transactionResponseCode = (AlvitiaHTTPCode)(_response == null ? 0 : (int)_response.transactionResponseCode),
            numTimeouts             = _numTimeouts,
            numRetries              = _numRetries,
            error                   = _response == null ? string.Empty : _response.error,
            result                  = _result,

            requestHeaderes         = new Dictionary<string, string>(_request.headers),
            responseHeaders         = _response == null || _response.headers == null ? null : new Dictionary<string, string>(_response.headers),
            requestData             = Json.Writer.Write(_request.data, true, "    ", 1024),
            responseData            = _response == null ? string.Empty : Json.Writer.Write(_response.result, true, "    ", 1024)
        };

        return stat;
    }
}
