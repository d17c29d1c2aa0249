/*
 * Builds Modifier subclasses from JSON by switching on the exact, case-sensitive "Type" string.
 * Each new modifier runs Setup and then Load. Unknown types fire a debug assert and yield null.
 * Modifier.Load also calls back into this method for nested modifiers, so a whole modifier tree is
 * built through it.
 */
using System;

/// <summary>
/// Factory creation of Modifiers.
/// </summary>
public class ModifierFactory 
{

	/// <summary>
	/// Loads a modifier from the json value.
	/// </summary>
	/// <returns>The modifier that was created, or null if the type is unknown.</returns>
	/// <param name="json">JSON Value.</param>
    /// <param name="statusEffectsDetails">Full Status effects lookup.</param>
	public static Modifier LoadModifier(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
	{
		Modifier modifier = null;
		string type = json["Type"].AsString;
		switch (type)
		{
		case "StatModifier":
			modifier = new StatModifier();
			break;
		case "StunModifier":
			modifier = new StunModifier();
			break;
		case "MaxCooldownModifier":
			modifier = new MaxCooldownModifier();
			break;
		case "TauntModifier":
			modifier = new TauntModifier();
			break;
		case "EnrageModifier":
			modifier = new EnrageModifier();
			break;
		case "InvisibilityModifier":
			modifier = new InvisibilityModifier();
			break;
		case "ImmunityModifier":
			modifier = new ImmunityModifier();
			break;
		case AbilityBlockModifier.TypeID:
			modifier = new AbilityBlockModifier();
			break;
		case "ExecutionChanceModifier":
			modifier = new ExecutionChanceModifier();
			break;
		case "TurnMeterValueModifier":
			modifier = new TurnMeterValueModifier();
			break;
		case "TickLifecycleModifier":
			modifier = new TickLifecycleModifier();
			break;
		case "AppliedModifierTargetModifier":
			modifier = new AppliedModifierTargetModifier();
			break;
		case "AppliedStatModifierTargetModifier":
			modifier = new AppliedStatModifierTargetModifier();
			break;
		case "AppliedTagTargetModifier":
			modifier = new AppliedTagTargetModifier();
			break;
		case AffectedByAbilityTargetModifier.TypeID:
			modifier = new AffectedByAbilityTargetModifier();
			break;
		case "AffectedByTagTargetModifier":
			modifier = new AffectedByTagTargetModifier();
			break;
		default:
			DebugUtils.Assert(false, "Modifier not implemented in Modifier Factory - ", type, ".");
            break;
		}

		// Setup must run before Load. Setup creates the Modifiers and Requirements lists that Load
		// clears and refills, and it sets Type to the class name before Load replaces it from
		// JSON.
		if (modifier != null)
		{
			modifier.Setup();
			// statusEffectsDetails is only used to fill an empty icon or name. Nested modifiers
			// loaded through Modifier.Load are passed null, so they get no such fallback.
			modifier.Load(json, statusEffectsDetails);
		}

		return modifier;
	}
}
