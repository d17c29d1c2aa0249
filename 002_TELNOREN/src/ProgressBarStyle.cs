/*
 * Copies a source UIProgressBar's fill direction, rotation, UISprite and BoxCollider onto the
 * progress bar on `styler`, then lets UINGuiStyle copy the child objects. After that step it
 * relinks the target's foreground, background and thumb from source children to their copied
 * counterparts, so the styled bar drives its own widgets.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIProgressBar))]
public class ProgressBarStyle : UINGuiStyle
{
    public bool sprite = true;

    public bool boxcollider = true;
    public bool boxcolliderSize = true;

    public override void ApplyStyle(GameObject styler, ref List<UIStyle.StyleChild> createdChildList)
    {
        UIProgressBar progressBar = GetComponent<UIProgressBar>();
        UIProgressBar targetProgressBar = styler.GetComponent<UIProgressBar>();

        UISprite sprite = GetComponent<UISprite>();
        UISprite targetSprite = styler.GetComponent<UISprite>();

        if (progressBar == null)
        {
            Debug.LogError("Trying to apply a ProgressBar Style without a UIProgressBar attached to the Source");
            return;
        }

        // Fill direction and rotation have no flag and are copied on every call.
        targetProgressBar.fillDirection = progressBar.fillDirection;
        targetProgressBar.transform.rotation = progressBar.transform.rotation;

        if (this.sprite && sprite != null)
        {
            if(targetSprite == null)
            {
                targetSprite = styler.AddComponent<UISprite>();
            }
            targetSprite.type = sprite.type;
            targetSprite.atlas = sprite.atlas;
            targetSprite.spriteName = sprite.spriteName;
            // The sprite color goes with the `sprite` flag here, since this class has no separate
            // color flag.
            targetSprite.color = sprite.color;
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
                    targetBoxColl = targetProgressBar.gameObject.AddComponent<BoxCollider>();
                    createdCollider = true;
                }

                // A collider added just now always takes the source size and center. An existing
                // one keeps its size unless `boxcolliderSize` is on.
                if(boxcolliderSize || createdCollider)
                {
                    targetBoxColl.size = boxColl.size;
                    targetBoxColl.center = boxColl.center;
                }
            }
        }
        
        // When CopyChild is set, UINGuiStyle.ApplyStyle passes this same list through UpdateChild
        // for each source child. The relinking below must therefore come after it.
        base.ApplyStyle(styler, ref createdChildList);

        foreach (var child in createdChildList)
        {
            // Each pair is checked against all three references. A reference that matches no
            // copied child leaves whatever the target already had.
            if(progressBar.foregroundWidget == child.SourceChild.GetComponent<UIWidget>())
            {
                targetProgressBar.foregroundWidget = child.TargetChild.GetComponent<UIWidget>();
            }

            if(progressBar.backgroundWidget == child.SourceChild.GetComponent<UIWidget>())
            {
                targetProgressBar.backgroundWidget = child.TargetChild.GetComponent<UIWidget>();
            }

            if(progressBar.thumb == child.SourceChild.transform)
            {
                targetProgressBar.thumb = child.TargetChild.transform;
            }
        }
    }
}
