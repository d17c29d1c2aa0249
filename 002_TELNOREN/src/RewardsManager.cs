/*
 * Scales a reward source's on-damage rewards by a damage fraction. It also looks up scripted
 * battle reward prototypes by ID in the prototype database stored by Setup.
 */
using System.Collections.Generic;
using UnityEngine;


public class RewardsManager
{
	private ProtoDBManager _protoDB;

	public GameObject dooberDestination; // placeholder for given dooberDestinations


	public RewardsManager()
	{

	}

	public void Setup(
		ProtoDBManager protoDB,
		BattleManager rpgBattleManager,
		CharacterAttributeIndex cache)
	{
		_protoDB = protoDB;
	}

	public void Teardown()
	{
		_protoDB = null;
	}




	/// <summary>
	/// Each amount is floored after scaling, so 0.25 × 10 gives 2. Entries that drop to zero are
	/// left out, and null is returned instead of an empty list when nothing remains.
	/// </summary>
	public List<Reward> GetRewardsFromDamage(IRewardSource source, float damagePercent)
	{
		List<Reward> newRewards = null;
		foreach (Reward reward in source.GetRewardsOnDamage())
		{
			// normalize against damage percent
			int amount = Mathf.FloorToInt(damagePercent * reward.Amount);
			if (amount > 0)
			{
				if(newRewards == null)
				{
					newRewards = new List<Reward>();
				}

				var newReward = new Reward();
				newReward.Amount = amount;
				newReward.ID = reward.ID;
				newReward.Type = reward.Type;
				newRewards.Add(newReward);
			}
		}

		return newRewards;
	}

	/// <summary>
	/// A null or empty ID returns null without querying the database.
	/// </summary>
	public ScriptedBattleRewardsPrototype GetRewardSummary(string scriptedBattleProtoID)
	{
		// check source prototype for reward
		if (!string.IsNullOrEmpty(scriptedBattleProtoID))
		{
			return _protoDB.GetPrototype<ScriptedBattleRewardsPrototype>(scriptedBattleProtoID);
		}

		return null;
	}



	public interface IRewardSource
	{
		/// <summary>
		/// get rewards
		/// </summary>
		List<Reward> GetRewardsOnDamage();
		List<Reward> GetRewardsOnDestroy();

	}
}
