using System.Collections.Generic;
using Json;

/// <summary>
/// Character (hero or enemy) definition, category "Character". Each key of the record has the name
/// of the member that reads it: display ("name", "subname" localization keys; bio texts "bioHeader",
/// "bioBody", "powers", "Affiliations", "Relationships"), combat ("damageType" and "characterClass"
/// as enum names, "allegiance", "Synergies", "Tags", "AIProfileID", "combatantProtoID"), defeat
/// effects ("TurnOffMeshesOnDestroy", "DestroyedPrefabName", "AttackerDestroyedEffectSets",
/// "DefenderDestroyedEffectSets"), the health bar offset, the status colour override
/// ("statusOverrideColor", an RGB colour, absent for none), the store flag and the reveal
/// cutscene.
/// </summary>
public class CharacterPrototype : Prototype
{
	#region Display

	public string name { get; private set; }

	public string subname { get; private set; }

	public string bioHeader { get; private set; }

	public string bioBody { get; private set; }

	public string powers { get; private set; }

	public List<string> Affiliations { get; private set; }

	public List<string> Relationships { get; private set; }

	public bool showInStore { get; private set; }

	public string characterRevealCutscene { get; private set; }

	#endregion Display

	#region Combat

	public BattleManager.DamageType damageType { get; private set; }

	public BattleManager.CombatantType characterClass { get; private set; }

	public string allegiance { get; private set; }

	public List<string> Synergies { get; private set; }

	public List<string> Tags { get; private set; }

	public string AIProfileID { get; private set; }

	public string combatantProtoID { get; private set; }

	public IntRGBColor statusOverrideColor { get; private set; }

	#endregion Combat

	#region Defeat and view

	public bool TurnOffMeshesOnDestroy { get; private set; }

	public string DestroyedPrefabName { get; private set; }

	public List<string> AttackerDestroyedEffectSets { get; private set; }

	public List<string> DefenderDestroyedEffectSets { get; private set; }

	public float HealthBarOffsetX { get; private set; }

	public float HealthBarOffsetY { get; private set; }

	public float HealthBarOffsetZ { get; private set; }

	#endregion Defeat and view

	/// <summary>
	/// Ids (synergies, tags, prototypes) are lowercased like every ProtoDB id; missing lists read as
	/// empty.
	/// </summary>
	protected override void OnSetup()
	{
		name = _data["name"].AsString;
		subname = _data["subname"].AsString;
		bioHeader = _data["bioHeader"].AsString;
		bioBody = _data["bioBody"].AsString;
		powers = _data["powers"].AsString;
		Affiliations = AsStringList(_data["Affiliations"]);
		Relationships = AsStringList(_data["Relationships"]);
		showInStore = _data["showInStore"].AsBoolean;
		characterRevealCutscene = _data["characterRevealCutscene"].AsString;

		damageType = _data["damageType"].IsNull ? BattleManager.DamageType.Unset : AsEnum<BattleManager.DamageType>(_data["damageType"]);
		characterClass = _data["characterClass"].IsNull ? BattleManager.CombatantType.Unset : AsEnum<BattleManager.CombatantType>(_data["characterClass"]);
		allegiance = _data["allegiance"].AsString;
		Synergies = AsStringList(_data["Synergies"], true);
		Tags = AsStringList(_data["Tags"], true);
		AIProfileID = FrameworkHelpers.GetNullableLowercasedString(_data["AIProfileID"].AsString);
		combatantProtoID = FrameworkHelpers.GetNullableLowercasedString(_data["combatantProtoID"].AsString);
		statusOverrideColor = _data["statusOverrideColor"].IsNull ? null : IntRGBColor.JsonToIntRGBColor(_data["statusOverrideColor"]);

		TurnOffMeshesOnDestroy = _data["TurnOffMeshesOnDestroy"].AsBoolean;
		DestroyedPrefabName = _data["DestroyedPrefabName"].AsString;
		AttackerDestroyedEffectSets = AsStringList(_data["AttackerDestroyedEffectSets"], true);
		DefenderDestroyedEffectSets = AsStringList(_data["DefenderDestroyedEffectSets"], true);
		HealthBarOffsetX = _data["HealthBarOffsetX"].AsFloat;
		HealthBarOffsetY = _data["HealthBarOffsetY"].AsFloat;
		HealthBarOffsetZ = _data["HealthBarOffsetZ"].AsFloat;
	}
}
