/*
 * Base for tooltip content elements; Teardown is an overridable no-op.
 */
using UnityEngine;

public abstract class TooltipContentElement : UIElement
{
    public virtual void Teardown()
    {
    }
}
