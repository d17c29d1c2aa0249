/*
 * Supplies the data behind the hero stats screen: hero names, power, and each stat's display name,
 * description and values. Everything is read from the character instance of a prototype ID within
 * a profile. Critical damage values are multiplied by 100 so they read as percentages, and integer
 * stats are rounded. The gear bonus is the total stat minus the base stat, with both converted the
 * same way. GetStatPrototypes fixes the order in which the stats view lists its rows.
 */
using System.Collections.Generic;

/// <summary>
/// Holds no state: Setup and Teardown do nothing, and every query looks the character up again.
/// </summary>
public class HeroStatsUC
{
    public void Setup(Profile profile)
    {

    }

    /// <summary>
    /// The methods below use the result without a null check, so they require the character to
    /// exist in the profile.
    /// </summary>
    CharacterInstance GetCharacterInstance(string characterProtoID, IProfile profile)
    {
        return profile.CharacterManager.GetCharacterByProtoId(characterProtoID);
    }

    /// <summary>
    /// Returns the prototype's name as stored. Callers such as HeroStatsVH translate it when
    /// localization is available.
    /// </summary>
    public string GetHeroName(CharacterInstance c)
    {
        CharacterPrototype characterProto = c.GetPrototype();
        return characterProto.name;
    }

    public string GetHeroName(string characterProtoID, IProfile profile)
    {
        CharacterInstance c = GetCharacterInstance(characterProtoID, profile);
        CharacterPrototype characterProto = c.GetPrototype();
        return characterProto.name;
    }

	public string GetHeroSubName(CharacterInstance c)
	{
		CharacterPrototype characterProto = c.GetPrototype();
		return characterProto.subname;
	}

	public string GetHeroSubName(string characterProtoID, IProfile profile)
	{
		CharacterInstance c = GetCharacterInstance(characterProtoID, profile);
		CharacterPrototype characterProto = c.GetPrototype();
		return characterProto.subname;
	}

    public int GetHeroPower(string characterProtoID, IProfile Profile)
    {
        CharacterInstance c = GetCharacterInstance(characterProtoID, Profile);
        return c.GetPower();
    }

    /// <summary>
    /// Power at the character's current rank but at a level the caller chooses.
    /// </summary>
    public int GetHeroPower(string characterProtoID, int Level, IProfile profile)
    {
        CharacterInstance c = GetCharacterInstance(characterProtoID, profile);
        return c.GetPower(c.Rank, Level);
    }

    /// <summary>
    /// The abbreviation is both the shown text when there is no localization and the key passed to
    /// loc.T.
    /// </summary>
    public string GetStatDisplayName(StatPrototype statProto)
    {
        return statProto.Abbreviation;
    }

    public string GetStatDescription(StatPrototype statProto)
    {
        return statProto.Description;
    }

    public float GetBaseStatValue(StatPrototype statProto, string characterProtoID, IProfile profile)
    {
        CharacterInstance c = GetCharacterInstance(characterProtoID, profile);
        float value = c.GetBaseStat(statProto.HeroStat);

        // Only critical damage is multiplied; critical chance is returned as stored. For example,
        // 1.5 becomes 150.
        if (statProto.HeroStat == HeroStat.CriticalDamage)
        {
            value = value * 100;
        }

        // Override FractionalDigits to make sure we round when required
        if (statProto.IsInteger) value = Helpers.RoundToInt(value);
        return value;
    }

    public float GetBaseStatValueForLevel(StatPrototype statProto, string characterProtoID, int level, IProfile profile)
    {
        CharacterInstance c = GetCharacterInstance(characterProtoID, profile);
        // Same conversion as GetBaseStatValue, but the base stat is taken at the current rank and
        // the given level.
        float value = c.GetBaseStat(statProto.HeroStat, c.Rank, level);

        if (statProto.HeroStat == HeroStat.CriticalDamage)
        {
            value = value * 100;
        }

        // Override FractionalDigits to make sure we round when required
        if (statProto.IsInteger) value = Helpers.RoundToInt(value);
        return value;
    }

    public float GetGearStatValue(StatPrototype statProto, string characterProtoID, IProfile profile)
    {
        CharacterInstance c = GetCharacterInstance(characterProtoID, profile);

        float unmodifiedValue = c.GetBaseStat(statProto.HeroStat);

        if (statProto.HeroStat == HeroStat.CriticalDamage)
        {
            unmodifiedValue = unmodifiedValue * 100;
        }

        // Override FractionalDigits to make sure we round when required
        if (statProto.IsInteger) unmodifiedValue = Helpers.RoundToInt(unmodifiedValue);

        // Both values go through the same scaling and rounding before the subtraction, so the
        // bonus is in display units. Critical damage with base 1.5 and total 1.75 becomes 150 and
        // 175, a bonus of 25.
        float value = c.GetStat(statProto.HeroStat);

        if( statProto.HeroStat == HeroStat.CriticalDamage)
        {
            value *= 100;
        }
        // Override FractionalDigits to make sure we round when required
        if (statProto.IsInteger) value = Helpers.RoundToInt(value);

        value = value - unmodifiedValue;

        return value;
    }

    public List<StatPrototype> GetStatPrototypes()
    {
        // The order of this list sets the order of the rows on screen and so which background each
        // row gets.
        return new List<StatPrototype>() 
        {
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.Strength),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.Agility),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.Stamina),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.Intelligence),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.HP),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.Speed),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.CriticalChance),
            CombatUtils.GetPrototypeFromHeroStat(HeroStat.CriticalDamage)
        };

    }

    public void Teardown()
    {

    }
}
