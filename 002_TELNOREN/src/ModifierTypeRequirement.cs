/*
 * Counts the icon-bearing modifiers of one type on each target, with stat modifiers also required
 * to affect the configured stat, and tests those counts against a configured number. It follows
 * the same flow as ModifierAndTagRequirement but without any tag filter, and it reuses that
 * class's TargetEvaluationType to choose between testing each target's count and testing the
 * total. Targets come from the move execution, filtered by alive status, and the borrowed list is
 * returned afterwards. OnValidate reports an empty type and a negative count.
 */
using System.Text;
using System.Collections.Generic;


public class ModifierTypeRequirement : Requirement
{
    public const string TypeID = "ModifierTypeRequirement";

    [CombatAbilityToolEditableField("Target Type", "")]
    [Json.Parsable("TargetType")]
    private CombatAbility.AbilityTargetType _targetType;

    [Json.Parsable("TargetStatus")]
    [CombatAbilityToolEditableField("Target Status", "")]
    private CombatAbility.TargetStatusType _targetStatus;

    [CombatAbilityToolTypeField(typeof(Modifier), true, false)]
    [CombatAbilityToolEditableField("Modifier Type", "")]
    [Json.Parsable("ModifierType")]
    private string _modifierType;

    [CombatAbilityToolEditableField("Stat", "")]
    [Json.Parsable("Stat")]
    private HeroStat _heroStat;

    /// <summary>
    /// Chooses per-target testing or a single test on the summed count; it is read from JSON but
    /// has no public property here.
    /// </summary>
    [Json.Parsable("TargetCheckType")]
    [CombatAbilityToolEditableField("Check Condition On", "")]
    private ModifierAndTagRequirement.TargetEvaluationType _targetCheckType;

    [Json.Parsable("CheckCondition")]
    [CombatAbilityToolEditableField("Check Condition", "")]
    private CombatAbility.ConditionalOperationType _checkCondition;

    [CombatAbilityToolEditableField("Modifier Count", "")]
    [Json.Parsable("ModifierCount")]
    private int _modifierCount;

    public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
    public CombatAbility.TargetStatusType TargetStatus { get { return _targetStatus; } set { _targetStatus = value; } }
    public string ModifierType { get { return _modifierType; } set { _modifierType = value; } }
    public HeroStat Stat { get { return _heroStat; } set { _heroStat = value; } }
    public CombatAbility.ConditionalOperationType CheckCondition { get { return _checkCondition; } set { _checkCondition = value; } }
    public int ModifierCount { get { return _modifierCount; } set { _modifierCount = value; } }

    public ModifierTypeRequirement()
    {

    }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        bool retVal = true;

        // When CanApply is false, the requirement passes without checking any target.
        if (CanApply(execInfo))
        {
            List<CombatantInstance> combatants = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatants);
            TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

            // Check for each one individual
            retVal = CheckCombatantsForConditionIndividual(combatants, combatants.Count);

            CombatUtils.PutCombatantList(combatants);
        }

        return retVal;
    }

    protected override void OnLoad(Json.Value json)
    {
        _targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        _modifierType = json["ModifierType"].AsString;
        _heroStat = Json.Converter.AsEnum<HeroStat>(json["Stat"]);
        _checkCondition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["CheckCondition"]);
        _modifierCount = json["ModifierCount"].AsInt;
        _targetCheckType = Json.Converter.AsEnum<ModifierAndTagRequirement.TargetEvaluationType>(json["TargetCheckType"]);
    }

    protected override string OnValidate()
    {
        StringBuilder builder = new StringBuilder();
        if (string.IsNullOrEmpty(_modifierType))
        {
            builder.AppendLine("• Modifier type cannot be empty.");
        }

        if (_modifierCount < 0)
        {
            builder.AppendLine("• Modifier count must be positive.");
        }

        return builder.ToString();
    }

    /// <summary>
    /// Each target's matching modifiers are counted into c, tested on their own and also added to
    /// sum, so both modes are served by one pass.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
    {
        int count = 0;
        int sum = 0;
        for (int i = 0, iend = combatants.Count; i < iend; ++i)
        {
            CombatantInstance combatant = combatants[i];
            List<CharacterModifier> modifiers = combatant.ModifierList;
            int c = 0;
            for (int m = 0, mend = modifiers.Count; m < mend; ++m)
            {
                CharacterModifier modifier = modifiers[m];
                Modifier mod = modifier.Modifier;
                // Tag is not compared here, so modifiers of the type count whatever their tag.
                if (mod.DisplayStatusEffectIcon && mod.Type == _modifierType)
                {
                    // A modifier whose Type string names StatModifier counts only when it casts to
                    // StatModifier and its Stat equals _heroStat; other types count on the type
                    // match alone.
                    if (mod.Type == typeof(StatModifier).ToString())
                    {
                        StatModifier statMod = mod as StatModifier;
                        if (statMod != null)
                        {
                            if (statMod.Stat == _heroStat)
                            {
                                ++c;
                            }
                        }
                    }
                    else
                    {
                        ++c;
                    }
                }
            }
            sum += c;
            bool result = Helpers.CheckConditionalValue(c, _modifierCount, _checkCondition);
            count += result ? 1 : 0;
        }

        // With EachCombatant the threshold is the target count, so every target must pass;
        // otherwise, for example, targets with 0 and 2 matches and ModifierCount 2 give a sum of
        // 2, which is tested against 2.
        if (_targetCheckType == ModifierAndTagRequirement.TargetEvaluationType.EachCombatant)
        {
            return count >= minCombatantsToPass;
        }

        return Helpers.CheckConditionalValue(sum, _modifierCount, _checkCondition);
    }
}
