/*
 * Keeps a set of configured data files in local storage in step with the server. A JSON config
 * shipped as a resource lists tasks, and each task names a version file and a data file, or a
 * compiled variant of it. Setup reads the list, the first Update starts one coroutine per task,
 * and later Updates count finished tasks to report progress and decide when the phase is done.
 * Each coroutine fetches the server's version file and compares its first number with the local
 * copy. When they differ or the data file is absent, it downloads the data file and writes it with
 * a new local version file. A failing coroutine sets a shared error flag that makes Update abort,
 * and static helpers read the config or write a task's files from JSON for other callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Json;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;

public class PhaseDownloadVersionedFiles : Phase
{
    /// <summary>
    /// Seconds a download may go without any change in progress before MonitorDownloadWithTimeout
    /// counts a stall.
    /// </summary>
    private const float DownloadTimeout = 15f;
    /// <summary>
    /// Number of stalls one request may have before it is given up with a timeout error; stalls are
    /// counted over the request's whole life, not only in a row.
    /// </summary>
    private const int DownloadRetires = 5;

    /// <summary>
    /// Task list from the config for the current run, or null when the config failed to parse;
    /// coroutines set each task's complete flag and Update reads the flags.
    /// </summary>
    private List<VersionedFileTask> _outstandingTasks = null;
    
    private RalveRen _app = null;
    /// <summary>
    /// Set once the coroutines have been started, so later Update calls only poll.
    /// </summary>
    private bool _started = false;
    /// <summary>
    /// Set by a task coroutine that fails; Update then returns Abort however many tasks have
    /// finished.
    /// </summary>
    private bool _generalErr = false;
    /// <summary>
    /// Completed-task count last sent in a status event; it starts at -1 so the first poll always
    /// sends a 0% message.
    /// </summary>
    private int _complete = -1;

    /// <summary>
    /// One entry of the versioned files config plus a completion flag; the paths are relative and
    /// are joined onto a base URL or directory with FileUtils.MakeFilePath.
    /// </summary>
    public class VersionedFileTask
    {
        // Keep these same as fields in the versioned files config
        public bool complete = false;
        public string taskName = "";
        public string versionFile = "";
        public string dataFile = "";
        public string compiledFile = "";

        /// <summary>
        /// Copies the four string fields from one config object and clears complete, so a reused
        /// instance starts unfinished.
        /// </summary>
        public void Load(Json.Value v)
        {
            taskName = v["taskName"].AsString;
            versionFile = v["versionFile"].AsString;
            dataFile = v["dataFile"].AsString;
            compiledFile = v["compiledFile"].AsString;
            complete = false;
        }
    }

    public PhaseDownloadVersionedFiles()
        : base()
    {
    }

    /// <summary>
    /// Loads the config text asset and turns its JSON array into one task per element, in array
    /// order. Each call re-reads and re-parses the resource. A parse failure is reported through
    /// HandleLoadingError and gives null instead of an exception.
    /// </summary>
    public static List<VersionedFileTask> ReadVersionFileConfig(RalveRen app)
    {
        Json.Value root = null;
        try
        {
			TextAsset textAsset = Resources.Load(Files.versionedFilesConfig) as TextAsset;
            root = Json.Parser.Parse(textAsset.text);
        }
        catch (Json.Parser.ParseException ex)
        {
            app.HandleLoadingError(ex.Message);
            return null;
        }

        // Capacity is taken from the array size so the list does not grow while it fills.
        List<VersionedFileTask> taskList = new List<VersionedFileTask>(root.Size);
        root.ForeachArray((i, v) =>
        {
            VersionedFileTask task = new VersionedFileTask();
            task.Load(v);
            taskList.Add(task);
        });

        return taskList;
    }

    /// <summary>
    /// Returns the first task whose taskName equals name exactly, or null when nothing matches or
    /// the config could not be read.
    /// </summary>
    public static VersionedFileTask GetTaskByName(RalveRen app, string name)
    {
        List<VersionedFileTask> taskList = ReadVersionFileConfig(app);
        if (taskList == null)
        {
            return null;
        }
        
        int index = taskList.FindIndex(x =>
        {
            return x.taskName == name;
        });        
        
        return (index < 0 ? null : taskList[index]);
    }

    /// <summary>
    /// True when filename equals a task's dataFile or compiledFile as a plain string, so a
    /// different prefix or case does not match. Passing a list avoids re-reading the config, and an
    /// unreadable config gives false.
    /// </summary>
    public static bool IsFileVersioned(RalveRen app, string filename, List<VersionedFileTask> taskList = null)
    {
        if (taskList == null)
        {
            taskList = ReadVersionFileConfig(app);
        }
        
        if (taskList == null)
        {
            return false;
        }

        foreach (VersionedFileTask task in taskList)
        {
            if (task.dataFile == filename || task.compiledFile == filename)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the start and error flags and reloads the task list, so each entry into this phase
    /// rechecks the files from scratch.
    /// </summary>
    public override void Setup(BaseApp hostApp)
    {
        _started = false;
        _app = ((RalveRen)hostApp);
        _outstandingTasks = ReadVersionFileConfig(_app);

        _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Updating game configs..."));
        _generalErr = false;
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        // On the first call this starts one coroutine per task; they run side by side on the app's
        // coroutine runner and share this phase's fields.
        if (!_started)
        {
            RalveRen app = hostApp as RalveRen;
            
			if (_outstandingTasks != null)
			{
				for (int i = 0, iend = _outstandingTasks.Count; i < iend; i++)
				{
                    VersionedFileTask task = _outstandingTasks[i];
                    app.CoroutineRunner.StartCoroutine(EnsureLatestVersionedFile(task));
				}
				_started = true;
			}
			else
			{
				// only run once if there are no tasks to complete
				return Phase.PhaseResponse.Normal;
			}
        }

        // Recounts finished tasks every frame; finished stays true only while every task seen so
        // far is complete.
        int complete = 0;
        bool finished = true;

		if (_outstandingTasks != null)
		{
			for (int i = 0, iend = _outstandingTasks.Count; i < iend; i++)
			{
                VersionedFileTask task = _outstandingTasks[i];
                finished = finished && task.complete;
                complete += (task.complete ? 1 : 0);
			}
		}
		else
		{
			finished = false;
		}

        // Status is queued only when the count changes. Example: with 4 tasks and 3 done, 100 * 3
        // / 4 gives 75, sent as 75%.
        if (complete != _complete)
        {
            _complete = complete;
            int percentComplete = (int)(100.0f * complete / _outstandingTasks.Count);
            _app.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Updating game configs... " + percentComplete + "%"));
        }

        // Abort takes precedence over Finished, so one failed task fails the phase even after the
        // rest have completed.
        return _generalErr ? Phase.PhaseResponse.Abort : (finished ? Phase.PhaseResponse.Finished : Phase.PhaseResponse.Normal);
    }

    /// <summary>
    /// Work for one task: fetch the server version, read the local version, then download and write
    /// the data file only when needed. On success the task is marked complete, and failures set
    /// _generalErr.
    /// </summary>
    public IEnumerator EnsureLatestVersionedFile(VersionedFileTask task)
    {
        // We need this to allow any previous string assignment to calculate correctly (have to wait one frame for these)
        yield return null;
        
        string versionFile = task.versionFile;
        // A non-empty compiledFile is downloaded and stored instead of dataFile, under its own
        // name.
        string dataFile = string.IsNullOrEmpty(task.compiledFile) ? task.dataFile : task.compiledFile;

        string playerType = _app.GetQualitySettingsManager().GetPlayerType();
		string baseURL = _app.GetGlobalConfig().GetAssetURL(playerType);

        string versionURL = FileUtils.MakeFilePath(baseURL, versionFile);
        string dataURL = FileUtils.MakeFilePath(baseURL, dataFile);

        // Append a cache buster if this is going over the web
        string cacheBuster = string.Empty;
        // StartsWith("http") also matches https. The random value only changes the query string,
        // so caches cannot hand back an old copy, and both requests of this task share it.
        if (dataURL.StartsWith("http"))
        {
            cacheBuster = "?t=" + UnityEngine.Random.Range(0, int.MaxValue);
        }
        
        // -1 means not read; a server value still at -1 after parsing is treated as a failure
        // below.
        long serverVersion = -1L;
        long localVersion = -1L;

        LoggingManager.Log("PhaseDownloadVersionedFiles: Getting latest versioned file from server (" + versionURL + " -> " + dataURL + ")");

        _app.GetTrackingManager().GlobalTrack("versionfile", 1, "start", task.taskName, string.Empty);

        // Get the server value of the versioned file
        using (UnityEngine.Experimental.Networking.UnityWebRequest versionReq = UnityEngine.Experimental.Networking.UnityWebRequest.Get(versionURL + cacheBuster))
        {
            versionReq.SetRequestHeader("Cache-Control", "no-cache");
            versionReq.SetRequestHeader("Pragma", "no-cache");
            // The monitor hands back this request's own error, so a concurrent task's monitor
            // cannot change it.
            string versionErr = string.Empty;
            // Waits for the monitor coroutine to finish; the lambda captures this request's error.
            yield return _app.CoroutineRunner.StartCoroutine(MonitorDownloadWithTimeout(versionReq, PhaseDownloadVersionedFiles.DownloadTimeout, PhaseDownloadVersionedFiles.DownloadRetires, e => versionErr = e));
            // A failed version fetch is reported to the app, and the task is marked complete so it
            // no longer counts as outstanding, while _generalErr makes Update abort.
            if (!string.IsNullOrEmpty(versionErr))
            {
                LoggingManager.Log("Failed: " + versionURL + cacheBuster + "\n" + dataFile + " " + versionErr);
                _app.HandleLoadingError(versionErr);
                task.complete = true;
                _generalErr = true;
                yield break;
            }

            // Get the local value of the versioned file
            byte[] data = null;
            try
            {
                data = versionReq.downloadHandler.data;
                string text = Encoding.UTF8.GetString(data);
                // The version file is a JSON array whose first element is the version number; an
                // empty array leaves serverVersion at -1.
                Json.Value serverVersionArr = Json.Parser.Parse(text);
                if (serverVersionArr.Size > 0)
                {
                    serverVersion = serverVersionArr[0].AsLong;
                }
            }
            catch (System.Exception ex)
            {
                LoggingManager.Log("Parse exception trying to read " + versionURL + ": " + ex.Message);
                data = null;
            }
            
            // Catches both a parse failure and an empty array.
            if (serverVersion == -1)
            {
                Debug.LogWarning("Unable to read server versioned file: " + versionURL);
                _generalErr = true;
                yield break;
            }

            if (data != null)
            {
                // The tracked size is the length of the version file's bytes.
                _app.GetTrackingManager().GlobalTrack("versionfile", data.Length, "end", task.taskName, string.Empty);
            }
        }

        // We need this to allow any previous string assignment to calculate correctly (have to wait one frame for these)
        yield return null;

        // The local version file sits under persistentDataPath with the same relative name as on
        // the server.
        string localVersionFilePath = FileUtils.MakeFilePath(Application.persistentDataPath, versionFile);
        if (File.Exists(localVersionFilePath))
        {
            try
            {
                string currentVersionText = File.ReadAllText(localVersionFilePath);
                Json.Value localVersionArr = Json.Parser.Parse(currentVersionText);
                if (localVersionArr.Size > 0)
                {
                    localVersion = localVersionArr[0].AsLong;
                }
            }
            catch (System.Exception ex)
            {
                LoggingManager.Log("Parse exception trying to read " + localVersionFilePath + ": " + ex.Message);
                // -2 marks an unreadable local file so the log can tell it from a missing one
                // (-1); either value sends the task on to download.
                localVersion = -2L;
            }
        }

        LoggingManager.Log("PhaseDownloadVersionedFiles: " + dataFile + " Local version (" + localVersion + ") Server version (" + serverVersion + ")");
        
        // Example: server 42, local 42 and a data file present skip the download, while local -1
        // (no version file) or a missing data file forces it even when the numbers match.
        if (serverVersion != localVersion || !File.Exists(FileUtils.MakeFilePath(Application.persistentDataPath, dataFile)))
        {
            // Versions are different, go get the new one
            _app.GetTrackingManager().GlobalTrack("versionfile", 1, "start", task.taskName, string.Empty);

            using (UnityEngine.Experimental.Networking.UnityWebRequest latestFileContents = UnityEngine.Experimental.Networking.UnityWebRequest.Get(dataURL + cacheBuster))
            {
                latestFileContents.SetRequestHeader("Cache-Control", "no-cache");
                latestFileContents.SetRequestHeader("Pragma", "no-cache");
                string dataErr = string.Empty;
                yield return _app.CoroutineRunner.StartCoroutine(MonitorDownloadWithTimeout(latestFileContents, PhaseDownloadVersionedFiles.DownloadTimeout, PhaseDownloadVersionedFiles.DownloadRetires, e => dataErr = e));
                if (!string.IsNullOrEmpty(dataErr))
                {
                    Debug.LogWarning("WWW download had an error when fetching file: " + dataFile + " " + dataErr);
                    _generalErr = true;
                    yield break;
                }

                LoggingManager.Log("PhaseDownloadVersionedFiles: Updating " + dataFile + " from version (" + localVersion + ") to version (" + serverVersion + ")");

                byte[] data = latestFileContents.downloadHandler.data;
                // Writes the bytes, then the new version number that the next run will compare
                // against.
                WriteVersionedFile(Application.persistentDataPath, versionFile, dataFile, new MemoryStream(data), (uint)serverVersion);

                _app.GetTrackingManager().GlobalTrack("versionfile", data.Length, "end", task.taskName, string.Empty);
            }
        }

        // Reached both after a download and when the local copy was already current.
        task.complete = true;
    }

    /// <summary>
    /// Writes raw bytes to dir/dataFilePath, replacing any existing file, then writes a one-element
    /// JSON array holding version to dir/versionFilePath. The version file is written last, so if
    /// writing the data throws, the old version stays on disk and the next run still downloads.
    /// </summary>
    private static void WriteVersionedFile(string dir, string versionFilePath, string dataFilePath, MemoryStream fileContents, uint version, bool pretty = false)
    {
        string fullDataPath = FileUtils.MakeFilePath(dir, dataFilePath);
        string fullVersionPath = FileUtils.MakeFilePath(dir, versionFilePath);

        // Existing files are made writable first so FileMode.Create and StreamWriter can replace
        // them.
        if (File.Exists(fullDataPath))
        {
            FileUtils.MakeWritable(fullDataPath);
        }
        if (File.Exists(fullVersionPath))
        {
            FileUtils.MakeWritable(fullVersionPath);
        }

        FileUtils.MakeWritable(FileUtils.MakeFilePath(Application.dataPath, "..", fullDataPath));

        // FileMode.Create truncates an existing file, so nothing from a longer old file remains.
        using (Stream stream = new BufferedStream(new FileStream(fullDataPath, FileMode.Create, FileAccess.Write)))
        {
            fileContents.WriteTo(stream);
        }

        // The same layout the readers in EnsureLatestVersionedFile expect, with the version at
        // element 0.
        Json.Value versionArray = Json.Factory.CreateArray(null);
        versionArray[0] = Json.Factory.CreateLong((long)version);

        FileUtils.MakeWritable(FileUtils.MakeFilePath(Application.dataPath, "..", fullVersionPath));

        using (StreamWriter writer = new StreamWriter(fullVersionPath))
        {
            // When pretty is set the indent is one space; otherwise no indentation is added.
            string text = Json.Writer.Write(versionArray, pretty, (pretty ? " " : string.Empty));
            writer.Write(text);
        }
    }

    // Now we also need to implement our own download monitor since the release version of Unity doesn't have one... :(
    private IEnumerator MonitorDownloadWithTimeout(UnityEngine.Experimental.Networking.UnityWebRequest www, float timeout, int retires, Action<string> onDone)
    {
        float timeSinceLastProgress = Time.time;
        float lastProgress = 0f;
        int numRetires = retires;
        string err = string.Empty;
        www.Send();

        bool valid = true;
        while (!www.isDone && valid)
        {
            float progress = www.downloadProgress;

            // Any change in progress, up or down, restarts the stall clock; Mathf.Approximately
            // keeps float noise from counting as progress.
            if (!Mathf.Approximately(lastProgress, progress))
            {
                timeSinceLastProgress = Time.time;
            }
            lastProgress = progress;

            if (Time.time - timeSinceLastProgress > timeout)
            {    
                // Teardown sets _app to null while this coroutine may still be running on the
                // app's runner.
                if (_app != null && _app.GetEventManager() != null)
                {
                    _app.GetEventManager().TriggerEvent(new ObjectEvent(NetworkManager.PoorNetworkConditionEventName, null));
                }

                // After a stall the loop goes round again without yielding; the clock was just
                // reset, so the next pass yields normally.
                numRetires--;
                // Reset everything on retry
                lastProgress = 0f;
                timeSinceLastProgress = Time.time;
                if (numRetires == 0)
                {                    
                    valid = false;
                    err = "Request timeout";
                }
            }
            else
            {
                yield return null;
            }
        }

        // If we exit early on timeout, keep the timeout error; otherwise take the request's own error
        err = (valid && string.IsNullOrEmpty(err)) ? www.error : err;
        // onDone runs exactly once, after the loop ends.
        onDone(err);
    }

    /// <summary>
    /// Writes a task's JSON contents under dir for callers that produce the data locally. The data
    /// file gets the serialized text, and the version file gets version or, when none is given, a
    /// 32-bit hash of that same text, so identical contents give the same version. If the task
    /// names a compiled file, any old one is deleted and replaced by Json.Compiler's output for
    /// contents.
    /// </summary>
    public static void WriteTask(string dir, VersionedFileTask task, Json.Value contents, uint? version = null, bool pretty = false)
    {
        string dataFilePath = FileUtils.MakeFilePath(dir, task.dataFile);
        string versionFilePath = FileUtils.MakeFilePath(dir, task.versionFile);

        if (File.Exists(dataFilePath))
        {
            FileUtils.MakeWritable(dataFilePath);
        }
        if (File.Exists(versionFilePath))
        {
            FileUtils.MakeWritable(versionFilePath);
        }

        // The data file always uses four-space indentation when pretty is set, unlike the version
        // file's single space.
        string serialized = Json.Writer.Write(contents, pretty, "    ");

        FileUtils.MakeWritable(FileUtils.MakeFilePath(Application.dataPath, "..", dataFilePath));

        using (StreamWriter writer = new StreamWriter(dataFilePath))
        {
            writer.Write(serialized);
        }

        // The hash covers the exact text written, so changing pretty alone also changes the
        // version.
        if (version == null)
        {
            version = Json.Compiler.FnvHash32String(serialized);
        }

        Json.Value versionArray = Json.Factory.CreateArray(null);
        versionArray[0] = Json.Factory.CreateLong((long)version.Value);

        FileUtils.MakeWritable(FileUtils.MakeFilePath(Application.dataPath, "..", versionFilePath));

        using (StreamWriter writer = new StreamWriter(versionFilePath))
        {
            string text = Json.Writer.Write(versionArray, pretty, (pretty ? " " : string.Empty));
            writer.Write(text);
        }

        if (!string.IsNullOrEmpty(task.compiledFile))
        {
            string compiledFilePath = FileUtils.MakeFilePath(dir, task.compiledFile);

            if (File.Exists(compiledFilePath))
            {
                FileUtils.MakeWritable(compiledFilePath);
                File.Delete(compiledFilePath);
            }

            // Compiled from the in-memory contents, not re-read from the file just written.
            MemoryStream compiledStream = new MemoryStream();
            Json.Compiler.Compile(contents, compiledStream);

            using (Stream stream = new BufferedStream(new FileStream(compiledFilePath, FileMode.Create, FileAccess.Write)))
            {
                compiledStream.WriteTo(stream);
            }
        }
    }
}
