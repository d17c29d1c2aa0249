/*
 * Shows a hero shard icon. When the icon's data arrives, it maps the shard ID to a character
 * prototype, tints the background with that character's damage-type color, and may show a shard
 * count. The prototype ID found in OnDataSet is stored and reused by ShowShardCount, so
 * ShowShardCount needs OnDataSet to have run first. Counts come from the rank-up controller for
 * the profile open in the hero library.
 */
using UnityEngine;

public class HeroShardHub : MonoBehaviour
{
    public UISprite ShardBG;

    string characterProtoID;

    public UISprite shardQuantityBar;   // bar image for quantity
    public UILabel shardQuantity;   // current shard amount out of total amount needed

    /// <summary>
    /// The parameter is cast with 'as', so a type other than ItemRewardIconHub gives null, and
    /// reading its ProtoID then throws.
    /// </summary>
    void OnDataSet(object param)
    {
        var shardIconHub = param as ItemRewardIconHub;

        RalveRen app = RalveRen.Instance;

        characterProtoID = app.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(shardIconHub.ProtoID);
        CharacterPrototype characterProto = app.GetProtoDB().GetPrototype<CharacterPrototype>(characterProtoID);
        ShardBG.color = app.GetColorManager().GetColorByName(characterProto.damageType.ToString()).MainColor;

        // The count is optional. With no bar assigned, the count is neither shown nor hidden.
        if (shardQuantityBar != null)
        {
            if (shardIconHub.ShowShardCount)            
            {
                shardQuantityBar.gameObject.SetActive(true);
                ShowShardCount();
            }

            else
            {
                shardQuantityBar.gameObject.SetActive(false);
            }
        }
    }

    public void ShowShardCount()
    {
        RalveRen app = RalveRen.Instance;
        HeroLibraryUIController heroLibController = app.GetHeroLibraryUIController();
        CharacterInstance character = heroLibController.CurrentProfileInspecting.CharacterManager.GetCharacterByProtoId(characterProtoID);
        // A character missing from the profile counts as locked.
        bool isUnlocked = character != null && character.IsUnlocked();
        HeroRankUpController rankUpController = app.GetHeroRankUpController();

        // Only an unlocked hero at maximum rank shows the localized max text. Any other hero shows
        // current over cap, so 12 shards of 50 reads "12/50".
        if (isUnlocked && rankUpController.IsMaxRankedUp(characterProtoID, heroLibController.CurrentProfileInspecting))
        {
            shardQuantity.text = app.GetLocalizationManager().T("tf_max");
        }

        else
        {
            int shardCap = rankUpController.GetMaximumShards(characterProtoID, heroLibController.CurrentProfileInspecting);
            int shardCurrentCount = rankUpController.GetCurrentShards(characterProtoID, heroLibController.CurrentProfileInspecting);

            shardQuantity.text = shardCurrentCount.ToString() + "/" + shardCap.ToString();
        }
    }
}
