/*
 * Builds a Requirement from a JSON object. It reads the object's "Type" string, creates the
 * matching subclass, and then has the new object set itself up and load from the same JSON. An
 * unrecognized type triggers a debug assert, and no object is created for it.
 */
using System;
using Json;

public class RequirementFactory
{
    public static Requirement LoadRequirement(Value json)
    {
        Requirement requirement = null;
        // Each case string matches the TypeID constant of its class where that class is shown, for
        // example "AbilityRequirement". A new requirement class needs its own case here, or JSON
        // of that type cannot be loaded.
        string type = json["Type"].AsString;
        switch (type)
        {
            case "StatRequirement":

                requirement = new StatRequirement();
                break;
            case "ModifierTypeRequirement":

                requirement = new ModifierTypeRequirement();
                break;
            case "MoveRequirement":

                requirement = new MoveRequirement();
                break;
            case "AffectedByAbilityRequirement":

                requirement = new AffectedByAbilityRequirement();
                break;
            case "AbilityRequirement":

                requirement = new AbilityRequirement();
                break;
            case "TagRequirement":

                requirement = new TagRequirement();
                break;
            case "MoveUpgradeRequirement":

                requirement = new MoveUpgradeRequirement();
                break;
            case "ParentAbilityHitResultRequirement":

                requirement = new ParentAbilityHitResultRequirement();
                break;
            case "SynergyRequirement":

                requirement = new SynergyRequirement();
                break;
            case "RankRequirement":

                requirement = new RankRequirement();
                break;
            case "RoleRequirement":

                requirement = new RoleRequirement();
                break;
            case "GearRequirement":

                requirement = new GearRequirement();
                break;
            case "RandomRollRequirement":

                requirement = new RandomRollRequirement();
                break;
            case "AffectedByApplyTagRequirement":

                requirement = new AffectedByApplyTagRequirement();
                break;
            case "AffectedByApplyModifierRequirement":

                requirement = new AffectedByApplyModifierRequirement();
                break;
            case "AffectedByApplyStatModifierRequirement":

                requirement = new AffectedByApplyStatModifierRequirement();
                break;
            case "ModifierAndTagRequirement":

                requirement = new ModifierAndTagRequirement();
                break;
            case "CharacterTagRequirement":

                requirement = new CharacterTagRequirement();
                break;
            case "CharacterAffinityRequirement":

                requirement = new CharacterAffinityRequirement();
                break;
            default:
                // After the assert, requirement stays null, so Setup and Load are skipped and null
                // is returned for an unknown type.
                DebugUtils.Assert(false, "RequirementFactory cannot create requirement of type ", type);
                break;
        }

        if (requirement != null)
        {
            // Setup is called before Load, so data read from JSON comes last. In the shown
            // requirements, OnSetup only assigns defaults such as Selected and All, which OnLoad
            // then overwrites.
            requirement.Setup();
            requirement.Load(json);
        }

        return requirement;
    }
}
