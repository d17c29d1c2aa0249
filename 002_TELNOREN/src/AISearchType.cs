/*
 * Enumerates AI search types; None is 0 and the other twelve count up from 1.
 */
using System;

public enum AISearchType
{
    None = 0,
    Type,
    DRMod,
    HitPoints,
    AtkMod,
    GearScore,
    HealMod,
    StrMod,
    AgiMod,
    Stamina,
    Buff,
    Debuff,
    Immune
}
