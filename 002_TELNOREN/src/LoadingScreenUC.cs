/*
 * Drives the loading screen. Show picks a content category and a hint context from the next
 * transition, starts the loading music, opens the LoadingScreenHub panel with a
 * LoadingScreenParams bag, and starts tracking asset download progress. While tracking is on,
 * OnUpdate polls the asset manager and queues a progress event only when the value rises. The hub
 * calls OnLoadingScreenClosed when it enters and OnLoadingScreenOpen when loading completes, which
 * stops tracking. Setup must run before Show, because Show uses the references Setup stores.
 */
using UnityEngine;

public class LoadingScreenUC {
    public static readonly string LoadingComplete = "LoadingScreenLoadingComplete";
	public static readonly string ChangeLoadingProgressValue = "LoadingProgressValueChange";
    public static readonly string LoadingPopupOpenedEvent = "LoadingPopupOpened";
    public static readonly string LoadingPopupClosedEvent = "LoadingPopupClosed";

	private RalveRen _app;
	private AssetManager _assetManager;
	private EventManager _eventManager;

	private bool _isTrackingProgress = false;
	/// <summary>
	/// Highest download progress reported during the current show.
	/// </summary>
	private float _progress = 0f;
	
	public void Setup(RalveRen app) {
		_app = app;
        _assetManager = _app.GetAssetManager();
        _eventManager = _app.GetEventManager();
	}
	
	public void Teardown() {
		_app = null;
        _assetManager = null;
        _eventManager = null;
	}
	
	public void OnUpdate() {
		// The null checks make polling do nothing after Teardown.
		if(_isTrackingProgress && _assetManager != null && _eventManager != null) {
            long lastUpdateTime;
            float downloadProgress = _assetManager.GetDownloadProgress(out lastUpdateTime);
            // Only increases are forwarded, so the hub's percentage never goes backwards within
            // one show; a reading of 0.4 after 0.5 is dropped.
            if (downloadProgress > _progress) {
                _progress = downloadProgress;
                _eventManager.QueueEvent(new ObjectEvent(LoadingScreenUC.ChangeLoadingProgressValue, _progress));
            }
        }
	}

	/// <summary>
	/// True from Show until OnLoadingScreenOpen, which the hub calls on LoadingComplete.
	/// </summary>
	public bool IsShowingLoadingScreen {
		get {
			return _isTrackingProgress;
		}
	}
	
	public void Show() {
		TransitionInfo transition = _app.GetNextTransition();
		// Category for screen assets: Watchtower by default, or PvP or PvE when the next state is
		// combat and a battle instance exists.
		string whichContextToUse = "Watchtower";
		if(transition.NextState.Name == "TurnBasedCombatReadyState") {
			BattleInstance instance = _app.GetProfile().OutpostManager.CurrentBattleInstance;
			if(instance != null) {
				whichContextToUse = (instance.IsPVP) ? "PvP" : "PvE";
			}
		}

        string targetMusic = "backgroundMusicAssetLoading";
        MusicManager musicManager = _app.GetMusicManager();
        if (musicManager.HasMusicTrack(targetMusic)) {
            MusicManager.MusicTrack musicTrack = musicManager.GetMusicTrack("backgroundMusicAssetLoading");
            musicManager.PlayMusic(musicTrack, loop: true, fadeIn: 3f, overrideExisting: true);
        }

		// Hint context: antfarm when heading to the launch scene, battle otherwise.
		string contextKey = "battle.loadingscreen";
		if (_app.GetNextTransition().NextSceneID == Files.launchScene)
		{
			contextKey = "antfarm.loadingscreen";
		}
	
		LoadingScreenParams loadingParams = new LoadingScreenParams {
			loadingManagerParams = _app.GetLoadingScreenManager().GetAssetInfoForCategory(whichContextToUse),
			statusMessageContext = contextKey,
			appVersion = _app.GetBuildNumber(),
			localizationManager = _app.GetLocalizationManager(),
            colorManager = _app.GetColorManager(),
			screenController = this,
			eventManager = _app.GetEventManager(),
            suggestionsManager = _app.GetSuggestionsManager(),
		};

        _app.GetUIManager().Show(
            panelId: LoadingScreenHub.UIKey, 
            param: loadingParams, 
            legacyShowFlags: UIGroupStack.ShowFlag.None, 
            layerIndex: 160, 
            transition: null,
            onComplete: null, 
            groupIdentifier: null, 
            allowWhileQueueIsBusy: false, 
            tendrilFlags: UISystem.TendrilFlag.NoNavigation
        );
		_assetManager.StartDownloadProgressWindow();

		// The reset is needed because, after an earlier show reached 1.0, a new reading of 0.3
		// would never exceed it and no progress events would be sent.
		_progress = 0f;
		_isTrackingProgress = true;
	}

    /// <summary>
    /// Called by the hub on LoadingComplete; queues LoadingPopupOpened.
    /// </summary>
    public void OnLoadingScreenOpen() {
        _eventManager.QueueEvent(new ObjectEvent(LoadingScreenUC.LoadingPopupOpenedEvent, null));
        // Stops progress polling. _progress is reset on the next show.
        _isTrackingProgress = false;
    }

    public void OnLoadingScreenClosed() {
        _eventManager.QueueEvent(new ObjectEvent(LoadingScreenUC.LoadingPopupClosedEvent, null));
    }

    /// <summary>
    /// Carries everything the hub needs through the UI manager's object param; the hub unpacks it
    /// in OnEnter.
    /// </summary>
    public class LoadingScreenParams {
		public LoadingScreenManager.ScreenParams loadingManagerParams;
		public string statusMessageContext;

		public LocalizationManager localizationManager;
        public ColorManager colorManager;

		public string appVersion;

		public LoadingScreenUC screenController;
		public EventManager eventManager;
        public SuggestionsManager suggestionsManager;
    }
}
