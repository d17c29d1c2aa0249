using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// This requirement resoles if the actor (character that is executing the ability) has the given synergy
/// </summary>
public class SynergyRequirement : Requirement
{
  public const string TypeID = "SynergyRequirement"; //!< Requirement type identifier
  [Json.Parsable("TargetType"), CombatAbilityToolEditableFieldAttribute("Target Type", "")]
  private CombatAbility.AbilityTargetType _targetType; //!< The target of the character to use for synergy
  [Json.Parsable("TargetStatus"), CombatAbilityToolEditableFieldAttribute("Target Status", "")]
  private CombatAbility.TargetStatusType _targetStatus; //!< Target's status after ability hit to determine whether or not to use the synergy with
  [Json.Parsable("Synergy"), CombatAbilityToolEditableFieldAttribute("Synergy", "")]
  private string _synergy; //!< Synergy to require for the actor's synergy

  public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
  public CombatAbility.TargetStatusType TargetStatus { get { return _targetStatus; } set { _targetStatus = value; } }
  /// <summary>
  /// Synergy to require for the actor's synergy
  /// </summary>
  public string Synergy { get { return _synergy; } set { _synergy = value; } }

  /// <summary>
  /// See <see cref="Requirement.MeetsRequirement"/>
  /// </summary>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    // Starts true, so an empty or filtered-out target list passes.
    bool result = true;

    if (CanApply(execInfo))
    {
      // Get a combatant list
      List<CombatantInstance> combatants = CombatUtils.GetCombatantList();

      // Fill it out with appropriate type of combatants
      CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _targetType, combatants);
      TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

      // Check each target for the synergy
      for(int i = 0; i < combatants.Count && result; i++)
      {
         CombatantInstance combatant = combatants[i];
         // The match is exact and case-sensitive, using the collection's own Contains.
         if (!(combatant.Synergies).Contains(_synergy))
         {
            result = false;
         }
      }

      // Free the combatant list
      CombatUtils.PutCombatantList(combatants);
    }

    return result;
  }

  /// <summary>
  /// See <see cref="Requirement.OnLoad"/>
  /// </summary>
  protected override void OnLoad(Json.Value json)
  {
    _synergy = json["Synergy"].AsString;

    _targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
    _targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
  }

  /// <summary>
  /// See <see cref="Requirement.OnValidate"/>
  /// </summary>
  protected override string OnValidate()
  {
    StringBuilder sb = new StringBuilder();

    if (string.IsNullOrEmpty(_synergy))
    {
      sb.AppendLine("• Synergy cannot be empty.");
    }

    return sb.ToString();
  }
}
