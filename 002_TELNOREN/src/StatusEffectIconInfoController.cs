/*
 * Fills one status-effect row in a popup. Setup takes a StatusEffectTimelineData and sets a sprite
 * name and a text line from it. The sprite is the effect's own Icon when that is set; otherwise it
 * is built from the effect's type and, for buffs and debuffs, its stat. The text starts with
 * "Hidden: " for hidden effects. The rest of the text comes from a switch on the type, which hands
 * off to a buff, debuff, react or immunity helper; each helper looks up its strings through the
 * localization manager. StatusEffectPopupController calls Setup when it creates the row and
 * Teardown when the popup exits.
 */
using UnityEngine;

public class StatusEffectIconInfoController : MonoBehaviour {

	/// <summary>
	/// Receives the sprite name from GetIconName.
	/// </summary>
	public UISprite icon;
	/// <summary>
	/// Despite its name, this label is given the full description text from GetIconDescription, not
	/// a number.
	/// </summary>
	public UILabel count;

	public StatusEffectIconInfoController () {
	}

	/// <summary>
	/// Both fields must already be assigned on the prefab; the same data drives the icon and the
	/// description.
	/// </summary>
	public void Setup(StatusEffectTimelineData data) {
		icon.spriteName = GetIconName(data);

		count.text = GetIconDescription(data);
	}

	/// <summary>
	/// An explicit Icon wins over every type rule. Otherwise the name is built on a fixed prefix.
	/// For example, a buff on stat AtkMod gives "combathud_statusicon_AtkModbuff". Types missing
	/// from this switch, such as None and all self-react types, leave the name empty.
	/// </summary>
	private string GetIconName(StatusEffectTimelineData statusEffect) {
		string iconName = string.Empty;

		if (string.IsNullOrEmpty(statusEffect.Icon)) {
			switch (statusEffect.Type) {
			case CombatAbility.CombatAbilityType.BuffCombatAbility:
				iconName = "combathud_statusicon_" + statusEffect.Stat.ToString() + "buff";
				break;
			case CombatAbility.CombatAbilityType.DebuffCombatAbility:
				iconName = "combathud_statusicon_" + statusEffect.Stat.ToString() + "debuff";
				break;
			case CombatAbility.CombatAbilityType.DamageOverTimeCombatAbility:
			case CombatAbility.CombatAbilityType.DisableCombatAbility:
			case CombatAbility.CombatAbilityType.HealOverTimeCombatAbility:
			case CombatAbility.CombatAbilityType.TauntCombatAbility:
				// Enum ToString yields the member name, so DisableCombatAbility gives
				// "combathud_statusicon_DisableCombatAbility"; a sprite must exist under that
				// exact casing.
				iconName = "combathud_statusicon_" + statusEffect.Type.ToString();
				break;
			case CombatAbility.CombatAbilityType.DamageImmunityCombatAbility:
				iconName = "combathud_statusicon_damageimmunity";
				break;
			case CombatAbility.CombatAbilityType.HealImmunityCombatAbility:
				iconName = "combathud_statusicon_healimmunity";
				break;
			case CombatAbility.CombatAbilityType.BuffImmunityCombatAbility:
				iconName = "combathud_statusicon_buffimmunity";
				break;
			case CombatAbility.CombatAbilityType.DebuffImmunityCombatAbility:
				iconName = "combathud_statusicon_debuffimmunity";
				break;
			case CombatAbility.CombatAbilityType.DeathImmunityCombatAbility:
				iconName = "combathud_statusicon_deathimmunity";
				break;
			case CombatAbility.CombatAbilityType.DisableImmunityCombatAbility:
				iconName = "combathud_statusicon_DisableImmunity";
				break;
			case CombatAbility.CombatAbilityType.TauntImmunityCombatAbility:
				iconName = "combathud_statusicon_TauntImmunity";
				break;
			// All six non-self react types share one icon.
			case CombatAbility.CombatAbilityType.DamageReactCombatAbility:
			case CombatAbility.CombatAbilityType.HealReactCombatAbility:
			case CombatAbility.CombatAbilityType.BuffReactCombatAbility:
			case CombatAbility.CombatAbilityType.DebuffReactCombatAbility:
			case CombatAbility.CombatAbilityType.DeathReactCombatAbility:
			case CombatAbility.CombatAbilityType.ReviveReactCombatAbility:
				iconName = "combathud_statusicon_hitreact";
				break;
			}
		} else {
			iconName = statusEffect.Icon;
		}

		return iconName;
	}

	/// <summary>
	/// Joins an optional hidden prefix with one type-specific part. For None nothing is added, so a
	/// visible None effect yields an empty string. The over-time types pass "0" and the Value,
	/// formatted with Files.StandardNumberFormat, as extra arguments to the localized lookup.
	/// </summary>
	private string GetIconDescription(StatusEffectTimelineData statusEffect) {
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		string description = string.Empty;

		// This prefix is fixed English text and goes before the type part.
		if (statusEffect.Hidden) {
			description += "Hidden: ";
		}

		switch (statusEffect.Type) {
		case CombatAbility.CombatAbilityType.None:
			break;
		case CombatAbility.CombatAbilityType.BuffCombatAbility:
			description += GetBuffDescription(statusEffect.Stat, statusEffect.Value);
			break;
		case CombatAbility.CombatAbilityType.DebuffCombatAbility:
			description += GetDebuffDescription(statusEffect.Stat, statusEffect.Value);
			break;
		case CombatAbility.CombatAbilityType.DamageOverTimeCombatAbility:
			description += loc.T("sed_dot", "0", statusEffect.Value.ToString(Files.StandardNumberFormat));
			break;
		case CombatAbility.CombatAbilityType.DisableCombatAbility:
			description += loc.T("sed_disable");
			break;
		case CombatAbility.CombatAbilityType.HealOverTimeCombatAbility:
			description += loc.T("sed_hot", "0", statusEffect.Value.ToString(Files.StandardNumberFormat));
			break;
		case CombatAbility.CombatAbilityType.TauntCombatAbility:
			description += loc.T("sed_taunt");
			break;
		case CombatAbility.CombatAbilityType.DamageReactCombatAbility:
		case CombatAbility.CombatAbilityType.HealReactCombatAbility:
		case CombatAbility.CombatAbilityType.BuffReactCombatAbility:
		case CombatAbility.CombatAbilityType.DebuffReactCombatAbility:
		case CombatAbility.CombatAbilityType.DeathReactCombatAbility:
		case CombatAbility.CombatAbilityType.ReviveReactCombatAbility:
		case CombatAbility.CombatAbilityType.DamageSelfReactCombatAbility:
		case CombatAbility.CombatAbilityType.HealSelfReactCombatAbility:
		case CombatAbility.CombatAbilityType.BuffSelfReactCombatAbility:
		case CombatAbility.CombatAbilityType.DebuffSelfReactCombatAbility:
		case CombatAbility.CombatAbilityType.DeathSelfReactCombatAbility:
		case CombatAbility.CombatAbilityType.ReviveSelfReactCombatAbility:
			description += GetReactDescription(statusEffect);
			break;
		case CombatAbility.CombatAbilityType.DamageImmunityCombatAbility:
		case CombatAbility.CombatAbilityType.HealImmunityCombatAbility:
		case CombatAbility.CombatAbilityType.BuffImmunityCombatAbility:
		case CombatAbility.CombatAbilityType.DebuffImmunityCombatAbility:
		case CombatAbility.CombatAbilityType.DeathImmunityCombatAbility:
		case CombatAbility.CombatAbilityType.DisableImmunityCombatAbility:
		case CombatAbility.CombatAbilityType.TauntImmunityCombatAbility:
			description += GetImmunityDescription(statusEffect);
			break;
		// Any type not listed above leaves this fixed English text in the label.
		default:
			description += "I have no idea what this is.";
			break;
		}

		return description;
	}

	/// <summary>
	/// The four modifier stats are treated as fractions and shown as a percent with a plus sign. A
	/// value of 0.15 becomes " +15%" after the stat name, with digits per
	/// Files.StandardNumberFormat. Flat stats show the raw value with a plus. Cooldown always shows
	/// a minus before the absolute value, so 2 and -2 both read " -2". Empower shows only the stat
	/// name, and any other stat returns an empty string.
	/// </summary>
	private string GetBuffDescription(HeroStat stat, float value) {
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		string desc = string.Empty;

		switch (stat) {
		case HeroStat.AtkMod:
		case HeroStat.DRMod:
		case HeroStat.HealMod:
		case HeroStat.HitChanceMod:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat)) + " +" + (value*100).ToString(Files.StandardNumberFormat) + "%";
			break;
		case HeroStat.Agility:
		case HeroStat.Stamina:
		case HeroStat.Strength:
		case HeroStat.HP:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat)) + " +" + value.ToString(Files.StandardNumberFormat);
			break;
		case HeroStat.Cooldown:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat)) + " -" + Mathf.Abs(value).ToString(Files.StandardNumberFormat);
			break;
		case HeroStat.Empower:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat));
			break;
		}

		return desc;
	}

	/// <summary>
	/// Same layout as GetBuffDescription but adds no sign of its own, so the value's own sign
	/// shows. For example, -0.1 on AtkMod reads " -10%". Cooldown is shown as its absolute value
	/// with no sign.
	/// </summary>
	private string GetDebuffDescription(HeroStat stat, float value) {
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		string desc = string.Empty;

		switch (stat) {
		case HeroStat.AtkMod:
		case HeroStat.DRMod:
		case HeroStat.HealMod:
		case HeroStat.HitChanceMod:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat)) + " " + (value*100).ToString(Files.StandardNumberFormat) + "%";
			break;
		case HeroStat.Agility:
		case HeroStat.Stamina:
		case HeroStat.Strength:
		case HeroStat.HP:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat)) + " " + value.ToString(Files.StandardNumberFormat);
			break;
		case HeroStat.Cooldown:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat)) + " " + Mathf.Abs(value).ToString(Files.StandardNumberFormat);
			break;
		case HeroStat.Empower:
			desc = loc.T(Helpers.GetFullLocStringForStat(stat));
			break;
		}
		return desc;
	}

	/// <summary>
	/// The buff and debuff immunities add the localized stat name as an argument; the other
	/// immunities use plain keys. A type outside these seven returns an empty string.
	/// </summary>
	private string GetImmunityDescription(StatusEffectTimelineData statusEffect) {
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		string immunityDesc = string.Empty;

		switch (statusEffect.Type) {
		case CombatAbility.CombatAbilityType.DamageImmunityCombatAbility:
			immunityDesc = loc.T("sed_damage_immunity");
			break;
		case CombatAbility.CombatAbilityType.DebuffImmunityCombatAbility:
			immunityDesc = loc.T("sed_debuff_immunity", "0", loc.T(Helpers.GetFullLocStringForStat(statusEffect.Stat)));
			break;
		case CombatAbility.CombatAbilityType.DisableImmunityCombatAbility:
			immunityDesc = loc.T("sed_disable_immunity");
			break;
		case CombatAbility.CombatAbilityType.TauntImmunityCombatAbility:
			immunityDesc = loc.T("sed_taunt_immunity");
			break;
		case CombatAbility.CombatAbilityType.DeathImmunityCombatAbility:
			immunityDesc = loc.T("sed_death_immunity");
			break;
		case CombatAbility.CombatAbilityType.BuffImmunityCombatAbility:
			immunityDesc = loc.T("sed_buff_immunity", "0", loc.T(Helpers.GetFullLocStringForStat(statusEffect.Stat)));
			break;
		case CombatAbility.CombatAbilityType.HealImmunityCombatAbility:
			immunityDesc = loc.T("sed_heal_immunity");
			break;
		}

		return immunityDesc;
	}

	/// <summary>
	/// Builds the text from three parts joined with no separator: the shared "sed_react_base"
	/// string, a type-specific part, and a part chosen by ActivationTarget. Any spacing must
	/// therefore come from the localized strings. The buff and debuff variants include the
	/// localized stat name. A type or target missing from its switch adds nothing.
	/// </summary>
	private string GetReactDescription(StatusEffectTimelineData statusEffect) {
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
		string reactDesc = loc.T("sed_react_base");
		string baseDesc = string.Empty;
		string targetDesc = string.Empty;
		CombatAbility.HitReactActivationTargetType target = statusEffect.ActivationTarget;

		switch (statusEffect.Type) {
		case CombatAbility.CombatAbilityType.DamageReactCombatAbility:
			baseDesc = loc.T("sed_damage_react");
			break;
		case CombatAbility.CombatAbilityType.DamageSelfReactCombatAbility:
			baseDesc = loc.T("sed_damage_self_react");
			break;
		case CombatAbility.CombatAbilityType.BuffReactCombatAbility:
			baseDesc = loc.T("sed_buff_react", "0", loc.T(Helpers.GetFullLocStringForStat(statusEffect.Stat)));
			break;
		case CombatAbility.CombatAbilityType.BuffSelfReactCombatAbility:
			baseDesc = loc.T("sed_buff_self_react", "0", loc.T(Helpers.GetFullLocStringForStat(statusEffect.Stat)));
			break;
		case CombatAbility.CombatAbilityType.DebuffReactCombatAbility:
			baseDesc = loc.T("sed_debuff_react", "0", loc.T(Helpers.GetFullLocStringForStat(statusEffect.Stat)));
			break;
		case CombatAbility.CombatAbilityType.DebuffSelfReactCombatAbility:
			baseDesc = loc.T("sed_debuff_self_react", "0", loc.T(Helpers.GetFullLocStringForStat(statusEffect.Stat)));
			break;
		case CombatAbility.CombatAbilityType.DeathReactCombatAbility:
			baseDesc = loc.T("sed_death_react");
			break;
		case CombatAbility.CombatAbilityType.DeathSelfReactCombatAbility:
			baseDesc = loc.T("sed_death_self_react");
			break;
		case CombatAbility.CombatAbilityType.HealReactCombatAbility:
			baseDesc = loc.T("sed_heal_react");
			break;
		case CombatAbility.CombatAbilityType.HealSelfReactCombatAbility:
			baseDesc = loc.T("sed_heal_self_react");
			break;
		case CombatAbility.CombatAbilityType.ReviveReactCombatAbility:
			baseDesc = loc.T("sed_revive_react");
			break;
		case CombatAbility.CombatAbilityType.ReviveSelfReactCombatAbility:
			baseDesc = loc.T("sed_revive_self_react");
			break;
		}

		switch (target) {
		case CombatAbility.HitReactActivationTargetType.EnemySingle:
			targetDesc = loc.T("sed_friendly_single");
			break;
		case CombatAbility.HitReactActivationTargetType.EnemyAOE:
			targetDesc = loc.T("sed_friendly_aoe");
			break;
		case CombatAbility.HitReactActivationTargetType.EnemyAOESingle:
			targetDesc = loc.T("sed_friendly_aoe_single");
			break;
		case CombatAbility.HitReactActivationTargetType.FriendlySingle:
			targetDesc = loc.T("sed_enemy_single");
			break;
		case CombatAbility.HitReactActivationTargetType.FriendlyAOE:
			targetDesc = loc.T("sed_enemy_aoe");
			break;
		case CombatAbility.HitReactActivationTargetType.FriendlyAOESingle:
			targetDesc = loc.T("sed_enemy_aoe_single");
			break;
		case CombatAbility.HitReactActivationTargetType.TargetSelf:
			targetDesc = loc.T("sed_target_self");
			break;
		}

		return reactDesc + baseDesc + targetDesc;
	}

	/// <summary>
	/// Called by the popup for each row on exit; it does no work.
	/// </summary>
	public void Teardown() {

	}
}
