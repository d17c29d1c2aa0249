using System;
using System.Text;

/// <summary>
/// This requirement resolves true when an actor has the specified roles.
/// </summary>
public class RoleRequirement : Requirement
{
  public const string TypeID = "RoleRequirement"; //!< Requirement type identifier
  [Json.Parsable("Role"), CombatAbilityToolEditableFieldAttribute("Role", "")]
  private SuperteamInstance.SuperteamMemberRole _role; //!< Character roles

  public SuperteamInstance.SuperteamMemberRole Role { get { return _role; } set { _role = value; } }

  /// <summary>
  /// Safely parses the Json info and places it into all member variables in the structure.
  /// </summary>
  /// <param name="json">The Json info that is being parsed</param>
  protected override void OnLoad(Json.Value json)
  {
    _role = Json.Converter.AsEnum<SuperteamInstance.SuperteamMemberRole>(json["Role"]);
  }

  /// <summary>
  /// Check whether or not this condition meets successfully
  /// </summary>
  /// <param name="execInfo">The exec info describing the move and it's potential targets, etc.</param>
  /// <returns>Returns the true or false if the condition meets successfully</returns>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    bool bPass;
    // Role is a bit flag set. Masking keeps only the requested bits the actor actually has.
    SuperteamInstance.SuperteamMemberRole userInRole = execInfo.actor.Role & _role;

    // This piece is bitwise, so if use a premade value that will only pass if ALL the roles are present in a character.
    bPass = userInRole == _role;

    return bPass;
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
