/*
 * Inbox detail row that shows one text field. An empty or missing field makes Setup return false
 * and leaves the label unchanged.
 */
using UnityEngine;

public class InboxDetailText : InboxDetailItem
{
    [SerializeField]
    private UILabel text = null;

    public override bool Setup(RalveRen app, InboxDisplayFormatManager.Format format, InboxMessage data)
    {
        string plainText = data.GetTextField(app, format.Field);
        if (!string.IsNullOrEmpty(plainText))
        {
            text.text = plainText;
            return true;
        }
        return false;
    }

    public override void Teardown()
    {
    }
}
