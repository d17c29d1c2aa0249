/*
 * Each frame, formats the time value from the delegate passed to Setup into the label; before
 * Setup, Update hides the object instead.
 */
using System;
using UnityEngine;

public class TimerUI : MonoBehaviour
{
    public UILabel Timer;

    bool _setup;

    Func<long> _getValue;

    void Update()
    {
        if (!this._setup)
        {
            gameObject.SetActive(false);
            return;
        }

        // Calls the delegate every frame, so it must stay valid while the object is active.
        Timer.text = Helpers.PrettyPrintTimeString(_getValue(), false, true, true, true);
    }

    public void Setup(Func<long> GetValue)
    {
        _getValue = GetValue;
        _setup = true;
        gameObject.SetActive(true);
    }
}
