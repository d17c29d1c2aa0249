using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Only allow the ability to work if the parent ability was hit. Also can specify that the parent crit.
/// </summary>
public class ParentAbilityHitResultRequirement : Requirement
{
  /// <summary>
  /// Requirement type identifier
  /// </summary>
  public const string TypeID = "ParentAbilityHitResultRequirement";

  /// <summary>
  /// Move must have been critical or just hit to meet the requirement
  /// </summary>
  [Json.Parsable("AbilityResult"), CombatAbilityToolEditableFieldAttribute("Ability Result", "")]
  private AbilityExecutionResultType _abilityResult;

  /// <summary>
  /// Move must have been critical or just hit to meet the requirement
  /// </summary>
  public AbilityExecutionResultType AbilityResult { get { return _abilityResult; } set { _abilityResult = value; } }
  /// <summary>
  /// See <see cref="Requirement.MeetsRequirement"/>
  /// </summary>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    // Starts true, so a requirement that CanApply rejects never blocks the ability.
    bool result = true;

    if(CanApply(execInfo))
    {
      // The list comes from a shared pool and must go back through PutCombatantList on every path,
      // or the pool leaks.
      List<CombatantInstance> targets = CombatUtils.GetCombatantList();
      CombatSimHelpers.GetTargetsFromExecInfo(execInfo, CombatAbility.AbilityTargetType.ParentAbilityHit, targets);

      // The assert only checks in debug builds; an empty stack still throws when Peek is called
      // below.
      DebugUtils.Assert(execInfo.targetHitList.Count > 0, "ParentAbilityHitResultRequirement:MeetsRequirement execInfo has no TargetHitInfo lists.");
            
      switch(_abilityResult)
      {
        case AbilityExecutionResultType.CriticalHit:
          // Only the most recent hit list on the stack is searched for a critical.
          int critIndex = execInfo.targetHitList.Peek().FindIndex((TargetHitInfo x) => {return x.Result == AbilityExecutionResultType.CriticalHit;});
          result = (critIndex >= 0) && (targets.Count > 0);
          break;
        case AbilityExecutionResultType.Hit:
          result = (targets.Count > 0);
          break;
        case AbilityExecutionResultType.Miss:
          // A miss passes only when the parent ability reached no targets at all.
          result = (targets.Count == 0);
          break;
        default:
          // Any other result type, such as one added to the enum later, always fails the
          // requirement.
          result = false;
          break;
      }

      CombatUtils.PutCombatantList(targets);
    }

    return result;
  }

  /// <summary>
  /// See <see cref="Requirement.OnLoad"/>
  /// </summary>
  protected override void OnLoad(Json.Value json)
  {
    _abilityResult = Json.Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
  }

  /// <summary>
  /// See <see cref="Requirement.OnValidate"/>
  /// </summary>
  protected override string OnValidate()
  {
    StringBuilder sb = new StringBuilder();

    return sb.ToString();
  }
}
