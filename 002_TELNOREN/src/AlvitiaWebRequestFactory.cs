/*
 * Puts two HTTP backends behind the single IAlvitiaWebRequest interface, and Create picks which
 * one to build. The UnityWebRequest variant forwards nearly every member to one UnityWebRequest.
 * The HttpWebRequest variant runs a chain of asynchronous callbacks: open the request stream,
 * write the body, get the response, then read it in repeated chunks into memory. Those callbacks
 * run on threads other than the caller's, so they update shared counters through Interlocked. They
 * end by setting a ManualResetEvent, whether the chain succeeds or fails. Callers set Method,
 * headers and Timeout before Send, then poll IsDone or Progress and read ResponseData.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using UnityEngine.Experimental.Networking;

/// <summary>
/// Builds JSON web requests through either UnityWebRequest or HttpWebRequest behind the same
/// IAlvitiaWebRequest surface, so callers can switch backends without other changes.
/// </summary>
public static class AlvitiaWebRequestFactory
{
    private class AlvitiaUnityWebRequest : IAlvitiaWebRequest
    {
        private UnityWebRequest _req;

        public AlvitiaUnityWebRequest( AlvitiaHost host ) : base()
        {
            _req = new UnityWebRequest();
            _req.url = host.ToString();
            // The buffer handler keeps the whole response in memory, so ResponseData can return it
            // after completion.
            _req.downloadHandler = new DownloadHandlerBuffer();
            _req.SetRequestHeader( "Content-Type","application/json" );
        }

        public string URL { get { return _req.url; } }
        public string Method { get { return _req.method; } set { _req.method = value; } }
        public float Timeout { get; set; }
        /// <summary>
        /// Upload and download each count for half; for example, a finished upload (1.0) with
        /// download at 0.4 gives (1.0 + 0.4) * 0.5 = 0.7.
        /// </summary>
        public float Progress { get { return ( _req.uploadProgress + _req.downloadProgress ) * .5f; } }
        public Int64 BytesDownloaded { get { return (Int64)_req.downloadedBytes; } }
        public Int64 BytesUploaded { get { return (Int64)_req.uploadedBytes; } }
        public bool IsDone { get { return _req.isDone; } }
        public bool IsError { get { return _req.isError; } }
        public string Error { get { return _req.error; } }
        /// <summary>
        /// A negative responseCode is clamped to 0, so callers get 0 rather than a negative enum
        /// value.
        /// </summary>
        public AlvitiaHTTPCode ResponseCode { get { var code = _req.responseCode; if ( code < 0 ) { code = 0; } return (AlvitiaHTTPCode)code; } }
        public byte[] ResponseData { get { return _req.downloadHandler.data; } }
        public Dictionary<string,string> ResponseHeaders { get { return _req.GetResponseHeaders(); } }

        public void SetRequestHeader( string name, string value )
        {
            _req.SetRequestHeader( name, value );
        }

        public void Abort()
        {
            _req.Abort();
        }

        public void Send( byte[] data )
        {
            // The body is attached as a raw upload handler just before sending, so Method and
            // headers must already be set.
            _req.uploadHandler = new UploadHandlerRaw( data );
            _req.Send();
        }

        public void Teardown()
        {
            _req.Dispose();
        }
    }

    /// <summary>
    /// Each stage of the request is a Begin/End callback, and every stage either starts the next
    /// one or records an error and sets _isAsyncDone.
    /// </summary>
    private class AlvitiaHTTPWebRequest : IAlvitiaWebRequest
    {
        private HttpWebRequest _req;
        private HttpWebResponse _resp;
        private byte[] _responseData;
        private Int64 _bytesUploaded;
        private Int64 _bytesDownloaded;
        private float _uploadProgress;
        private float _downloadProgress;
        /// <summary>
        /// Starts unset; the callback chain sets it on success or on any caught failure, and IsDone
        /// reads it without blocking.
        /// </summary>
        private ManualResetEvent _isAsyncDone = new ManualResetEvent( false );
        private bool _isError;
        private string _error;

        public AlvitiaHTTPWebRequest( AlvitiaHost host ) : base()
        {
            _req = (HttpWebRequest) WebRequest.Create( host.ToString() );
            _req.UserAgent = "AlvitiaNet";
            _req.ContentType = "application/json";
            _req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        }

        public string URL { get { return _req.RequestUri.ToString(); } }
        public string Method { get { return _req.Method; } set { _req.Method = value; } }
        /// <summary>
        /// Timeout is given in seconds and stored as milliseconds on both the connect and
        /// read/write timeouts; for example, 2.5 becomes 2500, and the int cast drops any fraction
        /// of a millisecond.
        /// </summary>
        public float Timeout { get { return (float)_req.Timeout / 1000.0f; } set { _req.Timeout = (int)( value * 1000.0f ); _req.ReadWriteTimeout = (int)( value * 1000.0f ); } }
        public float Progress { get { return ( _uploadProgress + _downloadProgress ) * .5f; } }
        public Int64 BytesDownloaded { get { return _bytesDownloaded; } }
        public Int64 BytesUploaded { get { return _bytesUploaded; } }
        /// <summary>
        /// WaitOne(0) returns at once, reporting whether the event has been set.
        /// </summary>
        public bool IsDone { get { return _isAsyncDone.WaitOne( 0 ); } }
        public bool IsError { get { return _isError; } }
        public string Error { get { return _error; } }
        /// <summary>
        /// Stays 0 until GetResponseCallback stores a response, which can include an error response
        /// taken from a WebException.
        /// </summary>
        public AlvitiaHTTPCode ResponseCode { get { return _resp == null ? 0 : (AlvitiaHTTPCode)_resp.StatusCode; } }
        public byte[] ResponseData { get { return _responseData; } }

        public Dictionary<string,string> ResponseHeaders
        {
            get
            {
                // Stays null while no response exists, so callers must allow for a null
                // dictionary.
                Dictionary<string,string> headers = null;
                if ( _resp != null )
                {
                    headers = new Dictionary<string,string>();
                    var respHeaders = _resp.Headers;
                    var keys = respHeaders.Keys;
                    // Keys and values are copied by index from the response's header collection.
                    for ( int i = 0, l = respHeaders.Count; i < l; ++i )
                    {
                        var key = keys[i];
                        var val = respHeaders[i];
                        headers.Add( key, val );
                    }
                }
                return headers;
            }
        }

        public void SetRequestHeader( string name, string value )
        {
            // Headers.Set replaces any value already stored under that name.
            _req.Headers.Set( name, value );
        }

        public void Abort()
        {
            _req.Abort();
        }

        public void Send( byte[] data )
        {
            // The length is set from the body before the stream is opened, so data must not be
            // null.
            _req.ContentLength = data.Length;
            // Each send uses the system's configured proxy.
            _req.Proxy = WebRequest.GetSystemWebProxy();

            var asyncRequestState = new AsyncRequestState();
            asyncRequestState.data = data;
            asyncRequestState.request = _req;
                
            try
            {
                // Starts the chain; if the call throws at once, the request is marked as failed
                // and done right away.
                _req.BeginGetRequestStream( GetRequestCallback, asyncRequestState );
            }
            catch ( Exception e )
            {
                _isError = true;
                _error = e.Message;
                _isAsyncDone.Set();
            }
        }

        public void Teardown()
        {
            // Aborting ends any pending callback; that callback's catch then records the error and
            // sets the done event.
            _req.Abort();
        }

        /// <summary>
        /// Carries the body and the open stream from GetRequestCallback to WriteCallback.
        /// </summary>
        private class AsyncRequestState
        {
            public byte[] data;
            public HttpWebRequest request;
            public System.IO.Stream requestStream;
        }

        /// <summary>
        /// Carries response state across repeated ReadCallBack calls; the 16384-byte buffer is
        /// reused for each read, and the chunks build up in result.
        /// </summary>
        private class AsyncResponseState
        {
            public HttpWebRequest request;
            public HttpWebResponse response;
            public System.IO.Stream responseStream;
            public byte[] buffer = new byte[ 16384 ];
            public System.IO.MemoryStream result = new System.IO.MemoryStream();
        }

        private void GetRequestCallback( IAsyncResult ar )
        {
            AsyncRequestState asyncState = (AsyncRequestState)ar.AsyncState;
            System.IO.Stream requestStream = null;
            
            try
            {
                // Get the RequestStream
                requestStream = _req.EndGetRequestStream( ar );
                asyncState.requestStream = requestStream;
                
                // Write to the RequestStream
                Interlocked.Exchange( ref _bytesUploaded, 0 );
                // The counters are reset before writing, so Progress starts from zero for this
                // upload.
                Interlocked.Exchange( ref _uploadProgress, 0.0f );
                // The whole body goes out in a single asynchronous write.
                requestStream.BeginWrite( asyncState.data, 0, asyncState.data.Length, WriteCallback, asyncState );
            }
            catch ( Exception e )
            {
                // Each callback's catch closes any stream it opened, stores the exception message
                // and sets the done event, so a failure at any stage ends the request with IsError
                // true.
                if ( requestStream != null )
                {
                    requestStream.Close();
                }
                _isError = true;
                _error = e.Message;
                _isAsyncDone.Set();
            }
        }

        private void WriteCallback( IAsyncResult ar )
        {
            var asyncState = (AsyncRequestState)ar.AsyncState;
            System.IO.Stream requestStream = null;

            try
            {
                // Write the post data to the request stream
                requestStream = asyncState.requestStream;
                requestStream.EndWrite( ar );
                // The upload count jumps straight to the full length once EndWrite returns; there
                // is no partial upload progress.
                Interlocked.Exchange( ref _bytesUploaded, asyncState.data.Length );
                // The request stream is closed before the response is requested.
                requestStream.Close();
                
                // Start the asynchronous operation to get the response
                var respState = new AsyncResponseState();
                respState.request = asyncState.request;
                asyncState.request.BeginGetResponse( GetResponseCallback, respState );
            }
            catch ( Exception e )
            {
                if ( requestStream != null )
                {
                    requestStream.Close();
                }
                _isError = true;
                _error = e.Message;
                _isAsyncDone.Set();
            }
        }

        private void GetResponseCallback( IAsyncResult ar )
        {
            var asyncState = (AsyncResponseState)ar.AsyncState;
            System.IO.Stream responseStream = null;
            
            try
            {
                // End the get response operation
                var request = asyncState.request;
                // A WebException that carries a response, such as one with an error status, is
                // treated as a normal response so its status and body can still be read; one
                // without a response is rethrown to the outer catch.
                try
                {
                    asyncState.response = (HttpWebResponse)request.EndGetResponse( ar );
                }
                catch ( WebException we )
                {
                    if ( we.Response == null )
                    {
                        throw;
                    }
                    asyncState.response = (HttpWebResponse)we.Response;
                }
                _resp = asyncState.response;

                // Start reading data from the response stream
                responseStream = asyncState.response.GetResponseStream();
                asyncState.responseStream = responseStream;
                Interlocked.Exchange( ref _bytesDownloaded, 0 );
                // Having a response means the upload half is complete, so upload progress is set
                // to 1.
                Interlocked.Exchange( ref _uploadProgress, 1.0f );
                Interlocked.Exchange( ref _downloadProgress, 0.0f );
                responseStream.BeginRead( asyncState.buffer, 0, asyncState.buffer.Length, ReadCallBack, asyncState );
            }
            catch ( Exception e )
            {
                if ( responseStream != null )
                {
                    responseStream.Close();
                }
                _isError = true;
                _error = e.Message;
                _isAsyncDone.Set();
            }
        }

        private void ReadCallBack( IAsyncResult asyncResult )
        {
            var asyncState = (AsyncResponseState)asyncResult.AsyncState;
            System.IO.Stream responseStream = null;
            int read = 0;

            try
            {
                responseStream = asyncState.responseStream;
                read = responseStream.EndRead( asyncResult );

                // EndRead returns 0 at end of stream, which ends the read loop.
                if ( read > 0 )
                {
                    asyncState.result.Write( asyncState.buffer, 0, read );
                    Interlocked.Add( ref _bytesDownloaded, read );
                    var contentLength = _resp.ContentLength;
                    if ( contentLength > 0 )
                    {
                        // Only a known length gives a fraction; for example, 8192 of 32768 bytes
                        // gives 0.25. If ContentLength is not positive, download progress stays 0
                        // until completion sets it to 1.
                        Interlocked.Exchange( ref _downloadProgress, ( (float)_bytesDownloaded / (float)contentLength ) );
                    }
                    // Queues the next chunk into the same buffer, so reads never overlap.
                    responseStream.BeginRead( asyncState.buffer, 0, asyncState.buffer.Length, ReadCallBack, asyncState );
                }
                else
                {
                    // ONCOMPLETE
                    responseStream.Close();
                    // ResponseData is assigned before the event is set, so a caller that sees
                    // IsDone true can read it.
                    _responseData = asyncState.result.ToArray();
                    asyncState.result.Close();
                    Interlocked.Exchange( ref _downloadProgress, 1.0f );
                    _isAsyncDone.Set();
                }
            }
            catch ( Exception e )
            {
                if ( responseStream != null )
                {
                    responseStream.Close();
                }
                _isError = true;
                _error = e.Message;
                _isAsyncDone.Set();
            }
        }
    }

    /// <summary>
    /// Builds the backend chosen by type; any other enum value throws a plain Exception.
    /// </summary>
    public static IAlvitiaWebRequest Create( AlvitiaWebRequestType type, AlvitiaHost host )
    {
        IAlvitiaWebRequest req;

        switch ( type )
        {
            case AlvitiaWebRequestType.UnityWebRequest:
                req = new AlvitiaUnityWebRequest( host );
                break;

            case AlvitiaWebRequestType.HTTPWebRequest:
                req = new AlvitiaHTTPWebRequest( host );
                break;

            default:
                throw new Exception();
        }

        return req;
    }
}
