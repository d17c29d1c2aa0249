using System.Text;
using Json;

/// <summary>
/// Makes its character immune to one kind of effect while it lasts
/// (CombatantInstance.IsImmuneToEffect): the abilities then record an immune result instead of
/// applying damage, healing, death, buffs, debuffs, stun, ability block, enrage or criticals.
/// </summary>
public class ImmunityModifier : Modifier
{
	public const string TypeID = "ImmunityModifier";

	[CombatAbilityToolEditableField("Immunity Type", "")]
	[Parsable("ImmunityType")]
	private BattleManager.ImmunityType _immunityType;

	public BattleManager.ImmunityType ImmunityType { get { return _immunityType; } set { _immunityType = value; } }

	protected override void OnLoad(Json.Value json)
	{
		_immunityType = Json.Converter.AsEnum<BattleManager.ImmunityType>(json["ImmunityType"]);
	}

	protected override string OnValidate()
	{
		return string.Empty;
	}

	protected override string OnGetSubType()
	{
		return _immunityType.ToString();
	}
}
