/*
 * Lays out one row of the hero stats list: the stat name, its base value, the extra value from
 * gear and a description, all taken from a HeroStatsUC for one character and profile. Row
 * backgrounds alternate through sprite names picked by row index. When the description label
 * changes, the row's base widget is resized to fit it. The first size change that follows calls
 * the parent's callback once, so the parent list can reposition its rows.
 */
using UnityEngine;
using System;

public class HeroStatsDescVH : MonoBehaviour
{
    [SerializeField]
    private UILabel nameLabel;
    [SerializeField]
    private UILabel baseValueLabel;
    [SerializeField]
    private UILabel gearValueLabel;
    [SerializeField]
    private UITable valueTable;
    [SerializeField]
    private UILabel descriptionLabel;
    [SerializeField]
    private UIWidget baseWidget;
    [SerializeField]
    private UISprite nameSprite;
    [SerializeField]
    private UISprite descriptionSprite;
    [SerializeField]
    private string[] backgroundSpriteNames;

    /// <summary>
    /// Callback from the parent list. It is cleared before it runs, so each Setup triggers it at
    /// most once.
    /// </summary>
    private Action _onDimensionChange;

    /// <summary>
    /// Fills in one stat row; loc may be null, in which case texts are shown unlocalized.
    /// </summary>
    /// <param name="statProto">Stat proto.</param>
    /// <param name="controller">Controller.</param>
    /// <param name="profile">Profile.</param>
    /// <param name="indexInList">Index in list.</param>
    /// <param name="loc">Loc.</param>
    /// <param name="onDimensionChange">on dimension change.</param>
    public void Setup(StatPrototype statProto, HeroStatsUC controller, IProfile profile, 
                      int indexInList, LocalizationManager loc, Action onDimensionChange, string characterProtoId)
    {
        _onDimensionChange = onDimensionChange;

        // With no localization manager the controller's raw strings are shown; with one, the name
        // is translated. In both branches critical chance and critical damage get a percent sign.
        if( loc == null)
        {
            nameLabel.text = controller.GetStatDisplayName(statProto);
            baseValueLabel.text = controller.GetBaseStatValue(statProto, characterProtoId, profile).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
            if( statProto.HeroStat == HeroStat.CriticalDamage || statProto.HeroStat == HeroStat.CriticalChance)
            {
                baseValueLabel.text += " %";
            }
        }

        else
        {
            nameLabel.text = loc.T(controller.GetStatDisplayName(statProto));
            baseValueLabel.text = controller.GetBaseStatValue(statProto, characterProtoId, profile).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
            if( statProto.HeroStat == HeroStat.CriticalDamage || statProto.HeroStat == HeroStat.CriticalChance)
            {
                baseValueLabel.text += " %";
            }
        }

        float gearVal = controller.GetGearStatValue(statProto, characterProtoId, profile);

        string percentOrFlat = string.Empty;

        if(statProto.HeroStat == HeroStat.CriticalDamage || statProto.HeroStat == HeroStat.CriticalChance)
        {
            percentOrFlat = " %";
        }

        // The localized branch adds the NGUI color tag [00FF00] (green); the unlocalized one does
        // not. For example, a gear bonus of 12 on a flat stat reads "(+12)".
        if(loc == null)
        {
            gearValueLabel.text = "(+" + gearVal.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) + percentOrFlat + ")";
        }

        else
        {
            gearValueLabel.text = "[00FF00](+" + gearVal.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) + percentOrFlat + ")";
        }
        descriptionLabel.text = loc == null ? controller.GetStatDescription(statProto) : loc.T(controller.GetStatDescription(statProto));
        // Hooks the resize chain: description change, then widget height, then the parent
        // callback.
        descriptionLabel.onChange = OnDescriptionLabelChange;

        nameSprite.spriteName = backgroundSpriteNames[indexInList % backgroundSpriteNames.Length];
        descriptionSprite.spriteName = backgroundSpriteNames[indexInList % backgroundSpriteNames.Length];
        // Repositions the value table so the base and gear labels line up after their texts
        // change.
        valueTable.Reposition();
    }

    private void OnDescriptionLabelChange()
    {
        // The widget's onChange is set only here, so the parent callback follows the resize caused
        // by the description and no earlier change.
        baseWidget.onChange = OnSpriteSizeChanged;
        // Adds 16 units of padding, so a description 40 units tall gives a row 56 units tall.
        baseWidget.height = descriptionLabel.height + 16;
    }

    private void OnSpriteSizeChanged()
    {
        if (_onDimensionChange != null)
        {
            // Copying the callback and clearing the field before calling it stops a resize caused
            // by the callback itself from running it again.
            var changingFunction = _onDimensionChange;
            _onDimensionChange = null;
            changingFunction();
        }
    }

}
