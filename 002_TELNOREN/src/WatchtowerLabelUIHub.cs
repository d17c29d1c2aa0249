/*
 * Fades a label and its background in, holds them, then fades them out. OnEnter sets the text and
 * starts a fade to full alpha, then starts a TweenWait on this object lasting TweenOutDelay plus
 * TweenInDuration. When that wait finishes, TweenOutEnd fades both widgets to zero over
 * TweenOutDuration. Any received event cancels the pending wait and removes its callback, so the
 * fade-out no longer starts and the label keeps its current alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Tweens in then out a label.
/// </summary>
public class WatchtowerLabelUIHub : UIElement, IEventListener
{
    public static readonly string UIKey = "watchtower.label";
    public float TweenInDuration = 0.05f; // In Seconds
    public float TweenOutDuration = 0.4f; // In Seconds
    /// <summary>
    /// Hold time before the fade-out; the fade-in duration is added on top when the wait is
    /// started.
    /// </summary>
    public float TweenOutDelay = 4f;

    // References set in the editor.
    public UILabel Label;
    public UISprite Background;

    /// <summary>
    /// Holds only the wait tweens that lead to the fade-out; the alpha tweens are not tracked.
    /// </summary>
    private List<UITweener> _currentTweens;
    private WatchtowerV2Controller.WatchtowerLabelParams _labelParams;

    protected override void OnEnter(int direction, object param)
    {
        _labelParams = param as WatchtowerV2Controller.WatchtowerLabelParams;
        Label.text = _labelParams.labelText;
        _currentTweens = new List<UITweener>();
        TweenIn();

        _labelParams.events.AddListener(this, WatchtowerV2Controller.WatchtowerPanStartEventName);
        _labelParams.events.AddListener(this, WatchtowerV2Controller.WatchtowerPanEndEventName);
    }

    // Called just before destroyed.
    protected override void OnExit(int direction)
    {
        _labelParams.events.DetachListener(this, WatchtowerV2Controller.WatchtowerPanStartEventName);
        _labelParams.events.DetachListener(this, WatchtowerV2Controller.WatchtowerPanEndEventName);
    }

    private void CancelTweens()
    {
        // Cancel any ongoing tweens.
        for (int i = 0; i < _currentTweens.Count; ++i)
        {
            UITweener tween = _currentTweens[i];
            if (tween != null)
            {
                // The callback is removed before the tween is disabled, so a cancelled wait can
                // never start the fade-out.
                EventDelegate.Remove(tween.onFinished, TweenOutEnd);
                tween.enabled = false;
            }
        }
        _currentTweens.Clear();
    }

    // Processes messages.
    public bool HandleEvent(IEvent e)
    {
        // CancelTweens runs for every event it receives, whichever of the two pan events it is.
        if (_currentTweens != null)
        {
            CancelTweens();
        }

        if (e.GetName().Equals(WatchtowerV2Controller.WatchtowerPanStartEventName))
        {
        }
        else if (e.GetName().Equals(WatchtowerV2Controller.WatchtowerPanEndEventName))
        {
        }
        return false;
    }


    private void TweenIn()
    {
        Tween(1f, TweenInDuration);
        TweenOut(TweenInDuration);
    }

    private void TweenOut(float additionaDelay)
    {
        // With the defaults, the wait lasts 4 plus 0.05, or 4.05 seconds, before the fade-out
        // starts.
        UITweener tween = TweenWait.Begin(this.gameObject, TweenOutDelay + additionaDelay);
        tween.enabled = true;
        _currentTweens.Add(tween);
        EventDelegate.Add(tween.onFinished, TweenOutEnd);
    }

    private void TweenOutEnd()
    {
        Tween(0f, TweenOutDuration);
    }

    // Returns the last (made) tween.
    private UITweener Tween(float to, float duration)
    {
        UITweener tween = null;

        // The label and the background get the same alpha tween; the returned tween is the
        // background's.
        tween = TweenAlpha.Begin(Label.gameObject, duration, to);

        tween = TweenAlpha.Begin(Background.gameObject, duration, to);

        return tween;
    }
}
