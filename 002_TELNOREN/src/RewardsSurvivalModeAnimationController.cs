/*
 * Plays the survival-mode results reveal: a title punch and body slide-in, then a threats-cleared
 * progress bar climbing from the previous share of cleared nodes to the current one, then the
 * rewards and the return button. SetData supplies the rewards and battle results that
 * DoAnimationSequence reads, while the node counts come from the survival mode manager at the time
 * the sequence runs. SetVisible either snaps the screen to its final layout or starts that
 * coroutine, and Awake starts the screen hidden.
 */
using System;
using System.Collections;
using UnityEngine;

public class RewardsSurvivalModeAnimationController : MonoBehaviour, IUIStates
{
  [SerializeField]
  [Header("Rewards")]
  private UIWidget rewardsRoot;
  [SerializeField]
  private UIGrid rewardsGrid;
  [SerializeField]
  private UIScrollView rewardsScrollView;
  [Header("Buttons")]
  [SerializeField]
  private UIButton returnButton;
  [Header("Body")]
  [SerializeField]
  private UIWidget[] bodyObjects;
  /// <summary>
  /// Only the animated path writes to the progress label and bar; the immediate path leaves them as
  /// they are.
  /// </summary>
  public UILabel threatsClearedPercentageLabel;
  public UIProgressBar threatsClearedProgressBar;
  [Header("Title")]
  [SerializeField]
  private UIWidget TitleContainer;
  [SerializeField]
  private UILabel Title;
  [SerializeField]
  private UIWidget TitleBackground;
  [SerializeField]
  private UILabel SecondTitle;
  [SerializeField]
  private UILabel ThirdTitle;
  private RewardsV2UIController.RewardsFlowData _data;

  private Vector3 TitleContainerEndPosition = new Vector3(0, 262, 0);

  private const float moveUIUpDuration = 0.2f;
  private const float moveUIUpPostDelay = 0.14f;
  private const float rewardsScaleDuration = 0.2f;
  private const float rewardsScalePostDelay = 0.14f;
  private const float returnButtonLargeScale = 1.1f;
  private const float returnButtonScaleDuration = 0.2f;
  private const float returnButtonScalePostDelay = 0.14f;
  private const float TitleScaleTiming = 0.25f;
  private const float TitleScaleTiming2 = 0.15f;
  private const float TitleAlpha = 0.55f;
  private const float globalTiming = 0.2f;

  /// <summary>
  /// The bar climbs in 25 equal steps spread over 0.5s, which is one step every 0.02s.
  /// </summary>
  private int threatPercentAnimationTicks = 25;

  private float threatPercentAnimationTime = 0.5f;

  public void SetData(RewardsV2UIController.RewardsFlowData data)
  {
    _data = data;
  }

  private void Awake()
  {
    SetVisible(false, null, false);
  }

  public void SetVisible(bool visible, Action callback = null, bool immediate = false)
  {
    if (visible)
    {
      if (immediate)
      {
        for (int i = 0; i < bodyObjects.Length; i++)
        {
          bodyObjects[i].alpha = 1;
        }

        TitleContainer.alpha = 1;

        TitleContainer.transform.localScale = Vector3.one;
        TitleContainer.transform.localPosition = TitleContainerEndPosition;
        SecondTitle.alpha = 0;
        ThirdTitle.alpha = 0;
        TitleBackground.alpha = 0;

        // Reward items come from the children of rewardsRoot, not from _data.rewards.
        IUIStates[] allRewards = rewardsRoot.GetComponentsInChildren<IUIStates>();
        if (allRewards.Length > 0)
        {
          rewardsRoot.transform.localScale = Vector3.one;
          foreach (IUIStates rewardState in allRewards)
          {
            rewardState.SetVisible(true, null, true);
          }

          // Making the rewards visible and laying them out is deferred by one frame through
          // DoAfterFrames.
          StartCoroutine(RalveRen.Instance.DoAfterFrames(1, delegate { rewardsRoot.alpha = 1; rewardsGrid.Reposition(); rewardsScrollView.ResetPosition(); }));
        }
        else
        {
          // With no reward items the rewards area is simply hidden; this screen moves no vs area.
          rewardsRoot.alpha = 0;
        }

        if (callback != null)
        {
          callback();
        }
      }
      else
      {
        StartCoroutine(DoAnimationSequence(callback));
      }
    }
    else
    {
      StartCoroutine(AnimationVisibleFalse());
    }
  }

  private IEnumerator AnimationVisibleFalse()
  {
    TitleContainer.alpha = 0;
    for (int i = 0; i < bodyObjects.Length; i++)
    {
      bodyObjects[i].alpha = 0;
    }

    yield return null;
  }

  private IEnumerator DoAnimationSequence(Action callback = null)
  {
    TitleContainer.alpha = 1;
    // hasRewards gates the rewards step, while the items revealed are the IUIStates children found
    // on the next line.
    bool hasRewards = _data.rewards != null && _data.rewards.Count > 0;
    IUIStates[] rewards = rewardsRoot.GetComponentsInChildren<IUIStates>();
    for (int i = 0; i < bodyObjects.Length; i++)
    {
      bodyObjects[i].alpha = 0;
    }

    rewardsRoot.alpha = 0;
    returnButton.gameObject.SetActive(false);
    foreach (IUIStates rewardState in rewards)
    {
      rewardState.SetVisible(false, null, false);
    }


    SecondTitle.alpha = 0;
    ThirdTitle.alpha = 0;
    TitleBackground.alpha = 1;
    TitleContainer.alpha = 1;

    {
      SurvivalModeManager survivalModeManager = RalveRen.Instance.GetSurvivalModeManager();
      int totalNodes = survivalModeManager.TotalNodes;
      // If the battle was not conquered, the manager's count is used as the starting point.
      // Otherwise, or when the data is missing, one node is subtracted, treating the count as
      // already including this clear. For example, 10 nodes, 4 cleared and conquered start the bar
      // at 3/10, shown as "30%".
      int prevClearedNodes = _data != null && _data.battleResults != null && !_data.battleResults.Conquered ? survivalModeManager.NumNodesCleared : survivalModeManager.NumNodesCleared - 1;

      // Mathf.Max keeps the start at zero or above when the subtraction gives -1.
      float startingValue = Mathf.Max((float)prevClearedNodes / (float)totalNodes, 0.0f);
      threatsClearedProgressBar.value = startingValue;
      threatsClearedPercentageLabel.text = Mathf.RoundToInt(startingValue * 100.0f).ToString() + "%";
    }

    // Title punch: 2x over 0.25s, then 1.6x over 0.15s, with the background fade overlapping the
    // body slide-in.
    TweenScale.Begin(TitleContainer.gameObject, TitleScaleTiming, new Vector3(2.0f, 2.0f, 2.0f));


    yield return TimeCache.WaitForSeconds(TitleScaleTiming);


    TweenScale.Begin(TitleContainer.gameObject, TitleScaleTiming2, new Vector3(1.6f, 1.6f, 1.6f));

    yield return TimeCache.WaitForSeconds(TitleScaleTiming2);

    TweenAlpha.Begin(TitleBackground.gameObject, TitleAlpha, 0.0f);

    yield return TimeCache.WaitForSeconds(TitleScaleTiming2);

    for (int i = 0; i < bodyObjects.Length; i++)
    {
      Transform t = bodyObjects[i].transform;
      Vector3 originalPosition = t.localPosition;
      // Body widgets are pushed 200 units down and tweened back to their captured layout positions
      // while fading in.
      t.localPosition += Vector3.down * 200.0f;
      TweenPosition.Begin(bodyObjects[i].gameObject, moveUIUpDuration, originalPosition, false);
      TweenAlpha.Begin(bodyObjects[i].gameObject, 0.05f, 1, 0);
    }

    TitleContainer.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);

    {
      TweenPosition.Begin(TitleContainer.gameObject, moveUIUpDuration, TitleContainerEndPosition);
      TweenScale.Begin(TitleContainer.gameObject, 0.4f, new Vector3(0.8f, 0.8f, 0.8f));
      yield return TimeCache.WaitForSeconds(moveUIUpDuration);

      // The echo labels copy the title text and expand while fading, 0.1s apart.
      SecondTitle.alpha = 0.7f;
      ThirdTitle.alpha = 0.7f;
      SecondTitle.text = Title.text;
      ThirdTitle.text = Title.text;


      TweenAlpha.Begin(TitleBackground.gameObject, 0.2f, 1);
      TweenScale.Begin(TitleContainer.gameObject, 0.2f, Vector3.one);
      TweenScale.Begin(SecondTitle.gameObject, 0.2f, new Vector3(2.0f, 2.0f, 2.0f));
      TweenAlpha.Begin(SecondTitle.gameObject, 0.2f, 0);

      yield return TimeCache.WaitForSeconds(0.1f);
      TweenScale.Begin(ThirdTitle.gameObject, 0.2f, new Vector3(2.0f, 2.0f, 2.0f));
      TweenAlpha.Begin(ThirdTitle.gameObject, 0.2f, 0);
    }
    yield return TimeCache.WaitForSeconds(moveUIUpDuration + moveUIUpPostDelay);

    {
      // Animate the total cleared progress bar
      StartCoroutine(AnimateThreatPercentage());
    }

    if (hasRewards)
    {
      rewardsGrid.Reposition();
      rewardsScrollView.ResetPosition();
      TweenAlpha.Begin(rewardsRoot.gameObject, 0.05f, 1, 0);
      rewardsRoot.transform.localScale = new Vector3(0.01f, 1, 1);
      TweenScale.Begin(rewardsRoot.gameObject, rewardsScaleDuration, Vector3.one);
      yield return TimeCache.WaitForSeconds(rewardsScaleDuration + rewardsScalePostDelay);
      // Items are revealed one at a time, 0.25s apart.
      foreach (IUIStates rewardState in rewards)
      {
        rewardState.SetVisible(true, null, false);
        yield return TimeCache.WaitForSeconds(TitleScaleTiming);
      }
    }

    returnButton.gameObject.SetActive(true);
    TweenAlpha.Begin(returnButton.gameObject, 0.05f, 1, 0);
    returnButton.transform.localScale = new Vector3(returnButtonLargeScale, returnButtonLargeScale, returnButtonLargeScale);
    TweenScale.Begin(returnButton.gameObject, returnButtonScaleDuration, Vector3.one);

    yield return TimeCache.WaitForSeconds(returnButtonScaleDuration + returnButtonScalePostDelay);

    // The callback runs only after the return button tween and its pause.
    if (callback != null)
    {
      callback();
    }
  }

  /// <summary>
  /// Reads the current cleared share, then adds a fixed step of (target - start)/25 every 0.02s
  /// while the bar is below the target. For example, start 0.3 and target 0.4 give steps of 0.004
  /// over about 25 ticks, and the last step can end slightly past the target. If the bar already
  /// meets the target, nothing changes. The label rounds to whole percent on each tick.
  /// </summary>
  IEnumerator AnimateThreatPercentage()
  {
    {
      SurvivalModeManager survivalModeManager = RalveRen.Instance.GetSurvivalModeManager();
      int totalNodes = survivalModeManager.TotalNodes;
      int clearedNodes = survivalModeManager.NumNodesCleared;
      float clearPercentage = (float)clearedNodes / (float)totalNodes;

      float startValue = threatsClearedProgressBar.value;
      while (threatsClearedProgressBar.value < clearPercentage)
      {
        threatsClearedProgressBar.value += (clearPercentage - startValue) / threatPercentAnimationTicks;
        threatsClearedPercentageLabel.text = Mathf.RoundToInt(threatsClearedProgressBar.value * 100.0f).ToString() + "%";
        yield return TimeCache.WaitForSeconds(threatPercentAnimationTime / threatPercentAnimationTicks);
      }
    }

    yield return null;
  }
}
