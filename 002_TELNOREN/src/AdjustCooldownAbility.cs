/*
 * Changes the cooldowns of moves on each living affected target by an amount built from the
 * configured action and value. Targets are gathered into a pooled list, and each one rolls for a
 * hit unless the ability always hits. A hit adjusts every matching move in the target's MoveList.
 * Each processed target gets a hit or miss record, and hit targets go into the list pushed onto
 * execInfo's hit list.
 */
using System.Collections.Generic;
using System.Text;
using static CombatAbility;
using Json;


[CombatAbilityToolFriendlyName("Adjust Cooldown Ability")]
public class AdjustCooldownAbility : CombatAbility
{
	public const string TypeID = "AdjustCooldownAbility";

	[CombatAbilityToolEditableField("Adjustment Value", "")]
	[Parsable("AdjustmentValue")]
	private int _adjustmentValue;

    [CombatAbilityToolEditableField("Ability Type", "")]
	[Parsable("AbilityType")]
	private AbilityMoveType _abilityType;

	[CombatAbilityToolEditableField("Adjustment Action", "")]
	[Parsable("AdjustmentAction")]
	private AdjustmentActionType _adjustmentAction;

	public int AdjustmentValue { get { return _adjustmentValue; } set { _adjustmentValue = value; } }
	public AbilityMoveType AbilityType { get { return _abilityType; } set { _abilityType = value; } }
    public AdjustmentActionType AdjustmentAction { get { return _adjustmentAction; } set { _adjustmentAction = value; } }

	protected override void OnLoad(Value json, StatusEffectDetailsData statusEffectsDetails)
	{
		_adjustmentValue = json["AdjustmentValue"].AsInt;

		_abilityType = Json.Converter.AsEnum<AbilityMoveType>(json["AbilityType"]);

		_adjustmentAction = Json.Converter.AsEnum<AdjustmentActionType>(json["AdjustmentAction"]);
	}

	/// <summary>
	/// An empty result means the data passed; each failure appends its own bulleted line, so
	/// several problems are reported together.
	/// </summary>
	protected override string OnValidate()
	{
		StringBuilder sb = new StringBuilder();

		if (AdjustmentValue <= 0)
		{
			sb.AppendLine("• Adjustment Value needs to be non-negative.");
		}
		
		if (_adjustmentAction == AdjustmentActionType.None)
		{
			sb.AppendLine("• Adjustment Action needs to be defined.");
		}

		return sb.ToString();
	}


	protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
	{
		List<AbilityHistory> histories = new List<AbilityHistory>();

		var affectedTargets = CombatUtils.GetCombatantList();
		GetAffectedTargets(execInfo, affectedTargets);
		AbilityHistory abilityHistory = new AbilityHistory();
		abilityHistory.choreographyId = ChoreographyId;
		abilityHistory.abilityType = GetType().ToString();
		abilityHistory.ability = this;
		var targetHitInfos = new List<TargetHitInfo>();

		for (int i = 0, iMax = affectedTargets.Count; i < iMax; i++)
		{
			CombatantInstance target = affectedTargets[i];

		    if (target.IsDead) continue;
		    
		    bool abilityHit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

		    ExecutionHistory executionHistory = null;
		    
		    if (abilityHit)
		    {
		        // The action's underlying enum value multiplies AdjustmentValue. For example, a
		        // member with value 2 and an AdjustmentValue of 3 give 6, which is applied to the
		        // cooldowns and also stored in the history.
		        int adjustmentValue = (int)_adjustmentAction * _adjustmentValue; 
		        
		        for (int j = 0; j < target.MoveList.Count; j++)
		        {
		            // AbilityMoveType.All matches every move of the target, and any other type
		            // matches only moves of exactly that type; if nothing matches, the hit is
		            // still recorded.
		            if (_abilityType == AbilityMoveType.All || target.MoveList[j].Type == _abilityType)
		            {
		                target.MoveList[j].AdjustCooldown(adjustmentValue);
		            }    
		        }
		        
		        executionHistory = new ExecutionHistory();
		        executionHistory.executionResult = AbilityExecutionResultType.Hit;
		        executionHistory.value = adjustmentValue;
                executionHistory.targetId = target.Id;
                targetHitInfos.Add(new TargetHitInfo(target, executionHistory.executionResult));
             }
            else
            {
                executionHistory = new ExecutionHistory();
                executionHistory.executionResult = AbilityExecutionResultType.Miss;
                executionHistory.targetId = target.Id;
            }
              
        abilityHistory.executionList.Add(executionHistory);
		}

        // The pooled target list is returned only after the loop, since the loop reads it by
        // index.
        CombatUtils.PutCombatantList(affectedTargets);

        execInfo.targetHitList.Push(targetHitInfos);

        // A history is added only when some target produced a record; when every target is dead or
        // none is affected, the returned list is empty.
        if (abilityHistory.executionList.Count > 0)
		{
			histories.Add(abilityHistory);
		}

		return histories;
	}

}
