/*
 * Copies the chosen layout properties from this object's UIWidget onto the styled object's
 * UIWidget, then applies the base style. Each flag turns one property on or off; depth and pivot
 * are copied unless turned off.
 */
using UnityEngine;

public class WidgetStyle : UINGuiStyle
{
    public bool width;
    public bool height;
    public bool autoAdjustCollider;
    public bool depth = true;
    public bool pivot = true;

    public override void ApplyStyle( GameObject styler, ref System.Collections.Generic.List<UIStyle.StyleChild> createdChildList )
    {
        UIWidget mostDerived = base.GetComponent<UIWidget>();
        UIWidget component = styler.GetComponent<UIWidget>();
        // Without a source widget it logs an error and returns before the base style is applied,
        // so nothing is styled.
        if ( mostDerived == null )
        {
            Debug.LogError( "Trying to apply a Widget Style without a UIWidget attached to the Source" );
            return;
        }
        if ( width )
        {
            component.width = mostDerived.width;
        }
        if ( height )
        {
            component.height = mostDerived.height;
        }
        if ( autoAdjustCollider )
        {
            component.autoResizeBoxCollider = mostDerived.autoResizeBoxCollider;
        }
        if ( depth )
        {
            component.depth = mostDerived.depth;
        }
        if ( pivot )
        {
            component.pivot = mostDerived.pivot;
        }
        base.ApplyStyle( styler, ref createdChildList );
    }
}
