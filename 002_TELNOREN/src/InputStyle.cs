/*
 * Copies a source UIInput's look onto the UIInput of `styler`: its UISprite, the active text,
 * caret and selection colors, and the BoxCollider, each behind its own flag. After the WidgetStyle
 * base step it relinks the target input's label to the copied child label.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class InputStyle : WidgetStyle
{
    public bool sprite = true;
    public bool color = true;

    public bool boxcollider = true;
    public bool boxcolliderSize = true;

    public override void ApplyStyle(GameObject styler, ref List<UIStyle.StyleChild> createdChildList)
    {
        UIInput button = GetComponent<UIInput>();
        UIInput targetButton = styler.GetComponent<UIInput>();

        UISprite sprite = GetComponent<UISprite>();
        UISprite targetSprite = styler.GetComponent<UISprite>();

        if (button == null)
        {
            Debug.LogError("Trying to apply a Input Style without a UIInput attached to the Source");
            return;
        }

        // The local UISprite named `sprite` hides the bool field, so the flag is read as
        // `this.sprite`.
        if(this.sprite && sprite != null)
        {
            if(targetSprite == null)
            {
                targetSprite = styler.AddComponent<UISprite>();
            }
            targetSprite.type = sprite.type;
            targetSprite.atlas = sprite.atlas;
            targetSprite.spriteName = sprite.spriteName;
        }

        if(color)
        {
            targetButton.activeTextColor = button.activeTextColor;
            targetButton.caretColor = button.caretColor;
            targetButton.selectionColor = button.selectionColor;

            // The sprite color is copied under `color`, not under the `sprite` flag. A target
            // UISprite created above therefore gets its color only when both apply.
            if(sprite != null && targetSprite != null)
            {
                targetSprite.color = sprite.color;
            }
        }

        if(boxcollider)
        {
            BoxCollider boxColl = GetComponent<BoxCollider>();
            BoxCollider targetBoxColl = styler.GetComponent<BoxCollider>();

            if(boxColl != null)
            {
                bool createdCollider = false;
                if(targetBoxColl == null)
                {
                    targetBoxColl = targetButton.gameObject.AddComponent<BoxCollider>();
                    createdCollider = true;
                }

                // A newly added collider always takes the source size and center. An existing one
                // is resized only when `boxcolliderSize` is on.
                if(boxcolliderSize || createdCollider)
                {
                    targetBoxColl.size = boxColl.size;
                    targetBoxColl.center = boxColl.center;
                }
            }
        }
        

        base.ApplyStyle(styler, ref createdChildList);

        // This loop needs the base call to have put source/target child pairs in
        // `createdChildList`. If the source input's label is one of those source children, the
        // target input is pointed at the matching target child's UILabel instead of a label under
        // the source.
        foreach (var child in createdChildList)
        {
            if(button.label == child.SourceChild.GetComponent<UILabel>())
            {
                targetButton.label = child.TargetChild.GetComponent<UILabel>();
            }
        }
    }
}
