/*
 * Drives one cell of the monthly login-reward calendar. Setup takes the day's reward model and
 * state flags from the owning calendar, builds or reuses the reward icon, and sets backgrounds,
 * sash, collected overlays and a looping highlight effect to match. The highlight is created
 * asynchronously through the VFX manager, so requiresHighlighted and highlightBeingCreated carry
 * the latest request across the callback. While a highlight exists, the cell listens for tooltip
 * open and close events and re-targets its particle sorter so particles draw behind an open
 * tooltip. PerformCollectionEffect is a coroutine the owner runs to play the collect burst and the
 * tweens that turn the cell into its collected look.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
///  Client behavior for and individual login bonus "calendar slot" on the monthly calendar
/// </summary>
public class LoginBonusIcon : MonoBehaviour, IEventListener
{
    #region Assigned Via Unity/Prefab

    // Details
    [Header("Bonus Detail")]
    [SerializeField] private UIWidgetContainer iconContainer = null;
    [SerializeField] private UILabel quantity = null;
    [SerializeField] private UILabel day = null;

    // Backgrounds
    [FormerlySerializedAs("basicIconBackground")]
    [SerializeField, Header("Backgrounds")] private UISprite normalIconBackground = null;
    [FormerlySerializedAs("highlightedIconBackground")]
    [SerializeField] private UISprite specialIconBackground = null;
    [SerializeField] private UISprite todayIconBackground = null;

    // VFX
    [Header("VFX")]
    [SerializeField] private GameObject highlightVfx = null;
    [SerializeField] private GameObject collectVfx = null;

    // Sash
    [Header("Sash")]
    [SerializeField] private GameObject sashRoot = null;
    [SerializeField] private UILabel sashLabel = null;

    // Collected State
    [Header("Collected State")]
    [FormerlySerializedAs("collectedOverlay")]
    [SerializeField] private UISprite checkmarkOverlay = null;
    [SerializeField] private UISprite collectedOverlay = null;

    // Elements
    [Header("Elements")]
    [SerializeField] private UILabel quantityFloater = null;

    // Particles
    [Header("Particles")]
    [SerializeField] private UIWidget particleSortingTarget = null;

    [Header("Animation Sequence")]
    [SerializeField] private float pauseAfterCollectionVFX = 0.1f;

    [SpaceAttribute(10f)]
    [SerializeField] private float overlayFadeDuration = 0.1f;
    [SerializeField] private UITweener.Method overlayFadeMethod = UITweener.Method.EaseOut;
    [SerializeField] private float pauseAfterOverlayFade = 0.1f;

    [Space(10f)]
    [SerializeField] private float fadeCheckDuration = 0.3f;
    [SerializeField] private UITweener.Method fadeCheckMethod = UITweener.Method.EaseOut;
    [SerializeField] private float scaleCheckDuration = 0.3f;
    [SerializeField] private float scaleCheckFromMultiplier = 0.8f;
    [SerializeField] private UITweener.Method scaleCheckMethod = UITweener.Method.EaseOut;

    [Space(10f)]
    [SerializeField] private float moveQuantityFloaterDuration = 1f;
    [SerializeField] private Vector3 moveQuantityFloaterDistance = Vector3.up * 2f;
    [SerializeField] private UITweener.Method moveQuantityFloaterMethod = UITweener.Method.Linear;
    [SerializeField] private float fadeQuantityFloaterDelay = 0f;
    [SerializeField] private float fadeQuantityFloaterDuration = 0.2f;
    [SerializeField] private UITweener.Method fadeQuantityFloaterMethod = UITweener.Method.EaseInOut;

    [Space(10f)]
    [FormerlySerializedAs("pauseAfterCheckAnimation")]
    [SerializeField] private float pauseAfterAnimation = 0.1f;

    #endregion Assigned Via Unity/Prefab

    #region Private Variables

    /// <summary>
    /// Reward icon spawned under iconContainer; this cell owns it, and TeardownIcon destroys it
    /// before a different reward replaces it.
    /// </summary>
    private ItemRewardIconHub rewardIcon = null;
    private VFXBase highlightEffect = null;
    /// <summary>
    /// Reward the current rewardIcon was built from; Setup compares it by reference to decide
    /// whether the icon must be rebuilt.
    /// </summary>
    private Reward reward = null;
    /// <summary>
    /// Guards the event manager registration, so hooking twice or unhooking when not hooked does
    /// nothing.
    /// </summary>
    private bool tooltipEventsHooked = false;
    /// <summary>
    /// Latest highlight state requested; the asynchronous effect callback reads it, and a later
    /// call may have turned the highlight off by then.
    /// </summary>
    private bool requiresHighlighted = false;
    /// <summary>
    /// True while a highlight effect request is outstanding, so repeated highlight calls before the
    /// callback do not request a second effect.
    /// </summary>
    private bool highlightBeingCreated = false;

    #endregion Private Variables

    #region Unity Overrides

    private void Start()
    {
        // The floater is only shown during the collection sequence, which activates it and
        // deactivates it again at the end.
        quantityFloater.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Removes the tooltip listeners registered while a highlight existed, so the event manager
        // keeps no reference to a destroyed cell.
        UnhookTooltipEvents();
    }

    #endregion Unity Overrides

    #region Public Functions

    /// <param name="dayNumber">The day number (1 - 30)</param>
    /// <param name="isCurrentRewardDay">TRUE for the current day</param>
    /// <param name="isCollectable">TRUE if this day can be collected (only true for the "current" day if today's reward has not been collected yet)</param>
    /// <param name="wasCollected">TRUE if the reward has been collected</param>
    /// <param name="data">The loginrewardmanager data associated with this date in the month</param>
    /// <param name="onCollect">Complete handler</param>
    public void Setup(int dayNumber, bool isCurrentRewardDay, bool isCollectable, bool wasCollected, LoginRewardManager.LoginRewardModel data, Action onCollect)
    {
        // Clearing first tears down any existing highlight and stops this cell's pending
        // coroutines; the later SetHighlightEffect(isCollectable) recreates the highlight only
        // when needed.
        SetHighlightEffect(false);

        if (data != null && data.Reward != null)
        {
            // Same reward object as last time: the spawned icon is kept and only the click handler
            // is rebound, because isCollectable and onCollect can differ between calls.
            if (reward != data.Reward)
            {
                TeardownIcon();

                reward = data.Reward;

                // Icons
                rewardIcon = Helpers.CreateItemUIElementForReward(
                    RalveRen.Instance,
                    data.Reward,
                    iconContainer,
                    iconContainer,
                    Helpers.ElementFragmentSize._95,
                    false,
                    false,
                    ~ItemRewardIconHub.DecoratorDisplayMask.Size
                );

                // The handler captures isCollectable from this call, so a click on a day that was
                // not collectable at setup never reaches onCollect.
                rewardIcon.onClick = () => { if (isCollectable && onCollect != null) { onCollect(); } };
            }
            else
            {
                rewardIcon.onClick = () => { if (isCollectable && onCollect != null) { onCollect(); } };
            }

            // Re-shown here because the empty-cell branch hides the container.
            iconContainer.gameObject.SetActive(true);

            // States
            SetBackground(data.Highlight, isCurrentRewardDay && isCollectable, wasCollected);
            SetSash(data.Sash, data.SashText);
            SetCollected(wasCollected);
            // The looping highlight is recreated only for a collectable day; the clear at the
            // start of Setup has already removed any previous one.
            SetHighlightEffect(isCollectable);

            // Numbers / Text
            quantity.text = data.Reward.Amount.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
            // The floater copies the label, so the number that rises during the collection
            // sequence matches the quantity shown.
            quantityFloater.text = quantity.text;

            // Animation
            particleSortingTarget.gameObject.SetActive(!wasCollected && isCollectable);

            // Debugging Names
            name = "Bonus Icon: Day " + dayNumber + " " + (isCurrentRewardDay ? "(Today)" : string.Empty) + (isCollectable ? "(Collectable)" : (wasCollected ? "(Collected)" : string.Empty));
        }
        else
        {
            // Failsafe for when we reach day 31 but the month only has 30 days. In this case
            // owner will call with null data to clear this "calendar cell"
            SetBackground(false, false, false);
            SetSash(false, null);
            SetCollected(false);
            SetHighlightEffect(false);

            // With all flags false, SetBackground falls to the normal background. Hiding the
            // container hides the old reward icon without destroying it, and reward keeps its
            // value.
            iconContainer.gameObject.SetActive(false);

            quantity.text = string.Empty;
            quantityFloater.text = quantity.text;
        }

        // Written in both branches, so an empty cell still shows its day number.
        day.text = dayNumber.ToString();
    }

    /// <summary>
    /// This is done by the owner of this icon once collection starts, then this icons
    /// use this to wait for VFX to finish before continuing to trigger their own animation sequence.
    /// </summary>
    public IEnumerator PerformCollectionEffect()
    {
        // The owner starts this as a coroutine on itself, not on this cell, so the
        // StopAllCoroutines calls in this class, including the one in SetHighlightEffect below, do
        // not cancel it. The loop waits on this flag whether the VFX manager calls back at once or
        // on a later frame.
        bool blocking = false;

        // Disable highlight effects as we collect
        SetHighlightEffect(false);

        // -- VFX (Particles)

        blocking = true;

        // Stays 0 if the effect was not created or the cell was destroyed; the wait below then
        // shrinks to pauseAfterCollectionVFX alone, 0.1 s by default.
        float vfxDuration = 0f;

        RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(collectVfx.name, (vfx, param) =>
        {
            // Unity's overloaded null check on this means a cell destroyed while the effect loaded
            // does not get the effect parented to it.
            if (this != null && vfx != null)
            {
                Helpers.MoveVFXToUI(vfx);

                // Particle Sorting
                UIParticleSorter sorter = vfx.gameObject.AddComponent<UIParticleSorter>();
                // Draws the burst in front of particleSortingTarget, the widget Setup enables only
                // on uncollected collectable cells.
                sorter.position = UIParticleSorter.Position.InFront;
                sorter.targetToSortOn = particleSortingTarget;

                vfx.SetAttactmentPoints(null, null);
                vfx.StartEffect(Vector3.zero, Vector3.zero);
                // One-shot burst: not looping and destroyed once finished, unlike the looping
                // highlight.
                vfx.isLooping = false;
                vfx.destroyWhenDead = true;

                Transform t = vfx.transform;
                if (t != null)
                {
                    // Parents the burst to the cell and zeroes its local position, so it plays
                    // centred on the cell.
                    t.parent = this.gameObject.transform;
                    t.localPosition = Vector3.zero;
                }

                vfxDuration = vfx.Duration;
            }

            // Cleared even when the effect was skipped, so the coroutine never waits on a missing
            // effect.
            blocking = false;
        });

        while (blocking)
        {
            yield return null;
        }

        yield return TimeCache.WaitForSeconds(vfxDuration + pauseAfterCollectionVFX);

        // -- Animations (Tweens)

        // Fade out the red "ribbon" graphic
        collectedOverlay.gameObject.SetActive(true);
        // The overlay tween and both background tweens share overlayFadeDuration, so the single
        // wait below covers all three.
        TweenAlpha.Begin(collectedOverlay.gameObject, overlayFadeDuration, 0f, 1f).method = overlayFadeMethod;

        // Change the back of the icon from white to red (change the white border to red)
        normalIconBackground.gameObject.SetActive(true);
        TweenAlpha.Begin(normalIconBackground.gameObject, overlayFadeDuration, 1f, 0f).method = UITweener.Method.Linear;
        TweenAlpha.Begin(todayIconBackground.gameObject, overlayFadeDuration, 0f, 1f).method = UITweener.Method.Linear;

        yield return TimeCache.WaitForSeconds(overlayFadeDuration + pauseAfterOverlayFade);
        // After the fade, the today background is hidden and its alpha restored to 1, so it is not
        // left faded if SetBackground shows it again.
        todayIconBackground.gameObject.SetActive(false);
        todayIconBackground.alpha = 1f;

        // Fade in the checkmark
        checkmarkOverlay.gameObject.SetActive(true);
        TweenAlpha.Begin(checkmarkOverlay.gameObject, fadeCheckDuration, 1f, 0f).method = fadeCheckMethod;
        // Shrinks from the current scale before tweening to one; with the default 0.8 and a unit
        // scale, the check grows from 0.8 to 1.
        checkmarkOverlay.transform.localScale = checkmarkOverlay.transform.localScale * scaleCheckFromMultiplier;
        TweenScale.Begin(checkmarkOverlay.gameObject, scaleCheckDuration, Vector3.one).method = scaleCheckMethod;

        // Move the quantity floater out of the way
        quantityFloater.gameObject.SetActive(true);
        // The target is relative to the floater's current position; with defaults it rises 2 units
        // over 1 s.
        TweenPosition.Begin(quantityFloater.gameObject, moveQuantityFloaterDuration, quantityFloater.transform.localPosition + moveQuantityFloaterDistance).method = moveQuantityFloaterMethod;

        // Fade out the quantity floater
        EventDelegate.Add(TweenWait.Begin(quantityFloater.gameObject, fadeQuantityFloaterDelay).onFinished, () =>
        {
            // Runs only when the wait tween on the floater finishes, so the fade begins
            // fadeQuantityFloaterDelay seconds after the move starts.
            TweenAlpha.Begin(quantityFloater.gameObject, fadeQuantityFloaterDuration, 0f, 1f).method = fadeQuantityFloaterMethod;
        }, true);

        // Wait for all animations to finish (with a small post-animation buffer)
        float waitTime = Max(
            scaleCheckDuration,
            fadeCheckDuration,
            moveQuantityFloaterDuration,
            fadeQuantityFloaterDelay + fadeQuantityFloaterDuration
        ) + pauseAfterAnimation;

        // Covers the longest remaining tween plus pauseAfterAnimation: with defaults, max(0.3,
        // 0.3, 1, 0 + 0.2) = 1, plus 0.1 gives 1.1 s. The overlay fade is not included because its
        // wait has already passed.
        yield return TimeCache.WaitForSeconds(waitTime);

        quantityFloater.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the largest of its arguments. The separate first parameter means at least one value
    /// is always passed, so there is always a starting maximum.
    /// </summary>
    private static float Max(float value, params float[] values)
    {
        float maxSoFar = value;
        for (int i = 0; i < values.Length; ++i)
        {
            if (values[i] > maxSoFar)
            {
                maxSoFar = values[i];
            }
        }
        return maxSoFar;
    }

    #endregion Public Functions

    #region Private Functions

    /// <summary>
    /// Can only set highlight effect based off state. Does not offer a "clear effect" call.
    /// </summary>
    private void SetHighlightEffect(bool highlighted)
    {
        // Recorded first, so a pending creation callback sees the newest request.
        requiresHighlighted = highlighted;

        // Cancels a pending AutoSortParticlesAfterTime left from an earlier effect.
        StopAllCoroutines();

        if (highlighted)
        {
            // A creation request is already pending; its callback reads requiresHighlighted, so
            // nothing more is requested.
            if (!highlightBeingCreated)
            {
                // Checks the GameObject as well as the reference, so an effect whose object was
                // destroyed gets replaced.
                if (highlightEffect == null || highlightEffect.gameObject == null)
                {
                    highlightBeingCreated = true;

                    // Create a new effect
                    RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(highlightVfx.name, (vfx, param) =>
                    {
                        if (this != null)
                        {
                            // The highlight may have been turned off while the effect loaded; the
                            // effect is attached only if it is still wanted.
                            if (requiresHighlighted)
                            {
                                // No sorter is added here: AutoSortParticlesAfterTime adds one 0.5
                                // s later, and until then HandleEvent finds no sorter and ignores
                                // tooltip events.
                                Helpers.MoveVFXToUI(vfx);

                                // Particle Sorting
                                StartCoroutine(AutoSortParticlesAfterTime(vfx, 0.5f));

                                vfx.SetAttactmentPoints(null, null);
                                vfx.StartEffect(Vector3.zero, Vector3.zero);
                                // Loops until TeardownHighlight ends it.
                                vfx.isLooping = true;
                                vfx.destroyWhenDead = true;

                                Transform t = vfx.transform;
                                t.parent = this.gameObject.transform;
                                t.localPosition = Vector3.zero;

                                highlightEffect = vfx;

                                // Tooltip listeners exist only while a highlight effect is
                                // attached; TeardownHighlight removes them.
                                HookTooltipEvents();

                                highlightBeingCreated = false;
                            }
                            else
                            {
                                // The request was withdrawn: the pending flag is cleared, the new
                                // effect is not stored, and any older stored effect is ended.
                                highlightBeingCreated = false;
                                TeardownHighlight();
                            }
                        }
                    });
                }
            }
        }
        else
        {
            // Remove our effect (if we have one)
            TeardownHighlight();
        }
    }

    /// <summary>
    /// Unhooks tooltip events, ends the effect and drops the reference; it does nothing when no
    /// effect is stored.
    /// </summary>
    private void TeardownHighlight()
    {
        if (highlightEffect != null)
        {
            UnhookTooltipEvents();

            highlightEffect.EndEffect();
            highlightEffect = null;
        }
    }

    /// <summary>
    /// After the delay, adds a continuously updating sorter that keeps the particles in front of
    /// particleSortingTarget; the null checks cover an effect ended during the wait.
    /// </summary>
    private IEnumerator AutoSortParticlesAfterTime(VFXBase vfx, float delay)
    {
        yield return TimeCache.WaitForSeconds(delay);
        if (vfx != null)
        {
            if (vfx.gameObject != null)
            {
                UIParticleSorter particleSorter = vfx.gameObject.AddComponent<UIParticleSorter>();
                particleSorter.continuous = true;
                particleSorter.position = UIParticleSorter.Position.InFront;
                particleSorter.targetToSortOn = particleSortingTarget;
            }
        }
    }

    /// <summary>
    /// Shows exactly one of the three backgrounds, chosen by precedence: collected, then
    /// current-and-collectable, then special, else normal. For example, a special day that was
    /// already collected shows the normal background.
    /// </summary>
    private void SetBackground(bool isSpecial, bool isCurrentAndCollectable, bool wasCollected)
    {
        bool setNormalBackground = false;
        bool setSpecialBackground = false;
        bool setTodayBackground = false;
        if (wasCollected)
        {
            setNormalBackground = true;
        }
        else if (isCurrentAndCollectable)
        {
            setTodayBackground = true;
        }
        else if (isSpecial)
        {
            setSpecialBackground = true;
        }
        else
        {
            setNormalBackground = true;
        }

        normalIconBackground.gameObject.SetActive(setNormalBackground);
        specialIconBackground.gameObject.SetActive(setSpecialBackground);
        todayIconBackground.gameObject.SetActive(setTodayBackground);
    }

    private void SetSash(bool enabled, string localizationKey)
    {
        // A null or empty key gives an empty label instead of a lookup; the enabled flag alone
        // controls whether the sash shows.
        sashLabel.text = string.IsNullOrEmpty(localizationKey) ? string.Empty : RalveRen.Instance.GetLocalizationManager().T(localizationKey);
        sashRoot.SetActive(enabled);
    }

    private void SetCollected(bool collected)
    {
        // Toggles the checkmark and the overlay together with no animation;
        // PerformCollectionEffect instead brings them in one at a time with tweens.
        checkmarkOverlay.gameObject.SetActive(collected);
        collectedOverlay.gameObject.SetActive(collected);
    }

    #endregion Private Functions

    #region Icon Actions

    /// <summary>
    /// Stops this cell's coroutines and destroys the reward icon. It does not touch the highlight
    /// effect; OnDestroy removes the tooltip listeners when the cell is destroyed.
    /// </summary>
    public void Teardown()
    {
        StopAllCoroutines();
        TeardownIcon();
    }

    /// <summary>
    /// Destroys the spawned reward icon if there is one and clears the reference.
    /// </summary>
    public void TeardownIcon()
    {
        if (rewardIcon != null)
        {
            Destroy(rewardIcon.gameObject);
            rewardIcon = null;
        }
    }

    #endregion Icon Actions

    #region Event Hooks

    /// <summary>
    /// Registers for both tooltip events once. Without an app instance the flag stays false, so a
    /// later call can register.
    /// </summary>
    private void HookTooltipEvents()
    {
        if (tooltipEventsHooked == false && RalveRen.Instance != null)
        {
            EventManager eventManager = RalveRen.Instance.GetEventManager();

            eventManager.AddListener(this, LongTouchTooltipInitiator.TooltipOpenedEventName);
            eventManager.AddListener(this, LongTouchTooltipInitiator.TooltipClosedEventName);

            tooltipEventsHooked = true;
        }
    }

    private void UnhookTooltipEvents()
    {
        if (tooltipEventsHooked == true && RalveRen.Instance != null)
        {
            EventManager eventManager = RalveRen.Instance.GetEventManager();

            eventManager.DetachListener(this, LongTouchTooltipInitiator.TooltipOpenedEventName);
            eventManager.DetachListener(this, LongTouchTooltipInitiator.TooltipClosedEventName);

            tooltipEventsHooked = false;
        }
    }

    /// <summary>
    /// Moves the highlight particles behind an opened tooltip's main widget, and back in front of
    /// particleSortingTarget when it closes. It does nothing until the delayed sorter exists, and
    /// it always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if (highlightEffect != null)
        {
            UIParticleSorter sorter = highlightEffect.GetComponent<UIParticleSorter>();
            if (sorter != null)
            {
                StopAllCoroutines();

                if (evt.GetName() == LongTouchTooltipInitiator.TooltipOpenedEventName)
                {
                    // The event data is the TooltipHub that LongTouchTooltipInitiator passes when
                    // it triggers the opened event.
                    TooltipHub tooltip = evt.GetData() as TooltipHub;

                    sorter.position = UIParticleSorter.Position.Behind;
                    sorter.targetToSortOn = tooltip.MainWidget;
                }
                else if (evt.GetName() == LongTouchTooltipInitiator.TooltipClosedEventName)
                {
                    sorter.position = UIParticleSorter.Position.InFront;
                    sorter.targetToSortOn = particleSortingTarget;
                }
            }
        }

        return false;
    }

    #endregion Event Hooks
}
