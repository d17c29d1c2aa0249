/// <summary>
/// Hero stats, spanning base attributes, modifiers, combat ratings and shield HP. None is 0 and Any
/// is the last member.
/// </summary>
public enum HeroStat
{
    None,
    Strength,
    AtkMod,
    SpcMod,
    Agility,
    DRMod,
    Stamina,
    Intelligence,
    HP,
    Turn,
    XPMod,
    TalentPoint,
    Cooldown,
    Taunt,
    HealMod,
    HitChanceMod,
    Empower,
    Resistance,
    CriticalChance,
    CriticalDamage,
    Evasion,
    Speed,
    AffinityPower,
    AffinityDefense,
    ShieldHP,
    Any
}
