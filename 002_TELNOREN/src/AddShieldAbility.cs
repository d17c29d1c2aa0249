/*
 * Grants shields to each living affected target. The amount starts from StatValue and adds bonuses
 * from matching stat modifiers on the move and on the ability. It is then scored against each
 * target's configured stat and rounded. Every processed target gets a hit or miss record, and hit
 * targets are pushed to execInfo's hit list for this execution.
 */
using System.Collections.Generic;
using System.Text;
using static CombatAbility;
using Json;


[CombatAbilityToolFriendlyName("Add Shield Ability")]
public class AddShieldAbility : CombatAbility
{
	public const string TypeID = "AddShieldAbility";

	[CombatAbilityToolEditableField("Stat Value", "")]
	[Parsable("StatValue")]
	private float _statValue;

	[CombatAbilityToolEditableField("Scoring Type", "")]
	[Parsable("ScoringType")]
	private StatScoringType _scoringType;

	[CombatAbilityToolEditableField("Stat Modifier", "")]
	[Parsable("StatModifier")]
	private HeroStat _statModifier;

	public float StatValue { get { return _statValue; } set { _statValue = value; } }

	public StatScoringType ScoringType { get { return _scoringType; } set { _scoringType = value; } }

	public HeroStat StatModifier
	{
		get { return _statModifier; }
		set { _statModifier = value; }
	}

	protected override void OnLoad(Value json, StatusEffectDetailsData statusEffectsDetails)
	{
		_statValue = json["StatValue"].AsFloat;
		_scoringType = Json.Converter.AsEnum<StatScoringType>(json["ScoringType"]);

		_statModifier = Json.Converter.AsEnum<HeroStat>(json["StatModifier"]);
	}

	/// <summary>
	/// No checks are made, so the empty string reports no validation errors.
	/// </summary>
	protected override string OnValidate()
	{
		StringBuilder sb = new StringBuilder();

		return sb.ToString();
	}

	protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
	{
		float shieldValue = StatValue;

		// Only modifiers whose exact runtime type is StatModifier count, because subclasses fail
		// the GetType comparison. Inside the condition, StatModifier means this ability's HeroStat
		// property, not the type, so only bonuses for the configured stat are added. For example,
		// StatValue 10 and one matching modifier whose score adds 5 give a shieldValue of 15.
		for (int i = 0; i < moveMods.Count; i++)
		{
			Modifier modifier = moveMods[i];
			System.Type type = modifier.GetType();
			if (type == typeof(StatModifier))
			{
				StatModifier statModifier = (modifier as StatModifier);
				if ((statModifier.GetStat() == StatModifier) && statModifier.CanApply(execInfo))
				{
					float val = statModifier.GetValue(execInfo);
					shieldValue += CombatUtils.GetCalculatedScore(statModifier.ScoringType, val, StatValue);
				}
			}
		}

		// Same bonus pass over the ability's own Modifiers, added to the same total after the
		// move's modifiers.
		for (int i = 0; i < Modifiers.Count; i++)
		{
			Modifier modifier = Modifiers[i];
			System.Type type = modifier.GetType();
			if (type == typeof(StatModifier))
			{
				StatModifier statModifier = (modifier as StatModifier);

				if ((statModifier.GetStat() == StatModifier) && statModifier.CanApply(execInfo))
				{
					float val = statModifier.GetValue(execInfo);
					shieldValue += CombatUtils.GetCalculatedScore(statModifier.ScoringType, val, StatValue);
				}
			}
		}

		var affectedTargets = CombatUtils.GetCombatantList();
		GetAffectedTargets(execInfo, affectedTargets);

		List<AbilityHistory> histories = new List<AbilityHistory>();
		AbilityHistory abilityHistory = new AbilityHistory();

		abilityHistory.choreographyId = ChoreographyId;
		abilityHistory.abilityType = GetType().ToString();
		abilityHistory.ability = this;

		var targetHitInfos = new List<TargetHitInfo>();
		
		for (int i = 0, iMax = affectedTargets.Count; i < iMax; i++)
		{
			CombatantInstance target = affectedTargets[i];

			// Dead targets are skipped entirely and get no execution record.
			if (target.IsDead) continue;

			ExecutionHistory executionHistory = new ExecutionHistory();

			executionHistory.targetId = target.Id;

			bool abilityHit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

			if (abilityHit)
			{
				executionHistory.executionResult = AbilityExecutionResultType.Hit;

				targetHitInfos.Add(new TargetHitInfo(target, executionHistory.executionResult));

				float stat = target.GetStat(StatModifier);

				// The per-target amount is shieldValue scored against the target's own value of
				// the configured stat, then rounded to an int before AddShields.
				int iShieldValue = Helpers.RoundToInt(CombatUtils.GetCalculatedScore(this.ScoringType, shieldValue, stat));

				int shields = target.AddShields(iShieldValue); // shields remaining

				executionHistory.value = shields;
			}
			else
			{
				executionHistory.executionResult = AbilityExecutionResultType.Miss;
			}

			abilityHistory.executionList.Add(executionHistory);
		}
	
		CombatUtils.PutCombatantList(affectedTargets);

		// Pushed even when empty, so each execution adds exactly one entry to the hit list.
		execInfo.targetHitList.Push(targetHitInfos);

		if (abilityHistory.executionList.Count > 0)
		{
			histories.Add(abilityHistory);
		}

		return histories;
	}
}
