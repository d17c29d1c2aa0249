using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Auto-Generated file -- Do Not Remove -- Auto-Generated file
///  
/// Regular ole NGui objects can only copy their children.  They cannot actually style themselves.
/// This is that base class. 
/// 
/// Auto-Generated file -- Do Not Remove -- Auto-Generated file
/// </summary>
public abstract class UINGuiStyle : UIStyle
{
    /// <summary>
    /// Offers each direct child, not deeper ones, to UpdateChild once per component type. This
    /// happens only when CopyChild is set, before the base style runs.
    /// </summary>
    public override void ApplyStyle(GameObject styler, ref List<StyleChild> createdChildList)
    {
        if(CopyChild)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                var childObj = transform.GetChild(i).gameObject;

                UpdateChild<UISprite>(styler, childObj, ref createdChildList);
                UpdateChild<UILabel>(styler, childObj, ref createdChildList);
                UpdateChild<UIButton>(styler, childObj, ref createdChildList);

                UpdateChild<UIWidget>(styler, childObj, ref createdChildList);

                UpdateChild<UIProgressBar>(styler, childObj, ref createdChildList);
                UpdateChild<UIInput>(styler, childObj, ref createdChildList);
            }
        }
        
        base.ApplyStyle(styler, ref createdChildList);
    }

    /// <summary>
    /// Gives a newly created child the source child's local position, size, depth, pivot and
    /// collider auto-resize. Both children must carry a UIWidget, or this throws.
    /// </summary>
    protected override void NewlyCreatedChildUpdate(GameObject childSource, Transform childTarget)
    {
        childTarget.transform.localPosition = childSource.transform.localPosition;

        UIWidget childTargetWidget = childTarget.GetComponent<UIWidget>();
        UIWidget childSourceWidget = childSource.GetComponent<UIWidget>();

        childTargetWidget.width = childSourceWidget.width;
        childTargetWidget.height = childSourceWidget.height;
        childTargetWidget.depth = childSourceWidget.depth;
        childTargetWidget.pivot = childSourceWidget.pivot;
        childTargetWidget.autoResizeBoxCollider = childSourceWidget.autoResizeBoxCollider;
    }
}
