/*
 * Holds battle data that is written to and read from Json: an encounter's defender status effects,
 * the slot each defender occupies, and a per-character snapshot of health, shields, speed, a
 * has-been-dead flag and ability cooldowns. Each class's Save builds a Json.Builder whose keys
 * match what its Load reads, so a saved instance can be loaded into another. CharacterStatusData
 * can also be built directly from a live CombatantInstance.
 */
using System.Collections.Generic;
using UnityEngine;

#region Data Structures

public class EncounterLayoutData
{
    private List<string> _defenderStatusEffects = new List<string>();
    private List<EncounterCharacterSlotMapping> _defenders = new List<EncounterCharacterSlotMapping>();

    public List<string> DefenderStatusEffects
    {
        get { return _defenderStatusEffects; }
        private set { _defenderStatusEffects = value; }
    }

    public List<EncounterCharacterSlotMapping> Defenders
    {
        get { return _defenders; }
        private set { _defenders = value; }
    }

    /// <summary>
    /// Lists are written as Builders indexed 0 to Count-1, and each defender becomes an object with
    /// CharacterID and SlotID keys, the same keys EncounterCharacterSlotMapping.Load reads back.
    /// </summary>
    public Json.Builder Save()
    {
        var o = new Json.Builder();
        o["DefenderStatusEffects"] = new Json.Builder();
        for( int i = 0; i < _defenderStatusEffects.Count; ++i )
        {
            o["DefenderStatusEffects"][i] = _defenderStatusEffects[i];
        }
        o["Defenders"] = new Json.Builder();
        for (int i = 0; i < _defenders.Count; ++i)
        {
            var defender = _defenders[i];
            o["Defenders"][i] = new Json.Builder();
            o["Defenders"][i]["CharacterID"] = defender.CharacterID;
            o["Defenders"][i]["SlotID"] = defender.SlotID;
        }
        return o;
    }

    public void Load(Json.Value data)
    {
        // Defenders is emptied first so a repeated Load does not add the same defenders twice, and
        // loaded entries are appended in array order.
        Defenders.Clear();
        data["DefenderStatusEffects"].ForeachArray((index, value) => _defenderStatusEffects.Add(value.AsString));
        data["Defenders"].ForeachArray((index, value) => 
            {
                var defender = new EncounterCharacterSlotMapping();
                defender.Load(value);
                Defenders.Add(defender);
            });
    }
}

public class EncounterCharacterSlotMapping
{
    public string CharacterID { get; private set; }
    public int SlotID { get; private set; }

    public void Load(Json.Value data)
    {
        CharacterID = data["CharacterID"].AsString;
        SlotID = data["SlotID"].AsInt;
    }
}

public class CharacterStatusData
{
    private int _health = 0;
    private int _shields = 0;

    public int Health
    {
        get { return _health; }
        // Any negative value is stored as 0; for example, setting -5 stores 0, which makes IsDead
        // true.
        private set { _health = Mathf.Max(0, value); }
    }

    public int Shields
    {
        get { return _shields; }
        private set { _shields = Mathf.Max(0, value); }
    }

    public float Speed { get; private set; }
    public bool HasBeenDead { get; private set; }
    public Dictionary<string, int> AbilityCooldowns { get; private set; }

    public bool IsDead
    {
        get { return Health <= 0; }
    }

    public bool ContainsAbilityCooldown(string id)
    {
        return AbilityCooldowns.ContainsKey(id);
    }

    public int GetAbilityCooldownOrDefault(string id, int defaultValue)
    {
        int ret = defaultValue;
        // On a miss, TryGetValue writes default(int), which is 0, into ret, so the default is
        // restored here; a missing id with defaultValue 3 returns 3, not 0.
        if (!AbilityCooldowns.TryGetValue(id, out ret))
            ret = defaultValue;
        return ret;
    }

    /// <summary>
    /// Gives 0 health, 0 shields, speed 0, HasBeenDead true and an empty cooldown map; FromJson
    /// starts from this and Load then overwrites every field.
    /// </summary>
    public CharacterStatusData()
        : this(0, 0, 0f, true, null)
    {
    }

    public CharacterStatusData(int health, int shields, float speed, bool hasBeenDead, Dictionary<string, int> abilityCooldowns)
    {
        Health = health;
        Shields = shields;
        Speed = speed;
        HasBeenDead = hasBeenDead;
        AbilityCooldowns = abilityCooldowns ?? new Dictionary<string, int>();
    }

    /// <summary>
    /// Stores each move's CurrentCooldown under its Id; if two moves share an Id, the later move's
    /// cooldown is kept.
    /// </summary>
    public static CharacterStatusData CreateFromCombatant(CombatantInstance combatant)
    {
        var cds = new Dictionary<string, int>();
        var moves = combatant.MoveList;
        for (int i = 0; i < moves.Count; i++)
        {
            cds[moves[i].Id] = moves[i].CurrentCooldown;
        }
        return new CharacterStatusData(combatant.CurrentHealth, combatant.Shields, combatant.CurrentSpeed, combatant.HasBeenDead, cds);
    }

    public static CharacterStatusData FromJson(Json.Value v)
    {
        var o = new CharacterStatusData();
        o.Load(v);
        return o;
    }

    public Json.Builder Save()
    {
        var o = new Json.Builder();
        o["health"] = Health;
        o["shields"] = Shields;
        o["speed"] = Speed;
        o["hasBeenDead"] = HasBeenDead;
        o["abilityCooldowns"] = Json.Builder.Build(AbilityCooldowns, Json.Factory.CreateInt);
        return o;
    }

    /// <summary>
    /// Values pass through the private setters, so a loaded health or shields value below 0 becomes
    /// 0.
    /// </summary>
    public void Load(Json.Value v)
    {
        Health = v["health"].AsInt;
        Shields = v["shields"].AsInt;
        Speed = v["speed"].AsFloat;
        HasBeenDead = v["hasBeenDead"].AsBoolean;
        AbilityCooldowns = v["abilityCooldowns"].AsObjectDictionary(Json.Converter.AsInt);
    }
}
#endregion
