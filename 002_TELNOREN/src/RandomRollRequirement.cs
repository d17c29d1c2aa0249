using System;
using System.Text;

/// <summary>
/// This requirement rolls between 0 and 100 and if the value is less than or equal to <see cref="_rollChance"/> it passes.
/// </summary>
public class RandomRollRequirement : Requirement
{
  public const string TypeID = "RandomRollRequirement"; //!< Requirement type identifier
  [Json.Parsable("RollChance"), CombatAbilityToolEditableFieldAttribute("Roll Chance", "")]
  private int _rollChance; //!< Roll Chance for the requirement

  public int RollChance { get { return _rollChance; } set { _rollChance = value; } }

  /// <summary>
  /// Safely parses the Json info and places it into all member variables in the structure.
  /// </summary>
  /// <param name="json">The Json info that is being parsed</param>
  protected override void OnLoad(Json.Value json)
  {
    _rollChance = json["RollChance"].AsInt;
  }

  /// <summary>
  /// Check whether or not this condition meets successfully
  /// </summary>
  /// <param name="execInfo">The exec info describing the move and it's potential targets, etc.</param>
  /// <returns>Returns the true or false if the condition meets successfully</returns>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    bool bReturn = true;
    // Passes by default when CanApply rejects the execution info.
    if(CanApply(execInfo))
    {
      IRandomNumberGenerator rng = CombatUtils.BattleRandomNumberGenerator;
      // The chance is compared inclusively. For example, a chance of 25 passes on any roll from 0
      // to 25.
      float rand = rng.Range(0, 100);
      bReturn = rand <= _rollChance;
    }
    return bReturn;
  }

  /// <summary>
  /// See <see cref="Requirement.OnValidate"/>
  /// </summary>
  protected override string OnValidate()
  {
    StringBuilder sb = new StringBuilder();
    // Only the range 1 to 100 is accepted, so a requirement can never be set to never pass.
    if (_rollChance <= 0 || _rollChance > 100)
    {
      sb.AppendLine("• Roll Chance value must be between 1 and 100");
    }
    return sb.ToString();
  }
}
