/*
 * Copies chosen UILabel settings from the source label to the label on `styler`: font, size,
 * alignment, overflow, colors, gradient, effect and crisp mode, each behind its own flag.
 * Alignment, gradient and effect are off by default, and the rest are on. It also gives an empty
 * target a placeholder text and adds a LocalizedText component when the source has one, then hands
 * off to the WidgetStyle base.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class LabelStyle : WidgetStyle
{
    public bool alignment = false;
    public bool gradient = false;
    public bool effect = false;

    public bool font = true;
    public bool fontSize = true;
    public bool overFlow = true;
    public bool color = true;

    public bool defaultText = true;
    public bool keepCrisp = true;

    public bool localize = true;

    public override void ApplyStyle(GameObject styler, ref List<UIStyle.StyleChild> createdChildList)
    {
        UILabel label = GetComponent<UILabel>();
        UILabel targetLabel = styler.GetComponent<UILabel>();

        if(label == null)
        {
            Debug.LogError("Trying to apply a Label Style without a UILabel attached to the Source");
            return;
        }

        if(font)
        {
            targetLabel.trueTypeFont = label.trueTypeFont;
        }
        
        if(fontSize)
        {
            targetLabel.fontSize = label.fontSize;
        }

        if(alignment)
        {
            targetLabel.alignment = label.alignment;
        }

        if(overFlow)
        {
            targetLabel.overflowMethod = label.overflowMethod;
        }

        if(color)
        {
            targetLabel.color = label.color;
            // effectColor is copied under both `color` and `effect`, so either flag alone carries
            // it over.
            targetLabel.effectColor = label.effectColor;
        }

        if(gradient)
        {
            targetLabel.applyGradient = label.applyGradient;
            targetLabel.gradientTop = label.gradientTop;
            targetLabel.gradientBottom = label.gradientBottom;
        }

        if(effect)
        {
            targetLabel.effectStyle = label.effectStyle;
            targetLabel.effectDistance = label.effectDistance;
            targetLabel.effectColor = label.effectColor;
        }

        // Only a null or empty target text is replaced. Text already on the target is kept, and
        // the source label's text is never copied.
        if(defaultText && string.IsNullOrEmpty(targetLabel.text))
        {
            targetLabel.text = "Default";
        }

        if(keepCrisp)
        {
            targetLabel.keepCrispWhenShrunk = label.keepCrispWhenShrunk;
        }

        // localize if UI is approved for localization
        if(localize)
        {
            LocalizedText localizedText = GetComponent<LocalizedText>();
            LocalizedText targetLocalizedText = styler.GetComponent<LocalizedText>();

            // Only the presence of the component is carried over. Nothing from the source
            // LocalizedText is copied, and an existing target component is left as it is.
            if (localizedText != null && targetLocalizedText == null)
            {
                //add the component, because the text will be replaced in the style
                targetLocalizedText = targetLabel.gameObject.AddComponent<LocalizedText>();
            }
        }

        base.ApplyStyle(styler, ref createdChildList);
    }
}
