/// <summary>
/// Builds CombatAbility objects from JSON descriptions. LoadAbility maps the "Type" string to a
/// concrete subclass, then runs Setup and Load on it. The two GenerateAbility overloads build a
/// minimal JSON description of a single modifier or move and feed it back through LoadAbility. This
/// lets code such as StealModifierAbility record a transferred effect as an ability of its own.
/// GenerateAbilityHistory wraps such a generated ability in a one-entry AbilityHistory for a given
/// target and result.
/// </summary>
public class AbilityFactory
{
	#region LOAD_ABILITY
	public static CombatAbility LoadAbility(Json.Value abilityData, StatusEffectDetailsData statusEffectData)
    {
        CombatAbility ability = null;
		// Type must be present, and its value selects the subclass. Case labels that use a TypeID
		// constant must hold the same text as the Type written in the data.
		string type = abilityData["Type"].AsString;
		switch (type)
		{
			case "DamageCombatAbility":
				ability = new DamageCombatAbility();
				break;
			case "ApplyModifierAbility":
                ability = new ApplyModifierAbility();
                break;
			case RemoveByTagAbility.TypeID:
				ability = new RemoveByTagAbility();
				break;
			case "HealCombatAbility":
				ability = new HealCombatAbility();
				break;
			case ReviveCombatAbility.TypeID:
				ability = new ReviveCombatAbility();
				break;
			case "AddShieldAbility":
				ability = new AddShieldAbility();
				break;
			case "ApplyMoveCombatAbility":
				ability = new ApplyMoveCombatAbility();
				break;
            case "QueueMoveCombatAbility":
                ability = new QueueMoveCombatAbility();
                break;
			case "AdjustCooldownAbility":
				ability = new AdjustCooldownAbility();
				break;
			case "ModifyTurnMeterAbility":
				ability = new ModifyTurnMeterAbility();
				break;
			case StealModifierAbility.TypeID:
				ability = new StealModifierAbility();
				break;
			case RemoveModifierOrMoveAbility.TypeID:
				ability = new RemoveModifierOrMoveAbility();
				break;
			case "ModifyTickLifecycleAbility":
				ability = new ModifyTickLifecycleAbility();
				break;
			// An unknown Type is reported through DebugUtils.Assert and leaves ability null, so
			// Setup and Load are skipped and the caller receives null.
			default:
				DebugUtils.Assert(false, "AbilityFactory not defined for ", type, ".");
				break;
		}
        if (ability != null)
        {
            // Setup runs before Load, so values that Load reads from the data replace anything
            // Setup assigns.
            ability.Setup();
            ability.Load(abilityData, statusEffectData);
        }
		return ability;
    }

    protected AbilityHistory GenerateAbilityHistory(CombatantModifierPair pair, AbilityExecutionResultType execResult, CombatantInstance target)
    {
        CombatAbility ability = null;

        // A pair holds either a character modifier or a move. The move branch is taken whenever
        // characterModifier is null.
        if (pair.characterModifier != null)
        {
            ability = GenerateAbility(pair.characterModifier.Modifier);
        }
        else
        {
            ability = GenerateAbility(pair.moveInstance);
        }

        AbilityHistory history = new AbilityHistory();
        history.choreographyId = string.Empty;
        history.abilityType = ability.Type;
        history.ability = ability;

        ExecutionHistory execHistory = new ExecutionHistory();
        execHistory.executionResult = execResult;
        execHistory.targetId = target.Id;

        history.executionList.Add(execHistory);

        return history;
    }

    public static CombatAbility GenerateAbility(Modifier modif)
    {
        // Describes the modifier as an ApplyModifierAbility that always hits a single enemy. Only
        // the modifier's Type and Tag are carried over, and null is passed as status effect data.
        Json.Value json = Json.Factory.CreateObject(null);

        // All Abilities have these properties
        json["TargetType"] = Json.Factory.CreateString(CombatAbility.AbilityTargetType.EnemySingle.ToString());
        json["HitChance"] = Json.Factory.CreateInt(100);    // 100% chance to hit
        json["AlwaysHit"] = Json.Factory.CreateBoolean(true); //Always hits
        json["ExecutionChance"] = Json.Factory.CreateInt(100);
        json["Type"] = Json.Factory.CreateString("ApplyModifierAbility");
        json["ChoreographyId"] = Json.Factory.CreateString(string.Empty);
        json["Abilities"] = Json.Factory.CreateArray(null);
        json["Modifiers"] = Json.Factory.CreateArray(null);
        json["Requirements"] = Json.Factory.CreateArray(null);

        json["Modifier"] = Json.Factory.CreateObject(null);
        json["Modifier"]["Type"] = Json.Factory.CreateString(modif.Type);
        json["Modifier"]["Tag"] = Json.Factory.CreateString(modif.Tag.ToString());

        // Populate new ability from JSON
        return LoadAbility(json, null);
    }

    public static CombatAbility GenerateAbility(MoveInstance move)
    {
        // Same fixed shape as the modifier overload, but as an ApplyMoveCombatAbility that names
        // the move only by its Id.
        Json.Value json = Json.Factory.CreateObject(null);

        // All Abilities have these properties
        json["TargetType"] = Json.Factory.CreateString(CombatAbility.AbilityTargetType.EnemySingle.ToString());
        json["HitChance"] = Json.Factory.CreateInt(100);    // 100% chance to hit
        json["AlwaysHit"] = Json.Factory.CreateBoolean(true); //Always hits
        json["ExecutionChance"] = Json.Factory.CreateInt(100);
        json["Type"] = Json.Factory.CreateString("ApplyMoveCombatAbility");
        json["ChoreographyId"] = Json.Factory.CreateString(string.Empty);
        json["Abilities"] = Json.Factory.CreateArray(null);
        json["Modifiers"] = Json.Factory.CreateArray(null);
        json["Requirements"] = Json.Factory.CreateArray(null);

        json["MoveId"] = Json.Factory.CreateString(move.Id);

        // Populate new ability from JSON
        return LoadAbility(json, null);
    }
    #endregion
}
