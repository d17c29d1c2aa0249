/*
 * Popup data for a coroutine action that can block input and close the popup afterwards.
 */
using System;
using System.Collections;

public class CoroutineActionPopupData : IPopupData
{
    public bool blockInput = false;
    public Func<PopupBehaviour, IEnumerator> actionCoroutine = null;
    public bool autoCloseAtEnd = false;
}
