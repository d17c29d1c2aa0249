/*
 * Popup data for a one-shot callback action that can block input.
 */
using System;

public class CallbackActionPopupData : IPopupData
{
    public bool blockInput = false;
    public Action<PopupBehaviour> actionCallback = null;
}
