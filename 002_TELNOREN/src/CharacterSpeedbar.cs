/*
 * Shows a combatant's speed as a bar floating over its 3D model and keeps that bar in step with
 * battle events. AttachToCombatant registers for six events, binds the widget to the model and
 * starts the Appear coroutine; DetachFromCombatant undoes both and also runs from OnDestroy.
 * HandleEvent filters events by the combatant id kept in _id, and changes visibility, bar value or
 * sprite. The coroutines share _isSpeedBarAnimating as a simple lock, so each one waits until the
 * previous one clears it before touching the bar.
 */
using System.Collections;
using UnityEngine;

public class CharacterSpeedbar : MonoBehaviour, IEventListener, BattleUIController.ICombatHudElement
{
    public UIProgressBar speedBar;
    public UISprite Affinity;
    public UISprite SpeedSprite;

    public string SpeedMeterFullSpriteName;
    public string SpeedMeterGlowSpriteName;

	private int _floaterID = -1;
    private string _id;
    private bool _isUsed;
	public float delayBeforeNextAppearance = 0.0f;

	private bool _isSpeedBarAnimating = false;
	private bool _inCinematic = false;
	private bool _isDead = false;

	public static string CharacterSpeedbarEvent = "UpdateSpeed";
	private EventManager _eventManager;

    /// <summary>
    /// Payload of the speed event; CombatantID is compared with _id, and Speed is written straight
    /// into the progress bar value.
    /// </summary>
    public class CharacterSpeedbarEventData
    {
        public string CombatantID;
        public float Speed;
        public bool PassByZero;
    }

    public string GetCombatantId()
    {
        return _id;
    }

    public bool IsUsed()
    {
        return _isUsed;
    }

    private void Awake()
   	{
		SetVisible(false, true);
	}

	public void DestroyThisObject()
    {
        if(gameObject != null)
            Destroy(gameObject);
	}

	void OnDestroy()
	{
		DetachFromCombatant();
	}

	/// <summary>
	/// Always returns false, whatever event it receives; events for other combatants are ignored,
	/// except turn-start and cinematic events, which affect every bar.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string EName = evt.GetName();
		if (EName.Equals(CharacterSpeedbarEvent)) {
			CharacterSpeedbarEventData data = evt.GetData() as CharacterSpeedbarEventData;

			if(data.CombatantID == _id) {
				float newHealth = data.Speed;

				// During a cinematic the value is written at once with no coroutine; otherwise a
				// coroutine is only started while the object is active, because Unity cannot run
				// coroutines on an inactive object.
				if(_inCinematic)
					SetSpeedBar(newHealth);
				else if(gameObject.activeSelf)
					StartCoroutine(AnimateSpeedBar(newHealth));
			}

		} else if(EName.Equals( ChoreographyNodeApplyDamage.CharacterDiedEvent)){
			var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;

			if(data.CombatantID == _id) {
				
				// Hiding happens before _isDead is set, because SetVisible skips any unforced call
				// once the combatant is marked dead; during a cinematic the call is forced.
				SetVisible(false, _inCinematic);

				_isDead = true;
			}

		} else if(EName.Equals(ChoreographyNodeApplyDamage.CharacterRevivedEvent)){
			var data = evt.GetData() as ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData;

			if(data.CombatantID == _id) {
				// The flag is cleared first so that the unforced SetVisible below passes its alive
				// check.
				_isDead = false;
				if (!_inCinematic) {
					SetVisible (true);
				}
			}
		} else if (EName.Equals (BattleManager.CombatantBeginsTurnEventName)) {
			// The combatant starting its turn gets the glow sprite, and every other bar is reset
			// to the full sprite.
			CombatantInstance instance = evt.GetData () as CombatantInstance;
			if (instance.Id == _id) {
				SpeedSprite.spriteName = SpeedMeterGlowSpriteName;

			} else {
				SpeedSprite.spriteName = SpeedMeterFullSpriteName;
			}
		}
        else if(EName == ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent)
        {
            _inCinematic = true;
			SetVisible( false, true );
        }
        else if(EName == ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent)
        {
            _inCinematic = false;
			// Unforced, so bars of unused or dead combatants stay hidden after the cinematic.
			SetVisible( true );
        }

		return false;
	}
	
	  /// <summary>
	  /// Unforced calls only fade bars that are attached and alive; forced calls skip that check
	  /// and pass -1 as the duration instead of 0.14 s. While _inCinematic is set the target alpha
	  /// is 0 even when visible is requested.
	  /// </summary>
	  private void SetVisible(bool visible, bool force = false)
    {
		//Verify if we are supposed to update first
		if((_isUsed && !_isDead) || force) {
			float toValue = ((visible && !_inCinematic) ? 1.0f : 0.0f);
			TweenAlpha.Begin(gameObject, force ? -1 : 0.14f, toValue);
		}
	}

	public void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, Transform model3D, ColorManager colorMgr, float segmentsAverage)
    {

		//Attach to event manager
		_eventManager = eventManager;
		// This list of six events must match the one in DetachFromCombatant, or the listener stays
		// registered after detaching.
		_eventManager.AddListener (this, CharacterSpeedbarEvent);
		_eventManager.AddListener (this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
		_eventManager.AddListener (this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
		_eventManager.AddListener (this, BattleManager.CombatantBeginsTurnEventName);
		_eventManager.AddListener (this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
		_eventManager.AddListener (this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);

		//Setup combatant data
		_id = combatant.Id;

		// The affinity icon comes from a lookup keyed by the combatant's damage type.
		Affinity.spriteName = UIAnimationUtils.DamageTypeToSprite [combatant.DamageType];

        _isUsed = true;
		_isDead = false;

		gameObject.SetActive(true);
        StartCoroutine(Appear(combatant));

        CombatUtils.AttachToHealthModelNode(model3D, gameObject, out _floaterID);
	}

	/// <summary>
	/// Can run twice (explicit detach, then OnDestroy): the manager is nulled and the floater id
	/// reset to -1, so the second pass skips both blocks. If no FloatersUIController is found,
	/// _floaterID is kept.
	/// </summary>
	public void DetachFromCombatant()
	{

		// Detach from the event manager
		if (_eventManager != null) {
			_eventManager.DetachListener (this, CharacterSpeedbarEvent);
			_eventManager.DetachListener (this, ChoreographyNodeApplyDamage.CharacterDiedEvent);
			_eventManager.DetachListener (this, ChoreographyNodeApplyDamage.CharacterRevivedEvent);
			_eventManager.DetachListener (this, BattleManager.CombatantBeginsTurnEventName);
			_eventManager.DetachListener (this, ChoreographyNodeCameraAnimation.CinematicCameraStartedEvent);
			_eventManager.DetachListener (this, ChoreographyNodeCameraAnimation.CinematicCameraEndedEvent);
			_eventManager = null;
		}


		// Unbind from floater
		if (_floaterID > -1) {
			FloatersUIController floaterUI = FindObjectOfType<FloatersUIController>();
			
			if(floaterUI != null)
			{
				floaterUI.UnbindFloater(_floaterID);
				_floaterID = -1;
			}
		}

		// Fades out before _isUsed is cleared, because SetVisible ignores unforced calls once the
		// bar is unused.
		SetVisible(false);
		_isUsed = false;
	}

	
	private IEnumerator Appear(CombatantInstance combatant)
	{
		// Wait until previous animations are finished
		while (_isSpeedBarAnimating)
			yield return null;

		// Takes the shared lock, so speed updates that arrive during the entrance wait until the
		// fade has finished.
		_isSpeedBarAnimating = true;

		// Set the starting values
		speedBar.value = combatant.SpeedPercentage;

		// Wait a little for aesthetic purpose
        yield return TimeCache.WaitForSeconds(delayBeforeNextAppearance);

		// Start slide & visibility tween
        float slideTime = RalveRen.Instance.GetGlobalConfig().healthBarSlideTweenTime;

        TweenAlpha.Begin(gameObject, slideTime, 1f, 0f);

        yield return TimeCache.WaitForSeconds(slideTime);

		_isSpeedBarAnimating = false;
	}
	
	private IEnumerator Dismiss(bool isDying)
	{
		// Wait until previous animations are finished
		while (_isSpeedBarAnimating)
			yield return null;
		
		_isSpeedBarAnimating = true;

        float slideTime = RalveRen.Instance.GetGlobalConfig().healthBarSlideTweenTime;

		//Only tween the health value if the combatant is dying
		if (isDying) {
            float colorTweenTime = RalveRen.Instance.GetGlobalConfig().healthBarColorTweenTime;

			TweenProgressBar.Begin(speedBar, colorTweenTime, 0f);

            yield return TimeCache.WaitForSeconds(colorTweenTime);
		}

		// Start slide & visibility tween
		TweenAlpha.Begin(gameObject, slideTime, 0f);

        yield return TimeCache.WaitForSeconds(slideTime);

		_isSpeedBarAnimating = false;
	}
	
	/// <summary>
	/// Animates only rises in speed, with a tween time proportional to the change. For example,
	/// with healthBarValueTweenTime 1 s, a move from 0.2 to 0.7 gives delta 0.5 and a 0.5 s tween.
	/// A drop is written at once, and an equal value does nothing. The lock is released on every
	/// path.
	/// </summary>
	private IEnumerator AnimateSpeedBar(float percentageSpeed)
	{
		// Wait until previous animations are finished
		while (_isSpeedBarAnimating)
			yield return null;
		
		_isSpeedBarAnimating = true;
		
		// Calculate speed related variables
		float oldPercentage = speedBar.value;
		float percentage = percentageSpeed;
		
		// Check if an animation is necessary
		if (oldPercentage != percentage) {
			
			// Check visibility
			SetVisible(true);
			
			// Animate only if the speed goes up
			if (oldPercentage < percentage) {
				
				float healthbarTweenTime = RalveRen.Instance.GetGlobalConfig().healthBarValueTweenTime;
				
				// Calculate timing related variables
				float delta = UnityEngine.Mathf.Abs(percentage - oldPercentage);
				float tweenTime = healthbarTweenTime * delta;
				
				TweenProgressBar.Begin(speedBar, tweenTime, percentage);
				
				// Wait until finished
				yield return new WaitForSeconds(tweenTime);
				
			} else {
				
				SetSpeedBar(percentage);
			}
			
		}
		
		_isSpeedBarAnimating = false;
	}
	
	private void SetSpeedBar(float percentageSpeed)
	{
		speedBar.value = percentageSpeed;
	}
	
}
