/*
 * Gives performer and spawner code one place to reach battle data. It resolves a combatant ID to
 * its combatant, faction or view entry, hands character models out of the battle's asset manager
 * and takes them back, and reports the player's animation speed. Setup must run before any other
 * member, because every member reads the stored battle model.
 */
using UnityEngine;

public class HeroPerformersUC
{
	private BattleModel _battleModel;

	public HeroPerformersUC()
	{

	}

	public EventManager EventManager
	{
		get { return _battleModel.EventManager; }
	}

	public void Setup(BattleModel battleModel)
	{
		_battleModel = battleModel;
	}

	/// <summary>
	/// Searches the attackers first, then each defender group in order, and stops at the first
	/// match. When nothing matches it logs an error and returns null.
	/// </summary>
	private CombatantInstance GetCombatantInstanceForCombatantID(string combatantID)
	{
		CombatantInstance combatant = _battleModel.Attackers.GetRPGCombatantByID(combatantID);
		if(combatant == null)
		{
			for (int i = 0; i < _battleModel.EncounterDefenders.Count && combatant == null; i++)
			{
				combatant = _battleModel.EncounterDefenders[i].GetRPGCombatantByID(combatantID);
			}
		}

		if(combatant == null)
		{
			Debug.LogError("Could not find a combatant in the battleModel matching the id " + combatantID);
		}

		return combatant;
	}

	public int GetFactionByCombatantID(string combatantID)
	{
		CombatantInstance combatant = GetCombatantInstanceForCombatantID(combatantID);
		return combatant.FactionID;
	}

	public CharacterViewData.CharacterViewEntry GetCharacterViewEntryByCombatantID(string combatantID)
	{
		CombatantInstance combatant = GetCombatantInstanceForCombatantID(combatantID);
		CharacterViewData viewData = _battleModel.ProgressionDataManager.CharacterViewData;
		return viewData.GetViewData(combatant.ProtoId, combatant.Rank);
	}

	public GameObject ClaimCharacterModelByCombatantID(string combatantID)
	{
		return _battleModel.BattleAssetManager.ClaimCharacterModelByCharacterID(combatantID);
	}

	public void ReleaseCharacterModel(GameObject character)
	{
		_battleModel.BattleAssetManager.ReleaseCharacterModel(character);
	}

	public float GetCalculatedAnimationSpeed()
	{
		return _battleModel.GetPlayerCalculatedAnimationSpeed();
	}
}
