/*
 * Shows a popup about the daily drip currency. Show queues it through the popup manager. OnEnter
 * caches the drip manager, fills the texts and starts a coroutine that refreshes them every second
 * while _active. OnExit clears _active, so the loop ends after its current wait. Refresh formats
 * the fill rate, collectable amount and maximum in the current culture, and picks the cooldown or
 * available text from the remaining cooldown time.
 */
using UnityEngine;

/// <summary>Popup explaining how lantern drip works.</summary>
public class DailyDripPopupUI : PopupBehaviour
{
    public UILabel Title;
    public UILabel Body;
    public UILabel Countdown;
    
    private DailyDripManager _dailyDripManager;
    private RalveRen _ralveRen;
    /// <summary>
    /// Keeps the refresh coroutine running; OnEnter sets it and OnExit clears it.
    /// </summary>
    private bool _active = true;

    public static readonly string UIKey = "dailyDrip.popup";


    /// <summary>
    /// Queues the popup with no parameters, a default importance of 99999 and an optional onClosed
    /// callback.
    /// </summary>
    public static void Show(int importance = 99999, System.Action onClosed = null)
    {
        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, null, 150, importance, onClosed);
    }


    protected override void OnEnter(int direction, object param)
    {
        base.OnEnter(direction, param);
        _ralveRen = RalveRen.Instance;
        _dailyDripManager = _ralveRen.GetProfile().DailyDripManager;

        _active = true;
        Refresh();
        StartCoroutine(UpdateDripCoroutine());
    }


    protected override void OnExit(int direction)
    {
        base.OnExit(direction);
        _active = false;
    }
    
    
    /// <summary>
    /// Waits before each refresh, so the first update comes one second after the refresh OnEnter
    /// runs.
    /// </summary>
    private System.Collections.IEnumerator UpdateDripCoroutine()
    {
        while (_active)
        {
            yield return TimeCache.WaitForSeconds(1);
            Refresh();
        }
    }
    
    
    private void Refresh()
    {
        RalveRen ralveRen = RalveRen.Instance;
        LocalizationManager loc = ralveRen.GetLocalizationManager();
        string currencyName = loc.T("tf_dailydrip_name");
        
        Body.text = loc.T("tf_dailydrip_desc");
        Title.text = loc.T("tf_dailydrip_taphold_info_title", "name", currencyName);
        
        long fillRate = _dailyDripManager.GetFillRate();
        long timeLeft = _dailyDripManager.GetTimeLeftInCooldown();
        long currencyAmount = _dailyDripManager.GetCollectableCurrencyAmount();
        
        string fillRateString = fillRate.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        string currencyFillString = currencyAmount.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        string maxString = _dailyDripManager.GetMaxCurrencyAmount().ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        
        // A timeLeft above -1, including 0, selects the cooldown text; -1 or lower selects the
        // available text.
        string key = timeLeft > -1 ? "tf_dailydrip_taphold_info_body_cooldown" : "tf_dailydrip_taphold_info_body_available";
        string timeString = Helpers.PrettyPrintTimeString(timeLeft, false, true, true, true);

        string countdown = loc.T(key, 
            "name", currencyName,
            "time", timeString,
            "fillrate", fillRateString,
            "amount", currencyFillString,
            "max", maxString);
        
        Countdown.text = countdown;
    }


    public override void OnBack()
    {
        Close();
    }
}
