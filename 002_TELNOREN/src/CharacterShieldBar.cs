/*
 * Displays one combatant's shields as a progress bar that stays hidden while shields are zero or
 * below. AttachToCombatant subscribes to shield, death, revive and cinematic events, starts the
 * bar empty and transparent, and records current and max shields. HandleEvent animates changes
 * with AnimateShieldBar, drains and hides the bar with Dismiss when shields run out, or snaps the
 * value during a cinematic. SetVisible fades the whole object and forces alpha 0 when there are no
 * shields. DetachFromCombatant, also run from OnDestroy, unsubscribes, releases the floater and
 * hides the bar.
 */
using UnityEngine;
using System.Collections;


public class CharacterShieldBar : MonoBehaviour, IEventListener, BattleUIController.ICombatHudElement
{
    public UIProgressBar shieldBar;
    public UIWidget container;

    private string _id;
    private bool _isUsed;
    private bool _isShieldBarAnimated;
    private EventManager _eventManager;
    private SegmentedHealthBar _segments;
    private Object _lock = new Object();
    private int _performerShield;
    /// <summary>
    /// Starts at 1 so GetShieldPercent divides by a non-zero value before the first attach or
    /// update.
    /// </summary>
    private int _perforemerMaxShield = 1;
    private bool _inCinematic;
    private bool _isDead;

    /// <summary>
    /// Returns the combatant ID that is associated with this shield bar.
    /// </summary>
    /// <returns>The combatant ID.</returns>
    public string GetCombatantId()
    {
        return _id;
    }

    public bool IsUsed()
    {
        return _isUsed;
    }

    public void DestroyThisObject()
    {
        Object.Destroy(gameObject);
    }

    void Awake()
    {
        // Forced because the bar is not attached yet; SetVisible ignores unforced calls until
        // _isUsed is set.
        SetVisible(false, true);
    }

    /// <summary>
    /// For example, 10 of 40 shields gives 0.25.
    /// </summary>
    private float GetShieldPercent()
    {
        return (float)_performerShield / (float)_perforemerMaxShield;
    }

    void OnDestroy()
    {
        DetachFromCombatant();
    }

    /// <summary>
    /// Dropping to zero or below starts Dismiss; any positive value animates the bar to the new
    /// fraction. During a cinematic the value is only snapped.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == ChoreographyNodeApplyDamage.UpdateShieldEvent)
        {
            ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;

            if (eventData.CombatantID == _id)
            {
                // Saved before overwriting, so Dismiss can tell a real loss of shields from an
                // update that was already at zero.
                int oldPerformerShield = _performerShield;
                _performerShield = eventData.Value;
                _perforemerMaxShield = eventData.MaxValue;

                if (_inCinematic)
                {
                    SetShieldBar(GetShieldPercent());
                }
                else if (gameObject.activeSelf)
                {
                    if (_performerShield <= 0)
                        StartCoroutine(Dismiss(oldPerformerShield > 0));
                    else
                        StartCoroutine(AnimateShieldBar(GetShieldPercent()));
                }
            }
        }
        else if (evt.GetName() == ChoreographyNodeApplyDamage.CharacterDiedEvent)
        {
            ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            if (eventData.CombatantID == _id)
            {
                // Set after the call, so the hide still passes SetVisible's alive check.
                SetVisible(false, _inCinematic);
                _isDead = true;
            }
        }
        else if (evt.GetName() == ChoreographyNodeApplyDamage.CharacterRevivedEvent)
        {
            ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
            if (eventData.CombatantID == _id)
            {
                _isDead = false;
                if (!_inCinematic)
                {
                    SetVisible(true, false);
                }
            }
        }
        else if (evt.GetName() == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            _inCinematic = true;
            SetVisible(false, true);
        }
        else if (evt.GetName() == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            _inCinematic = false;
            SetVisible(true, false);
        }

        return false;
    }

    /// <summary>
    /// Same gate as the health bar, plus a shield check: with no shields the target alpha is 0 even
    /// when visible is requested. This way, the end of a cinematic does not reveal an empty bar.
    /// </summary>
    void SetVisible(bool visible, bool force = false)
    {
        if ((_isUsed && !_isDead) || force)
        {
            float alpha = visible ? 1.0f : 0.0f;
            if (_performerShield <= 0)
            {
                alpha = 0.0f;
            }

            TweenAlpha.Begin(gameObject, force ? -1.0f : 0.14f, alpha);
        }
    }

    int _floaterID = -1;

    /// <summary>
    /// Leaves the bar empty and transparent, so the first shield update animates it from zero and
    /// fades it in. The segment count follows the health bar's rule using max shields. For example,
    /// segmentsAverage 80 gives 20, so 60 max shields gives 3 segments, clamped to 2..12.
    /// </summary>
    public void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, Transform model3D, ColorManager colormgr, float segmentsAverage)
    {
        _eventManager = eventManager;
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.UpdateShieldEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
        _eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
        _eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);


        _id = combatant.Id;

        shieldBar.value = 0.0f;
        container.alpha = 0.0f;

        CombatUtils.AttachToHealthModelNode(model3D, gameObject, out _floaterID);

        _performerShield = combatant.Shields;
        _perforemerMaxShield = combatant.MaxShields;

        _segments = gameObject.GetComponentInChildren<SegmentedHealthBar>(true);
        _isDead = false;
        _isUsed = true;
        if (_segments != null)
        {
            _segments.gameObject.SetActive(true);
            float count = (segmentsAverage / 4);
            int barCount = Mathf.RoundToInt(combatant.MaxShields / count);
            _segments.Setup(Mathf.Clamp(barCount, 2, 12));
        }
    }

    public void DetachFromCombatant()
    {
        if (_eventManager != null)
        {
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.UpdateShieldEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
            _eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);

            _eventManager = null;
        }

        if (_floaterID > -1)
        {
            FloatersUIController uicontroller = FindObjectOfType<FloatersUIController>();
            if (uicontroller != null)
            {
                uicontroller.UnbindFloater(_floaterID);
                _floaterID = -1;
            }
        }

        // Runs before _isUsed is cleared, because unforced SetVisible calls do nothing once the
        // bar is unattached.
        SetVisible(false, false);
        _isUsed = false;
    }

    /// <summary>
    /// If shields were just lost and the bar still shows some, tweens the value to 0 over
    /// healthBarColorTweenTime and waits. The object then fades out in either case.
    /// </summary>
    private IEnumerator Dismiss(bool isDying)
    {
        lock (this._lock)
        {
            this._isShieldBarAnimated = true;

            if (isDying && this.shieldBar.value > 0.0f)
            {
                float colorTweenTime = RalveRen.Instance.GetGlobalConfig().healthBarColorTweenTime;
                TweenProgressBar.Begin(this.shieldBar, colorTweenTime, 0.0f);

                yield return TimeCache.WaitForSeconds(colorTweenTime);
            }

            this.SetVisible(false, false);
            this._isShieldBarAnimated = false;
        }

        yield break;
    }

    /// <summary>
    /// Fades in and tweens to the new fraction over healthBarValueTweenTime times the size of the
    /// change. Going from 0.75 to 0.25 with a value time of 2 takes 1 second. An unchanged value
    /// neither tweens nor changes visibility.
    /// </summary>
    private IEnumerator AnimateShieldBar(float percentageShields)
    {
        lock (this._lock)
        {
            this._isShieldBarAnimated = true;

            float oldPercentage = this.shieldBar.value;
            float percentage = percentageShields;

            if (oldPercentage != percentage)
            {
                this.SetVisible(true, false);
                float healthbarTweenTime = RalveRen.Instance.GetGlobalConfig().healthBarValueTweenTime;
                float delta = Mathf.Abs(percentage - oldPercentage);
                float tweenTime = healthbarTweenTime * delta;
                TweenProgressBar.Begin(this.shieldBar, tweenTime, percentage);
                yield return new WaitForSeconds(tweenTime);
            }

            this._isShieldBarAnimated = false;
        }

        yield break;
    }

    /// <summary>
    /// Instant update used during cinematics; visibility is left to the event that ends the
    /// cinematic.
    /// </summary>
    private void SetShieldBar(float percentageShields)
    {
        this.shieldBar.value = percentageShields;
    }
}
