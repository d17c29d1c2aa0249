/*
 * Keeps a HUD icon and label in step with the daily drip state from the profile's
 * DailyDripManager, and plays effects on the icon. Setup finds the manager, draws once, nudges the
 * children on 4:3 screens, and subscribes to four events that Teardown unsubscribes from.
 * HandleEvent maps those events to a redraw, a one-off effect, or the hold-text popup. Update
 * redraws when the manager's display state differs from the cached _dripState; otherwise it hides
 * the widgets while the tracked object is behind the camera. Only a looping effect is kept in
 * _vfx, and one-off effects are not tracked.
 */
using System;
using UnityEngine;

public class DailyDripUIController : MonoBehaviour, IEventListener
{
    public UISprite icon;
    public UITexture arrow;
    public UIButton button;
    public UILabel label;
    public string lockedSprite;
    public string readySprite;
    public string cooldownSprite;
    public string activeSprite;
    public string maxSprite;
    public UIWidget FXContainer;
    public int floaterID;
    public GameObject tempTrackObject;
    private VFXBase _vfx;
    private bool _isVisible;
    private DailyDripState _dripState;
    public float maxPulseFrequency = 12f;

    public DailyDripManager _dailyDripManager;
    private RalveRen _app;

    public bool IsVisible
    {
        get { return _isVisible; }
        // The setter always applies visibility, but redraws only when showing.
        set 
        {
            _isVisible = value;
            ChangeVisibility(value);

            if (value)
            {
                Refresh();
            }
        }
    }

    public void Setup()
    {
        _app = RalveRen.Instance;

        _dailyDripManager = _app.GetProfile().DailyDripManager;

        // With no manager, Setup returns before drawing or subscribing, and Update does nothing.
        // _app is already set, so Teardown still runs its detach calls.
        if(_dailyDripManager == null)
        {
            return;
        }

        Refresh();

        // Each direct child is raised by 25 units. This runs on every Setup, so a second Setup
        // would add another 25.
        if (AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3)
        {
            foreach (Transform t in transform)
            {
                t.localPosition += new Vector3(0, 25, 0);
            }
        }

        _app.GetEventManager().AddListener(this, DailyDripWatchtowerRoom.DailyDripRefreshEventName);
        _app.GetEventManager().AddListener(this, DailyDripWatchtowerRoom.DailyDripAttachTappedVFX);
        _app.GetEventManager().AddListener(this, DailyDripWatchtowerRoom.DailyDripAttachUnlockedVFX);
        _app.GetEventManager().AddListener(this, DailyDripWatchtowerRoom.DailyDripShowHoldTextEventName);

    }

    public void ShowHoldText()
    {
        DailyDripPopupUI.Show(99999);
    }

    public void Teardown()
    {
        RemoveVFX();

        if(_app != null)
        {
            _app.GetEventManager().DetachListener(this, DailyDripWatchtowerRoom.DailyDripRefreshEventName);
            _app.GetEventManager().DetachListener(this, DailyDripWatchtowerRoom.DailyDripAttachTappedVFX);
            _app.GetEventManager().DetachListener(this, DailyDripWatchtowerRoom.DailyDripAttachUnlockedVFX);
            _app.GetEventManager().DetachListener(this, DailyDripWatchtowerRoom.DailyDripShowHoldTextEventName);
        }
        _app = null;
    }

    public bool HandleEvent(IEvent evt)
    {
        if(evt.GetName().Equals(DailyDripWatchtowerRoom.DailyDripRefreshEventName))
        {
            Refresh();
        }
        else if(evt.GetName().Equals(DailyDripWatchtowerRoom.DailyDripAttachTappedVFX))
        {
            // The tapped effect first ends the looping effect and then plays once toward the
            // HeroPoints currency. The looping effect comes back only on the next Refresh.
            RemoveVFX();
            AttachVFX("Daily_Drips_Tapped", true, UpPointedAtEssence());
        }
        else if (evt.GetName().Equals(DailyDripWatchtowerRoom.DailyDripAttachUnlockedVFX))
        {
            AttachVFX("Daily_Drips_Unlocked", true, Vector3.up);
            Refresh();
        }
        else if (evt.GetName().Equals(DailyDripWatchtowerRoom.DailyDripShowHoldTextEventName))
        {
            ShowHoldText();
        }
        // False is returned for every event, whichever branch ran.
        return false;
    }

    private void Update()
    {
        if (_dailyDripManager != null)
        {
            bool activeTrackState = true;
            if (tempTrackObject != null && gameObject.activeInHierarchy)
            {
                // A negative dot product of the camera-to-object vector with the camera's forward
                // means the object is behind the camera. For example, a camera at the origin
                // facing +z and an object at z = -5 give -5, which hides the widgets.
                float dotP = Vector3.Dot((tempTrackObject.transform.position - Camera.main.transform.position), Camera.main.transform.forward);

                if (dotP < 0)
                {
                    activeTrackState = false;
                }
            }

            // A state change redraws, and Refresh shows the widgets. Otherwise tracking toggles
            // them only while IsVisible is false, with label.enabled standing for the current
            // shown state.
            if (_dripState != _dailyDripManager.GetDisplayState())
            {
                Refresh();
            }
            else if (activeTrackState != label.enabled && !IsVisible)
            {
                ChangeVisibility(activeTrackState);
            }
        }
    }

    private Vector3 UpPointedAtEssence()
    {
        // The direction falls back to straight up unless a WatchtowerUIController exists and has a
        // HeroPoints currency transform. In that case the direction points from the icon to that
        // transform.
        Vector3 output = new Vector3(0, 1, 0) ;

        WatchtowerUIController wc = UnityEngine.Object.FindObjectOfType<WatchtowerUIController>();
        if(wc != null)
        {
            Transform currencyTransform = null;
            wc.TopBarHub.TryGetCurrencyTransform("HeroPoints", out currencyTransform);
            if(currencyTransform != null)
            {
                output = currencyTransform.position - icon.transform.position;
            }
        }
        return output;
    }

    public void Refresh()
    {
        // _app is null before Setup and after Teardown, so Refresh does nothing at those times.
        if (_app == null) { return; }

        LocalizationManager lm = _app.GetLocalizationManager();

        _dripState = _dailyDripManager.GetDisplayState();

        // The old looping effect ends before the new state is drawn, so only the current state's
        // effect stays attached.
        RemoveVFX();

        // A locked room blanks the icon and label. A state not matched by the three branches below
        // keeps the previous sprite and label, with only its effect removed.
        if(!_app.GetProfile().ProfileData.IsRoomUnlocked("DailyDripRoom"))
        {
            icon.spriteName = string.Empty;
            label.text = string.Empty;
            icon.alpha = 0;
        }
        else if (_dripState == DailyDripState.InCooldown)
        {
            icon.spriteName = cooldownSprite;
            icon.color = new Color(1, 1, 1, 0);
            icon.alpha = 0;
            label.text = lm.T("tf_dailydrip_cooldown_text");
            
        }
        else if (_dripState == DailyDripState.Active)
        {
            icon.spriteName = activeSprite;
            icon.color = new Color(1, 1, 1, 1);
            icon.alpha = 1;
            label.text = lm.T("tf_dailydrip_active_text");
            AttachVFX("Daily_Drips_In_Progress", false, Vector3.up);
        }
        else if (_dripState == DailyDripState.Full)
        {

            icon.spriteName = maxSprite;
            icon.color = new Color(1, 1, 1, 1);
            icon.alpha = 1;
            label.text = lm.T("tf_dailydrip_full_text");
            AttachVFX("Daily_Drips_Max", false, Vector3.up);
        }

        // Refresh ends by showing the widgets, unless a UI highlight is active (see
        // ChangeVisibility).
        ChangeVisibility(true);
    }

    private void RemoveVFX()
    {
        if (_vfx != null)
        {
            _vfx.isLooping = false;
            _vfx.EndEffect();
            _vfx = null;
        }
    }

    private void AttachVFX(string vfxName, bool oneOff, Vector3 up)
    {
        // The effect arrives through a callback, so it may attach after later Refresh calls have
        // already run.
        RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(vfxName, delegate(VFXBase v, object param)
        {
            // A null icon means this widget is gone, so the new effect is stored and then removed
            // straight away to end it.
            if (icon != null)
            {
                Helpers.MoveVFXToUI(v);

                v.SetAttactmentPoints(null, null);
                v.StartEffect(Vector3.zero, Vector3.zero);
                v.transform.parent = FXContainer.transform;
                v.transform.position = FXContainer.transform.position;
                v.transform.up = up;

                UIParticleSorter particleStencil = v.GetComponent<UIParticleSorter>();
                if (particleStencil == null)
                {
                    particleStencil = v.gameObject.AddComponent<UIParticleSorter>();
                }
                particleStencil.continuous = true;
                particleStencil.targetToSortOn = icon;
                particleStencil.position = UIParticleSorter.Position.Behind;
                v.fadeOutWhenDead = true;

                // A looping effect replaces the tracked one, and any previous effect ends first. A
                // one-off effect is never stored, so RemoveVFX never ends it.
                if (!oneOff)
                {
                    RemoveVFX();
                    _vfx = v;
                }
            }
            else
            {
                _vfx = v;
                RemoveVFX();
            }
        });
    }

    private void ChangeVisibility(bool show)
    {
        // Any highlighted UI forces the widgets hidden whatever show asks for, and the arrow is
        // disabled in every case.
        if (RalveRen.Instance.GetUIManager().GetHighlighted() != null)
        {
            show = false;
        }

        icon.enabled = show;
        label.enabled = show;
        arrow.enabled = false;
    }
}
