/*
 * Narrows a list of candidate targets to the combatants that an earlier ability of a configured
 * type reached with a configured result. FilterTargets walks the move history in the execution
 * info through three overloads of WasAffectedByAbility. The first filters moves by execution phase
 * and, optionally, by the move's own execution type. The second matches abilities by type string,
 * and the third matches single executions by result and target id. OnLoad fills the settings from
 * JSON, and OnValidate only requires the ability type to be set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Json;

/// <summary>
/// Filters target related to moves that match a given AbilityType.
/// (e.g. which moves can this combatant retarget with)
/// </summary>
public class AffectedByAbilityTargetModifier : Modifier, ITargetModifier
{
	public const string TypeID = "AffectedByAbilityTargetModifier";

	[CombatAbilityToolTypeField(typeof(CombatAbility), true, false), 
	CombatAbilityToolEditableField("Affected By Ability Type","")]
	[Parsable("AbilityType")]
	private string _abilityType;

	[Parsable("AbilityResult"),
	CombatAbilityToolEditableField("Ability Result Type","")]
	private AbilityExecutionResultType _abilityResult;

	[Parsable("ExecutionType"),
	CombatAbilityToolEditableField("Affected During","")]
	private MoveExecutionType _executionType;

	[CombatAbilityToolEditableField("Check Move Execution Type",""),]
	[Parsable("CheckMoveExecType")]
	private bool _checkMoveExecType;

	[Parsable("MoveExecutionType"),
	CombatAbilityToolEditableField("Move Execution Type","")]
	private MoveExecutionType _moveExecutionType;

	public string AbilityType { get { return _abilityType; } set { _abilityType = value; } }
	public AbilityExecutionResultType AbilityResult { get { return _abilityResult; } set { _abilityResult = value; } }
	public MoveExecutionType ExecutionType { get { return _executionType; } set { _executionType = value; } }
	public bool CheckMoveExecType { get { return _checkMoveExecType; } set { _checkMoveExecType = value; } }
	public MoveExecutionType MoveExecutionType { get { return _moveExecutionType; } set { _moveExecutionType = value; } }

	protected override void OnLoad(Json.Value json)
	{
		_abilityType = json["AbilityType"].AsString;
		_abilityResult = Json.Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
		_executionType = Json.Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
		_checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
		_moveExecutionType = Json.Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
	}

	/// <summary>
	/// Validate this instance.
	/// </summary>
	protected override string OnValidate()
	{
		StringBuilder sb = new StringBuilder();
		if (string.IsNullOrEmpty(_abilityType))
		{
			sb.AppendLine("• Affected By Ability Type field cannot be empty.");
		}
		return sb.ToString();
	}

	/// <summary>
	/// Removes targets that are not affected by ability of the correct type.
	/// </summary>
	public void FilterTargets(List<CombatantInstance> availableTargets, MoveExecutionInfo execInfo)
	{
		// Matching targets are gathered in a pooled set, so a combatant listed twice in
		// availableTargets is kept once, and the output order follows the set's enumeration rather
		// than the input order.
		HashSet<CombatantInstance> result = CombatUtils.GetCombatantSet();
		for (int i = 0; i < availableTargets.Count; ++i)
		{
			CombatantInstance target = availableTargets[i];
			if (WasAffectedByAbility(target, execInfo.history))
			{
				result.Add(target);
			}
		}

		// The caller's list is overwritten in place with the result, and the pooled set is
		// returned only after its contents have been copied back.
		availableTargets.Clear();
		availableTargets.AddRange(result);
		CombatUtils.PutCombatantSet(result);
	}

	private bool WasAffectedByAbility(CombatantInstance combatant, List<MoveHistory> history)
	{
		// A null history counts as "not affected", so with no history every target is removed.
		if (history != null)
		{
			for (int i = 0, imax = history.Count; i < imax; ++i)
			{
				MoveHistory moveHistory = history[i];
				if (moveHistory.executionType == _executionType)
				{
					MoveModel move = moveHistory.move;
					// With CheckMoveExecType false this passes for every move. With it true, the
					// move's own ExecutionType must equal MoveExecutionType, on top of the entry's
					// phase matching ExecutionType.
					bool checkMoveExecType = _checkMoveExecType ? _moveExecutionType == move.ExecutionType : true;
					if (checkMoveExecType && WasAffectedByAbility(combatant, moveHistory.abilityHistoryList))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	private bool WasAffectedByAbility(CombatantInstance combatant, List<AbilityHistory> history)
	{
		for (int i = 0, imax = history.Count; i < imax; ++i)
		{
			AbilityHistory abilityHistory = history[i];
			// The ability type comparison is an exact, case-sensitive string Equals against the
			// configured AbilityType.
			if (abilityHistory.abilityType.Equals(_abilityType) && WasAffectedByAbility(combatant, abilityHistory.executionList))
			{
				return true;
			}
		}
		return false;
	}

	private bool WasAffectedByAbility(CombatantInstance combatant, List<ExecutionHistory> history)
	{
		for (int i = 0, imax = history.Count; i < imax; ++i)
		{
			ExecutionHistory execution = history[i];
			var executionResult = execution.executionResult;
			// A required result of Hit also accepts CriticalHit. With _abilityResult = Hit,
			// executions recorded as Hit or CriticalHit both match. With _abilityResult =
			// CriticalHit, a plain Hit does not match.
			var criticalHit = executionResult == AbilityExecutionResultType.CriticalHit;
			var resultMatch = (executionResult == _abilityResult 
				|| (_abilityResult == AbilityExecutionResultType.Hit && criticalHit));
			if (resultMatch && execution.targetId.Equals(combatant.Id))
			{
				return true;
			}
		}
		return false;
	}
}
