/*
 * Collects analytics events as Avro binary records and uploads them in multipart batches from one
 * scene component. Callers read the instance property first, which runs Init. They then load
 * schemas by event name with ParseFingerprintFile. QueueAnalyticsEvent or QueueEvent checks a
 * queue cap and starts SetupAvroBuffer, which validates the record against its schema and
 * fingerprint and passes the bytes to EncodeAvroPayload; that method turns them into one multipart
 * part in the game queue. Each frame, Update drives a small state machine: once per batch interval
 * it moves all queued parts into one AvroRequest and sends it, then reads the response and
 * retries, drops or finishes that batch before the next one is sent.
 */
using System;
using System.Net;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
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
	
    public class AvroWrapper : MonoBehaviour
    {
			
		// Private Objects /////////////////////////////
        public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Only kSuccess and kQueueMaxed are returned, as 0 and 1, by the two queue methods.
        /// </summary>
        enum ErrorConditions
        {
            kSuccess,
            kQueueMaxed,
            kFingerprintMismatch,
            kInvalidEventData,
            kAvroRecordFailed
        }

        /// <summary>
        /// The usual cycle is NoActive, then Pending (set when a batch is built), then Finished
        /// (once the request reports done), then back to NoActive through cleanup. Finished can
        /// also lead to Retry, which returns to Pending, or to Failed, which ends in cleanup.
        /// </summary>
        enum AvroRequestState
        {
            kNoActiveRequest,
            kRequestPending,
            kRequestFinished,
            kRetryRequest,
            kRequestFailed
        }

        /// <summary>
        /// Cached singleton, filled lazily by the instance getter.
        /// </summary>
        private static AvroWrapper avroWrapper;
        /// <summary>
        /// Encoded multipart parts waiting for the next batch; the queue cap is checked against its
        /// count.
        /// </summary>
        private List<byte[]> m_avroGameQueue;
        /// <summary>
        /// Snapshot of the game queue for the batch being built; it is recreated at each batch and
        /// emptied once copied.
        /// </summary>
        private List<byte[]> m_avroNetworkProcessingQueue;

        /// <summary>
        /// Recomputed on every queue call: m_maxQueueNumber normally, or m_maxFailedQueue while a
        /// retry is under way.
        /// </summary>
        private int m_queueCap;
        /// <summary>
        /// True from the first resend of a batch until CleanupActiveRequest, which raises the queue
        /// cap from 15 to 20 meanwhile.
        /// </summary>
        private bool m_networkFailure;
        /// <summary>
        /// Seconds since the last batch check. It keeps growing while a request is pending, so a
        /// batch can go out right after the previous one clears.
        /// </summary>
        private float m_timeElapsed = 0f;
        private float m_heartbeatTimeElapsed = 0f;
        /// <summary>
        /// A new GUID on each Init, stamped onto every event as session_id.
        /// </summary>
        private string m_sessionID;
        /// <summary>
        /// Unix seconds at Init, sent with every event as session_time_sec.
        /// </summary>
        private long m_sessionStartTime;
        /// <summary>
        /// Heartbeats are queued only while this is true. Init resets it, so callers set
        /// InitializeBoilerplate afterwards.
        /// </summary>
        private bool m_boilerplateInit = false;
        //data members for baseline events
        private string m_profile_id;
        private string m_platform_id;        
        private bool m_isJacked;
        private string m_build_version;        
        private string m_device_id;
        private string m_platform_type;
        private string m_social_id;
        /// <summary>
        /// Written into every part header and the closing delimiter; it must match the Content-Type
        /// boundary that AvroRequest sends.
        /// </summary>
        string boundaryString = AvroConfig.m_boundaryString;
        //data for retry attempts
        private int m_retryCounter = 0;
        private float m_retryTimeElapsed = 0f;
        /// <summary>
        /// Set while the game queue is being moved into a batch, so a second move cannot start at
        /// the same time.
        /// </summary>
        private bool m_queueBusy = false;

        /// <summary>
        /// The one batch in flight; no new batch is built until this is cleaned up or replaced.
        /// </summary>
        private AvroRequest m_currentRequest;
        private AvroRequestState m_requestState = AvroRequestState.kNoActiveRequest;
        
        private bool m_isInitialized = false;
        #region NFE data
        /// <summary>
        /// Base URL that AvroRequest puts in front of the event path; it is empty until set through
        /// TalraTecURL.
        /// </summary>
        private string m_talraTecURL = string.Empty;        
        private int m_maxQueueNumber = 15;
        private int m_maxFailedQueue = 20;
        /// <summary>
        /// Seconds between batch attempts; a batch goes out only when the game queue is non-empty
        /// at that moment.
        /// </summary>
        private int m_batchProcessingTime = 15;
        /// <summary>
        /// Seconds between heartbeat events.
        /// </summary>
        private int m_heartbeatInterval = 60;
        private string m_uuid = string.Empty;
        /// <summary>
        /// Current wait before a later resend. Cleanup resets it to the initial interval, and each
        /// resend redraws it at random.
        /// </summary>
        private float m_retryTimerWait = 5.0f;
        private float m_retryTimerInitialInterval = 5.0f;
        /// <summary>
        /// Upper bound of the random wait per retry: 1.5 times the retry count.
        /// </summary>
        private float m_retryTimerMultiplier = 1.5f;
        #endregion
        #region unity default interface overrides
        void Start()
        {
            string jsonSchema = @"{""type"":""record"",""name"":""exampleSchemaTest"",""fields"":[{""name"":""event_id"",""type"":""string""},{""name"":""device_id"",""type"":""string""}]}";
            RecordSchema testSchema = Schema.Parse(jsonSchema) as RecordSchema;
        }
        #endregion
        #region public interface members        
        public string TalraTecURL
        {
            get
            {
                return m_talraTecURL;
            }
            set
            {
                m_talraTecURL = value;
            }
        }

        /// <summary>
        /// Gates QueueHeartbeatEvent; the identity properties below should be filled in before this
        /// is set true.
        /// </summary>
        public bool InitializeBoilerplate
        {
            get
            {
                return m_boilerplateInit;
            }
            set
            {
                m_boilerplateInit = value;
            }
        }

        public string ProfileID
        {
            get
            {
                return m_profile_id;
            }
            set
            {
                m_profile_id = value;
            }
        }

        /// <summary>
        /// Sent as the uid query of every upload and as the uuid field of heartbeats.
        /// </summary>
        public string UUID
        {
            get
            {
                return m_uuid;
            }
            set
            {
                m_uuid = value;
            }
        }

        public string PlatformID
        {
            get
            {
                return m_platform_id;
            }
            set
            {
                m_platform_id = value;
            }
        }
        
        public bool IsJacked
        {
            get
            {
                return m_isJacked;
            }
            set
            {
                m_isJacked = value;
            }
        }

        public string BuildVersion
        {
            get
            {
                return m_build_version;
            }
            set
            {
                m_build_version = value;
            }
        }
        
        public string DeviceID
        {
            get
            {
                return m_device_id;
            }
            set
            {
                m_device_id = value;
            }
        }

        public string PlatformType
        {
            get
            {
                return m_platform_type;
            }
            set
            {
                m_platform_type = value;
            }
        }

        public string SocialID
        {
            get
            {
                return m_social_id;
            }
            set
            {
                m_social_id = value;
            }
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC, with the fraction truncated.
        /// </summary>
        public static long GetSeconds()
        {
            return (long)(System.DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// Whole milliseconds since the Unix epoch in UTC, stamped on each event as event_time_abs.
        /// </summary>
        public static long GetMilliseconds()
        {
            return (long)(System.DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
        }
        #endregion

        /// <summary>
        /// Finds the component in the scene on first use and initialises it. If none exists, it
        /// logs a warning and returns null. Init runs only when the cached reference is empty, so
        /// the queue and the schema dictionary exist only after this getter has found the
        /// component.
        /// </summary>
        public static AvroWrapper instance
        {
            get
            {
                if (!avroWrapper)
                {
                    avroWrapper = FindObjectOfType(typeof(AvroWrapper)) as AvroWrapper;

                    if (!avroWrapper)
                    {
                        Debug.LogWarning("There needs to be one active AvroWrapper script on a GameObject in your scene.");                                                
                    }
                    else
                    {

                        avroWrapper.Init();
                    }
                }

                return avroWrapper;
            }
        }

        /// <summary>
        /// Creates the event queue and an empty schema table, and starts a new session. The network
        /// queue is created later, at batch time.
        /// </summary>
        private void Init()
        {
            m_avroGameQueue = new List<byte[]>();
            
            m_schemaFingerprints = new Dictionary<string, FingerprintSchemaDefs>();
            m_sessionID = System.Guid.NewGuid().ToString();
            m_sessionStartTime = GetSeconds();
            m_isInitialized = true;
            m_boilerplateInit = false;

        }

        /// <summary>
        /// A schema's 64-bit fingerprint together with its JSON text, keyed by schema name.
        /// </summary>
        struct FingerprintSchemaDefs
        {
            public long fingerprint;
            public string schemaDef;            
        }

        private Dictionary<string, FingerprintSchemaDefs> m_schemaFingerprints;
        /// <summary>
        /// Expects a JSON array of objects, each with a numeric fingerprint and a schema object
        /// holding a name. It loads only while the table is empty, so once any entry has loaded,
        /// later calls are ignored. Text that is not valid JSON is logged and ignored as a whole.
        /// </summary>
        public void ParseFingerprintFile(string text)
        {
            if(m_schemaFingerprints.Count > 0)
            {
                return;
            }
            JArray avroSFL = null;

            try
            {
                avroSFL = JArray.Parse(text);
            }
            catch
            {
                Debug.LogWarning("Unknown error when parsing fingerprint file.");
                return;
            }

            foreach(JObject entry in avroSFL)
            {
                try
                {
                    //getting all fingerprint data
                    long fingerprint = (long)entry.SelectToken("fingerprint");
                    // The schema object is kept as JSON text with CRLF pairs removed, which is
                    // what SetupAvroBuffer parses later.
                    string schema = entry.SelectToken("schema").ToString();
                    schema = schema.Replace("\r\n", string.Empty);

                    FingerprintSchemaDefs data = new FingerprintSchemaDefs();
                    data.fingerprint = fingerprint;
                    data.schemaDef = schema;

                  
                    string schemaName = entry.SelectToken("schema").SelectToken("name").ToString();
                    schemaName = schemaName.Replace("\"", string.Empty);
                    // A bad entry or a duplicate name throws here and is caught below, so that
                    // entry is skipped and the first entry for a name is kept.
                    m_schemaFingerprints.Add(schemaName, data);
                    
                }
                catch(Exception ex)
                {
                    Debug.LogWarning("Exception occurred: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up the schema by the event's event_name, applies the queue cap, and defers
        /// encoding to SetupAvroBuffer. The returned code reflects only the cap check, not whether
        /// encoding later succeeds.
        /// </summary>
        public int QueueAnalyticsEvent(Dictionary<string,object> eventData)
        {
            //lets make a copy of this since we're injecting some fields
            Dictionary<string, object> localEventData = new Dictionary<string, object>(eventData);
            string currentSchemaDef = string.Empty;
            long currentFingerprint = 0x0;

            // event_name must be present: the dictionary indexer throws outside the try block if
            // it is missing.
            string currentSchemaName = localEventData["event_name"].ToString();

            // An unknown event name is logged, and the event is still handed on with the default
            // schema text and fingerprint.
            try
            {

                currentSchemaDef = m_schemaFingerprints[currentSchemaName].schemaDef;
                currentFingerprint = m_schemaFingerprints[currentSchemaName].fingerprint;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Exception occurred: " + ex.Message);
            }

            if (m_networkFailure) {
                m_queueCap = m_maxFailedQueue;
            } else {
                m_queueCap = m_maxQueueNumber;
            }

            int qSize = 0;
            
            qSize = m_avroGameQueue.Count;
           
            // For example, with 15 parts already queued and no network failure, the next event is
            // rejected and 1 is returned; during a retry, up to 20 parts fit.
            if (qSize >= m_queueCap)
            {
                string errMsg = "Max Queue reached!  Schema is getting ignored for ";
                errMsg += currentSchemaDef;
                Debug.LogWarning(errMsg);
                return (int)ErrorConditions.kQueueMaxed;
            }

            StartCoroutine(SetupAvroBuffer(currentSchemaDef, currentFingerprint, localEventData));
            return (int)ErrorConditions.kSuccess;
        }

        /// <summary>
        /// Builds a heartbeat from the stored identity and session fields. It goes through the
        /// normal lookup, so a "heartbeat" schema must have been loaded, and it is subject to the
        /// queue cap.
        /// </summary>
        public void QueueHeartbeatEvent()
        {
            if(!m_boilerplateInit)
            {
                return;
            }
            Dictionary<string, object> heartbeatEvent = new Dictionary<string, object>();
            heartbeatEvent.Add("event_name", "heartbeat");
            heartbeatEvent.Add("profile_id", m_profile_id);
            heartbeatEvent.Add("session_id", m_sessionID);
            heartbeatEvent.Add("uuid", m_uuid);
            heartbeatEvent.Add("platform_id", m_platform_id);
            heartbeatEvent.Add("is_jacked", m_isJacked);            
            heartbeatEvent.Add("build_version", m_build_version);
            heartbeatEvent.Add("device_id", m_device_id);
            heartbeatEvent.Add("social_id", m_social_id);
            heartbeatEvent.Add("platform_type", m_platform_type);

            QueueAnalyticsEvent(heartbeatEvent);
        }

        /// <summary>
        /// Same cap check and deferred encoding as QueueAnalyticsEvent, except that the caller
        /// supplies the schema text and fingerprint directly, with no table lookup.
        /// </summary>
        public int QueueEvent(string schemaDefinition, long schemaFingerPrint, Dictionary<string,object> eventData)
        {
            Dictionary<string, object> localEventData = new Dictionary<string, object>(eventData);

            if(m_networkFailure) {
                m_queueCap = m_maxFailedQueue;
            } else {
                m_queueCap = m_maxQueueNumber;
            }

            int qSize = 0;            
            qSize = m_avroGameQueue.Count;
            
            if (qSize >= m_queueCap)
            {
                string errMsg = "Max Queue reached!  Schema is getting ignored for ";
                errMsg += schemaDefinition;
                Debug.LogWarning(errMsg);
                return (int)ErrorConditions.kQueueMaxed;
            }

            StartCoroutine(SetupAvroBuffer(schemaDefinition, schemaFingerPrint, localEventData));
            return (int)ErrorConditions.kSuccess;
        }

        /// <summary>
        /// Any failure here — a schema that will not parse, a fingerprint mismatch, a missing field
        /// or a write error — logs and ends the coroutine, so the event is dropped without reaching
        /// the queue.
        /// </summary>
        private IEnumerator SetupAvroBuffer(string schemaDefinition, long schemaFingerPrint, Dictionary<string,object> eventData)
        {
            // Waits one frame before encoding.
            yield return null;

            //frame time to allow initialization to happen.  Keeping the values from coming in prematurely

            RecordSchema recordSchema = null;
            GenericRecord eventRecord = null;

            try
            {
                recordSchema = Schema.Parse(schemaDefinition) as RecordSchema;
                eventRecord = new GenericRecord(recordSchema);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
                yield break;
            }
            //adding some meta data for everyone...
            eventData["event_time_abs"] = GetMilliseconds();
            // These keys overwrite any caller values of the same name. session_time_sec carries
            // the session start time, not the elapsed time.
            eventData["session_time_sec"] = m_sessionStartTime;
            eventData["session_id"] = m_sessionID;

            // Avro's 64-bit parsing fingerprint of the parsed schema must equal the supplied one,
            // so the fingerprint file and the schema text stay in step.
            long fingerprintTest = SchemaNormalization.ParsingFingerprint64(eventRecord.Schema);
            //couple of things to check... that schema definition is correct and fingerprint is correct
            if (schemaFingerPrint != fingerprintTest)
            {
                Debug.LogWarning("Schema fingerprint mismatch!");
                yield break;
            }

            //get all of the fields in the schema
            IList<Field> fieldList = eventRecord.Schema.Fields;

            //see if it matches incoming event data
            foreach (Field singleField in fieldList)
            {
                // Every schema field needs a value under the same key; keys in the event that the
                // schema lacks are ignored.
                string fieldName = singleField.Name;
                object eventValue = null;

                if(eventData.TryGetValue(fieldName, out eventValue))
                {
                    //everything checks out, going ahead and adding it to avro payload
                    eventRecord.Add(fieldName, eventValue);
                }
                else
                {
                    Debug.LogWarning("Event data doesn't match schema definition!  Event - "+eventData["event_name"] + "Field - "+fieldName);
                    yield break;
                }
            }

            ByteBufferOutputStream avroBuffer = new ByteBufferOutputStream();
            Avro.IO.Encoder avroEncoder = new BinaryEncoder(avroBuffer);

            // Writes the record in Avro binary form using the parsed schema.
            DefaultWriter avroWriter = new DefaultWriter(recordSchema);
            
            try {
                avroWriter.Write(eventRecord, avroEncoder);
            } catch (AvroException ex) {
                Debug.LogWarning(ex.Message);
                yield break;
            }

            avroBuffer.Flush();
            
            // Only the first MemoryStream in the buffer list is copied out as the record bytes.
            List<MemoryStream> bufferList = avroBuffer.GetBufferList();
            MemoryStream firstBuffer = bufferList[0];
            byte[] recordBytes = firstBuffer.ToArray();

            EncodeAvroPayload(schemaFingerPrint, recordBytes);

            yield break;
        }

        /// <summary>
        /// Each part is laid out as CRLF, "--", the boundary, two CRLFs, then the 8-byte
        /// fingerprint, then the record. With a 7-character boundary, the header is 15 bytes, the
        /// fingerprint sits at offset 15 and the record starts at offset 23.
        /// </summary>
        private void EncodeAvroPayload(long fingerprint, byte[] payload)
        {
            string partHeader = "\r\n--";
            partHeader += boundaryString;
            partHeader += "\r\n\r\n";

            byte[] headerPayload = Encoding.ASCII.GetBytes(partHeader);

            // Converting to network order before BitConverter makes the fingerprint bytes
            // big-endian on any host.
            byte[] fpPayload = System.BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(fingerprint));
            byte[] avroPayload = new byte[headerPayload.Length + fpPayload.Length + payload.Length];

            // The string length can be used as a byte count because ASCII encodes one byte per
            // character.
            Buffer.BlockCopy(headerPayload, 0, avroPayload, 0, partHeader.Length);
            Buffer.BlockCopy(fpPayload, 0, avroPayload, partHeader.Length, fpPayload.Length);
            Buffer.BlockCopy(payload, 0, avroPayload, fpPayload.Length + partHeader.Length, payload.Length);

            m_avroGameQueue.Add(avroPayload);
        }

        /// <summary>
        /// Advances both timers each frame. A new batch is considered only when no request is in
        /// flight or waiting to retry.
        /// </summary>
        public void Update()
        {
            m_timeElapsed += Time.deltaTime;
            m_heartbeatTimeElapsed += Time.deltaTime;
            
            if(!PendingRequestActive())
            {
                CheckBatchEvents();
            }

            // The heartbeat timer resets whether or not the heartbeat was queued.
            if(m_heartbeatTimeElapsed >= m_heartbeatInterval)
            {
                QueueHeartbeatEvent();
                m_heartbeatTimeElapsed = 0f;
            }
        }

        /// <summary>
        /// Steps the request state machine once and returns true while the current batch still
        /// blocks a new one, that is, while pending or retrying.
        /// </summary>
        private bool PendingRequestActive()
        {
            bool moveToNextQueue = false;
            switch(m_requestState)
            {
                case AvroRequestState.kNoActiveRequest:

                    moveToNextQueue = false;
                    break;

                case AvroRequestState.kRequestFinished:

                    // The finished request's response is read exactly once, on the frame after it
                    // reported done.
                    m_currentRequest.ReadResponse();
                    moveToNextQueue = false;

                    // A retry counts up and keeps batching blocked; the resend happens in the
                    // retry state.
                    if (m_currentRequest.RetryRequest)
                    {
                        m_retryCounter++;
                        m_requestState = AvroRequestState.kRetryRequest;
                        moveToNextQueue = true;
                    }
                    else if (m_currentRequest.RequestFailed)
                    {
                        // A failed batch is logged and cleaned up on the next Update call.
                        m_requestState = AvroRequestState.kRequestFailed;
                    }
                    else
                    {
                        CleanupActiveRequest();
                    }
                    break;

                case AvroRequestState.kRequestPending:
                    // Stays pending, and keeps batching blocked, until the request's coroutine has
                    // stored a response.
                    if(m_currentRequest.RequestFinished)
                    {
                        m_requestState = AvroRequestState.kRequestFinished;
                    }
                    moveToNextQueue = true;
                    break;

                case AvroRequestState.kRetryRequest:
                    moveToNextQueue = true;                    
                    m_retryTimeElapsed += Time.deltaTime;

                    // The first resend fires immediately; later ones wait for the randomly drawn
                    // interval.
                    if (m_retryTimeElapsed >= m_retryTimerWait || m_retryCounter == 1)
                    {
                        // Marks the network as failing so the queue cap rises while retrying.
                        m_networkFailure = true;
                        m_retryTimeElapsed = 0f;
                        StartCoroutine(m_currentRequest.SendPayload(m_uuid));
                        m_requestState = AvroRequestState.kRequestPending;

                        // The next wait is drawn between 0 and 1.5 times the retry count. For
                        // example, the first resend draws from 0 to 1.5 seconds, and a second
                        // failure waits that long and then draws from 0 to 3.
                        m_retryTimerWait = UnityEngine.Random.Range(0.0f, (m_retryTimerMultiplier * m_retryCounter));                        
                    }

                    break;

                case AvroRequestState.kRequestFailed:
                    //request completly failed.  Destroying the batch
                    Debug.LogWarning("Batch failed to send!  Destroying...");
                    CleanupActiveRequest();
                    break;

            }

            return moveToNextQueue;
        }

        /// <summary>
        /// Drops the request and resets the retry state, the failure flag and the wait time,
        /// returning to idle.
        /// </summary>
        private void CleanupActiveRequest()
        {
            m_currentRequest = null;
            m_networkFailure = false;
            m_retryCounter = 0;
            m_retryTimeElapsed = 0f;            
            m_retryTimerWait = m_retryTimerInitialInterval;
            m_requestState = AvroRequestState.kNoActiveRequest;
        }

        /// <summary>
        /// Runs once the batch timer reaches m_batchProcessingTime. The timer resets even when
        /// nothing was sent, so an empty queue waits a full interval again.
        /// </summary>
        private void CheckBatchEvents()
        {
            if(m_timeElapsed >= m_batchProcessingTime)
            {
                int qSize = 0;

                qSize = m_avroGameQueue.Count;

                if (qSize > 0 && !m_queueBusy)
                {
                    m_queueBusy = true;
                    Debug.Log("Batching events");
                    // Events queued after this copy go into the next batch.
                    m_avroNetworkProcessingQueue = new List<byte[]>(m_avroGameQueue);
                    m_avroGameQueue.Clear();                    
                    SendAvroEvents();
                }

                m_timeElapsed = 0f;
            }
        }

        /// <summary>
        /// Builds the payload and sets the pending state before the send coroutine starts.
        /// </summary>
        private void SendAvroEvents()
        {
            m_currentRequest = new AvroRequest();
            CreateBatchAvroRequest();

            StartCoroutine(m_currentRequest.SendPayload(m_uuid));
        }

        /// <summary>
        /// Concatenates every queued part, then appends the closing delimiter, and hands the body
        /// and part count to the request.
        /// </summary>
        private void CreateBatchAvroRequest()
        {
            int totalEventSize = 0;
            int payloadSize = 0;

            for (int i = 0; i < m_avroNetworkProcessingQueue.Count; i++) {
                totalEventSize += m_avroNetworkProcessingQueue[i].Length;
            }

            // With nothing to send, the request is left without a payload and the state is
            // unchanged.
            if (totalEventSize == 0) {
                return;
            }

            payloadSize = totalEventSize;

            // The closing delimiter is CRLF, "--", the boundary, "--", CRLF, and it ends the
            // multipart body.
            string closingHeader = "\r\n--";
            closingHeader += boundaryString;
            closingHeader += "--\r\n";

            byte[] closingHeaderPayload = Encoding.ASCII.GetBytes(closingHeader);
            payloadSize += closingHeaderPayload.Length;

            byte[] avroPayload = new byte[payloadSize];
            int payloadCounter = 0;
            for (int i = 0; i < m_avroNetworkProcessingQueue.Count; i++) {
                byte[] avroEventPayload = m_avroNetworkProcessingQueue[i];
                Buffer.BlockCopy(avroEventPayload, 0, avroPayload, payloadCounter, avroEventPayload.Length);
                payloadCounter += avroEventPayload.Length;
            }

            Buffer.BlockCopy(closingHeaderPayload, 0, avroPayload, payloadCounter, closingHeaderPayload.Length);
            
            // The part count becomes the event total that ReadResponse checks against the server's
            // counts.
            m_currentRequest.Init(avroPayload, m_avroNetworkProcessingQueue.Count);

            m_requestState = AvroRequestState.kRequestPending;
            m_avroNetworkProcessingQueue.Clear();
            m_queueBusy = false;
        }
        
    }

}
