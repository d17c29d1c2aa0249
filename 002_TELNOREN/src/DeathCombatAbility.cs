using System.Collections.Generic;

/// <summary>
/// Death itself is applied through the ApplyDeath helper in the base class. This ability's own
/// execute returns an empty history.
/// </summary>
public class DeathCombatAbility : CombatAbility
{
    /// <summary>
    /// Must equal the class name, since Setup sets Type from the runtime class name.
    /// </summary>
    public const string TypeID = "DeathCombatAbility";

    /// <summary>
    /// Called when a setup DeathCombatAbility is loaded.
    /// </summary>
    /// <param name="json">The properties to load the DeathCombatAbility.</param>
    protected override void OnLoad(Json.Value json, StatusEffectDetailsData statusEffectDetails)
    {
    }

    /// <summary>
    /// Executes the CombatAbility.
    /// </summary>
    /// <param name="moveMods">The modifiers used in the move.</param>
    /// <param name="execInfo">The move execution info.</param>
    /// <returns>A list of the results of the ability.</returns>
    protected override List<AbilityHistory> OnExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo)
    {
        return new List<AbilityHistory>();
    }

    protected override string OnValidate()
    {
        return string.Empty;
    }
}
