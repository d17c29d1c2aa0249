/*
 * Fills one row of a rank-up comparison list with the localized stat name, the modifier before and
 * after rank-up at one decimal in the current culture, the raw stat values before and after, and a
 * background sprite chosen by the row's position.
 */
using UnityEngine;

public class HeroRankUpStatsItemHUB : MonoBehaviour
{

    public UILabel itemName;
    public UILabel modifierBeforeRU;
    public UILabel modifierAfterRU;

    public UILabel statsBeforeRU;
    public UILabel statsAfterRU;

    public UISprite modifierSprite;
    public UISprite statsSprite;

    public string[] backgroundSpriteNames;

    public void Setup(HeroRankUpController.RankUpType itemType, int indexInList, RankUpItem item)
    {

        RalveRen app = RalveRen.Instance;

        LocalizationManager loc = app.GetLocalizationManager();
        HeroRankUpController rankUpController = app.GetHeroRankUpController();


        itemName.text = loc.T(rankUpController.GetLocalizedStatType(itemType));
        modifierBeforeRU.text = item.modifierBeforeRU.ToString(Files.SingleDecimalNumberFormat, LocalizationManager.currentCulture);
        modifierAfterRU.text = item.modifierAfterRU.ToString(Files.SingleDecimalNumberFormat, LocalizationManager.currentCulture);
        statsBeforeRU.text = item.statsBeforeRU.ToString();
        statsAfterRU.text = item.statsAfterRU.ToString();

        // Background names cycle by row index, so with three names row 4 uses the second name (4 %
        // 3 = 1). Both sprites always get the same name.
        modifierSprite.spriteName = backgroundSpriteNames[indexInList % backgroundSpriteNames.Length];
        statsSprite.spriteName = backgroundSpriteNames[indexInList % backgroundSpriteNames.Length];

    }

}
