/*
 * Counts, for each target, the status-effect modifiers of one type and tag that show an icon, and
 * tests those counts against a configured number with a configurable comparison. MeetsRequirement
 * gathers and filters the targets, then CheckCombatantsForConditionIndividual either requires
 * every target's own count to pass or tests the total across all targets, depending on
 * TargetEvaluationType. Stat modifiers must also match the configured stat. OnValidate flags an
 * empty modifier type and a negative count.
 */
using System.Text;
using System.Collections.Generic;

public class ModifierAndTagRequirement : Requirement
{
    public const string TypeID = "ModifierAndTagRequirement";

    /// <summary>
    /// EachCombatant tests each target's count separately and needs all of them to pass;
    /// AllCombatants tests the sum over all targets once.
    /// </summary>
    public enum TargetEvaluationType
    {
        EachCombatant,
        AllCombatants
    }

    [Json.Parsable("TargetType")]
    [CombatAbilityToolEditableField("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [CombatAbilityToolEditableField("Target Status", "")]
    [Json.Parsable("TargetStatus")]
    private CombatAbility.TargetStatusType _targetStatus;

    /// <summary>
    /// Compared as a string with each modifier's Type.
    /// </summary>
    [Json.Parsable("ModifierType")]
    [CombatAbilityToolEditableField("Modifier Type", "")]
    [CombatAbilityToolTypeField(typeof(Modifier), true, false)]
    private string _modifierType;

    /// <summary>
    /// Consulted only when the modifier's Type string is the StatModifier type name.
    /// </summary>
    [CombatAbilityToolEditableField("Stat", "")]
    [Json.Parsable("Stat")]
    private HeroStat _heroStat;

    [Json.Parsable("Tag")]
    [CombatAbilityToolEditableField("Tag", "")]
    private CombatAbility.StatusEffectTagType _tag;

    [Json.Parsable("TargetCheckType")]
    [CombatAbilityToolEditableField("Check Condition On", "")]
    private TargetEvaluationType _targetCheckType;

    [Json.Parsable("CheckCondition")]
    [CombatAbilityToolEditableField("Check Condition", "")]
    private CombatAbility.ConditionalOperationType _checkCondition;

    /// <summary>
    /// Right-hand value of CheckCondition, whether it is applied to each target or to the total.
    /// </summary>
    [CombatAbilityToolEditableField("Modifier Count", "")]
    [Json.Parsable("ModifierCount")]
    private int _modifierCount;

    public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
    public CombatAbility.TargetStatusType TargetStatus { get { return _targetStatus; } set { _targetStatus = value; } }
    public string ModifierType { get { return _modifierType; } set { _modifierType = value; } }
    public HeroStat Stat { get { return _heroStat; } set { _heroStat = value; } }
    public CombatAbility.StatusEffectTagType Tag { get { return _tag; } set { _tag = value; } }
    public TargetEvaluationType TargetCheckType { get { return _targetCheckType; } set { _targetCheckType = value; } }
    public CombatAbility.ConditionalOperationType CheckCondition { get { return _checkCondition; } set { _checkCondition = value; } }
    public int ModifierCount { get { return _modifierCount; } set { _modifierCount = value; } }

    public ModifierAndTagRequirement()
    {

    }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        bool retVal = true;

        // If CanApply is false, the requirement passes without looking at any target.
        if (CanApply(execInfo))
        {
            List<CombatantInstance> combatants = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatants);
            TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

            // Check for each one individual
            retVal = CheckCombatantsForConditionIndividual(combatants, combatants.Count);

            // The borrowed list is returned after the check.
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
        _tag = Json.Converter.AsEnum<CombatAbility.StatusEffectTagType>(json["Tag"]);
        _targetCheckType = Json.Converter.AsEnum<TargetEvaluationType>(json["TargetCheckType"]);
        _checkCondition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["CheckCondition"]);
        _modifierCount = json["ModifierCount"].AsInt;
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
    /// Callers pass combatants.Count as the threshold, so EachCombatant passes only when every
    /// target passes and passes on an empty list, while AllCombatants then tests a sum of zero.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
    {
        int count = 0;
        int sum = 0;
        for(int i = 0, iend = combatants.Count; i < iend; ++i)
        {
            CombatantInstance combatant = combatants[i];
            List<CharacterModifier> modifiers = combatant.ModifierList;
            int c = 0;
            for(int m = 0, mend = modifiers.Count; m < mend; ++m)
            {
                CharacterModifier modifier = modifiers[m];
                Modifier mod = modifier.Modifier;
                // A modifier counts only if it shows a status-effect icon and matches both the
                // type string and the tag.
                if (mod.DisplayStatusEffectIcon && mod.Type == _modifierType && _tag == mod.Tag)
                {
                    // Type.ToString yields the type name, so stat modifiers are recognized by that
                    // string and must also name _heroStat; the as-cast keeps a modifier that is
                    // not really a StatModifier from being counted.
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

        // Example: two targets holding 1 and 2 matching modifiers with ModifierCount 3;
        // EachCombatant compares 1 and 2 against 3 separately, while AllCombatants compares the
        // sum 3 against 3.
        if (_targetCheckType == TargetEvaluationType.EachCombatant)
        {
            return count >= minCombatantsToPass;
        }

        return Helpers.CheckConditionalValue(sum, _modifierCount, _checkCondition);
    }
}
