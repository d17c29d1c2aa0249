using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The row of a hero's abilities on the hero profile and find screens: one icon per move the
/// hero's rank unlocks, and the legendary background once the hero is a legend.
/// </summary>
public class HeroAbilitiesHub : MonoBehaviour
{
	#region Fields

	public UIGrid abilityGrid;
	public CombatAbilityUIElement abilityFramePrefab;
	public GameObject legendaryBackground;

	private CharacterInstance _character;
	private readonly List<CombatAbilityUIElement> _abilities = new List<CombatAbilityUIElement>();

	#endregion

	public void Setup(RalveRen app, CharacterInstance character)
	{
		Teardown();
		_character = character;
		if (character == null || abilityFramePrefab == null)
		{
			return;
		}

		List<MoveModel> moves = character.moveList;
		for (int i = 0; moves != null && i < moves.Count; i++)
		{
			MoveModel move = moves[i];
			CombatAbilityUIElement element = FrameworkUIHelpers.InstantiateUIPrefab<CombatAbilityUIElement>(abilityFramePrefab.gameObject, abilityGrid != null ? abilityGrid.transform : transform, false);
			bool unlocked = !move.IsLockedByRank(character.Rank);
			element.Setup(move.Icon, 0, move.Cooldown, i, unlocked);
			_abilities.Add(element);
		}
		if (abilityGrid != null)
		{
			abilityGrid.Reposition();
		}
		UpdateLegendaryBackGround();
	}

	/// <summary>A tap on the row opens the skill tree of the hero shown (the player's own heroes only).</summary>
	public void OnClick()
	{
		if (_character != null && RalveRen.Instance.GetHeroLibraryUIController().IsMyProfileInspecting())
		{
			SkillTreeHub.Show(_character.ID);
		}
	}

	/// <summary>Shows the legendary background when the hero shown is a legend.</summary>
	public void UpdateLegendaryBackGround()
	{
		if (legendaryBackground == null)
		{
			return;
		}
		bool legend = _character != null && RalveRen.Instance != null && RalveRen.Instance.GetHeroRankUpController() != null
			&& RalveRen.Instance.GetHeroRankUpController().IsALegend(_character);
		legendaryBackground.SetActive(legend);
	}

	public void Teardown()
	{
		for (int i = 0; i < _abilities.Count; i++)
		{
			if (_abilities[i] != null)
			{
				Destroy(_abilities[i].gameObject);
			}
		}
		_abilities.Clear();
		_character = null;
	}
}
