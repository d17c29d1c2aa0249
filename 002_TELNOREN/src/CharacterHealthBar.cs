/*
 * Displays one combatant's health as a progress bar coloured green, yellow or red by the remaining
 * fraction, with optional segment marks. AttachToCombatant subscribes to health, death, revive and
 * cinematic events, snaps the bar to the combatant's current health and pins the object to the
 * model's health node. HandleEvent animates changes with the AnimateHealthBar coroutine, or snaps
 * them with SetHealthBar while a cinematic is running. Visibility goes through SetVisible, which
 * fades only while attached and alive unless forced. DetachFromCombatant, also run from OnDestroy,
 * unsubscribes and releases the floater.
 */
using UnityEngine;
using System;

using System.Collections;


public class CharacterHealthBar : MonoBehaviour, IEventListener, BattleUIController.ICombatHudElement
{
	public UISprite healthBarFrame;
	public UIProgressBar healthBar;
	public UISprite healthBarGreen;
	public UISprite healthBarRed;
	public UISprite healthBarYellow;

	public float delayBeforeNextAppearance;
	private SegmentedHealthBar _segments;

	private int _performerHealth;
	private int _performerMaxHealth;
	private EventManager _eventManager;
	private bool _inCinematic;
	private bool _isDead;

    private string _id;
    private bool _isUsed;
    private UnityEngine.Object _lock = new UnityEngine.Object();

    public float slideInDirection = 1;
	public bool noDetails = true;
	/// <summary>
	/// Fractions below which the bar turns red (under 0.25) or yellow (0.25 up to 0.5); 0.5 and
	/// above is green.
	/// </summary>
	private static readonly float RedPercentage = 0.25f;
	private static readonly float YellowPercentage = 0.5f;

	int _floaterID = -1;

	/// <summary>
	/// Index sent by OnTapped with DidSelectTargetEvent; Awake sets it to -1 until another caller
	/// assigns it.
	/// </summary>
	public int SelectionIndex {
		get;
		set;
	}

	/// <summary>
	/// Current health over max health as a float. For example, 30 of 120 gives 0.25, which is
	/// yellow, not red, because the red test is strictly below.
	/// </summary>
	private float GetHealthPercent()
	{
		return (float)_performerHealth / (float)_performerMaxHealth;
	}

	/// <summary>
	/// Returns the combatant ID that is associated with this health bar.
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

    void Awake()
	{
		// Forced because _isUsed is still false here, so an unforced call would do nothing.
		SetVisible (false, true);
		SelectionIndex = -1;
	}

	void OnDestroy()
	{
		DetachFromCombatant ();
	}

	/// <summary>
	/// Health updates snap the bar during a cinematic. Otherwise they start the animation only if
	/// the object is active, because Unity cannot start a coroutine on an inactive object. Death
	/// hides the bar, and revive shows it again unless a cinematic is running.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == ChoreographyNodeApplyDamage.UpdateHealthEvent)
		{
			ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;

			if (eventData.CombatantID == _id)
			{
				_performerHealth = eventData.Value;
                _performerMaxHealth = eventData.MaxValue;
                if (_inCinematic)
				{
					SetHealthBar(GetHealthPercent());
				}
				else if (gameObject.activeSelf)
				{
					StartCoroutine(AnimateHealthBar(GetHealthPercent()));
				}
			}
		}
		else if (evt.GetName() == ChoreographyNodeApplyDamage.CharacterDiedEvent)
		{
			ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData eventData = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;
			if (eventData.CombatantID == _id)
			{
				SetVisible(false, _inCinematic);
				// Set after SetVisible, so the hide still passes SetVisible's alive check.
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
		else if (evt.GetName () == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent) {
			_inCinematic = true;
			SetVisible(false, true);
		}
		else if (evt.GetName () == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent) {
			_inCinematic = false;
			SetVisible(true, false);
		}

		return false;
	}

	public void OnTapped()
	{
		_eventManager.TriggerEvent(new ObjectEvent(BattleManager.DidSelectTargetEvent, SelectionIndex));
	}

	/// <summary>
	/// Fades this object's alpha over 0.14 seconds, or passes -1 as the duration when forced.
	/// Unforced calls do nothing while the bar is unattached or its combatant is dead.
	/// </summary>
	void SetVisible(bool visible, bool force=false)
	{
		if ((_isUsed && !_isDead) || force)
		{
			float alpha = visible ? 1.0f : 0.0f;
			TweenAlpha.Begin(gameObject, force ? -1 : 0.14f, alpha);
		}
	}

	/// <summary>
	/// Subscribes first, then snaps the bar value and colour to current health before activating
	/// the object and fading it in. The segment count is max health divided by a quarter of
	/// segmentsAverage, rounded and clamped to 2..12. For example, segmentsAverage 200 gives 50, so
	/// 300 max health gives 6 segments.
	/// </summary>
	public void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, Transform model3D, ColorManager colormgr, float segmentsAverage)
	{

		_eventManager = eventManager;
		DebugUtils.Assert (_eventManager != null, "CharacterHealthBar: EventManager is null");
		_eventManager.AddListener(this, ChoreographyNodeApplyDamage.UpdateHealthEvent);
		_eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
		_eventManager.AddListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
		_eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
		_eventManager.AddListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);

		DebugUtils.Assert (combatant != null, "CharacterHealthBar: Combatant is null when trying to attach the health bar");

		this._id = combatant.Id;
        // Set before the SetVisible call below, so the unforced fade-in is not skipped.
        _isUsed = true;
        this._isDead = false;
		this._performerHealth = combatant.CurrentHealth;
        this._performerMaxHealth = combatant.MaxHealth;

        this.SetHealthBar(GetHealthPercent());

        DebugUtils.Assert (this != null, "CharacterHealthBar: health bar is being destroyed but we are still trying to attach it to some combatant " + this._id);
        this.gameObject.SetActive(true);

		this.SetVisible (true, false);
		_segments = gameObject.GetComponentInChildren<SegmentedHealthBar>(true);
		if (_segments != null)
		{
			_segments.gameObject.SetActive (true);
			float count = (segmentsAverage / 4);
			int barCount = Mathf.RoundToInt (combatant.MaxHealth / count);
			_segments.Setup (Mathf.Clamp(barCount, 2, 12));
		}
        
		DebugUtils.Assert (model3D != null, "CharacterHealthBar: model3D is null we are still trying to attach it to some combatant " + this._id);
		CombatUtils.AttachToHealthModelNode(model3D, gameObject, out _floaterID);
	}

	/// <summary>
	/// The null check lets this run again from OnDestroy after an explicit detach without detaching
	/// listeners twice.
	/// </summary>
	public void DetachFromCombatant()
	{
		if (_eventManager != null)
		{
			_eventManager.DetachListener(this, ChoreographyNodeApplyDamage.UpdateHealthEvent);
			_eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
			_eventManager.DetachListener(this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
			_eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
			_eventManager.DetachListener(this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);

            _eventManager = null;
		}

        _isUsed = false;

        if (_floaterID > -1)
        {
            FloatersUIController uicontroller = FindObjectOfType<FloatersUIController>();
            if (uicontroller != null)
            {
                uicontroller.UnbindFloater(_floaterID);
                _floaterID = -1;
            }
        }
    }

	public void DestroyThisObject()
	{
		// Unity's overloaded equality makes a destroyed object compare equal to null, so objects
		// already destroyed are skipped.
		if (this != null && this.gameObject != null)
		{
			Destroy (this.gameObject);
		}
	}

    /// <summary>
    /// First fades the colour layers toward the new band and waits healthBarColorTweenTime. Then it
    /// tweens the bar value over healthBarValueTweenTime scaled by the size of the change. With a
    /// value time of 2, going from 0.8 to 0.4 takes 0.8 seconds. If the value is unchanged, nothing
    /// runs.
    /// </summary>
    private IEnumerator AnimateHealthBar(float percentageHealth)
    {
        lock (this._lock)
        {
            float oldPercentage = this.healthBar.value;
            float percentage = percentageHealth;

            if (oldPercentage != percentage)
            {
                float colorTweenTime = RalveRen.Instance.GetGlobalConfig().healthBarColorTweenTime;
                float healthbarTweenTime = RalveRen.Instance.GetGlobalConfig().healthBarValueTweenTime;

                if (percentage < CharacterHealthBar.YellowPercentage)
                {
                    if (percentage < CharacterHealthBar.RedPercentage)
                    {
                        TweenAlpha.Begin(this.healthBarYellow.gameObject, colorTweenTime, 0.0f);
                        TweenAlpha.Begin(this.healthBarRed.gameObject, colorTweenTime - 1.0f, 1.0f);
                    }
                    else
                    {
                        TweenAlpha.Begin(this.healthBarYellow.gameObject, colorTweenTime - 1.0f, 1.0f);
                        TweenAlpha.Begin(this.healthBarRed.gameObject, colorTweenTime, 0.0f);
                    }

                    TweenAlpha.Begin(this.healthBarGreen.gameObject, colorTweenTime, 0.0f);
                }
                else
                {
                    TweenAlpha.Begin(this.healthBarGreen.gameObject, colorTweenTime - 1.0f, 1.0f);
                }

                yield return TimeCache.WaitForSeconds(colorTweenTime);

                float delta = Mathf.Abs(percentage - oldPercentage);
                float tweenTime = healthbarTweenTime * delta;

                TweenProgressBar.Begin(this.healthBar, tweenTime, percentage);
                yield return TimeCache.WaitForSeconds(tweenTime);
            }
        }
    }

    /// <summary>
    /// Instant counterpart of AnimateHealthBar: sets the value and shows exactly one colour layer
    /// for the band, using the same thresholds.
    /// </summary>
    private void SetHealthBar( float percentageHealth)
	{
		this.healthBar.value = percentageHealth;

		if (percentageHealth < CharacterHealthBar.RedPercentage)
		{
			this.healthBarGreen.alpha   = 0.0f;
			this.healthBarYellow.alpha  = 0.0f;
			this.healthBarRed.alpha     = 1.0f;
		}
		else if (percentageHealth < CharacterHealthBar.YellowPercentage)
		{
			this.healthBarGreen.alpha   = 0.0f;
			this.healthBarYellow.alpha  = 1.0f;
			this.healthBarRed.alpha     = 0.0f;
		}
		else
		{
			this.healthBarGreen.alpha   = 1.0f;
			this.healthBarYellow.alpha  = 0.0f;
			this.healthBarRed.alpha     = 0.0f;
		}
	}
}
