using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

/// <summary>
/// This (pseudo-)class profiles the app and sends the resulting data to the BATS server.
/// 
/// "Sessions" are performed to collect data regarding how much time is spent doing a given, named task
/// 
///     BatProfiler.StartProfileSession("name");
///     ... // do task of interest
///     BatProfiler.StopProfileSessionIfRunning("name");
///         
/// You can also nest sessions of differing names, pause and resume profiling, and insert named log entries into the profile
/// 
/// Log entries can also contain string data like so:
/// 
///     BatProfiler.StartProfileSession("name");
///     ... // do task of interest
///     BatProfiler.LogProfileSessionIfRunning("name", "RandomData1", "RandomData2");
///     BatProfiler.StopProfileSessionIfRunning("name");
///     
/// Sessions perform an I/O operation each time they complete that logs the session to the server.  While removing
/// ENABLE_PROFILING from the compile flags in Unity will remove BatProfiler completely, it's still very important not
/// to leave profiling code on the BRIRERA for each level to keep from accidental I/O which could negatively affect performance.
/// </summary>
public class BatProfiler
{
    // URL of "create_profile" python script
    private static string batsUrl;

    /// <summary>
    /// Empty until Setup runs; it is sent as "platform_type" with every session.
    /// </summary>
    private static string platformType = string.Empty;

    // The session log isn't allowed to be deeper than this number
    private static string[] _taxonomyNames = { "Kingdom", "Phylum", "Klass", "Family", "Genus" };
    /// <summary>
    /// Log entries keep at most this many taxonomy strings (five); extra arguments are dropped.
    /// </summary>
    private static int _maxTaxonomyCount = _taxonomyNames.Length;

    public BatProfiler() { }
    
    /// <summary>
    /// Setup must run before any session stops, or the post URL is built from a null base.
    /// </summary>
    public static void Setup(string batsHostIP, string djangoPort, string batsBasePath, string batsAppPath)
    {
        string endpoint = batsHostIP + ":" + djangoPort;
        batsUrl = FileUtils.MakeFilePath("http://", endpoint, batsBasePath, batsAppPath);

        platformType = Application.platform.ToString();
    }

    public static void Teardown()
    { }

    /// <summary>
    /// Use session data to determine how much time is spent performing tasks
    /// 
    /// Session names must be unique or else they will just be ignored
    /// </summary>
    [Conditional("ENABLE_PROFILING")]
    public static void StartProfileSession(string profileName)
    {
        if (_sessionData.ContainsKey(profileName))
        {
            LoggingManager.LogWarning("Profile [" + profileName + "] already started.");
        }

        // A duplicate start replaces the old entry list, so any earlier entries for that name are
        // lost.
        _sessionData[profileName] = new List<SessionEntry>();

        SessionEntry entry = new SessionEntry(profileName, SessionLogType.Start);
        _sessionData[profileName].Add(entry);
    }

    /// <summary>
    /// Stop a currently active session. Ignores non-tracked session names.
    /// </summary>
    [Conditional("ENABLE_PROFILING")]
    public static void StopProfileSessionIfRunning(string profileName)
    {
        if (!_sessionData.ContainsKey(profileName))
        {
            return;
        }

        SessionEntry entry = new SessionEntry(profileName, SessionLogType.Stop);
        _sessionData[profileName].Add(entry);

        // Each session posts to its own path, the base URL followed by the profile name.
        string url = FileUtils.MakeFilePath(batsUrl, profileName, "/");

        // The post runs as a coroutine, so it needs a live MonoBehaviour to host it.
        MonoBehaviour mb = RalveRen.Instance.CoroutineRunner;

        // queue up request, and erase this session when the request is done unless it was restarted meanwhile
        List<SessionEntry> stoppedSession = _sessionData[profileName];
        mb.StartCoroutine(PostSessionToBATS(profileName, url, () =>
        {
            List<SessionEntry> current;
            if (_sessionData.TryGetValue(profileName, out current) && current == stoppedSession)
                _sessionData.Remove(profileName);
        }));
    }

    [Conditional("ENABLE_PROFILING")]
    public static void PauseProfileSessionIfRunning(string profileName)
    {
        if (!_sessionData.ContainsKey(profileName))
        {
            return;
        }

        SessionEntry entry = new SessionEntry(profileName, SessionLogType.Pause);
        _sessionData[profileName].Add(entry);
    }

    [Conditional("ENABLE_PROFILING")]
    public static void ResumeProfileSessionIfRunning(string profileName)
    {
        if (!_sessionData.ContainsKey(profileName))
        {
            return;
        }

        SessionEntry entry = new SessionEntry(profileName, SessionLogType.Resume);
        _sessionData[profileName].Add(entry);
    }

    /// <summary>
    /// Completely arbitrary log entries in a session
    /// </summary>
    [Conditional("ENABLE_PROFILING")]
    public static void LogProfileSessionIfRunning(string profileName, params string[] taxonomy)
    {
        if (!_sessionData.ContainsKey(profileName))
        {
            return;
        }

        SessionEntry entry = new SessionEntry(profileName, SessionLogType.Log, taxonomy);
        _sessionData[profileName].Add(entry);
    }

    /// <summary>
    /// A master list of all the profile session data
    /// </summary>
    private static Dictionary<string, List<SessionEntry>> _sessionData = new Dictionary<string, List<SessionEntry>>();

    /// <summary>
    /// Entries are loosely categorized types, arbitrarily described, and are capable of being used
    /// as POST data fields and POST json data.
    /// </summary>
    private class SessionEntry
    {
        /// <summary>
        /// Seconds from Time.realtimeSinceStartup, which keeps counting while timeScale is zero or
        /// the game is paused.
        /// </summary>
        public float Timestamp { get; set; }
        public string ProfileName { get; set; }
        public SessionLogType Type { get; set; }

        private List<string> _taxonomy;
        public List<string> Taxonomy { get { return _taxonomy; } }

        public SessionEntry(string profileName, SessionLogType type, params string[] taxonomy)
        {
            Timestamp = Time.realtimeSinceStartup;
            ProfileName = profileName;
            Type = type;
            _taxonomy = new List<string>();
            // Stops at the end of the taxonomy array or after _maxTaxonomyCount items, whichever
            // comes first.
            for (int i = 0; i < taxonomy.Length && i < _maxTaxonomyCount; ++i)
            {
                _taxonomy.Add(taxonomy[i]);
            }
        }
    }

    /// <summary>
    /// The server gets the numeric value (NO_TYPE = 0, Start = 1, ... Resume = 5), so reordering or
    /// inserting members changes what is sent.
    /// </summary>
    private enum SessionLogType
    {
        NO_TYPE,
        Start,
        Stop,
        Log,
        Pause,
        Resume
    }

    /// <summary>
    /// This is called per-session, when a session ends.  This is an I/O operation,
    /// something you don't want mid-frame except in exceptional cases.
    /// </summary>
    /// <param name="url">Url.</param>
    private static IEnumerator PostSessionToBATS(string profileName, string url, System.Action doneCallback = null)
    {
        // The entry list is read when the coroutine starts, not when StopProfileSessionIfRunning
        // queues it.
        List<SessionEntry> session = _sessionData[profileName];

        // consistency checking
        DebugUtils.Assert(session.Count != 0, "Attempting to send no profile data to server. What did you do?");
        DebugUtils.Assert(session[0].Type == SessionLogType.Start, "Profile does not begin with a start entry!");
        DebugUtils.Assert(session[session.Count - 1].Type == SessionLogType.Stop, "Profile does not end with a stop entry!");
                
        // serialize our data
        WWWForm form = new WWWForm();

        string session_data = SessionDataToJson(session);
        form.AddField("session_data", session_data);

        string session_logs = SessionLogsToJson(session);
        form.AddField("session_logs", session_logs);

        // asynchronously send data and wait
        WWW w = new WWW(url, form);
        // Yields until the request completes; the callback runs on success and on error alike.
        yield return w;

        // finish by logging any errors on the LoggingManager
        if (!string.IsNullOrEmpty(w.error))
        {
            LoggingManager.LogWarning("BatProfiler encountered an error when contacting server: " + w.error);
        }

        // Do our done callback, if we have one
        if (doneCallback != null)
            doneCallback();
    }

    private static string SessionDataToJson(List<SessionEntry> session)
    {
        var rootVal = Json.Factory.CreateObject();

        // Kind of a hack
        float timeElapsed = session[session.Count - 1].Timestamp - session[0].Timestamp;
        rootVal["time_elapsed"] = Json.Factory.CreateFloat(timeElapsed);

        // Add platform type
        rootVal["platform_type"] = Json.Factory.CreateString(platformType);

        string str = Json.Writer.Write(rootVal);

        return str;
    }

    private static string SessionLogsToJson(List<SessionEntry> session)
    {
        Json.Value rootVal = Json.Factory.CreateArray();

        for (int i = 0; i < session.Count; ++i)
        {
            Json.Value logEntryObj = Json.Factory.CreateObject();
            logEntryObj["log_time"] = Json.Factory.CreateFloat(session[i].Timestamp);
            logEntryObj["log_type"] = Json.Factory.CreateInt((int)session[i].Type);

            Json.Value taxa = Json.Factory.CreateArray();
            for (int j = 0; j < session[i].Taxonomy.Count; ++j)
            {
                // Writing at index Size appends to the JSON array.
                taxa[taxa.Size] = Json.Factory.CreateString(session[i].Taxonomy[j]);
            }

            logEntryObj["taxonomy"] = taxa;

            rootVal[rootVal.Size] = logEntryObj;
        }

        string str = Json.Writer.Write(rootVal);

        return str;
    }
}
