/*
 * Drives the reveal of the PvP battle results screen. The title punches in, the body slides up,
 * the victory-point counters tally from their old values to their new ones, an optional new-league
 * badge pops, the reward items appear, and finally the return button. SetData must be called
 * before SetVisible(true), because both show paths read _data.battleResults. SetVisible either
 * snaps everything to its final layout or runs DoAnimationSequence as a coroutine, which paces
 * itself with fixed waits rather than tween completion. Awake hides the screen so nothing shows
 * before a show call.
 */
using System;
using System.Collections;
using UnityEngine;

public class RewardsPvPAnimationController : MonoBehaviour, IUIStates
{
  [Header("Vs Details")]
  [SerializeField]
  private UIWidget vsRoot;
  [SerializeField]
  private UILabel playerVPPoints;
  [SerializeField]
  private UILabel opponentVPPoints;
  [Header("New League")]
  [SerializeField]
  private UILabel newLeague;
  [Header("Rewards")]
  [SerializeField]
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
  /// <summary>
  /// Set by SetData and read by both show paths for the battle results and the reward list.
  /// </summary>
  private RewardsV2UIController.RewardsFlowData _data;

  /// <summary>
  /// Resting local position of the title after it slides up; both the immediate and the animated
  /// path end with the title here.
  /// </summary>
  private Vector3 TitleContainerEndPosition = new Vector3(0, 262, 0);

  /// <summary>
  /// Durations are in seconds, and each PostDelay is a pause after its step. The coroutine waits on
  /// these sums instead of tween callbacks, so changing one duration shifts every later step.
  /// </summary>
  private const float moveUIUpDuration = 0.2f;
  private const float moveUIUpPostDelay = 0.14f;
  private const float tallyVSValuesDuration = 0.6f;
  private const float tallyVSValuesPostDelay = 0.14f;
  private const float moveVSAreaUpDuration = 0.2f;
  private const float moveVSAreaUpPostDelay = 0.14f;
  /// <summary>
  /// The new-league badge starts at 4x and shrinks to 1x, and its shockwave copy then grows to
  /// 1.2x.
  /// </summary>
  private const float newLeagueLargeScale = 4;
  private const float newLeagueShockScale = 1.2f;
  private const float newLeagueScaleDuration = 0.2f;
  private const float newLeagueScaleShockWaveDuration = 0.12f;
  private const float newLeagueScalePostDelay = 0.14f;
  private const float rewardsScaleDuration = 0.2f;
  private const float rewardsScalePostDelay = 0.14f;
  private const float returnButtonLargeScale = 1.1f;
  private const float returnButtonScaleDuration = 0.2f;
  private const float returnButtonScalePostDelay = 0.14f;
  private const float TitleScaleTiming = 0.25f;
  private const float TitleScaleTiming2 = 0.15f;
  private const float TitleAlpha = 0.55f;
  private const float globalTiming = 0.2f;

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

        // Update the label values, but not animate them.
        SetScaledVictoryPointsLabel(playerVPPoints, _data.battleResults, true, 1);
        SetScaledVictoryPointsLabel(opponentVPPoints, _data.battleResults, false, 1);

        // Reward items are found as IUIStates children of rewardsRoot rather than from
        // _data.rewards, so this path follows whatever items already exist under the root.
        IUIStates[] allRewards = rewardsRoot.GetComponentsInChildren<IUIStates>();
        if (allRewards.Length > 0)
        {
          rewardsRoot.transform.localScale = Vector3.one;
          foreach (IUIStates rewardState in allRewards)
          {
            rewardState.SetVisible(true, null, true);
          }

          // Making the rewards visible and repositioning the grid and scroll view happen one frame
          // later through DoAfterFrames, after the items were set visible in this frame.
          StartCoroutine(RalveRen.Instance.DoAfterFrames(1, delegate { rewardsRoot.alpha = 1; rewardsGrid.Reposition(); rewardsScrollView.ResetPosition(); }));
        }
        else
        {
          rewardsRoot.alpha = 0;

          // Force the vs content up when there are no rewards content to show.
          vsRoot.transform.localPosition = Vector3.up * 40;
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
      // Hiding goes through a coroutine, but every alpha is set before its only yield, so the
      // widgets turn transparent during this call.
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

  /// <summary>
  /// Shows the pre-battle count plus the gain scaled by t, followed by a green "(+n)" or red "(n)"
  /// suffix. For example, count 120, gain 20 and t 0.5 give adjusted 10 and the text "110" plus a
  /// green "(+10)". At t 0 the label shows 100 with no suffix, because an adjusted gain of zero
  /// appends nothing.
  /// </summary>
  public static void SetScaledVictoryPointsLabel(UILabel label, BattleResultData battleResults, bool isPlayer, float t)
  {
    //By Default start with before values                
    int baseVictoryPointCount = isPlayer ? battleResults.AttackerVictoryPointCount : battleResults.DefenderVictoryPointCount;
    int baseVictoryPointGain = isPlayer ? battleResults.AttackerVictoryPointGain : battleResults.DefenderVictoryPointGain;
    int adjustedVictoryPointGain = Mathf.RoundToInt(baseVictoryPointGain * t);
    label.text = (baseVictoryPointCount - baseVictoryPointGain + adjustedVictoryPointGain).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) +
      (adjustedVictoryPointGain == 0 ? string.Empty : (adjustedVictoryPointGain > 0 ? "[00FF00] (+" : "[FF0000] (") +
      adjustedVictoryPointGain.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) + ")");
  }

  /// <summary>
  /// hasRewards comes from _data.rewards and decides whether the rewards step plays, while the
  /// items actually revealed come from the children of rewardsRoot.
  /// </summary>
  private IEnumerator DoAnimationSequence(Action callback = null)
  {
    TitleContainer.alpha = 1;
    bool hasRewards = _data.rewards != null && _data.rewards.Count > 0;
    IUIStates[] rewards = rewardsRoot.GetComponentsInChildren<IUIStates>();
    for (int i = 0; i < bodyObjects.Length; i++)
    {
      bodyObjects[i].alpha = 0;
    }

    newLeague.alpha = 0;
    rewardsRoot.alpha = 0;
    returnButton.gameObject.SetActive(false);
    foreach (IUIStates rewardState in rewards)
    {
      rewardState.SetVisible(false, null, false);
    }

    // Force the screen content down to make it easier to animate and reset it back after.
    Vector3 originalVsPosition = vsRoot.transform.localPosition;
    vsRoot.transform.localPosition = Vector3.up * 40;
    SecondTitle.alpha = 0;
    ThirdTitle.alpha = 0;
    TitleBackground.alpha = 1;
    TitleContainer.alpha = 1;

    // Title punch: it scales to 2x over 0.25s and settles to 1.6x over 0.15s. The background fade
    // is given 0.55s but only 0.15s is waited, so the body starts sliding in while the fade still
    // runs.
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
      // Each body widget is pushed 200 units down and tweened back to the position captured just
      // before, while fading in over 0.05s. Capturing first keeps the layout position as the
      // target.
      t.localPosition += Vector3.down * 200.0f;
      TweenPosition.Begin(bodyObjects[i].gameObject, moveUIUpDuration, originalPosition, false);
      TweenAlpha.Begin(bodyObjects[i].gameObject, 0.05f, 1, 0);
    }

    // The title is snapped to 2x before it tweens to its end position and shrinks toward 0.8x.
    TitleContainer.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);

    {

      TweenPosition.Begin(TitleContainer.gameObject, moveUIUpDuration, TitleContainerEndPosition);
      TweenScale.Begin(TitleContainer.gameObject, 0.4f, new Vector3(0.8f, 0.8f, 0.8f));
      yield return TimeCache.WaitForSeconds(moveUIUpDuration);

      SecondTitle.alpha = 0.7f;
      ThirdTitle.alpha = 0.7f;
      // The two echo labels copy the title text, then each grows to 2x while fading out, starting
      // 0.1s apart.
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

    // When neither side's points changed, the tally is skipped and only its post delay is waited,
    // so the overall timing stays close to the normal sequence.
    if (_data.battleResults.AttackerVictoryPointGain == 0 && _data.battleResults.DefenderVictoryPointGain == 0)
    {
      // There was probably an error with the server. Wait as if the victory points animation took place to look normal.
      yield return TimeCache.WaitForSeconds(tallyVSValuesPostDelay);
    }
    else
    {
      // The loop runs at least once with t 0, then lets t follow frame time until 0.6s have
      // passed. For example, after 0.3s time is 0.3 and t is 1 - 0.3/0.6 = 0.5.
      float time = tallyVSValuesDuration;
      do
      {
        float t = 1.0f - (time / tallyVSValuesDuration);
        SetScaledVictoryPointsLabel(playerVPPoints, _data.battleResults, true, t);
        SetScaledVictoryPointsLabel(opponentVPPoints, _data.battleResults, false, t);


        yield return null;
      } while ((time -= Time.deltaTime) > 0);

      // The last frame of the loop can stop short of t 1, so the full values are written
      // explicitly. The following wait is a full 0.74s even though the tally itself has already
      // finished.
      SetScaledVictoryPointsLabel(playerVPPoints, _data.battleResults, true, 1);
      SetScaledVictoryPointsLabel(opponentVPPoints, _data.battleResults, false, 1);
      yield return TimeCache.WaitForSeconds(tallyVSValuesDuration + tallyVSValuesPostDelay);
    }

    // If we have rewards below, move up the VS stuff
    if (hasRewards)
    {
      // The vs area goes back to the position saved at the start only when there are rewards;
      // otherwise it stays at 40 units up, as in the immediate path.
      TweenPosition.Begin(vsRoot.gameObject, moveVSAreaUpDuration, originalVsPosition, false);
      yield return TimeCache.WaitForSeconds(moveVSAreaUpDuration + moveVSAreaUpPostDelay);
    }

    // Runs only when the results name a new league. A copy of the badge is spawned under the same
    // parent, scaled to 1.2x, tweened toward alpha 0, and destroyed after 0.26s.
    if (!string.IsNullOrEmpty(_data.battleResults.NewLeagueName))
    {
      newLeague.alpha = 1;
      newLeague.transform.localScale = new Vector3(newLeagueLargeScale, newLeagueLargeScale, newLeagueLargeScale);
      TweenScale.Begin(newLeague.gameObject, newLeagueScaleDuration, Vector3.one);
      yield return TimeCache.WaitForSeconds(newLeagueScaleDuration);

      GameObject dupe = GameObject.Instantiate(newLeague.gameObject);
      dupe.transform.SetParent(newLeague.transform.parent, false);
      TweenScale.Begin(dupe, newLeagueScaleShockWaveDuration, new Vector3(newLeagueShockScale, newLeagueShockScale, newLeagueShockScale));
      TweenAlpha.Begin(dupe, newLeagueScaleShockWaveDuration, 0.0f, 1.0f);
      yield return TimeCache.WaitForSeconds(newLeagueScaleShockWaveDuration + newLeagueScalePostDelay);
      GameObject.Destroy(dupe);
    }

    if (hasRewards)
    {
      // The grid and scroll view are laid out before the area is shown, then the area is squashed
      // to 1% width and scaled back to full while it fades in.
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

    // The callback runs only after the return button has appeared and its pause has passed, so a
    // caller sees the whole sequence as finished.
    if (callback != null)
    {
      callback();
    }
  }
}
