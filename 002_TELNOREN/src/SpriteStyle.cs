/*
 * Copies a source UISprite's color, its atlas and sprite name, and its sprite type onto the
 * UISprite of `styler`, each behind its own flag, before passing on to the WidgetStyle base.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class SpriteStyle : WidgetStyle
{
    public bool color = true;
    public bool sprite = true;
    public bool type = true;

    public override void ApplyStyle(GameObject styler, ref List<UIStyle.StyleChild> createdChildList)
    {
        UISprite sprite = GetComponent<UISprite>();
        UISprite targetSprite = styler.GetComponent<UISprite>();

        if(sprite == null)
        {
            Debug.LogError("Trying to apply a Sprite Style without a UISprite attached to the Source");
            return;
        }

        if(color)
        {
            targetSprite.color = sprite.color;
        }

        // The local UISprite named `sprite` hides this flag field, so the flag is read through
        // `this`.
        if (this.sprite)
        {
            targetSprite.atlas = sprite.atlas;
            targetSprite.spriteName = sprite.spriteName;
        }

        if (type)
        {
            targetSprite.type = sprite.type;
        }

        base.ApplyStyle(styler, ref createdChildList);
    }
}
