/*
 * Applies a move, found by ID in the actor's move cache, to each living affected target that is
 * hit and not immune. The move's status-effect tag decides which immunity can block it. On
 * success, the move's lifecycle gets an owner and, for self-casts, possibly an extra tick, and the
 * move is then added to the target. Choreography text and color come from the move's model in
 * progression data, looked up by the same ID.
 */
using System.Text;
using System.Collections.Generic;
using Json;
using static CombatAbility;
using static BattleManager;


[CombatAbilityToolFriendlyName("Apply Move Ability")]
public class ApplyMoveCombatAbility : CombatAbility
{
    public const string TypeID = "ApplyMoveCombatAbility";

    [CombatAbilityToolEditableField("Move ID", "")]
    [CombatAbilityToolComponentField(false)]
	[Parsable("MoveId")]
    private string _moveId;

    public string MoveId
    {
        get { return _moveId; }
    }

	protected override void OnLoad(Value json, StatusEffectDetailsData statusEffectsDetails)
	{
		_moveId = json["MoveId"].AsString;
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

		for (int i = 0, imax = affectedTargets.Count; i < imax; i++)
		{
			CombatantInstance target = affectedTargets[i];

			if (target.IsDead) continue;

			bool abilityHit = alwaysHit || CombatUtils.RollAbilityHitChance(execInfo.actor, this, target);

			ExecutionHistory executionHistory = null;
			if (abilityHit)
			{
	            // The move is loaded once per hit target after the hit roll, so a miss never loads
	            // it.
	            MoveInstance moveInstance = execInfo.actor.LoadMoveFromCache(_moveId);

                AbilityExecutionResultType result = AbilityExecutionResultType.Hit;

                // A buff-tagged move blocked by buff immunity records NegativeImmune, and a
                // debuff-tagged move blocked by debuff immunity records PositiveImmune; moves with
                // other tags are not blocked here.
                if (moveInstance.StatusEffectTag == StatusEffectTagType.Buff)
                {
                    if (target.IsImmuneToEffect(ImmunityType.Buff))
                    {
                        result = AbilityExecutionResultType.NegativeImmune;
                    }
                }
                else if (moveInstance.StatusEffectTag == StatusEffectTagType.Debuff)
                {
                    if (target.IsImmuneToEffect(ImmunityType.Debuff))
                    {
                        result = AbilityExecutionResultType.PositiveImmune;
                    }
                }

                if (result == AbilityExecutionResultType.Hit)
                {
    	            // The owner is set on the lifecycle instance that the loaded move carries,
    	            // before the tick bump and before the move is added to the target.
    	            moveInstance.LifecycleInstance.owner = CombatSimHelpers.GetLifecycleOwner(moveInstance.Lifecycle, execInfo.actor, target);

    	            TickLifecycle tickLifecycle = moveInstance.Lifecycle as TickLifecycle;
    	            // Same self-cast rule as the modifier ability: when the actor is the target
    	            // and the TickLifecycle's ExecutionType is not earlier than the current one,
    	            // the move gets one extra tick.
    	            if (execInfo.actor.Id == target.Id
    	                && tickLifecycle != null
    	                && tickLifecycle.ExecutionType >= execInfo.executionType)
    	            {
    	                moveInstance.LifecycleInstance.currentTicks++;
    	            }

    	            target.AddAppliedMove(moveInstance);
                }

                executionHistory = new ExecutionHistory();
                executionHistory.executionResult = result;
                executionHistory.targetId = target.Id;

	            targetHitInfos.Add(new TargetHitInfo(target, result));
			}
			else
			{
				executionHistory = new ExecutionHistory();
				executionHistory.executionResult = AbilityExecutionResultType.Miss;
				executionHistory.targetId = target.Id;
			}

			abilityHistory.executionList.Add(executionHistory);
		}

		CombatUtils.PutCombatantList(affectedTargets);

		execInfo.targetHitList.Push(targetHitInfos);

		if (abilityHistory.executionList.Count > 0)
		{
			histories.Add(abilityHistory);
		}

		return histories;
	}

	protected override string OnValidate()
	{
		StringBuilder sb = new StringBuilder();
        // Only the presence of a move ID is checked, and an empty result means valid.
        if (string.IsNullOrEmpty(_moveId))
        {
            sb.AppendLine("• Move ID field is not defined.");
        }
		return sb.ToString();
	}

	public override string GetChoreographyText()
	{
		string text = string.Empty;

		// Looked up by ID in progression data, so the text depends only on the configured move and
		// not on the actor; buff maps to one key, debuff to another, and other tags to an empty
		// string.
		MoveData moveData = RalveRen.Instance.GetProgressionDataManager().MoveData;
		MoveModel moveModel = moveData.GetMoveById(_moveId);

		StatusEffectTagType effect = moveModel.StatusEffectTag;
		if (effect == StatusEffectTagType.Buff)
		{
			text = "tf_mend_choreography_text";
		}
		else if (effect == StatusEffectTagType.Debuff)
		{
			text = "tf_bleed_choreography_text";
		}

		return text;
	}

	public override string GetChoreographyTextColorConfigName()
	{
		// Setting the default color to the debuff color
		string choreographyTextColorConfigName = "Stunned";

		MoveData moveData = RalveRen.Instance.GetProgressionDataManager().MoveData;
		MoveModel moveModel = moveData.GetMoveById(_moveId);

		// Only a buff-tagged move switches the name to Heal; debuff and any other tag keep the
		// default.
		StatusEffectTagType effect = moveModel.StatusEffectTag;
		if (effect == StatusEffectTagType.Buff)
		{
			choreographyTextColorConfigName = "Heal";
		}

		return choreographyTextColorConfigName;
	}
}
