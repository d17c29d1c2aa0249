/*
 * Shows one inbox message as a list row: subject, sender, short date, a live expiry countdown and
 * a background sprite that reflects selected, read or unread state. Setup must run first, since it
 * caches the app, localization and message that the per-frame timer needs; Teardown drops them,
 * after which the timer writes an empty string. When the remaining time crosses the configured
 * danger zone, a coroutine fades the expiry label from the safe colour to the danger colour, and
 * on expiry it switches to the expired text and colour. Clicks and an initially selected row are
 * sent to the owner through the stored selection callback.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class InboxItemCellHub : MonoBehaviour
{
    [SerializeField, FormerlySerializedAs("title"), Header("Elements")] private UILabel subject;
    [SerializeField] private UILabel from;
    [SerializeField] private UILabel date;
    [SerializeField] private UILabel expires;
    [SerializeField, Header("Background")] private UISprite background;

    /// <summary>
    /// Sprite names for the background, chosen in UpdateCellVisualState.
    /// </summary>
    [SerializeField] private string unreadSprite = "inbox_cell_unread_001";
    [SerializeField] private string readSprite = "inbox_cell_read_001";
    [SerializeField] private string selectedSprite = "inbox_cell_selected_001";

    private System.Action<InboxItemCellHub> _onSelected;

    private LocalizationManager _loc;
    private InboxMessage _data;
    private RalveRen _app;
    private bool _selected;

    /// <summary>
    /// The setter refreshes the background only on a real change, so setting the same value again
    /// costs nothing.
    /// </summary>
    public bool Selected
    {
        get
        {
            return _selected;
        }

        set
        {
            if (_selected != value)
            {
                _selected = value;
                UpdateCellVisualState();
            }
        }
    }

    public InboxMessage Data
    {
        get
        {
            return _data;
        }
    }

    /// <summary>
    /// Both values are overwritten from the inbox config in Setup. The danger zone is compared
    /// against the remaining time returned by the message.
    /// </summary>
    private float _expirationDangerZone = 10.0f;
    private float _expirationColorFadeDuration = 2.0f;
    /// <summary>
    /// Holds the remaining time from the last timer pass. Crossing detection compares this value
    /// with the current one, and 0 marks that the expired state has already been applied.
    /// </summary>
    private long _previousTimeRemaining;

    private ColorConfig _safeTimerColor;
    private ColorConfig _dangerTimerColor;
    private ColorConfig _expiredTimerColor;

    /// <summary>
    /// Stores the read flag through the inbox manager, then redraws. A selected cell still shows
    /// the selected sprite.
    /// </summary>
    public void MarkRead()
    {
        _app.GetInboxManager().SetMessageReadState(Data, true);
        UpdateCellVisualState();
    }

    /// <summary>
    /// If selected is true, OnClicked runs straight away, so the owner's callback fires during
    /// Setup with this cell already filled in.
    /// </summary>
    public void Setup(RalveRen app, InboxMessage data, bool selected, System.Action<InboxItemCellHub> onSelected)
    {
        _loc = app.GetLocalizationManager();
        _app = app;

        _data = data;
        _onSelected = onSelected;

        GlobalConfigManager.InboxSettings inboxConfig = app.GetGlobalConfig().inboxSettings;
        _expirationDangerZone = inboxConfig.expirationTimerDangerZone;
        // Negative fade durations from config are raised to 0.
        _expirationColorFadeDuration = Mathf.Max(0.0f, inboxConfig.expirationTimerColorFadeDuration);

        subject.text = _data.GetSubject(_app);
        from.text = data.GetFrom(_app);

        // Formats the date with the current culture's short pattern, so the same timestamp renders
        // differently per language.
        string myDateFormat = LocalizationManager.currentCulture.DateTimeFormat.ShortDatePattern;
        date.text = TimeHelpers.FromUnixTime(data.Date).ToString(myDateFormat);

        SetupColors();

        UpdateCellTimer();
        UpdateCellVisualState();

        if (selected)
        {
            OnClicked();
        }

        // Set after the first timer pass, so the next Update acts as if time came from far above
        // the danger zone. A message already inside the zone therefore starts its fade, and an
        // already expired one gets its expired text and colour.
        _previousTimeRemaining = long.MaxValue;
    }

    private void SetupColors()
    {
        ColorManager cm = _app.GetColorManager();
        _safeTimerColor = cm.GetColorByName("InboxTimerColorSafe");
        _dangerTimerColor = cm.GetColorByName("InboxTimerColorDanger");
        _expiredTimerColor = cm.GetColorByName("InboxTimerColorExpired");

        // Any colour missing from the colour manager is skipped here and at each later use,
        // leaving the label's colour as it was.
        if (_safeTimerColor != null)
        {
            SetLabelColor(expires, _safeTimerColor);
        }
    }

    /// <summary>
    /// Stops a running fade so it can't write to the label after the references are cleared.
    /// </summary>
    public void Teardown()
    {
        StopAllCoroutines();
        _loc = null;
        _app = null;
        _data = null;
        _onSelected = null;
    }

    private void Update()
    {
        UpdateCellTimer();
    }

    private void UpdateCellTimer()
    {
        if (_data != null && _loc != null && _data.DoesExpire)
        {
            bool hasExpired = _data.HasExpired(ServerTime.Now);

            if (hasExpired)
            {
                // Runs once per expiry: setting the previous value to 0 below keeps later frames
                // from rewriting the text.
                if (_previousTimeRemaining > 0)
                {
                    expires.text = _loc.T("tf_inbox_item_expired");

                    if (_expiredTimerColor != null)
                    {
                        // Stops any running safe-to-danger fade so it can't overwrite the expired
                        // colour on a later frame.
                        StopAllCoroutines();
                        SetLabelColor(expires, _expiredTimerColor);
                    }

                    _previousTimeRemaining = 0;
                }
            }
            else
            {
                long timeRemaining = _data.GetTimeRemaining(ServerTime.Now);
                expires.text = TimeHelpers.FormatTimeRemaining(_loc, timeRemaining);

                // Fades only on the frame the threshold is crossed. With a zone of 10, going from
                // 11 to 10 starts the fade, while 10 to 9 does not.
                if (_previousTimeRemaining > _expirationDangerZone && timeRemaining <= _expirationDangerZone)
                {
                    if (_previousTimeRemaining > _expirationDangerZone && _safeTimerColor != null)
                    {
                        // In this branch timeRemaining is at most the zone, so the Min term is 0
                        // and the fade lasts the full configured duration.
                        StartCoroutine(
                            Lerp(
                                _expirationColorFadeDuration - Mathf.Min(0.0f, _expirationDangerZone - timeRemaining),
                                t => SetLabelColor(expires, _safeTimerColor, _dangerTimerColor, t)
                        ));
                    }
                }

                _previousTimeRemaining = timeRemaining;
            }
        }
        else
        {
            expires.text = string.Empty;
        }
    }

    /// <summary>
    /// Calls handler with 0 at once, then once per frame with elapsed/duration clamped to 0..1. The
    /// loop ends on the frame elapsed reaches the duration, and that frame passes 1.
    /// </summary>
    private System.Collections.IEnumerator Lerp(float duration, System.Action<float> handler)
    {
        float t = 0.0f;
        handler(0.0f);
        do
        {
            yield return null;
            t += Time.deltaTime;
            handler(Mathf.Clamp01(t / duration));
        } while (t < duration);
    }

    /// <summary>
    /// With no second colour, b falls back to a and the label is set to a. t at or below 0 gives a,
    /// at or above 1 gives b, and between them both colours blend: t = 0.5 gives the midpoint of
    /// each pair.
    /// </summary>
    private static void SetLabelColor(UILabel label, ColorConfig a, ColorConfig b = null, float t = 0.0f)
    {
        DebugUtils.Assert(a != null, "First color passed must not be null.");

        if (b == null)
        {
            b = a;
        }

        // The gradient is used only if both configs ask for one. Otherwise only the main colours
        // are applied.
        label.applyGradient = a.Gradient && b.Gradient;

        if (t >= 1.0f)
        {
            SetLabelColor(label, b.MainColor, b.SubColor);
        }
        else if (t <= 0.0f)
        {
            SetLabelColor(label, a.MainColor, a.SubColor);
        }
        else
        {
            SetLabelColor(label, Color.Lerp(a.MainColor, b.MainColor, t), Color.Lerp(a.SubColor, b.SubColor, t));
        }
    }

    /// <summary>
    /// Writes either the two gradient ends or the flat colour, depending on the label's gradient
    /// flag set by the caller.
    /// </summary>
    private static void SetLabelColor(UILabel label, Color main, Color sub)
    {
        if (label.applyGradient)
        {
            label.gradientTop = main;
            label.gradientBottom = sub;
        }
        else
        {
            label.color = main;
        }
    }

    /// <summary>
    /// Selected takes priority over read state. Nothing changes before Setup supplies a message.
    /// </summary>
    private void UpdateCellVisualState()
    {
        if (_data != null)
        {
            if (Selected)
            {
                background.spriteName = selectedSprite;
            }
            else
            {
                if (_data.Seen)
                {
                    background.spriteName = readSprite;
                }
                else
                {
                    background.spriteName = unreadSprite;
                }
            }
        }
    }

    public void OnClicked()
    {
        if (_onSelected != null)
        {
            _onSelected(this);
        }
    }
}
