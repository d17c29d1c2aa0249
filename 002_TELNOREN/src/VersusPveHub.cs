/*
 * Fills the PvE side of the versus screen for one scripted battle. Setup blanks every label and
 * requests a battle preview. When the preview arrives, SetupBosses draws the last wave boss, one
 * icon for each distinct other enemy up to the slot count, the recommended power and
 * per-damage-type enemy counts. For battles without special conditions it also shows the map
 * node's name and description. UpdateConditions is called separately with the current superteam;
 * it renders requirement, restriction and attacker-effect rows and enables the fight button only
 * when every requirement and restriction passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VersusPveHub : MonoBehaviour
{
	[SerializeField] private UILabel AffinityRed;

	[SerializeField] private UILabel AffinityBlue;

	[SerializeField] private UILabel AffinityGreen;

	[SerializeField] private UIWidget MiniBossPosition;

	[SerializeField] private UILabel MiniBossName;

	[SerializeField] private UILabel SubTitle;

	[SerializeField] private UILabel NodeDescription;

	[SerializeField] private UILabel EnemyTeamPower;

	[SerializeField] private UIWidget[] EnemyPositions;

	[SerializeField] private UIWidget RequirementsContainer;

	[SerializeField] private UISprite[] Requirements;

	[SerializeField] private CurrencyButton fightCostButton;

	private RalveRen _app;

	private LocalizationManager _loc;

	private VersusUIController _controller;

	/// <summary>
	/// Receives the recommended power score once the preview arrives; it may be null.
	/// </summary>
	private Action<int> _setRecommendedScore;

	public void OnInformationClicked()
	{
		AffinityWheelPopup.Show();
	}

	public void Setup(RalveRen app, VersusUIHub.VersusScreenParams param, Action<int> setRecommendedScore)
	{
		_app = app;
		_loc = _app.GetLocalizationManager();
		_controller = _app.GetVersusUIController();
		_setRecommendedScore = setRecommendedScore;
		AffinityRed.text = string.Empty;
		AffinityBlue.text = string.Empty;
		AffinityGreen.text = string.Empty;
		MiniBossName.text = string.Empty;
		NodeDescription.text = string.Empty;
		SubTitle.text = string.Empty;
		EnemyTeamPower.text = string.Empty;
		RequirementsContainer.gameObject.SetActive(false);
		// The labels stay empty until the preview callback fills them, and the requirements
		// container stays hidden so stale rows do not show while waiting.
		_app.GetProfile().BattlePreviewManager.FetchPvEBattlePreview(param.scriptedBattleID, OnPreviewBattleSuccess, false);
	}

	public void Teardown()
	{
	}

	private void OnPreviewBattleSuccess(BattlePreviewInstance preview)
	{
		// The preview callback can arrive after this hub has been destroyed; Unity's overloaded ==
		// reports a destroyed object as null, so nothing is touched in that case.
		if (!(this == null))
		{
			SetupBosses(preview);
		}
	}

	private void SetupBosses(BattlePreviewInstance preview)
	{
		ProtoDBManager protoDB = _app.GetProtoDB();
		string bossProtoId = string.Empty;
		if (preview.WaveBosses.Count <= 0)
		{
			LoggingManager.LogWarning("VersusPveHub: No boss in the WaveBosses.");
		}
		else
		{
			// Only the last entry of WaveBosses is shown as the mini boss; its ProtoID is kept so
			// that enemies of the same kind are left out of the regular enemy row.
			CharacterInstance enemyById = preview.GetEnemyById(preview.WaveBosses[preview.WaveBosses.Count - 1]);
			MiniBossName.text = _loc.T(enemyById.GetName());
			GameObject bossObject = Helpers.AddCharacterUItoComponent(null, protoDB, MiniBossPosition, enemyById.ProtoID, enemyById.Rank, false, false, Helpers.ElementFragmentSize._95, false);
			HeroPickerItemController component = bossObject.GetComponent<HeroPickerItemController>();
			if (component != null)
			{
				// The boss portrait hides its power label.
				component.pwrLabel.gameObject.SetActive(false);
			}
			bossProtoId = enemyById.ProtoID;
		}
		List<string> differentNonBossEnemiesList = _controller.GetDifferentNonBossEnemiesList(preview.Enemies, bossProtoId);
		// Distinct non-boss proto IDs beyond the number of EnemyPositions slots are dropped; for
		// example, 5 kinds and 4 slots show the first 4 in list order.
		int shownCount = Mathf.Min(differentNonBossEnemiesList.Count, EnemyPositions.Length);
		for (int i = 0; i < shownCount; i++)
		{
			string protoID = differentNonBossEnemiesList[i];
			Helpers.AddCharacterUItoComponent(preview.Enemies, protoDB, EnemyPositions[i], protoID, 0, false, false, Helpers.ElementFragmentSize._70);
		}
		int recommendedPowerScore = preview.GetRecommendedPowerScore();
		EnemyTeamPower.text = _app.GetLocalizationManager().T("tf_versus_pve_exp", "1", name, "2", recommendedPowerScore.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
		if (_setRecommendedScore != null)
		{
			_setRecommendedScore(recommendedPowerScore);
		}
		// Each label gets the number of enemies with that damage type; unlike the distinct list
		// above, duplicates are counted.
		AffinityRed.text = _controller.GetAffinityCount(preview.Enemies, BattleManager.DamageType.DamageTypeB).ToString();
		AffinityBlue.text = _controller.GetAffinityCount(preview.Enemies, BattleManager.DamageType.DamageTypeA).ToString();
		AffinityGreen.text = _controller.GetAffinityCount(preview.Enemies, BattleManager.DamageType.DamageTypeC).ToString();
		// When the battle has conditions, the subtitle and rows belong to UpdateConditions, so
		// node text is only set for battles without conditions.
		if (!hasConditions(preview.ScriptedBattle))
		{
			NodeDescription.gameObject.SetActive(true);
			RequirementsContainer.gameObject.SetActive(false);
			if (Helpers.GetCampaignForScriptedBattle(_app.GetProtoDB(), _app.GetCampaignManager(), preview.ScriptedBattle, out CampaignPrototype _, out int _, out string mapID))
			{
				MapPrototype prototype = _app.GetProtoDB().GetPrototype<MapPrototype>(mapID);
				Helpers.GetNodeAndBattleIdsFromScriptedBattle(prototype, preview.ScriptedBattle, out string nodeID, out MapPanelPvEUIController.DifficultyLevel _);
				// A node ID not found in the map leaves the subtitle and description empty, as
				// Setup left them.
				if (prototype.Nodes.ContainsKey(nodeID))
				{
					MapNode mapNode = prototype.Nodes[nodeID];
					SubTitle.text = _loc.T(mapNode.Name);
					NodeDescription.text = _loc.T(mapNode.Description);
				}
			}
			else
			{
				LoggingManager.LogWarning("VersusPveHub: Couldn't find the Campaign for the scriptedBattle: " + preview.ScriptedBattle);
				SubTitle.text = string.Empty;
				NodeDescription.text = string.Empty;
			}
		}
	}

	public void UpdateConditions(CharacterInstance[] superteam, string scriptedBattleId)
	{
		bool conditionsMet = true;
		if (hasConditions(scriptedBattleId))
		{
			List<GameCondition> battleRequirements = _controller.GetBattleRequirements(scriptedBattleId);
			List<GameCondition> battleRestrictions = _controller.GetBattleRestrictions(scriptedBattleId);
			List<IStatusEffect> attackerEffects = _controller.GetAttackerEffects(scriptedBattleId);
			SubTitle.gameObject.SetActive(true);
			SubTitle.text = _loc.T("tf_versus_requirements");
			NodeDescription.gameObject.SetActive(false);
			RequirementsContainer.gameObject.SetActive(true);
			List<CharacterInstance> placedHeroes = new List<CharacterInstance>();
			for (int i = 0; i < superteam.Length; i++)
			{
				if (superteam[i] != null)
				{
					placedHeroes.Add(superteam[i]);
				}
			}
			// Slots are filled in a fixed order: requirements, then restrictions, then attacker
			// effects. With 2 requirements, 1 restriction, 1 effect and 5 slots, j=0..1 show
			// requirements, j=2 shows restriction 0, j=3 shows effect 0 and j=4 is hidden.
			// Conditions past the last slot are not shown.
			for (int j = 0; j < Requirements.Length; j++)
			{
				if (battleRequirements.Count + battleRestrictions.Count + attackerEffects.Count <= j)
				{
					Requirements[j].gameObject.SetActive(false);
				}
				else if (j < battleRequirements.Count)
				{
					Requirements[j].gameObject.SetActive(true);
					GameCondition requirement = battleRequirements[j];
					// A requirement fails when its evaluation is false; with no heroes placed,
					// every requirement is shown as failing.
					if (placedHeroes.Count == 0 || !requirement.Evaluate(_app.GetProfile(), placedHeroes, GameCondition.EvaluationSemanticType.Requirement))
					{
						Requirements[j].spriteName = "icon_stop_versus";
						Requirements[j].GetComponentInChildren<UILabel>().text = "[FF0000]" + _loc.T(requirement.Description);
						conditionsMet = false;
					}
					else
					{
						Requirements[j].spriteName = "icon_req_versus";
						Requirements[j].GetComponentInChildren<UILabel>().text = "[00FF00]" + _loc.T(requirement.Description);
					}
				}
				else if (j - battleRequirements.Count < battleRestrictions.Count)
				{
					Requirements[j].gameObject.SetActive(true);
					GameCondition restriction = battleRestrictions[j - battleRequirements.Count];
					// Restrictions use inverted logic: an evaluation of true means the team breaks
					// the restriction. An empty team also counts as failing here.
					if (placedHeroes.Count == 0 || restriction.Evaluate(_app.GetProfile(), placedHeroes, GameCondition.EvaluationSemanticType.Restriction))
					{
						Requirements[j].spriteName = "icon_stop_versus";
						Requirements[j].GetComponentInChildren<UILabel>().text = "[FF0000]" + _loc.T(restriction.Description);
						conditionsMet = false;
					}
					else
					{
						Requirements[j].spriteName = "icon_req_versus";
						Requirements[j].GetComponentInChildren<UILabel>().text = "[00FF00]" + _loc.T(restriction.Description);
					}
				}
				else
				{
					// Attacker effects show only their own icon and name and never change
					// conditionsMet.
					Requirements[j].gameObject.SetActive(true);
					IStatusEffect statusEffect = attackerEffects[j - battleRequirements.Count - battleRestrictions.Count];
					Requirements[j].spriteName = statusEffect.GetIcon();
					Requirements[j].GetComponentInChildren<UILabel>().text = _app.GetLocalizationManager().T(statusEffect.GetName());
				}
			}
		}
		// The button is enabled when the battle has no conditions at all, or when every
		// requirement and restriction passes.
		fightCostButton.SetEnableState(conditionsMet, false);
	}

	/// <summary>
	/// Unlike VersusUIController.hasConditions, this also counts attacker effects, so a battle with
	/// only effects still uses the requirements layout. Null lists count as empty.
	/// </summary>
	public bool hasConditions(string scriptedBattleId)
	{
		List<GameCondition> battleRequirements = _controller.GetBattleRequirements(scriptedBattleId);
		List<GameCondition> battleRestrictions = _controller.GetBattleRestrictions(scriptedBattleId);
		List<IStatusEffect> attackerEffects = _controller.GetAttackerEffects(scriptedBattleId);
		bool result;
		if ((battleRequirements == null || battleRequirements.Count <= 0) && (battleRestrictions == null || battleRestrictions.Count <= 0))
		{
			result = (attackerEffects != null && attackerEffects.Count > 0);
		}
		else
		{
			result = true;
		}
		return result;
	}
}
