/*
 * Drives the reveal of a reward screen. Awake hides the title and body. SetVisible then either
 * snaps every widget to its final state or runs the AnimationVictory coroutine. That coroutine
 * pops the title in, bounces and glows each active star in turn, pulses and shrinks the stars,
 * slides the body up and fades two echo copies of the title outward. It then shows the reward
 * items together and the currency items one at a time before calling the callback. IUIStates
 * children under currencyGrid and scrollList are hidden at the start and shown at the end, so
 * their own SetVisible drives their visuals.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// class for rewards alt animation
/// </summary>
public class RewardsAnimationController : MonoBehaviour, IUIStates
{
    #region local Variables

    /// <summary>
    /// Resting local position of Body. Both the immediate path and the last tween of the animation
    /// place Body here.
    /// </summary>
    private Vector3 BodyEndPosition = new Vector3(0, -28, 0);
    /// <summary>
    /// Resting local position of TitleContainer. The animation moves it here from (0, 100, 0).
    /// </summary>
    private Vector3 TitleContainterEndPosition = new Vector3(0, 262, 0);

    /// <summary>
    /// Duration of the first title pop to scale 2. It is also the pause after the star bounces,
    /// after each pulse, and between each currency reveal.
    /// </summary>
    private const float TitleScaleTiming = 0.25f;
    /// <summary>
    /// Duration of the title settle to 1.6 and of the pause before the stars start. It is also used
    /// for the StarContainer alpha tween and the Body's final move.
    /// </summary>
    private const float TitleScaleTiming2 = 0.15f;

    /// <summary>
    /// Passed as the duration of the TitleBackground fade to 0, so that fade runs 0.55 s.
    /// </summary>
    private const float TitleAlpha = 0.55f;
    /// <summary>
    /// Shared tween length for the star pulses, the title move, the body slide and the title
    /// echoes.
    /// </summary>
    private const float globalTiming = 0.2f;
    #endregion

    #region public variables

    /// <summary>
    /// The star glow prefab
    /// </summary>
    public GameObject vfxStarPrefab;

    /// <summary>
    /// The reward title container
    /// </summary>
    public UIWidget TitleContainer;

    /// <summary>
    /// The reward title
    /// </summary>
    public UILabel Title;

  /// <summary>
    /// The background
    /// </summary>
    public UIWidget TitleBackground;

    /// <summary>
    /// The seconde reward title
    /// </summary>
    public UILabel SecondTitle;

    /// <summary>
    /// The third reward title
    /// </summary>
    public UILabel ThirdTitle;

    /// <summary>
    /// The star container
    /// </summary>
    public UIWidget StarContainer;

    /// <summary>
    /// The stars hub
    /// </summary>
    public UIWidget[] Stars;

    /// <summary>
    /// The reward items
    /// </summary>
    public UIWidget Body;

    /// <summary>
    /// The currency items
    /// </summary>
    public UIGrid currencyGrid;

    public UIScrollView scrollList;
    public bool test;

    #endregion

    #region Initialization

    void Awake ()
    {
        // StartCoroutine runs AnimationVisibleFalse up to its first yield, so the title and body
        // are already transparent when Awake returns.
        SetVisible (false);

    }

    void Update()
    {
        // Setting the public test flag plays the animated reveal once on the next frame, because
        // the flag is cleared right after.
        if (test)
        {
            SetVisible(true);
            test = false;
        }
    }
    #endregion

    #region Visual management

    /// <summary>
    /// Launches the glow star vfx.
    /// </summary>
    private void LaunchGlowStarVFX(UIWidget position)
    {
        // Only the prefab's name is used, as the effect key for the VFX manager. The prefab itself
        // is not instantiated here.
        string effectName = vfxStarPrefab.gameObject.name;
        // The star widget goes through as the callback parameter, so OnStarVFXLoaded can attach
        // the effect to it.
        RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(effectName, OnStarVFXLoaded, position);
        // Queues one star sound per glowing star, so three active stars give three sounds 0.3 s
        // apart.
        RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.Star.ToString()));
    }

      /// <summary>
    /// Called when the star VFX has been loaded.
    /// </summary>
    /// <param name="v">The loaded effect.</param>
    /// <param name="param">The widget to attach the effect to.</param>
    private void OnStarVFXLoaded(VFXBase v, object param)
    {
        // Unity's overloaded equality makes this != null false once the component is destroyed, so
        // an effect that arrives late is ignored.
        if (v != null && this != null)   
        {
          
            Helpers.MoveVFXToUI(v);
            // The cast yields null for a null param and throws for any type other than UIWidget.
            UIWidget selfTransform = (UIWidget)param;
            if (selfTransform != null)
            {
                v.SetAttactmentPoints();
                v.StartEffect();

                v.transform.parent = selfTransform.gameObject.transform;
                v.transform.localPosition = selfTransform.gameObject.transform.position;
                v.isLooping = false;
                // The sorter keeps the particles drawn in front of the star widget they belong to.
                UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();
                sorter.position = UIParticleSorter.Position.InFront;
                sorter.targetToSortOn = selfTransform;
            }
        }
    }

    /// <summary>
    /// Sets the visibility.
    /// </summary>
    /// <param name="visible">If set to <c>true</c> visible.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="Immediate">If set to <c>true</c> immediate.</param>
    public void SetVisible(bool visible, Action callback = null, bool Immediate = false)
    {
        if (visible)
        {
            // Immediate sets the end state of the animation with no tweens: stars and echo titles
            // transparent, title and body at their resting positions.
            if (Immediate)
            {
                var currencyChild = currencyGrid.GetComponentsInChildren<IUIStates>();
                var rewardsChild = scrollList.GetComponentsInChildren<IUIStates>();
                for (int i = 0; i < Stars.Length; i++)
                    Stars[i].alpha = 0f;

                this.TitleContainer.alpha = 1f;
                this.StarContainer.alpha = 0f;

                this.Body.transform.localPosition = BodyEndPosition;
                this.Body.alpha = 1f;
                TitleContainer.alpha = 1f;
                TitleContainer.transform.localScale = Vector3.one;
                TitleContainer.transform.localPosition = TitleContainterEndPosition;
           
                SecondTitle.alpha = 0f;
                ThirdTitle.alpha = 0f;
                TitleBackground.alpha = 1;
                // Immediate is forwarded, so the children also skip their own animations.
                foreach (var child in rewardsChild)
                {
                    child.SetVisible(true, null, Immediate);
                }
                foreach (var child in currencyChild)
                {
                    child.SetVisible(true, null, Immediate);
                }
                // Here the callback runs before SetVisible returns. On the animated path it runs
                // only after the last currency reveal.
                if (callback != null)
                    callback();
            }
            else
                StartCoroutine(AnimationVictory(callback));
        }
        else
        {
            // Hiding has no animation and ignores callback and Immediate.
            StartCoroutine(AnimationVisibleFalse());
        }
    }
    #endregion

    /// <summary>
    /// Both alphas are set on the coroutine's first step, and the single yield just ends it.
    /// </summary>
    IEnumerator AnimationVisibleFalse()
    {
        TitleContainer.alpha = 0f;
        Body.alpha = 0f;    

        yield return null;
    }

    /// <summary>
    /// With the waits shown, three active stars give 0.25+0.15+0.15+3×0.3+0.25+0.25+0.3+0.2+0.1 =
    /// 2.55 s before the first currency appears, then 0.25 s per currency.
    /// </summary>
    IEnumerator AnimationVictory(Action callback = null)
    {
       
        TitleContainer.alpha = 1f;

        // Children are gathered once and reused at the end. GetComponentsInChildren skips inactive
        // objects by default, so any that are inactive now are never shown.
        var currencies = currencyGrid.GetComponentsInChildren<IUIStates>();
        foreach (var currencie in currencies)
        {
            currencie.SetVisible(false);
        }
        var rewards = scrollList.GetComponentsInChildren<IUIStates>();
        foreach (var reward in rewards)
        {
            reward.SetVisible(false);
        }
        // The two echo labels copy the title text, so their scale-to-2 fade reads as a ripple of
        // the same words.
        SecondTitle.text = Title.text;
        ThirdTitle.text = Title.text;
        // Body starts transparent at y -600 and later moves up to y 5, then to y -28.
        this.Body.transform.localPosition = new Vector3(0, -600, 0);

        this.TitleContainer.transform.localPosition = new Vector3(0, 100, 0);
        // The title starts at scale 0, so the first tween grows it from nothing.
        this.TitleContainer.transform.localScale = Vector3.zero;
        this.SecondTitle.transform.localScale = Vector3.one;
        this.ThirdTitle.transform.localScale = Vector3.one;
        this.StarContainer.transform.localScale = Vector3.one;

        SecondTitle.alpha = 0.7f;
        ThirdTitle.alpha = 0.7f;
        TitleBackground.alpha = 1;
        this.TitleContainer.alpha = 1f;
        this.Body.alpha = 0f;
        this.StarContainer.alpha = 1;
        // Every star starts at scale 0. Inactive stars are skipped below and stay at that scale.
        foreach (var star in Stars)
            star.transform.localScale = Vector3.zero;
        TweenScale.Begin(TitleContainer.gameObject, TitleScaleTiming, new Vector3(2,2,2));
         yield return TimeCache.WaitForSeconds(TitleScaleTiming);

        TweenScale.Begin(TitleContainer.gameObject, TitleScaleTiming2, new Vector3(1.6f, 1.6f, 1.6f));
        yield return TimeCache.WaitForSeconds(TitleScaleTiming2);
        // The background fade lasts 0.55 s but the wait is only 0.15 s, so the fade overlaps the
        // star bounces.
        TweenAlpha.Begin(TitleBackground.gameObject, TitleAlpha, 0);
        yield return TimeCache.WaitForSeconds(TitleScaleTiming2);
        foreach (var star in Stars)
        {
            // Only active stars bounce, glow and add a 0.3 s wait, so the number of active stars
            // sets the length of this phase.
            if (star.isActiveAndEnabled)
            {
                star.transform.localScale = Vector3.zero;
                var scale = TweenScale.Begin(star.gameObject, 0.3f, Vector3.one);
                scale.method = UITweener.Method.BounceIn;
                TweenAlpha.Begin(star.gameObject, 0.3f, 1, 0);
                LaunchGlowStarVFX(star);

                yield return TimeCache.WaitForSeconds(0.3f);
            }
        }
        yield return TimeCache.WaitForSeconds(TitleScaleTiming);
  
        // All active stars pulse together: out to 1.3, then back to 1 in the next loop.
        foreach (var star in Stars)
        {
            if (star.isActiveAndEnabled)
            {
           
                var scale = TweenScale.Begin(star.gameObject, globalTiming, new Vector3(1.3f, 1.3f, 1.3f));
                scale.method = UITweener.Method.EaseInOut;
            }
        }
        yield return TimeCache.WaitForSeconds(TitleScaleTiming);
        
        foreach (var star in Stars)
        {
            if (star.isActiveAndEnabled)
            {
                var scale = TweenScale.Begin(star.gameObject, globalTiming, Vector3.one);
                scale.method = UITweener.Method.Linear;
            }
        }

        yield return TimeCache.WaitForSeconds(0.3f);

        // The title snaps back to 2, then moves to its resting position while shrinking to 0.8 and
        // finally returning to 1.
        TitleContainer.transform.localScale = new Vector3(2, 2, 2);
        TweenPosition.Begin(TitleContainer.gameObject, globalTiming, TitleContainterEndPosition);
        TweenScale.Begin(TitleContainer.gameObject, 0.4f, new Vector3(0.8f,0.8f,0.8f));
        TweenScale.Begin(StarContainer.gameObject, globalTiming, new Vector3(0.3f, 0.3f, 0.3f));
        TweenAlpha.Begin(StarContainer.gameObject, TitleScaleTiming2, 0, 1);

        TweenAlpha.Begin(Body.gameObject, 0.5f, 1);
        // Body overshoots to y 5, then settles at BodyEndPosition (y -28) after the wait.
        TweenPosition.Begin(Body.gameObject, globalTiming, new Vector3(0, 5, 0));
     
        yield return TimeCache.WaitForSeconds(globalTiming);     

        TweenPosition.Begin(Body.gameObject, TitleScaleTiming2,BodyEndPosition);
        TweenAlpha.Begin(TitleBackground.gameObject, globalTiming, 1);
        TweenScale.Begin(TitleContainer.gameObject, globalTiming,Vector3.one);
     
        TweenScale.Begin(SecondTitle.gameObject, globalTiming, new Vector3(2, 2, 2));
        TweenAlpha.Begin(SecondTitle.gameObject, globalTiming, 0);

        // ThirdTitle starts 0.1 s after SecondTitle, so the two echoes are staggered.
        yield return TimeCache.WaitForSeconds(0.1f);
       
        TweenScale.Begin(ThirdTitle.gameObject, globalTiming, new Vector3(2, 2, 2));
        TweenAlpha.Begin(ThirdTitle.gameObject, globalTiming, 0);
        foreach (var reward in rewards)
        {
            reward.SetVisible(true);
        }

        foreach (var currency in currencies)
        {
            
            currency.SetVisible(true);
            yield return TimeCache.WaitForSeconds(TitleScaleTiming);
        }
        // If the GameObject is deactivated or destroyed before this point, the coroutine stops and
        // the callback is never called.
        if (callback != null)
            callback();
      

    }
}
