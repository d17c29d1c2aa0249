using System;
using System.Text;

/// <summary>
/// This requirement resolves true if the comparison between ability's rank and the member variable rank determined by the comparison type
/// </summary>
public class RankRequirement : Requirement
{
  public const string TypeID = "RankRequirement"; //!< Requirement type identifier
  [Json.Parsable("Rank"), CombatAbilityToolEditableFieldAttribute("Rank", "")]
  private int _rank; //!< Value to compare against the ability's rank
  [Json.Parsable("ConditionalType"), CombatAbilityToolEditableFieldAttribute("Conditional Type", "")]
  private CombatAbility.ConditionalOperationType _conditionalType; //!< Enum describing what comparison operator to use

  /// <summary>
  /// Value to compare against the ability's rank
  /// </summary>
  public int Rank { get { return _rank; } set { _rank = value; } }
  /// <summary>
  /// Enum describing what comparison operator to use
  /// </summary>
  public CombatAbility.ConditionalOperationType ConditionalType { get { return _conditionalType; }
    set { _conditionalType = value; } }

  /// <summary>
  /// See <see cref="Requirement.MeetsRequirement"/>
  /// </summary>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    // Get Actor
    CombatantInstance user = execInfo.actor;
    // The actor's rank is compared, not the ability's. Unlike the other requirements, this check
    // never calls CanApply.
    int actorRank = user.Rank;

    // Conditional
    bool set = Helpers.CheckConditionalValue(actorRank, _rank, _conditionalType);

    return set;
  }

  /// <summary>
  /// See <see cref="Requirement.OnLoad"/>
  /// </summary>
  protected override void OnLoad(Json.Value json)
  {
    _conditionalType = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["ConditionalType"]);
    _rank = json["Rank"].AsInt;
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
