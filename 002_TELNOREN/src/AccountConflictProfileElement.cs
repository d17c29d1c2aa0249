/*
 * Fills a profile summary (level, name, level progress and two currency amounts) from a profile
 * JSON object, reading every field by key under "ProfileData".
 */
using UnityEngine;
using Json;


public class AccountConflictProfileElement : MonoBehaviour
{
    public UILabel userLevel;
    public UILabel username;
    public UIProgressBar userLevelProgress;
    public UILabel userEssence;
    public UILabel userTempus;


    public void Setup(ProtoDBManager protoDB, Json.Value profile, ProgressionDataManager progressionData)
    {

        Json.Value profileData = profile["ProfileData"];
        Json.Value currencies = profileData["Currencies"];

        // Order NOT guatneteed to user the SharedProfileElements        
        string name = profileData["Name"].AsString;
        int level = profileData["Level"].AsInt;
        long xp = profileData["XP"].AsLong;
        long essence = currencies[Currency.HeroPoints].AsLong;
        long tempus = currencies[Currency.Tempus].AsLong;


        userLevel.text = level.ToString();
        username.text = name;

        if (null != progressionData)
        {
            HeroLevelCostData hlcd = progressionData.HeroLevelCostData;

            if (null != hlcd)
            {
                HeroLevelCostData.PlayerLevel playerLevel = hlcd.GetPlayerLevelData(level);

                if (null != playerLevel)
                {
                    // Progress is the fraction of this level's required XP, e.g. 250 XP of 1000
                    // gives 0.25. The bar is left unchanged when the progression data, its cost
                    // table or this level's entry is missing.
                    userLevelProgress.value = ((float)xp / (float)playerLevel.PlayerXPtoLevel);
                }
            }
        }

        // Both amounts use the shared number format and the current localization culture.
        userEssence.text = essence.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        userTempus.text = tempus.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
    }
}
