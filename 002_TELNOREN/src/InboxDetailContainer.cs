/*
 * Lays this UITable out again whenever a direct child widget changes, by assigning Reposition as
 * each such widget's onChange after the base Start.
 */
using UnityEngine;

public class InboxDetailContainer : UITable
{
    protected override void Start()
    {
        base.Start();

        foreach (Transform child in transform)
        {
            UIWidget widget = child.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.onChange = Reposition;
            }
        }
    }
}
