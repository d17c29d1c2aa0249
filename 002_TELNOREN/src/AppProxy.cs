/*
 * Keeps one persistent component that builds the game's RalveRen app, drives it each frame and
 * passes platform callbacks to it across scene loads. Start makes sure a named helper object
 * exists and survives scene changes, reads and clears a one-shot preference, and then either
 * destroys itself as a duplicate or becomes the static instance and creates the app. CreateApp
 * shows a splash prefab and starts caching streaming assets; FinishCreateApp runs as the
 * completion callback, wires up the app, loads phases and sets the default state, and only then
 * sets the shared initialized flag. Update, LateUpdate and pause reach the app only while that
 * flag is set, and UnlinkApp tears the app down and clears the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AppProxy : MonoBehaviour
{
	public string defaultState;
	public GameObject _ktPlayObjectPrefab;
	private GameObject _ktPlayObject;
	private RalveRen 		_app;
	/// <summary>
	/// Static, so it is shared by every AppProxy; CreateApp resets it and only the last step of
	/// FinishCreateApp sets it, so an early return there keeps frame and pause forwarding off.
	/// </summary>
	private static bool _didFinishInitializing = false;
	private FancyFontMapper _fancyInstance;

	void Start()
	{
		BatProfiler.Setup( "10.102.0.90", "8000", "profiler-user", "<PROFILER_PASSWORD>" );   // Start BatProfiler
		_ktPlayObject = GameObject.Find("KTPlay");
		if (_ktPlayObject == null)
		{
			_ktPlayObject = Instantiate(_ktPlayObjectPrefab) as GameObject;
			_ktPlayObject.name = "KTPlay";
		}

		// Defaults to 1 when the key is absent, and the key is deleted at once, so a stored 0
		// affects only this one Start.
		int useAppProxy = PlayerPrefs.GetInt("UseAppProxy", 1);
		PlayerPrefs.DeleteKey("UseAppProxy");
		DontDestroyOnLoad(this._ktPlayObject);

		// When the flag is not 1, this component neither registers itself nor creates an app,
		// though the helper object is still kept alive.
		if (useAppProxy == 1) {
			// A second AppProxy, for example from a reloaded scene, finds the static already set
			// and destroys its own GameObject so the first instance stays in charge.
			if(_proxy != null)
			{
				Destroy(this.gameObject);
			}
			else
			{
				DontDestroyOnLoad(this.gameObject);
				this.hideFlags = HideFlags.DontSave;

				_proxy = this;
				if (this._app == null)
					this.CreateApp();
			}
		}
	}

	public static string GetSceneName()
	{
		return string.Empty;
	}

	/// <summary>
	/// Set in Start by the surviving instance and cleared in UnlinkApp; Instance returns null
	/// before Start or after unlinking.
	/// </summary>
	private static AppProxy _proxy = null;
	
	public AppProxy() : base() {}
	public FancyFontMapper FancyFontMapper
	{
		get
		{
			// The component is looked up lazily and cached; if it is missing, null is returned and
			// the lookup is tried again on the next access.
			if (this._fancyInstance == null)
			{
				this._fancyInstance = this.GetComponent<FancyFontMapper>();
			}

			return this._fancyInstance;
		}
	}
	
	public RalveRen App
	{
		get {return this._app;}
	}
	
	public static AppProxy Instance
	{
		get {return _proxy;}
	}
	
	void CreateApp()
	{
		_didFinishInitializing = false;

		GameObject splashScreenRoot = Resources.Load(Files.androidSplashScreenPrefabName, typeof(GameObject)) as GameObject;
		GameObject.Instantiate (splashScreenRoot);

		this._app = new RalveRen();

		// Caching is asynchronous: FinishCreateApp runs when it completes, and until then the
		// initialized flag stays false, so Update skips the app.
		_app.CacheStreamingAssetsFiles( FinishCreateApp );
	}

	void FinishCreateApp()
	{
		this._app.SetAndroidCallbackName(this.GetType().Name); // Will be used to send messages from java to unity
		this._app.SetCoroutineRunner(this);
		
		// Registered before Setup so that unhandled exceptions raised during setup also reach the
		// app's handler.
		AppDomain.CurrentDomain.UnhandledException += RalveRen.HandleException;
		this._app.Setup();
		
        this._app.GetAnalyticsManager().TrackEventCounter ("application", 1, "start", "launch" );									
        this._app.LoadPhaseList(Files.gamePhasesFile);
        
		this._app.InitializeGameInitPhase();

        this._app.GetAnalyticsManager().TrackEventCounter ("application", 1, "start", "init");									

		// Returning here leaves the initialized flag false, so the app is never updated, never
		// receives pause calls and is not torn down by UnlinkApp.
		if(string.IsNullOrEmpty(defaultState))
		{
			Debug.LogWarning("No default state defined in AppProxy");
			return;
		}

		string scenename = GetSceneName();

		this._app.SetDefaultSceneAndState(scenename, defaultState);

		_didFinishInitializing = true;
	}

    public void UnlinkApp()
    {
        // Teardown runs only for a fully initialized app; a half-built app is simply dropped.
        if( this._app != null && _didFinishInitializing )
            this._app.Teardown();
        this._app = null;

		_proxy = null;
		
		// Collecting first releases the dropped app's objects, so that UnloadUnusedAssets can also
		// free the assets they referenced.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
    }
	
	// Update is called once per frame
	void Update () 
	{
		if( _app != null && _didFinishInitializing ) 
			_app.Update();
	}
	
	void LateUpdate()
	{
		if( _app != null && _didFinishInitializing )
			_app.LateUpdate();
	}

	// ################################################################################################################

	public void OnApplicationPause(bool paused)
	{
	  if( _app != null && _didFinishInitializing )
	    {
	          LoggingManager.Log("OnApplicationPause: "+paused.ToString());
	          _app.OnApplicationPause(paused);
	    }
	}
		
	//=======================================================================
	
	public void OnResetProfile()
	{
		if(string.IsNullOrEmpty(defaultState))
		{
			Debug.LogWarning("No default state defined in AppProxy");
			return;
		}
		
		// Guarded by the same default-state check as initialization.
		_app.Relaunch();
	}
	

	public void IAPPluginCallback(string eventJSON)
	{
        var jsonResponse = Json.Parser.Parse(eventJSON);
        string eventName = jsonResponse["event"].AsString;
        string eventData = jsonResponse["data"].AsString;
        // A null data value becomes empty, so the queued event never carries null data.
        if(eventData == null)
        	eventData = string.Empty;

        _app.GetEventManager().QueueEvent( new ObjectEvent(eventName, eventData) );
	}
	
	// On iOS this is the first callback received.
	// On Android this comes in from OnCreate in the main activity.
	public void PushNotificationsCallback(string jsonData)
	{
       // Parse the response
        var responseJSON = Json.Parser.Parse(jsonData);
		// Parsing happens at once, but registration waits in a coroutine because the app may not
		// exist or be logged in yet.
		StartCoroutine( _RegisterPN( responseJSON ) );
	}

	/// <summary>
	/// Polls once per frame until the network manager reports a login, then queues the registration
	/// event with the token on success or with a null id on failure.
	/// </summary>
	IEnumerator _RegisterPN( Json.Value responseJSON )
	{
       // Is this a successful registration
        string wasSuccessful = responseJSON["success"].AsString;
		
        // Wait until we are logged in
        while( _app == null || _app.GetNetworkManager() == null || !_app.GetNetworkManager().IsLoggedIn )
			yield return null;

		string registrationId = null;
		

		// Only the exact string "true" counts as success; any other value takes the failure path.
		if( wasSuccessful.CompareTo( "true" ) == 0)
		{
            registrationId = responseJSON["token"].AsString;
        }
		else
		{
			LoggingManager.Log( "Registration failed" );
		}
		_app.GetEventManager().QueueEvent(new ObjectEvent( PhaseRegisterPushNotifications.RegisterPushNotificationEventName, registrationId ));
	}

	public void HandleOpenURL( string url )
	{
		//Note: this is also called from iOS, Android, and as of the time of writing, Facebook PC apps
		if( !_app.AppNeedsRestart && _app.IsInDeepestPhase() )
		{
			_app.GetURLHandler().HandleURL(url);
		}
		else
		{
			_app.GetPushNotifManager().QueueExternalURL(url);
		}
	}
}
