/*
 * Settings for the basic popup. It holds title, body and button texts, an optional button
 * callback, close and X button visibility, and a z offset added to the popup position. ToString
 * leaves out the callback.
 */
using System;

public class BasicPopupData : IPopupData
{
    public string title = string.Empty;
    public string content = string.Empty;
    public string buttonLabel = string.Empty;
    public Action<PopupBehaviour> onClickButton = null;
    public bool hideCloseButton = false;
    public bool showXButton = true;
    public float displaceZ = 0f;

    public override string ToString()
    {
        return string.Format("[BasicPopupData title={0}, content={1}, buttonLabel={2}, hideCloseButton={3}, showXButton={4}, z={5}]",
            this.title, this.content, this.buttonLabel, this.hideCloseButton, this.showXButton, this.displaceZ);
    }
}
