/*
 * Answers skill-tree questions about a hero's moves from the profile set by Setup: the current and
 * next upgrade level, whether an upgrade is at its cap, allowed and affordable, and what it costs
 * and requires, plus the localized title and description texts. Upgrade state is read from the
 * character's MoveUpgrades entries, which hold a common and an ascension level per move, and level
 * data from the move's CommonUpgrades or AscensionUpgrades list chosen by isAscension. A stored
 * level of 0 (or no entry) means not upgraded, so the next upgrade's data sits at list index equal
 * to the current level. Every query checks IsMaxLevel before indexing that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class HeroSkillTreeController
{
	/// <summary>
	/// Source of characters, inventory and currency checks; it is null until Setup and after
	/// Teardown, so every lookup method needs Setup to have run first.
	/// </summary>
	private Profile _profile;

	public HeroSkillTreeController()
	{
	}

	public void Setup(Profile profile)
	{
		_profile = profile;
	}

	/// <summary>
	/// Every per-character query in this class resolves its character through this lookup on the
	/// profile's CharacterManager.
	/// </summary>
	public CharacterInstance GetCharacterInstance(string characterProtoID)
	{
		return _profile.CharacterManager.GetCharacterByProtoId(characterProtoID);
	}

	/// <summary>
	/// Capped when the stored level has reached the size of the chosen upgrade list; for example,
	/// with 3 common upgrades, level 2 is not capped and level 3 is.
	/// </summary>
	public bool IsMaxLevel(string characterProtoID, MoveModel move, bool isAscension)
	{
		int moveCurrentUpgradeLevel = GetMoveCurrentUpgradeLevel(characterProtoID, move, isAscension);
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		if (moveCurrentUpgradeLevel >= list.Count)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Resolves the move from the character's own move list, then applies the same cap rule as the
	/// MoveModel overload.
	/// </summary>
	public bool IsMaxLevel(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		MoveModel moveModel = GetMoveModel(characterInstance, moveId);
		return IsMaxLevel(characterProtoID, moveModel, isAscension);
	}

	/// <summary>
	/// A move with no MoveUpgrades entry counts as level 0 on both tracks.
	/// </summary>
	public int GetCurrentSkillLevel(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo moveUpgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == moveId);
		int level = 0;
		if (moveUpgradeInfo != null)
		{
			level = ((!isAscension) ? moveUpgradeInfo.CommonLevel : moveUpgradeInfo.AscensionLevel);
		}
		return level;
	}

	public int GetCurrentSkillLevel(CharacterInstance character, string moveId, bool isAscension)
	{
		CharacterInstance.MoveUpgradeInfo moveUpgradeInfo = character.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == moveId);
		int level = 0;
		if (moveUpgradeInfo != null)
		{
			level = ((!isAscension) ? moveUpgradeInfo.CommonLevel : moveUpgradeInfo.AscensionLevel);
		}
		return level;
	}

	/// <summary>
	/// Returns the 1-based number of the upgrade that would be bought next, which is the current
	/// level plus 1.
	/// </summary>
	public int GetNextSkillLevel(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == moveId);
		return GetNextSkillLevel(upgradeInfo, isAscension);
	}

	/// <summary>
	/// Adds one more on top of the next level, so a move at level 2 displays 4.
	/// </summary>
	public int GetNextSkillLevelDisplay(string characterProtoID, string moveId, bool isAscension)
	{
		return GetNextSkillLevel(characterProtoID, moveId, isAscension) + 1;
	}

	public int GetNextSkillLevel(string characterProtoID, MoveModel move, bool isAscension)
	{
		return GetNextSkillLevel(characterProtoID, move.Id, isAscension);
	}

	/// <summary>
	/// A null entry gives 1, matching a stored level of 0 plus 1; otherwise the chosen track's
	/// level plus 1.
	/// </summary>
	private int GetNextSkillLevel(CharacterInstance.MoveUpgradeInfo upgradeInfo, bool isAscension)
	{
		int result = 1;
		if (upgradeInfo != null)
		{
			result = ((!isAscension) ? upgradeInfo.CommonLevel : upgradeInfo.AscensionLevel);
			result++;
		}
		return result;
	}

	/// <summary>
	/// The next level is computed before the cap check, but the list is only indexed after it: at
	/// the cap, nextSkillLevel - 1 equals the list count and would fall outside the list.
	/// </summary>
	public bool CanAfford(string characterProtoID, MoveModel move, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return false;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		// Index nextSkillLevel - 1 equals the current level, so level 0 reads the first upgrade
		// entry.
		MoveUpgrade upgradeDetails = list[nextSkillLevel - 1];
		return CanAfford(upgradeDetails);
	}

	/// <summary>
	/// Turns each currency cost of the upgrade into a Currency and lets the profile judge the whole
	/// set together.
	/// </summary>
	private bool CanAfford(MoveUpgrade upgradeDetails)
	{
		List<Currency> list = new List<Currency>();
		for (int i = 0; i < upgradeDetails.CurrencyCosts.Count; i++)
		{
			MoveUpgradeCost moveUpgradeCost = upgradeDetails.CurrencyCosts[i];
			Currency item = new Currency(moveUpgradeCost.Id, moveUpgradeCost.Amount);
			list.Add(item);
		}
		return _profile.CanAfford(list);
	}

	/// <summary>
	/// Builds the same Currency list as the private CanAfford, returning it instead of checking it.
	/// </summary>
	private List<Currency> GetUpgradeCost(MoveUpgrade upgradeDetails)
	{
		List<Currency> list = new List<Currency>();
		for (int i = 0; i < upgradeDetails.CurrencyCosts.Count; i++)
		{
			MoveUpgradeCost moveUpgradeCost = upgradeDetails.CurrencyCosts[i];
			Currency item = new Currency(moveUpgradeCost.Id, moveUpgradeCost.Amount);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Returns null when the move is capped, so callers must handle a missing cost list.
	/// </summary>
	public List<Currency> GetUpgradeCost(string characterProtoID, MoveModel move, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return null;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade upgradeDetails = list[nextSkillLevel - 1];
		return GetUpgradeCost(upgradeDetails);
	}

	/// <summary>
	/// Checks requirements first through CanPerformMoveUpgrade, then looks up the same next upgrade
	/// again to test its currency costs; both checks must pass.
	/// </summary>
	public bool CanPerformAndAffordMoveUpgrade(string characterProtoID, MoveModel move, bool isAscension)
	{
		if (!CanPerformMoveUpgrade(characterProtoID, move, isAscension))
		{
			return false;
		}
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return false;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade upgradeDetails = list[nextSkillLevel - 1];
		if (!CanAfford(upgradeDetails))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns false at the first unmet condition, in this order: cap, character level, rank, gear
	/// level, material recipe, ascended talent points, then the move's rank lock.
	/// </summary>
	public bool CanPerformMoveUpgrade(string characterProtoID, MoveModel move, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return false;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade moveUpgrade = list[nextSkillLevel - 1];
		// Each requirement is a minimum; the character's value must be at least the upgrade's
		// value.
		if (characterInstance.Level < moveUpgrade.LevelReq || characterInstance.Rank < moveUpgrade.RankReq || characterInstance.GearLevel < moveUpgrade.GearReq)
		{
			return false;
		}
		// Material costs are checked by the inventory manager, separately from currency costs.
		if (!_profile.InventoryManager.CanFulfillMoveUpgradeRecipe(moveUpgrade.MaterialCosts))
		{
			return false;
		}
		if (characterInstance.AscendedTalentPoints < moveUpgrade.AscendedPointsCost)
		{
			return false;
		}
		if (IsMoveLocked(characterProtoID, move.Id))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns the next upgrade's ascended points cost, or -1 when the move is capped.
	/// </summary>
	public int GetAscentionPointNeeded(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		MoveModel moveModel = GetMoveModel(characterInstance, moveId);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == moveId);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, moveModel, isAscension))
		{
			return -1;
		}
		List<MoveUpgrade> list = ((!isAscension) ? moveModel.CommonUpgrades : moveModel.AscensionUpgrades);
		MoveUpgrade moveUpgrade = list[nextSkillLevel - 1];
		return moveUpgrade.AscendedPointsCost;
	}

	/// <summary>
	/// Returns -1 both when capped and when the next upgrade's level requirement is 0 or below, so
	/// -1 means no requirement to show.
	/// </summary>
	public int GetCharacterLevelRequired(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		MoveModel move = GetMoveModel(characterInstance, moveId);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return -1;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade moveUpgrade = list[nextSkillLevel - 1];
		return (moveUpgrade.LevelReq <= 0) ? (-1) : moveUpgrade.LevelReq;
	}

	/// <summary>
	/// Same -1 convention as the level requirement, applied to the rank requirement.
	/// </summary>
	public int GetCharacterRankRequired(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		MoveModel move = GetMoveModel(characterInstance, moveId);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return -1;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade moveUpgrade = list[nextSkillLevel - 1];
		return (moveUpgrade.RankReq <= 0) ? (-1) : moveUpgrade.RankReq;
	}

	/// <summary>
	/// Same -1 convention, applied to the gear level requirement.
	/// </summary>
	public int GetGearLevelRequired(string characterProtoID, string moveId, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		MoveModel move = GetMoveModel(characterInstance, moveId);
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return -1;
		}
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade moveUpgrade = list[nextSkillLevel - 1];
		return (moveUpgrade.GearReq <= 0) ? (-1) : moveUpgrade.GearReq;
	}

	/// <summary>
	/// Pairs each material cost of the next upgrade with the owned count; returns an empty list,
	/// not null, when the move is capped.
	/// </summary>
	public List<HeroGearController.GearMaterial> GetMaterialRecipe(string characterProtoID, MoveModel move, bool isAscension)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		RankedInventory gearMaterials = _profile.InventoryManager.GearMaterials;
		CharacterInstance.MoveUpgradeInfo upgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		List<HeroGearController.GearMaterial> list = new List<HeroGearController.GearMaterial>();
		int nextSkillLevel = GetNextSkillLevel(upgradeInfo, isAscension);
		if (IsMaxLevel(characterProtoID, move, isAscension))
		{
			return list;
		}
		List<MoveUpgrade> upgrades = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		MoveUpgrade moveUpgrade = upgrades[nextSkillLevel - 1];
		for (int i = 0; i < moveUpgrade.MaterialCosts.Count; i++)
		{
			// Owned amounts are read only for rank 0 of the gear material inventory.
			int itemCountForRank = gearMaterials.GetItemCountForRank(moveUpgrade.MaterialCosts[i].Id, 0);
			HeroGearController.GearMaterial item = new HeroGearController.GearMaterial(moveUpgrade.MaterialCosts[i].Id, itemCountForRank, moveUpgrade.MaterialCosts[i].Amount, 0);
			list.Add(item);
		}
		return list;
	}

	/// <summary>
	/// Level lookup by prototype id; isAscension defaults to the common track.
	/// </summary>
	public int GetMoveCurrentUpgradeLevel(string characterProtoID, MoveModel move, bool isAscension = false)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		CharacterInstance.MoveUpgradeInfo moveUpgradeInfo = characterInstance.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int level = 0;
		if (moveUpgradeInfo != null)
		{
			level = ((!isAscension) ? moveUpgradeInfo.CommonLevel : moveUpgradeInfo.AscensionLevel);
		}
		return level;
	}

	public int GetMoveCurrentUpgradeLevel(CharacterInstance character, MoveModel move, bool isAscension)
	{
		CharacterInstance.MoveUpgradeInfo moveUpgradeInfo = character.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int level = 0;
		if (moveUpgradeInfo != null)
		{
			level = ((!isAscension) ? moveUpgradeInfo.CommonLevel : moveUpgradeInfo.AscensionLevel);
		}
		return level;
	}

	/// <summary>
	/// Same lookup for a combatant, whose MoveUpgrades holds the same entry type as a character's.
	/// </summary>
	private int GetMoveCurrentUpgradeLevel(CombatantInstance combatant, MoveModel move, bool isAscension)
	{
		CharacterInstance.MoveUpgradeInfo moveUpgradeInfo = combatant.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == move.Id);
		int level = 0;
		if (moveUpgradeInfo != null)
		{
			level = ((!isAscension) ? moveUpgradeInfo.CommonLevel : moveUpgradeInfo.AscensionLevel);
		}
		return level;
	}

	/// <summary>
	/// Adds the caller's addend to the current level for display; with the default of 0 the stored
	/// level is shown as is.
	/// </summary>
	public int GetMoveCurrentLevelDisplay(string characterProtoID, MoveModel move, bool isAscension, int addend = 0)
	{
		return GetMoveCurrentUpgradeLevel(characterProtoID, move, isAscension) + addend;
	}

	public int GetMoveCurrentLevelDisplay(CharacterInstance character, MoveModel move, bool isAscension, int addend = 0)
	{
		return GetMoveCurrentUpgradeLevel(character, move, isAscension) + addend;
	}

	/// <summary>
	/// A move counts as ascended once its ascension level is 1 or more.
	/// </summary>
	public bool IsSkillAscended(string characterId, MoveModel move)
	{
		return GetMoveCurrentUpgradeLevel(characterId, move, true) >= 1;
	}

	/// <summary>
	/// Searches the character's moveList by id; Find returns null when no move has that id.
	/// </summary>
	public MoveModel GetMoveModel(string characterProtoId, string moveId)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoId);
		return characterInstance.moveList.Find((MoveModel move) => move.Id == moveId);
	}

	private MoveModel GetMoveModel(CharacterInstance character, string moveId)
	{
		return character.moveList.Find((MoveModel move) => move.Id == moveId);
	}

	public int GetMaxLevel(MoveModel move, bool isAscension)
	{
		List<MoveUpgrade> list = ((!isAscension) ? move.CommonUpgrades : move.AscensionUpgrades);
		return list.Count;
	}

	/// <summary>
	/// Shows one more than the list count, so a move with 3 upgrades displays a maximum of 4.
	/// </summary>
	public int GetMaxLevelDisplay(MoveModel move, bool isAscension)
	{
		return GetMaxLevel(move, isAscension) + 1;
	}

	public void Teardown()
	{
		_profile = null;
	}

	/// <summary>
	/// Locked state depends only on the character's current rank as judged by the move itself.
	/// </summary>
	public bool IsMoveLocked(string characterProtoId, string moveId)
	{
		MoveModel moveModel = GetMoveModel(characterProtoId, moveId);
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoId);
		return moveModel.IsLockedByRank(characterInstance.Rank);
	}

	public bool IsMoveLocked(CharacterInstance character, string moveId)
	{
		// Finds the move through the profile's character with this ProtoID, not through the passed
		// instance's own move list.
		MoveModel moveModel = GetMoveModel(character.ProtoID, moveId);
		return moveModel.IsLockedByRank(character.Rank);
	}

	/// <summary>
	/// Builds the rank requirement text from the first RankRequirement that produces a non-empty
	/// string; other requirement types are skipped and an empty string comes back if none yield
	/// text.
	/// </summary>
	public string GetRankRequiredOnMove(LocalizationManager loc, string characterProtoId, string moveId)
	{
		MoveModel moveModel = GetMoveModel(characterProtoId, moveId);
		string result = string.Empty;
		for (int i = 0; i < moveModel.Requirements.Count; i++)
		{
			RankRequirement rankRequirement = moveModel.Requirements[i] as RankRequirement;
			if (rankRequirement == null)
			{
				continue;
			}
			switch (rankRequirement.ConditionalType)
			{
			case CombatAbility.ConditionalOperationType.Equal:
				result = loc.T("tf_skilltree_rankrequire_equal", "rank", rankRequirement.Rank.ToString());
				break;
			// Higher shows Rank + 1 under the same key that HigherOrEqual uses with Rank, so
			// higher than 3 and higher or equal to 4 both show 4.
			case CombatAbility.ConditionalOperationType.Higher:
				result = loc.T("tf_skilltree_rankrequire_higher", "rank", (rankRequirement.Rank + 1).ToString());
				break;
			case CombatAbility.ConditionalOperationType.Lower:
				result = loc.T("tf_skilltree_rankrequire_lower", "rank", rankRequirement.Rank.ToString());
				break;
			case CombatAbility.ConditionalOperationType.HigherOrEqual:
				result = loc.T("tf_skilltree_rankrequire_higher", "rank", rankRequirement.Rank.ToString());
				break;
			// LowerOrEqual shows Rank + 1 under the Lower key, so lower or equal to 3 and lower
			// than 4 both show 4.
			case CombatAbility.ConditionalOperationType.LowerOrEqual:
				result = loc.T("tf_skilltree_rankrequire_lower", "rank", (rankRequirement.Rank + 1).ToString());
				break;
			case CombatAbility.ConditionalOperationType.NotEqual:
				result = loc.T("tf_skilltree_rankrequire_notequal", "rank", rankRequirement.Rank.ToString());
				break;
			default:
				// An unhandled operation type asserts and leaves the result empty, so the loop
				// moves on to later requirements.
				DebugUtils.Assert(false, "GetRankRequiredOnMove: No conditional type supported");
				break;
			}
			if (!string.IsNullOrEmpty(result))
			{
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// The Icon section shows the move's base name; other sections pick the ascension track only
	/// for LegendaryButton and the common track otherwise.
	/// </summary>
	public string GetPanelTitle(LocalizationManager loc, string characterProtoID, string skillId, SkillTreeElementHub.SkillTreeElementSectionSelected section)
	{
		StringBuilder stringBuilder = new StringBuilder();
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoID);
		MoveModel moveModel = GetMoveModel(characterInstance, skillId);
		if (section == SkillTreeElementHub.SkillTreeElementSectionSelected.Icon)
		{
			stringBuilder.Append(loc.T(moveModel.Name));
		}
		else
		{
			int moveCurrentUpgradeLevel = GetMoveCurrentUpgradeLevel(characterProtoID, moveModel, section == SkillTreeElementHub.SkillTreeElementSectionSelected.LegendaryButton);
			// The current level is passed as a zero-based index, so level 2 reads the entry at
			// index 2, the upgrade bought next; at the cap no entry exists and the base name is
			// used.
			MoveUpgrade moveUpgrade = GetMoveUpgrade(moveModel, moveCurrentUpgradeLevel, section == SkillTreeElementHub.SkillTreeElementSectionSelected.LegendaryButton);
			if (moveUpgrade != null)
			{
				stringBuilder.Append(loc.T(moveUpgrade.MoveName));
			}
			else
			{
				stringBuilder.Append(loc.T(moveModel.Name));
			}
		}
		return stringBuilder.ToString();
	}

	public string GetPanelDescription(LocalizationManager loc, string characterProtoId, string skillId)
	{
		CharacterInstance characterInstance = GetCharacterInstance(characterProtoId);
		MoveModel moveModel = GetMoveModel(characterInstance, skillId);
		// Subtracting 1 turns a level into the index of the last applied upgrade; level 0 becomes
		// -1, which makes GetDescription fall back to the base description.
		int moveCurrentUpgradeLevel = GetMoveCurrentUpgradeLevel(characterProtoId, moveModel, false);
		moveCurrentUpgradeLevel--;
		int ascensionUpgradeLevel = GetMoveCurrentUpgradeLevel(characterProtoId, moveModel, true);
		ascensionUpgradeLevel--;
		return GetDescription(loc, moveCurrentUpgradeLevel, ascensionUpgradeLevel, moveModel);
	}

	/// <summary>
	/// Same level-to-index conversion, reading upgrade levels from a combatant instead of a
	/// looked-up character.
	/// </summary>
	public string GetPanelDescription(LocalizationManager loc, CombatantInstance combatant, MoveModel skill)
	{
		int moveCurrentUpgradeLevel = GetMoveCurrentUpgradeLevel(combatant, skill, false);
		moveCurrentUpgradeLevel--;
		int ascensionUpgradeLevel = GetMoveCurrentUpgradeLevel(combatant, skill, true);
		ascensionUpgradeLevel--;
		return GetDescription(loc, moveCurrentUpgradeLevel, ascensionUpgradeLevel, skill);
	}

	/// <summary>
	/// Without a MoveUpgrades entry both indexes stay -1, giving the base description with no
	/// ascension text.
	/// </summary>
	public string GetSkillDescription(LocalizationManager loc, CharacterInstance character, MoveModel skill)
	{
		CharacterInstance.MoveUpgradeInfo moveUpgradeInfo = character.MoveUpgrades.Find((CharacterInstance.MoveUpgradeInfo upgrade) => upgrade.MoveId == skill.Id);
		int level = -1;
		int ascensionLevel = -1;
		if (moveUpgradeInfo != null)
		{
			level = moveUpgradeInfo.CommonLevel - 1;
			ascensionLevel = moveUpgradeInfo.AscensionLevel - 1;
		}
		return GetDescription(loc, level, ascensionLevel, skill);
	}

	/// <summary>
	/// Builds the text in order: an optional leader or passive prefix, the common text, then any
	/// ascension text after a localized period and a space.
	/// </summary>
	private string GetDescription(LocalizationManager loc, int levelIndex, int ascensionLevelIndex, MoveModel skill)
	{
		StringBuilder stringBuilder = new StringBuilder();
		if (skill.IsPassive())
		{
			if (skill.IsLeaderMove())
			{
				stringBuilder.Append(loc.T("tf_talent_leader_ability") + ": ");
			}
			else
			{
				stringBuilder.Append(loc.T("tf_talent_passive_ability") + ": ");
			}
		}
		// An index outside the common list, including -1, uses the move's base description
		// instead.
		if (levelIndex >= 0 && levelIndex < skill.CommonUpgrades.Count)
		{
			MoveUpgrade moveUpgrade = skill.CommonUpgrades[levelIndex];
			stringBuilder.Append(loc.T(moveUpgrade.MoveDescription));
		}
		else
		{
			stringBuilder.Append(loc.T(skill.Description));
		}
		// Ascension text is only appended when the index lies inside the ascension list, so an
		// unascended move adds nothing.
		if (ascensionLevelIndex >= 0 && ascensionLevelIndex < skill.AscensionUpgrades.Count)
		{
			MoveUpgrade ascensionUpgrade = skill.AscensionUpgrades[ascensionLevelIndex];
			stringBuilder.Append(loc.T("tf_period") + " ");
			stringBuilder.Append(loc.T(ascensionUpgrade.MoveDescription));
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Uses level directly as a zero-based index into both lists and returns the entry from the
	/// track chosen by isAscension, or null when that list is too short.
	/// </summary>
	public MoveUpgrade GetMoveUpgrade(MoveModel skill, int level, bool isAscension)
	{
		MoveUpgrade commonUpgrade = null;
		if (skill.CommonUpgrades.Count > level)
		{
			commonUpgrade = skill.CommonUpgrades[level];
		}
		MoveUpgrade ascensionUpgrade = null;
		if (skill.AscensionUpgrades.Count > level)
		{
			ascensionUpgrade = skill.AscensionUpgrades[level];
		}
		return (!isAscension) ? commonUpgrade : ascensionUpgrade;
	}
}
