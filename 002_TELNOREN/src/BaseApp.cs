using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// The app's frame: owns the core managers and sets them up in order, runs the boot phases as a
/// stack (created by class name from the phase list), runs timed tasks, keeps the content versions,
/// and defers a relaunch to the next Update. The game's app class fills in the On* steps.
/// </summary>
public abstract class BaseApp
{
	#region Public types

	private class ScheduledTask
	{
		public int id;
		public Action action;
		public float interval;
		public float dueTime;
		public bool repeat;
	}

	#endregion

	#region Public fields

	/// <summary>
	/// Set when a phase aborts; the phase stack stands still until it is cleared (a relaunch).
	/// </summary>
	public bool phaseFailed = false;

	#endregion

	#region Private fields

	private static readonly string VersionKeyPrefix = "Version.";

	private EventManager _eventManager;
	private AlvitiaNet _alvitiaNet;
	// One for the app's life: a relaunch sets it up again and it keeps the session's social sign-in.
	private NetworkManager _networkManager = new NetworkManager();
	private ExperimentManager _experimentManager;
	private ProtoDBManager _protoDB;
	private AssetManager _assetManager;
	private AssetManager _dataManager;
	private AssetManifest _assetManifest;
	private QualitySettingsManager _qualitySettingsManager;
	private StoreManager _storeManager;

	private List<string> _phaseList = new List<string>();
	private List<Phase> _phaseStack = new List<Phase>();

	private List<ScheduledTask> _tasks = new List<ScheduledTask>();
	private int _nextTaskId = 1;

	private Dictionary<string, string> _versions = new Dictionary<string, string>();
	private Dictionary<string, string> _storedVersions = new Dictionary<string, string>();

	private bool _isSetup = false;
	private bool _relaunchPending = false;
	private bool _deviceCanSleep = true;

	#endregion

	#region Public properties

	public abstract string AppName { get; }

	/// <summary>
	/// The scene the app is showing; set when a scene transition completes.
	/// </summary>
	public string CurrentSceneID { get; set; }

	/// <summary>
	/// Whether a long stay in the background relaunches the app on resume.
	/// </summary>
	public bool CheckBackgroundRelaunch { get; set; }

	/// <summary>
	/// True from Relaunch until the restart has run.
	/// </summary>
	public bool AppNeedsRestart { get { return _relaunchPending; } }

	#endregion

	protected BaseApp()
	{
		CheckBackgroundRelaunch = true;
	}

	#region Manager accessors

	public EventManager GetEventManager() { return _eventManager; }
	public AlvitiaNet GetAlvitiaNet() { return _alvitiaNet; }
	public NetworkManager GetNetworkManager() { return _networkManager; }
	public ExperimentManager GetExperimentManager() { return _experimentManager; }
	public ProtoDBManager GetProtoDB() { return _protoDB; }
	public AssetManager GetAssetManager() { return _assetManager; }
	public AssetManager GetDataManager() { return _dataManager; }
	public AssetManifest GetAssetManifest() { return _assetManifest; }
	public QualitySettingsManager GetQualitySettingsManager() { return _qualitySettingsManager; }
	public StoreManager GetStoreManager() { return _storeManager; }

	/// <summary>
	/// Keeps the asset manifest that the asset manager was set up with.
	/// </summary>
	public void SetAssetManifest(AssetManifest manifest)
	{
		_assetManifest = manifest;
	}

	#endregion

	#region Life cycle

	/// <summary>
	/// Lets the app copy its streaming assets before Setup; the callback runs when they are ready.
	/// </summary>
	public virtual void CacheStreamingAssetsFiles(Action callback)
	{
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Builds the core managers in the order they depend on each other, then runs the app's
	/// OnPreSetup and OnSetup.
	/// </summary>
	public void Setup()
	{
		if (_isSetup)
		{
			Debug.LogWarning("BaseApp.Setup called twice");
			return;
		}

		phaseFailed = false;
		_relaunchPending = false;
		// A relaunch has loaded the boot scene again, so no scene of the app's is showing.
		CurrentSceneID = null;
		_phaseStack.Clear();
		_tasks.Clear();

		_eventManager = new EventManager();

		_alvitiaNet = new AlvitiaNet();
		_alvitiaNet.Setup();

		_networkManager.Setup(this);

		_experimentManager = new ExperimentManager();
		_protoDB = new ProtoDBManager();
		_assetManager = new AssetManager();
		_dataManager = new AssetManager();
		_assetManifest = null;

		_qualitySettingsManager = new QualitySettingsManager();
		_qualitySettingsManager.Setup(this);

		_storeManager = new StoreManager();
		_storeManager.Setup(this as RalveRen);

		_isSetup = true;

		OnPreSetup();
		OnSetup();
	}

	/// <summary>
	/// Tears down the phases, the app's part, then the core managers in reverse order.
	/// </summary>
	public void Teardown()
	{
		if (!_isSetup)
		{
			return;
		}

		while (_phaseStack.Count > 0)
		{
			PopTopPhase();
		}

		OnTeardown();

		_storeManager.Teardown();
		_qualitySettingsManager.Teardown(this);
		if (_dataManager.IsSetup)
		{
			_dataManager.Teardown();
		}
		if (_assetManager.IsSetup)
		{
			_assetManager.Teardown();
		}
		if (_assetManifest != null)
		{
			_assetManifest.Teardown();
			_assetManifest = null;
		}
		_protoDB.Teardown();
		_experimentManager.Teardown();
		_networkManager.Teardown(this);
		_alvitiaNet.Teardown();
		_eventManager.Clear();

		_tasks.Clear();
		_isSetup = false;
	}

	/// <summary>
	/// One frame: a pending relaunch first, then the network, queued events, due tasks, the asset
	/// loaders, the top phase, and the app's OnUpdate.
	/// </summary>
	public void Update()
	{
		if (_relaunchPending)
		{
			_relaunchPending = false;
			OnRestart();
		}

		if (!_isSetup)
		{
			return;
		}

		_alvitiaNet.Update(Time.deltaTime);
		_networkManager.Update();
		_eventManager.Update();
		RunDueTasks();

		if (_assetManager.IsSetup)
		{
			_assetManager.Update();
		}
		if (_dataManager.IsSetup)
		{
			_dataManager.Update();
		}

		UpdatePhases();

		OnUpdate();
	}

	public void LateUpdate()
	{
		if (_isSetup)
		{
			OnLateUpdate();
		}
	}

	/// <summary>
	/// Asks for a restart; it runs at the start of the next Update, out of whatever callback asked.
	/// </summary>
	public void Relaunch()
	{
		_relaunchPending = true;
	}

	#endregion

	#region Phases

	/// <summary>
	/// Reads the phase order: a JSON array of phase class names in the resource at the path.
	/// </summary>
	public void LoadPhaseList(string resourcePath)
	{
		_phaseList.Clear();

		TextAsset text = Resources.Load(resourcePath) as TextAsset;
		if (text == null)
		{
			Debug.LogError("Phase list not found: " + resourcePath);
			return;
		}

		Json.Value list = Json.Parser.Parse(text.text);
		list.ForeachArray((int i, Json.Value v) =>
		{
			string name = v.AsString;
			if (FindPhaseType(name) == null)
			{
				Debug.LogError("Phase list names an unknown phase: " + name);
			}
			_phaseList.Add(name);
		});
	}

	/// <summary>
	/// Sets the phase up and makes it the active one.
	/// </summary>
	public void PushPhase(Phase phase)
	{
		if (phase == null)
		{
			return;
		}

		LoggingManager.Log("Phase: " + phase.GetType().Name);
		_phaseStack.Add(phase);
		phase.Setup(this);
	}

	public Phase GetActivePhase()
	{
		return _phaseStack.Count > 0 ? _phaseStack[_phaseStack.Count - 1] : null;
	}

	/// <summary>
	/// Tears down and removes every phase above the topmost T. T becomes active again; when it
	/// reports Finished the phases listed after it follow.
	/// </summary>
	public void PopToPhase<T>() where T : Phase
	{
		int index = _phaseStack.FindLastIndex(p => p is T);
		if (index < 0)
		{
			Debug.LogWarning("PopToPhase: " + typeof(T).Name + " is not on the stack");
			return;
		}

		while (_phaseStack.Count - 1 > index)
		{
			PopTopPhase();
		}
	}

	public bool DebugIsPhaseOnStack<T>() where T : Phase
	{
		return _phaseStack.Exists(p => p is T);
	}

	/// <summary>
	/// True when the active phase is the last one listed.
	/// </summary>
	public bool IsInDeepestPhase()
	{
		Phase top = GetActivePhase();
		return top != null && _phaseList.Count > 0 && top.GetType().Name == _phaseList[_phaseList.Count - 1];
	}

	private void UpdatePhases()
	{
		if (phaseFailed)
		{
			return;
		}

		Phase top = GetActivePhase();
		if (top == null)
		{
			return;
		}

		Phase.PhaseResponse response = top.Update(this);

		// The phase may have changed the stack itself (a stall, a pop); then its answer is stale.
		if (top != GetActivePhase())
		{
			return;
		}

		if (response == Phase.PhaseResponse.Finished)
		{
			Phase next = CreateNextPhase(top);
			if (next != null)
			{
				PushPhase(next);
			}
		}
		else if (response == Phase.PhaseResponse.Abort)
		{
			LoggingManager.LogWarning("Phase failed: " + top.GetType().Name);
			phaseFailed = true;
			OnPhaseFailed();
		}
	}

	private Phase CreateNextPhase(Phase finished)
	{
		int index = _phaseList.IndexOf(finished.GetType().Name);
		if (index < 0 || index + 1 >= _phaseList.Count)
		{
			return null;
		}

		Type type = FindPhaseType(_phaseList[index + 1]);
		if (type == null)
		{
			return null;
		}
		return (Phase)Activator.CreateInstance(type);
	}

	private static Type FindPhaseType(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		Type type = typeof(BaseApp).Assembly.GetType(name);
		return (type != null && typeof(Phase).IsAssignableFrom(type) && !type.IsAbstract) ? type : null;
	}

	private void PopTopPhase()
	{
		Phase top = _phaseStack[_phaseStack.Count - 1];
		_phaseStack.RemoveAt(_phaseStack.Count - 1);
		top.Teardown(this);
	}

	#endregion

	#region Tasks

	/// <summary>
	/// Runs the action after the given seconds, again every interval when repeating. Returns an id
	/// for CancelTask.
	/// </summary>
	public int AddTask(Action action, float secs, bool repeat = false)
	{
		ScheduledTask task = new ScheduledTask();
		task.id = _nextTaskId++;
		task.action = action;
		task.interval = secs;
		task.dueTime = Time.time + secs;
		task.repeat = repeat;
		_tasks.Add(task);
		return task.id;
	}

	public void CancelTask(int taskId)
	{
		_tasks.RemoveAll(t => t.id == taskId);
	}

	private void RunDueTasks()
	{
		if (_tasks.Count == 0)
		{
			return;
		}

		float now = Time.time;
		ScheduledTask[] snapshot = _tasks.ToArray();
		for (int i = 0; i < snapshot.Length; i++)
		{
			ScheduledTask task = snapshot[i];
			if (task.dueTime > now || !_tasks.Contains(task))
			{
				continue;
			}

			if (task.repeat)
			{
				task.dueTime = now + Mathf.Max(task.interval, 0f);
			}
			else
			{
				_tasks.Remove(task);
			}

			if (task.action != null)
			{
				task.action();
			}
		}
	}

	#endregion

	#region Versions

	public string GetVersion(string versionName)
	{
		string version;
		return _versions.TryGetValue(versionName, out version) ? version : string.Empty;
	}

	public void SetVersion(string versionName, string version)
	{
		_versions[versionName] = version ?? string.Empty;
	}

	/// <summary>
	/// Reads the stored version; it is also the current one until SetVersion says otherwise.
	/// </summary>
	public void LoadVersion(string versionName)
	{
		string stored = PlayerPrefs.GetString(VersionKeyPrefix + versionName, string.Empty);
		_storedVersions[versionName] = stored;
		_versions[versionName] = stored;
	}

	public void StoreVersion(string versionName)
	{
		string version = GetVersion(versionName);
		PlayerPrefs.SetString(VersionKeyPrefix + versionName, version);
		PlayerPrefs.Save();
		_storedVersions[versionName] = version;
	}

	/// <summary>
	/// True when the current version is set and equals the stored one.
	/// </summary>
	public bool IsCurrentVersion(string versionName)
	{
		string stored;
		string current = GetVersion(versionName);
		return !string.IsNullOrEmpty(current) && _storedVersions.TryGetValue(versionName, out stored) && stored == current;
	}

	#endregion

	#region Device and scene

	/// <summary>
	/// The platform part of data manifest and data bundle names.
	/// </summary>
	public string GetPlatformName()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				return "Android";
			case RuntimePlatform.IPhonePlayer:
				return "iOS";
			default:
				return Application.platform.ToString();
		}
	}

	/// <summary>
	/// Whether the screen may dim and the device sleep while the app runs (allowed on the hub).
	/// </summary>
	public void SetDeviceCanSleep(bool canSleep)
	{
		_deviceCanSleep = canSleep;
	}

	/// <summary>
	/// Announces the current quality level again, so the objects of a newly loaded scene take it.
	/// </summary>
	public void ApplyQualitySettingsToCurrentScene()
	{
		if (_qualitySettingsManager != null && _qualitySettingsManager.IsLoaded)
		{
			_eventManager.QueueEvent(new ObjectEvent(QualitySettingsManager.QualitySettingChangedEventName, _qualitySettingsManager.QualitySettingsLevel));
		}
	}

	#endregion

	#region Overridables

	public virtual void OverrideNextTransition(TransitionInfo transition)
	{
	}

	public virtual void TriggerTransition(TransitionInfo transition)
	{
	}

	protected virtual void OnPreSetup()
	{
	}

	protected virtual void OnSetup()
	{
	}

	protected virtual void OnTeardown()
	{
	}

	/// <summary>
	/// A relaunch: the default tears everything down and sets it up again.
	/// </summary>
	protected virtual void OnRestart()
	{
		Teardown();
		Setup();
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnLateUpdate()
	{
	}

	protected virtual void OnPhaseFailed()
	{
	}

	#endregion
}
