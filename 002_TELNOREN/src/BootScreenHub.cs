/*
 * Boot loading screen that fades in, shows the identity UUID and tracks asset download progress.
 * OnEnter registers for two events and starts the asset manager's download progress window, and
 * OnExit detaches both listeners, so these calls must stay paired. Each frame, Update checks
 * whether a download is busy, caches the total byte size once and eases the bar toward the
 * reported progress. A clear-download event resets that state and blocks progress reads until a
 * task queued on the app re-enables them, then restarts the progress window.
 */
using UnityEngine;

public class BootScreenHub: UIElement, IEventListener
{
    public static readonly string ClearDownloadStateEventName = "CLEAR_DOWNLOAD";
    public static readonly string SetStatusMessageEventName = "SET_STATUS_MESSAGE";

    public GameObject PreLoading;
    public GameObject MainLoading;
    public UILabel uuidLabel;
    public UILabel statusMessageLabel;
    public UILabel downloadBytesLabel;
    public UIProgressBar progressBar;
    public UILabel progressLabel;

    private long _lastSize = 0L;
    private float _progress;
    private bool _allowUpdating = true;

    protected override void OnEnter(int direction, object param)
    {
        // Uses the normal fade once the app has got through loading, otherwise the fullscreen one.
        var fade = RalveRen.Instance.HasGottenThroughLoad
                ? RalveRen.Instance.GetFadeToColor()
                : RalveRen.Instance.GetFullscreenFadeToColor()
            ;
        // Snaps to opaque black at once with a zero duration; FadeScrim then fades it back to
        // transparent.
        fade.FadeOut(Color.black, 0);
        StartCoroutine(FadeScrim(fade));
        uuidLabel.text = RalveRen.Instance.GetAlvitiaNet().TransactionEngine.Identity.UUID;
        MainLoading.SetActive(true);
        PreLoading.SetActive(false);
        // Both panels start transparent, so the tween below can fade MainLoading in over 0.2
        // seconds while PreLoading stays inactive.
        MainLoading.GetComponent<UIWidget>().alpha = 0f;
        PreLoading.GetComponent<UIWidget>().alpha = 0f;
        progressBar.value = 0;
        progressLabel.text = "0%";
        TweenAlpha.Begin(MainLoading, 0.2f, 1f);
        RalveRen.Instance.GetEventManager().AddListener(this, ClearDownloadStateEventName);
        RalveRen.Instance.GetEventManager().AddListener(this, SetStatusMessageEventName);
        RalveRen.Instance.GetAssetManager().StartDownloadProgressWindow();
    }

    System.Collections.IEnumerator FadeScrim(FadeToColorController fade)
    {
        // Waits one frame so the instant black fade is in place before the timed fade to
        // transparent begins.
        yield return null;
        fade.FadeIn(new Color(0,0,0,0), FadeToColorController.STANDARD_FADE_DURATION);
    }

    protected override void OnExit(int direction)
    {
        RalveRen.Instance.GetEventManager().DetachListener(this, ClearDownloadStateEventName);
        RalveRen.Instance.GetEventManager().DetachListener(this, SetStatusMessageEventName);
    }

    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == ClearDownloadStateEventName)
        {
            ClearDownloadState();
        }
        else if (evt.GetName() == SetStatusMessageEventName)
        {
            statusMessageLabel.gameObject.SetActive(true);
            // The event data is used as a localization key for the status text.
            statusMessageLabel.text = RalveRen.Instance.GetLocalizationManager().T(evt.GetData() as string);
        }

        // Returns true for every event, whatever its name.
        return true;
    }

    void Update()
    {
        // hide download progress bar until we actually know what we want to download - it's a slow task and misleads by
        // appearing to be idle for a long time at start
        NGUITools.SetActiveChildren(progressBar.gameObject, false);

        var app = RalveRen.Instance;

        if (app != null)
        {
            var profile = app.GetProfile();
            var assetManager = app.GetAssetManager();
            var busyWithDownload = false;

            // During a battle, the battle asset manager's Started flag decides whether a download
            // is busy; otherwise the general asset manager's Downloading flag does.
            if (profile.IsLoaded &&
                profile.OutpostManager.CurrentBattleInstance != null)
            {
                var battleAssetManager = app.GetBattleManager().BattleModel.BattleAssetManager;
                busyWithDownload = battleAssetManager.Started;
            }
            else
            {
                busyWithDownload = assetManager.Downloading;
            }

            // Forced false while ClearDownloadState holds _allowUpdating off, so no progress is
            // read until the queued task turns it back on.
            busyWithDownload &= _allowUpdating;

            if (busyWithDownload)
            {
                var bytes = (long)0;
                _progress = assetManager.GetDownloadProgress(out bytes); // call to access "bytes"

                // Only the first nonzero byte count is kept; if bytes is still 0, the next frame
                // tries again, and ClearDownloadState resets it.
                if (_lastSize == 0)
                    _lastSize = bytes; // cache total download size before it is unloaded with assets
            }

            NGUITools.SetActiveChildren(progressBar.gameObject, _lastSize > 0);

            if (_lastSize > 0)
            {
                // Downloaded megabytes are estimated from the bar's displayed value, not from
                // _progress. For example, a _lastSize of 25,000,000 with the bar at 0.4 gives
                // "10.0" of "25.0".
                downloadBytesLabel.text = app.GetLocalizationManager().T("tf_loading_prog", new[]
                    {
                        "1", ((_lastSize * progressBar.value) / (1000f * 1000f)).ToString("N1"),
                        "2", (_lastSize / (1000f * 1000f)).ToString("N1")
                    }
                );
            }
            else
            {
                downloadBytesLabel.text = string.Empty;
            }
        }

        // visually extend progress bar to _progress at 30% per second
        if (_progress > progressBar.value)
        {
            // At 60 fps deltaTime is about 0.0167, so the bar grows by about 0.005 per frame and
            // stops at _progress; it never moves backward here.
            progressBar.value = Mathf.Min((progressBar.value + Time.deltaTime * 0.3f), _progress);
            UpdateProgressBarText();
        }
    }

    void UpdateProgressBarText()
    {
        // The cast truncates, so a bar value of 0.999 shows "99%".
        progressLabel.text = ((int)(progressBar.value * 100f)).ToString() + "%";
    }

    /// <summary>
    /// Resets progress, cached size and the bar, then keeps Update from reading download progress
    /// until the queued task sets _allowUpdating back to true.
    /// </summary>
    public void ClearDownloadState()
    {
        _progress = 0;
        _lastSize = 0;
        _allowUpdating = false;
        progressBar.value = 0;
        UpdateProgressBarText();

        RalveRen.Instance.AddTask(delegate()
            {
                _allowUpdating = true;
            }
        , 1);

        // Restarts the progress window, as OnEnter does.
        RalveRen.Instance.GetAssetManager().StartDownloadProgressWindow();
    }
}
