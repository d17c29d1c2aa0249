/*
 * Inbox detail row whose height comes from the size arg. The default is 12 and it never goes below
 * zero (size -5 gives 0), and Setup always reports content.
 */
using UnityEngine;

public class InboxDetailSpacer : InboxDetailItem
{
    [SerializeField]
    private UIWidget widget = null;

    public override bool Setup(RalveRen app, InboxDisplayFormatManager.Format format, InboxMessage data)
    {
        int size = Json.Converter.AsInt(format.Args["size"], 12);
        widget.height = Mathf.Max(0, size);
        return true;
    }

    public override void Teardown()
    {
    }
}
