/*
 * Carries one batched analytics upload through a single HTTP round trip. AvroWrapper calls Init
 * with the encoded multipart body and its event count, then runs SendPayload as a coroutine, which
 * posts the body and stores the status code and response text. AvroWrapper polls RequestFinished,
 * then calls ReadResponse, which sorts the result into success, failure, or failure with retry by
 * setting the RequestFailed and RetryRequest flags. A retry resends the same payload by running
 * SendPayload again on this same object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Networking;
using Avro;
using Avro.Generic;
using Avro.Specific;
using Avro.IO;
using Avro.File;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace selvavia
{
    public class AvroRequest
    {
        /// <summary>
        /// Named status codes for the checks in ReadResponse. Of these, only 200, 400, 401, 403,
        /// 408 and 500 are referenced, always cast to int.
        /// </summary>
        enum AvroHttpStatus
        {
            HTTP_STATUS_OK = 200,      /* OK */
            HTTP_STATUS_NO_CONTENT = 204,      /* No Content */

            HTTP_STATUS_BAD_REQUEST = 400,      /* Bad Request */
            HTTP_STATUS_UNAUTHORIZED = 401,      /* Unauthorized */
            HTTP_STATUS_PAYMENT_REQUIRED = 402,  /* Payment required */
            HTTP_STATUS_FORBIDDEN = 403,      /* Forbidden */
            HTTP_STATUS_NOT_FOUND = 404,      /* Not found */
            HTTP_STATUS_METHOD_NOT_ALLOWED = 405,      /* Method Not Allowed */
            HTTP_STATUS_NOT_ACCEPTABLE = 406,      /* Not Acceptable */
            HTTP_STATUS_PROXY_AUTH_REQUIRED = 407,      /* Proxy Authentication Required */
            HTTP_STATUS_REQUEST_TIMEOUT = 408,      /* Request Timeout */
            HTTP_STATUS_CONFLICT = 409,      /* Conflict */
            HTTP_STATUS_GONE = 410,      /* Gone */
            HTTP_STATUS_LENGTH_REQUIRED = 411,  /* Length Required */
            HTTP_STATUS_PRECONDITION_FAILED = 412,      /* Precondition Failed */
            HTTP_STATUS_REQ_ENTITY_TOO_LARGE = 413,  /* Request Entity Too Large */
            HTTP_STATUS_REQ_URI_TOO_LONG = 414,  /* Request URL Too Long */
            HTTP_STATUS_UNSUPPORTED_MEDIA_TYPE = 415,      /* Unsupported Media Type */
            HTTP_STATUS_REQ_RANGE_NOT_SATISFIABLE = 416,  /* Requested Range Not Satisfiable */
            HTTP_STATUS_EXPECTATION_FAILED = 417,      /* Expectation Failed */

            HTTP_STATUS_INTERNAL_SERVER_ERROR = 500,      /* Internal Server Error */
            HTTP_STATUS_NOT_IMPLEMENTED = 501,      /* Not Implemented */
            HTTP_STATUS_BAD_GATEWAY = 502,      /* Bad Gateway */
            HTTP_STATUS_SERVICE_UNAVAILABLE = 503,      /* Service Unavailable */
            HTTP_STATUS_GATEWAY_TIMEOUT = 504,      /* Gateway Timeout */
            HTTP_STATUS_HTTP_VERSION_NOT_SUPPORTED = 505       /* HTTP Version Not Supported */
        }

        /// <summary>
        /// Status code and body text from the most recent SendPayload, read later by ReadResponse.
        /// </summary>
        private struct AvroResponse
        {
            public string responseMsg;
            public int httpCode;            
        }
        /// <summary>
        /// Set by ReadResponse on every non-success path and never cleared by this class.
        /// AvroWrapper reads it to decide whether to drop the batch.
        /// </summary>
        public bool m_failedSend = false;
        /// <summary>
        /// Set by ReadResponse only for codes it treats as transient. SendPayload clears it at the
        /// start of each attempt.
        /// </summary>
        public bool m_retryRequest = false;

        private bool m_requestBusy = false;
        private byte[] m_transportPayload;
        private int m_totalEvents;
        private AvroResponse m_responsePayload;
        

        /// <summary>
        /// Cleared when SendPayload starts and set once the response is stored. AvroWrapper polls
        /// it to move the request from pending to finished.
        /// </summary>
        public bool RequestFinished
        {
            get
            {
                return m_requestBusy;
            }
            set
            {
                m_requestBusy = value;
            }
        }

        public bool RetryRequest
        {
            get
            {
                return m_retryRequest;
            }
            set
            {
                m_retryRequest = value;
            }
        }
        public bool RequestFailed
        {
            get
            {
                return m_failedSend;
            }
            set
            {
                m_failedSend = value;
            }
        }

        /// <summary>
        /// The exact multipart body passed to Init; it is resent unchanged on retry.
        /// </summary>
        public byte[] GetPayload
        {
            get
            {
                return m_transportPayload;
            }
        }

        public int PayloadSize
        {
            get
            {
                return m_transportPayload.Length;
            }
        }

        /// <summary>
        /// Number of queued parts in the batch. ReadResponse compares it with the counts the server
        /// reports.
        /// </summary>
        public int GetTotalEvents
        {
            get
            {
                return m_totalEvents;
            }
        }
        /// <summary>
        /// Must run before SendPayload, because PayloadSize and the upload both use the stored
        /// payload. It also resets the stored response.
        /// </summary>
        public void Init(byte[] payload, int totalEvents)
        {
            m_transportPayload = payload;
            m_totalEvents = totalEvents;
            m_responsePayload = new AvroResponse();
        }

        /// <summary>
        /// The URL is TalraTecURL, then the configured path, then the uuid, then
        /// "&amp;platform=android". For uuid "u1", the path part becomes the configured path
        /// followed by "u1&amp;platform=android".
        /// </summary>
        public IEnumerator SendPayload(string uuid)
        {
            // An empty or null uuid is replaced by "unknown" so the uid query is never blank.
            if(uuid == string.Empty)
            { 
                uuid = "unknown";
            }            
            RequestFinished = false;
            RetryRequest = false;
            // The base URL comes from the wrapper singleton, so TalraTecURL must be set before the
            // first send.
            var endpoint = AvroWrapper.instance.TalraTecURL;
            string avroPath = AvroConfig.m_avroGamePath;

            if (string.IsNullOrEmpty(uuid))
            {
                uuid = "unknown";
            }

            avroPath += uuid.ToString();

            avroPath += '&';
            avroPath += "platform=";
            string currentPlatform = string.Empty;
            // The platform query value is always "android" here.
            currentPlatform = "android";

            avroPath += currentPlatform;
            endpoint += avroPath;

            // A POST whose raw body is the whole multipart payload, with the response buffered so
            // its text can be read afterwards.
            UnityWebRequest request = new UnityWebRequest(endpoint,"POST");
            UploadHandler uploader = new UploadHandlerRaw(m_transportPayload);
            request.uploadHandler = uploader;

            DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer();
            request.downloadHandler = downloadHandler;
            request.SetRequestHeader("Accept", "application/json");
            request.SetRequestHeader("x-swarm-ticket", "TICKET_PLACEHOLDER");

            // The boundary must match the one AvroWrapper writes between parts; both read
            // AvroConfig.m_boundaryString.
            string contentBoundary = "multipart/mixed;boundary=";
            contentBoundary += AvroConfig.m_boundaryString;
            request.SetRequestHeader("Content-Type", contentBoundary);
            
            // Suspends the coroutine until the request completes or fails, and only then reads the
            // code and text.
            yield return request.Send();             
            
            m_responsePayload.httpCode = (int)request.responseCode;

            // If the text cannot be read, the failure is logged and responseMsg keeps its previous
            // value; RequestFinished is still set below.
            try
            {
                m_responsePayload.responseMsg = request.downloadHandler.text;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Failed to get download text!  " + ex.Message);
            }

            RequestFinished = true;
        }

        /// <summary>
        /// Call only after RequestFinished is true. It sets the flags but never clears them, so it
        /// relies on the values left by earlier calls and by SendPayload.
        /// </summary>
        public void ReadResponse()
        {
            if (m_responsePayload.httpCode == (int)AvroHttpStatus.HTTP_STATUS_OK)
            {
                // A 200 reply is expected to be JSON with the fields NoErrors, Errors,
                // EventsInRequest and EventsQueued.
                JObject avroJSON = JObject.Parse(m_responsePayload.responseMsg);

                bool isErrorFree = (bool)avroJSON.SelectToken("NoErrors");

                // A reported error marks the batch failed, but not for retry, so the wrapper drops
                // it.
                if (!isErrorFree)
                {
                    //error condtion - were going to destroy the batch and report in console
                    Debug.LogWarning("Error in sending the batch requests!");

                    Debug.LogWarning(avroJSON.SelectToken("Errors").ToString());
                    m_failedSend = true;
                }

                int requestedEvents = (int)avroJSON.SelectToken("EventsInRequest");
                int queuedEvents = (int)avroJSON.SelectToken("EventsQueued");


                // Every part must be queued. For example, if 5 parts are sent and the server
                // reports 5 requested but 4 queued, the send is marked failed and not retried.
                if(queuedEvents != m_totalEvents || queuedEvents != requestedEvents)
                {
                    string err = "Batch send failed! " + requestedEvents.ToString() + " events requested, only " + queuedEvents.ToString() + " queued!";
                    m_failedSend = true;
                    Debug.LogWarning(err);
                }
                else
                {
                    Debug.Log("Avro request succeeded!");
                }
            }
            //if network failure occurs we want to retry the same request
            else if(m_responsePayload.httpCode == 0 || m_responsePayload.httpCode == (int)AvroHttpStatus.HTTP_STATUS_REQUEST_TIMEOUT ||
                m_responsePayload.httpCode >= (int)AvroHttpStatus.HTTP_STATUS_INTERNAL_SERVER_ERROR  || m_responsePayload.httpCode == (int)AvroHttpStatus.HTTP_STATUS_UNAUTHORIZED ||
                m_responsePayload.httpCode == (int)AvroHttpStatus.HTTP_STATUS_FORBIDDEN)
            {
                //retry condition
                Debug.LogWarning("Network failure reported!  Retrying send");
                // Codes 0, 401, 403, 408 and any code of 500 or above mark the send for retry, and
                // also as failed.
                m_retryRequest = true;
                m_failedSend = true;                
            }
            else if(m_responsePayload.httpCode >= (int)AvroHttpStatus.HTTP_STATUS_BAD_REQUEST)
            {
                // Other codes from 400 to 499 fail the batch without a retry.
                string errorMsg = "Request failed!  Response code: ";
                errorMsg += m_responsePayload.httpCode.ToString();
                Debug.LogWarning(errorMsg);                

                Debug.LogWarning("Failure Msg: " + m_responsePayload.responseMsg);

                m_failedSend = true;
            }
            else
            {
                // Anything else, such as 204 or a redirect, is treated as an unknown failure and
                // the batch is dropped.
                Debug.LogWarning("Unknown error!  Response Code: " + m_responsePayload.httpCode.ToString());
                Debug.LogWarning("Failure Msg: " + m_responsePayload.responseMsg);
                m_failedSend = true;
            }
        }

        
    }
}
