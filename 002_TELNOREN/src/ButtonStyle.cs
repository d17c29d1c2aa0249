/*
 * Copies a source button's look onto the UIButton of `styler`: the sprite for each state, the
 * hover, pressed and disabled colors, the UISprite, the BoxCollider and the click sound. Each
 * group has its own bool. When the source has a UISprite, BoxCollider or UIButtonSound that the
 * target lacks, that component is added to the target. After its own copying it calls
 * SpriteStyle.ApplyStyle, which copies the UISprite again under that class's flags and then passes
 * control further up the style chain.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonStyle : SpriteStyle
{
    public bool sprites = true;

    public bool boxcollider = true;
    public bool boxcolliderSize = true;

    public bool sound = true;

    public override void ApplyStyle(GameObject styler, ref List<UIStyle.StyleChild> createdChildList)
    {
        UIButton button = GetComponent<UIButton>();
        UIButton targetButton = styler.GetComponent<UIButton>();

        UISprite sprite = GetComponent<UISprite>();
        UISprite targetSprite = styler.GetComponent<UISprite>();

        if (button == null)
        {
            Debug.LogError("Trying to apply a Button Style without a UIButton attached to the Source");
            return;
        }

        // Points the target's tween at its own GameObject instead of copying the source's
        // reference, so state tweens animate the target and not the source.
        targetButton.tweenTarget = targetButton.gameObject;

        if(sprites)
        {
            targetButton.normalSprite = button.normalSprite;
            targetButton.normalSprite2D = button.normalSprite2D;

            targetButton.hoverSprite = button.hoverSprite;
            targetButton.hoverSprite2D = button.hoverSprite2D;

            targetButton.pressedSprite = button.pressedSprite;
            targetButton.pressedSprite2D = button.pressedSprite2D;

            targetButton.disabledSprite = button.disabledSprite;

            // A missing target UISprite is added here. The later SpriteStyle step then writes to
            // this component.
            if (sprite != null)
            {
                if(targetSprite == null)
                {
                    targetSprite = styler.AddComponent<UISprite>();
                }
                targetSprite.type = sprite.type;
                targetSprite.atlas = sprite.atlas;
                targetSprite.spriteName = sprite.spriteName;
            }
        }

        // `color` is the flag inherited from SpriteStyle. Turning it off therefore also skips
        // these button state colors.
        if(color)
        {
            targetButton.hover = button.hover;
            targetButton.pressed = button.pressed;

            targetButton.disabledColor = button.disabledColor;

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

                // A collider added just now always takes the source size and center, even when
                // `boxcolliderSize` is off. An existing collider keeps its own dimensions in that
                // case.
                if(boxcolliderSize || createdCollider)
                {
                    targetBoxColl.size = boxColl.size;
                    targetBoxColl.center = boxColl.center;
                }
            }
        }

        if(sound) {
            UIButtonSound buttonSound = GetComponent<UIButtonSound>();
            UIButtonSound targetButtonSound = styler.GetComponent<UIButtonSound>();

            if(buttonSound != null)
            {
                if(targetButtonSound == null)
                {
                    targetButtonSound = targetButton.gameObject.AddComponent<UIButtonSound>();
                }

                targetButtonSound.ClickSound = buttonSound.ClickSound;
            }
        }
        

        // The base call comes after the button-specific copying. When SpriteStyle's flags are on,
        // its color, atlas, sprite name and type copies overwrite the values set above.
        base.ApplyStyle(styler, ref createdChildList);
    }
}
