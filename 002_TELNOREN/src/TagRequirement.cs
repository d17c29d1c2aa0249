using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// This requirment serves true when a combatant has a specified amount of status effects matching a requested tag
/// </summary>
public class TagRequirement : Requirement
{
  /// <summary>
  /// Requirement type identifier
  /// </summary>
  public const string TypeID = "TagRequirement";

  /// <summary>
  /// The target type of the combatants to grab to pass the requirement
  /// </summary>
  [Json.Parsable("TargetType"), CombatAbilityToolEditableFieldAttribute("Target Type", "")]
  private CombatAbility.AbilityTargetType targetType;
  /// <summary>
  /// Checks if the combatant is the select character status
  /// </summary>
  [Json.Parsable("TargetStatus"), CombatAbilityToolEditableFieldAttribute("Target Status", "")]
  private CombatAbility.TargetStatusType targetStatus;
  /// <summary>
  /// The status effect type to check against on a combatant to see is they are affected
  /// </summary>
  [Json.Parsable("ModifierTag"), CombatAbilityToolEditableFieldAttribute("Modifier Tag", "")]
  private CombatAbility.StatusEffectTagType modifierTag;
  /// <summary>
  /// Comparison operator of the check for the status effect type.
  /// </summary>
  [Json.Parsable("CheckCondition"), CombatAbilityToolEditableFieldAttribute("Check Condition", "")]
  private CombatAbility.ConditionalOperationType checkCondition;
  /// <summary>
  /// Number to check the modifier count of the combatant against
  /// </summary>
  [Json.Parsable("ModifierCount"), CombatAbilityToolEditableFieldAttribute("Modifier Count", "")]
  private int modifierCount;

  /// <summary>
  /// The target type of the combatants to grab to pass the requirement
  /// </summary>
  public CombatAbility.AbilityTargetType TargetType { get { return targetType; } set { targetType = value; } }
  /// <summary>
  /// Checks if the combatant is the select character status
  /// </summary>
  public CombatAbility.TargetStatusType TargetStatus { get { return targetStatus; } set { targetStatus = value; } }
  /// <summary>
  /// The status effect type to check against on a combatant to see is they are affected
  /// </summary>
  public CombatAbility.StatusEffectTagType ModifierTag { get { return modifierTag; } set { modifierTag = value; } }
  /// <summary>
  /// Comparison operator of the check for the status effect type.
  /// </summary>
  public CombatAbility.ConditionalOperationType CheckCondition { get { return checkCondition; } set { checkCondition = value; } }
  /// <summary>
  /// Number to check the modifier count of the combatant against
  /// </summary>
  public int ModifierCount { get { return modifierCount; } set { modifierCount = value; } }

  /// <summary>
  /// See <see cref="Requirement.MeetsRequirement"/>
  /// </summary>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    bool bPassReqm = true;

    // can this requirement be applied to the move execution info provided
    if (CanApply(execInfo))
    {
      // get a combatant list
      List<CombatantInstance> combatants = CombatUtils.GetCombatantList();

      // fill it out with appropriate type of combatants
      CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatants);
      TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

      // figure out minimum number of targets required for reqm]
      int minCombatants = combatants.Count;

      // does the list pass the reqm
      bPassReqm = CheckCombatantsForConditionIndividual(combatants, minCombatants);

      // free the combatant list
      CombatUtils.PutCombatantList(combatants);
    }

    return bPassReqm;
  }

  /// <summary>
  /// Safely parses the Json info and places it into all member variables in the structure.
  /// </summary>
  /// <param name="json">The Json info that is being parsed</param>
  protected override void OnLoad(Json.Value json)
  {
    targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
    targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
    modifierTag = Json.Converter.AsEnum<CombatAbility.StatusEffectTagType>(json["ModifierTag"]);
    checkCondition = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["CheckCondition"]);
    modifierCount = json["ModifierCount"].AsInt;
  }

  /// <summary>
  /// See <see cref="Requirement.OnValidate"/>
  /// </summary>
  protected override string OnValidate()
  {
    StringBuilder sb = new StringBuilder();
    // A count of zero is allowed, for example to require that a tag is absent.
    if (modifierCount < 0)
    {
      sb.AppendLine("• Modifier count must be positive.");
    }
    return sb.ToString();
  }

  /// <summary>
  /// Returns true if enough of the combatants meet a  list matching the situation
  /// </summary>
  /// <param name="combatants">The list of combatants to check conditions from</param>
  /// <param name="minCombatantsToPass">The min number of combatants to pass</param>
  /// <returns>returns true if the condition has been met for the stat</returns>
  private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
  {
    int numCombatantsThatPass = 0;

    for (int i = 0, count = combatants.Count; i < count; i++)
    {
      CombatantInstance currentCombatant = combatants[i];

      List<CharacterModifier> modifierList = currentCombatant.ModifierList;
      int tagMatches = 0;
      for (int j = 0, jcount = modifierList.Count; j < jcount; j++)
      {

        CharacterModifier modifier = modifierList[j];
        Modifier instance = modifier.Modifier;
        // Only modifiers that show a status icon count toward the tag total.
        tagMatches += (instance.DisplayStatusEffectIcon && instance.Tag == modifierTag) ? 1 : 0;
      }

      // Check Applied moves as well
      for (int j = 0; j < currentCombatant.AppliedMoveList.Count; j++)
      {
        MoveInstance instance = currentCombatant.AppliedMoveList[j];
        tagMatches += (instance.DisplayStatusEffectIcon && instance.StatusEffectTag == modifierTag) ? 1 : 0;
      }

      // Check the number of tag matches against the number required to be true
      bool bIndiRet = Helpers.CheckConditionalValue(tagMatches, modifierCount, checkCondition);
      numCombatantsThatPass += (bIndiRet ? 1 : 0);
    }

    return (numCombatantsThatPass >= minCombatantsToPass);
  }
}
