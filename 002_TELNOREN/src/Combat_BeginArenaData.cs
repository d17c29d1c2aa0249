using System.Collections.Generic;


/// <summary>
/// Container class for data related to beginning an arena encounter.
/// This container stores the characters involved in the battle, 
/// and their current state (like hp and lingering status effects).
/// It is passed to the arena's Train() node to prep the arena 
/// encounter.
/// </summary>
public class SimArenaBeginData
{
    /// <summary>
    /// Constructs the object with the Combat sim data
    /// </summary>
    /// <param name="characterList"></param>
    /// <param name="startingHealths"></param>
    /// <param name="startingStatusEffects"></param>
    public SimArenaBeginData(Dictionary<string, CharacterInstance.CachedData> characterList, Dictionary<string, int> startingHealths, Dictionary<string, List<StatusEffectTimelineData>> startingStatusEffects)
    {
        // The dictionaries are stored by reference, so later changes by the caller show up here.
        CharacterList = characterList;
        StartingHealths = startingHealths;
        StartingStatusEffects = startingStatusEffects;
    }

    /// <summary>
    /// A dictionary of character id paired with their encounter related data.
    /// </summary>
    public Dictionary<string, CharacterInstance.CachedData> CharacterList { get; set; }

    /// <summary>
    /// A dictionary of the starting healths for characters id.
    /// </summary>
    public Dictionary<string, int> StartingHealths { get; set; }

    /// <summary>
    /// A dictionary of the characters and their starting status effects;
    /// </summary>
    public Dictionary<string, List<StatusEffectTimelineData>> StartingStatusEffects { get; set; }
}

/// <summary>
/// Container class for status effect data.
/// </summary>
public class StatusEffectTimelineData
{
    /// <summary>
    /// Shared static list, so any code that adds to it changes it for every user.
    /// </summary>
    public static readonly List<StatusEffectTimelineData> emptyEffectTimelineDataPool = new List<StatusEffectTimelineData>();

    /// <summary>
    /// Constructs the status effect timeline data object.
    /// </summary>
    /// <param name="type">The StatusEffect Ability Type</param>
    /// <param name="initialTicks">The number of move the StatusEffect Ability applies to.</param>
    /// <param name="stat">The Stat affected by the StatusEffect Ability.</param>
    /// <param name="value">The amount the target stat is affected.</param>
    /// <param name="hidden">A boolean flag on whether the status effect is visible on an player's HUD.</param>
    /// <param name="icon">The icon displayed on an player's HUD.</param>
    public StatusEffectTimelineData(CombatAbility.CombatAbilityType type, int initialTicks, HeroStat stat, float value, bool hidden, string icon)
    {
        Type = type;
        // Ticks is fixed at construction and has no public setter, so a changed count needs a new
        // instance.
        Ticks = initialTicks;
        Value = value;
        Stat = stat;
        Hidden = hidden;
        Icon = icon;
    }

    public CombatAbility.CombatAbilityType Type { get; private set; }
    public HeroStat Stat { get; private set; }
    public float Value { get; private set; }
    public int Ticks { get; private set; }
    public bool Hidden { get; private set; }
    public string Icon { get; private set; }
}
