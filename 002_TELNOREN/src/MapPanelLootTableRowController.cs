/*
 * Fills one loot-table row with a boss's name, the boss icon, and the first reward from each of
 * the High, Medium and Low drop buckets. The background is shown on alternate rows.
 * MapPanelLootTableUIController creates one row per wave boss and calls Setup on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapPanelLootTableRowController : MonoBehaviour
{
	public UIWidget bossIconContainer;
	public UILabel  bossName;

	public UISprite dropChanceBackground;
	public UIWidget highContainer;
	public UIWidget mediumContainer;
	public UIWidget lowContainer;

	public static readonly string HighBucketName = "High";
	public static readonly string MediumBucketName = "Medium";
	public static readonly string LowBucketName = "Low";

	public void Setup(int index, CharacterInstance boss, BattlePreviewInstance.EnemyPotentialRewards potentialRewards, ProtoDBManager protoDB, LocalizationManager loc)
	{
		// Shows the background only on odd rows: index 0 has none, index 1 has one, and so on.
		dropChanceBackground.enabled = (index % 2) == 1;

		bossName.text = loc.T(boss.GetPrototype().name);
		// The icon helper takes a list of characters, so the single boss is wrapped in a one-item
		// list.
		List<CharacterInstance> boss1 = new List<CharacterInstance>(1)
		{
			boss
		};

		Helpers.AddCharacterUItoComponent(boss1, protoDB, bossIconContainer, boss.ProtoID, boss.Rank, true, true, Helpers.ElementFragmentSize._95, false);
		SetupBucket(potentialRewards, protoDB, HighBucketName, highContainer);
		SetupBucket(potentialRewards, protoDB, MediumBucketName, mediumContainer);
		SetupBucket(potentialRewards, protoDB, LowBucketName, lowContainer);
	}

	/// <summary>
	/// Shows only the first reward of the named bucket. Null rewards, a missing bucket or an empty
	/// bucket leave the container empty.
	/// </summary>
	private void SetupBucket(BattlePreviewInstance.EnemyPotentialRewards potentialRewards, ProtoDBManager protoDB, string bucketName, UIWidget bucketContainer)
	{
		if (potentialRewards != null)
		{
			List<Reward> bucketRewards;
			if (potentialRewards.BucketRewards.TryGetValue(bucketName, out bucketRewards) && bucketRewards.Count > 0)
			{
				Reward reward = bucketRewards[0];
				Helpers.AddItemUItoComponent(protoDB, bucketContainer, reward.Type, reward.ID, Helpers.ElementFragmentSize._70, true);
			}
		}
	}
}
