/*
 * Reveals a numeric label with a fade and a count-up from 1 to its parsed value, or hides it by
 * setting alpha to 0. Both directions run as coroutines inside RunThen, which calls the optional
 * callback after the animation finishes. Awake starts hidden.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public class CurrencyAnimationController : MonoBehaviour, IUIStates
{   

    // Reference to the label to update.
    public UILabel Text;
    public bool test;

    // If true, the animation should not play
    public bool NoVisibleAnimation = true;

    // If true, the label itself obscures the animation
    public bool LabelFade = true;

    void Awake()
    {
        SetVisible(false);
    }
    void Start()
    {
        // Makes the label fully visible at start when animation is off or fading is disabled.
        if (NoVisibleAnimation || !LabelFade)
        {
            Text.alpha = 1;
        }
    }

    void Update()
    {
        // Setting test in the inspector shows the label once, then clears the flag.
        if (test)
        {
            SetVisible(true);
            test = false;
        }
    }

    // Show or hide the widget, counting the value up when shown
    public void SetVisible(bool visible, Action callback = null, bool Immediate = false)
    {
        if (Text == null)
        {
            return;
        }

        if (visible)
        {
            // Immediate affects only showing; hiding always goes through the coroutine.
            if (Immediate)
            {
                Text.alpha = 1;
                if (callback != null) callback();
            }
            else
            {
                StartCoroutine(RunThen(AnimationVisible(), callback));
            }
        }
        else
        {
            StartCoroutine(RunThen(AnimationVisibleFalse(), callback));
        }
    }

    private IEnumerator AnimationVisible()
    {
        if (LabelFade)
        {
            Text.alpha = 0;
        }

        
        int textValue;
        // Parses with group separators allowed. With comma grouping, "1,250" becomes 1250; the
        // label then shows "1", counts up to 1250 over 0.5 seconds and is reformatted.
        if (int.TryParse(Text.text, NumberStyles.Number, LocalizationManager.currentCulture, out textValue))
        {
            Text.text = "1";
            
            // Waits three frames before fading in.
            yield return null;
            yield return null;
            yield return null;
        
            if (LabelFade)
            {
                TweenAlpha.Begin(Text.gameObject, 0.15f, 1);
            }
        
            yield return TimeCache.WaitForSeconds(0.15f);
        
            TweenValue.Begin(Text.gameObject, 0.5f, 1, textValue);
        
            yield return TimeCache.WaitForSeconds(0.5f);
        
            Text.text = textValue.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        } else
        {
            // Text that does not parse skips the count-up, and the label is shown again if it was
            // faded.
            LoggingManager.LogWarning("CurrencyAnimationController: Could not parse : " + Text.text);
            if (LabelFade)
            {
                Text.alpha = 1;
            }
        }

        
    }

    private IEnumerator AnimationVisibleFalse()
    {
        Text.alpha = 0;
        yield return null;
    }

    private IEnumerator RunThen(IEnumerator routine, Action callback)
    {
        // Waits for the inner routine, so the callback runs after the animation.
        yield return StartCoroutine(routine);
        if (callback != null) callback();
    }
}
