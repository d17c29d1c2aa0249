using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A data holding class that represents one running instance of an actual combat against
/// two groups of players and NPCs.
/// </summary>
public class BattleInstance
{
    // The 'shell' result of this BattleInstance, that is everything except for the actual battle log.
    public bool IsFakeBattle = false;
    /// <summary>
    /// IsReplay is not written by Save or read by Load.
    /// </summary>
    public bool IsReplay = false;

    ////////////////////////////////////////////////////////////////////////////////
    // SCRIPTED BATTLE LAYOUT

    // A unique ID for this particular battle
    public string ID { get; private set; }

    // Single reference for all things scripted battle specific
    public string ScriptedBattle { get; private set; }

    // Which map was this scripted battle started from
    public string MapID { get; private set; }

    // Which level node was this scripted battle started from
    public string NodeID { get; private set; }

    // The campaign the scripted battle occurred in
    public string CampaignID { get; private set; }

    // The name of the room
    public string Room { get; set; }

    ////////////////////////////////////////////////////////////////////////////////
    // DEFENDER

    // List of characters that are part of this battle instance
    public List<CharacterInstance> DefenderCharacterData { get; set; }

    // Storage for character status data
    public Dictionary<string, CharacterStatusData> DefenderCharacterStatusData { get; private set; }

    public SuperteamInstance DefenderSuperteamData { get; set; }

    // The user id of the player that is trying to conquer this battle
    public string DefenderUserID { get; private set; }

    public CharacterControllerType DefenderController { get; set; }

    // The name of the user corresponding to the one invading us
    public string DefenderUserName { get; private set; }

    // The database nickname of the game this is a part of
    public string ModificationKey { get; private set; }

    // The CampaignState ID of this battle occurring in conquest
    public string ConquestStateId { get; private set; }

    // For PvP matches, the band we should matchmake against. Optional, blank for no bands.
    public string MatchmakingBand { get; private set; }

    // The level of the defender. Non-applicable for player vs player battles.
    public int DefenderLevel { get; private set; }

    ////////////////////////////////////////////////////////////////////////////////
    // ATTACKER

    public List<CharacterInstance> AttackerCharacters { get; set; }

    // Storage for character status data
    public Dictionary<string, CharacterStatusData> AttackerCharacterStatusData { get; private set; }

    // List of characters that are allied and opposed to the invading characters.
    public SuperteamInstance AttackerSuperteam { get; set; }

    public CharacterControllerType AttackerController { get; set; }

    // What powered up or other magical transformations are applied to the characters in this battle,
    // typically empty for player vs player
    public List<EncounterLayoutData> Encounters { get; set; }

    // Is this an npc or player vs player battle?
    public bool IsNPC { get; private set; }

    // Deprecated
    public bool IsPVP { get; private set; }

    public bool IsSurvivalMode { get; private set; }

    // If this is a replay of an npc vs player battle, this is the ID of the battle replacement data.
    public string BattleReplayDataID { get; private set; }

    // Construct a new batlle battle for trying to fetch or execute a PVP Defense
    public BattleInstance () { 
    }
    
    // Construct a new battle for trying to execute a PVP Attack
    public BattleInstance (string matchmakingBand) {
        // This is the only constructor that sets a band. The parameterless one leaves
        // MatchmakingBand null until Load.
        MatchmakingBand = matchmakingBand;
    }

    /// <summary>
    /// This is an ugly way of achieving serialization. There's too much difficulty and
    /// effort with custom converters to generate strongly typed serialization code.
    /// This is also not general purpose in that it's biased toward doing FAAST;
    /// it only serializes data into live data with innaccessible conflict sim definitions.
    /// </summary>
    public Json.Builder Save() {
        Json.Builder json = new Json.Builder();
        json["ID"] = ID;

        // Save reads DefenderCharacterData, AttackerCharacters, Encounters and both superteams
        // without null checks. They must all be set, as they are after Load.
        for (int i = 0; i < DefenderCharacterData.Count; i++) {
            json["DefenderCharacterData"][i] = DefenderCharacterData[i].Save();
        }

        // Null status maps are simply left out of the JSON. Load turns the missing key back into
        // an empty dictionary.
        if (DefenderCharacterStatusData != null) {
            foreach (KeyValuePair<string, CharacterStatusData> kvp in DefenderCharacterStatusData) {
                json["DefenderCharacterStatus"][kvp.Key] = kvp.Value.Save();
            }
        }

        json["CampaignId"] = CampaignID;
        json["MapId"] = MapID;
        json["NodeId"] = NodeID;
        // The superteam writes its own JSON through its Save method.
        json["DefenderSuperteam"] = DefenderSuperteamData.Save();
        json["DefenderUserID"] = DefenderUserID;
        json["DefenderUserName"] = DefenderUserName;
        json["DefenderLevel"] = DefenderLevel;
        json["ModificationKey"] = ModificationKey;
        json["ConquestStateId"] = ConquestStateId;
        json["MatchmakingBand"] = MatchmakingBand;
        json["ScriptedBattle"] = ScriptedBattle;
        json["Room"] = Room;

        for (int i = 0; i < AttackerCharacters.Count; i++) {
            json["AttackerCharacters"][i] = AttackerCharacters[i].Save();
        }

        if (AttackerCharacterStatusData != null) {
            foreach (KeyValuePair<string, CharacterStatusData> kvp in AttackerCharacterStatusData) {
                json["AttackerCharacterStatus"][kvp.Key] = kvp.Value.Save();
            }
        }

        json["AttackerSuperteam"] = AttackerSuperteam.Save();
        json["IsNPC"] = IsNPC;
        json["IsPVP"] = IsPVP;
        json["IsSurvivalMode"] = IsSurvivalMode;

        for (int i = 0; i < Encounters.Count; i++) {
            json["Encounters"][i] = Encounters[i].Save();
        }

        json["BattleReplayDataID"] = BattleReplayDataID;

        return json;
    }
    
    /// <summary>
    /// There's a lot of indirection here and it requires a lot of prewarmed databases and managers
    /// to be constructed properly. This should probably move into a serialization helper class.
    /// </summary>
    public void Load(Json.Value data, ProgressionDataManager progressionManager, AssetManager assetmanager, ProtoDBManager protoDB, GlobalConfigManager configs, CharacterAttributeIndex cache, CharacterControllerType attackerController, CharacterControllerType defenderController) {

        // Each check returns as soon as it fails. The instance then keeps whatever values it held
        // before, with nothing loaded.
        DebugUtils.Assert (data != null, "BattleInstance.Load given null Json data!");
        if (data == null) { return; }
        DebugUtils.Assert (assetmanager != null, "BattleInstance.Load given null AssetManager");
        if (assetmanager == null) { return; }
        DebugUtils.Assert (protoDB != null, "BattleInstance.Load given a null protoDB!");
        if (protoDB == null) { return; }
        DebugUtils.Assert (configs != null, "BattleInstance.Load given null GlobalConfigs");
        if (configs == null) { return; }
        DebugUtils.Assert (cache != null, "BattleInstance.Load given null character index cache");
        if (cache == null) { return; }

        ID = data["ID"].AsString;

        // Load Defender Characters
        DefenderCharacterData = new List<CharacterInstance> ();
        // Each character is set up with the managers before it is loaded, and the list keeps the
        // JSON array order.
        data["DefenderCharacterData"].ForeachArray(delegate(int index, Json.Value value) {
            CharacterInstance charInstance = new CharacterInstance ();
            charInstance.Setup (assetmanager, protoDB, configs);
            charInstance.Load (cache, value, progressionManager);
            DefenderCharacterData.Add (charInstance);
        });

        // Create a dictionary to hold the defender's character status for super armor.
        if (data ["DefenderCharacterStatus"] != null && 
            !data ["DefenderCharacterStatus"].IsNull) 
        {
            // Status entries are keyed by the JSON object's keys and parsed with
            // CharacterStatusData.FromJson.
            DefenderCharacterStatusData =
                Json.Converter.AsObjectDictionary<CharacterStatusData>(
                    data ["DefenderCharacterStatus"], CharacterStatusData.FromJson);
        }
        else {
            // An absent or null status loads as an empty dictionary, so after Load this field is
            // never null.
            DefenderCharacterStatusData = new Dictionary<string, CharacterStatusData>();
        }

        // Get Campaign Conditions
        CampaignID = data["CampaignId"].AsString;
        MapID = data["MapId"].AsString;
        NodeID = data["NodeId"].AsString;

        // Get Team Data
        DefenderSuperteamData = new SuperteamInstance();
        // Both superteams are always loaded with index 0.
        DefenderSuperteamData.Load(data["DefenderSuperteam"], 0);
        DefenderUserID = data["DefenderUserID"].AsString;
        DefenderUserName = data["DefenderUserName"].AsString;
        // A null or missing level loads as 0, matching the note that level does not apply to
        // player vs player.
        if (!data["DefenderLevel"].IsNull) {
            DefenderLevel = data["DefenderLevel"].AsInt;
        }
        else {
            DefenderLevel = 0;
        }
        ModificationKey = data["ModificationKey"].AsString;
        ConquestStateId = data["ConquestStateId"].AsString;
        MatchmakingBand = data["MatchmakingBand"].AsString;

        // Get the name of the scripted battle this battle was generated from.
        ScriptedBattle = data["ScriptedBattle"].AsString;

        // Add Attacking Characters
        AttackerCharacters = new List<CharacterInstance> ();
        data["AttackerCharacters"].ForeachArray(delegate(int index, Json.Value value) {
            CharacterInstance charInstance = new CharacterInstance ();
            charInstance.Setup (assetmanager, protoDB, configs);
            charInstance.Load (cache, value, progressionManager);
            AttackerCharacters.Add (charInstance);
        });

        // Add Attacking Character Status
        if (data["AttackerCharacterStatus"] != null && 
            !data["AttackerCharacterStatus"].IsNull) 
        {
            AttackerCharacterStatusData =
                Json.Converter.AsObjectDictionary<CharacterStatusData>(
                    data ["AttackerCharacterStatus"], 
                    CharacterStatusData.FromJson);
        }
        else {
            AttackerCharacterStatusData = new Dictionary<string, CharacterStatusData>();
        }

        // Get Attacker Data
        AttackerSuperteam = new SuperteamInstance ();
        AttackerSuperteam.Load (data ["AttackerSuperteam"], 0);
        // The controllers come from the caller rather than the JSON, and Save does not write them.
        AttackerController = attackerController;
        DefenderController = defenderController;

        // Get Level State of Encounter
        IsNPC = data["IsNPC"].AsBoolean;
        IsPVP = data["IsPVP"].AsBoolean;
        IsSurvivalMode = data["IsSurvivalMode"].AsBoolean;

        // Get list of encounter layouts from the failed attempt - this is used on the replay.
        Encounters = new List<EncounterLayoutData>();
        data["Encounters"].ForeachArray(delegate(int index, Json.Value value) {
            EncounterLayoutData encounterData = new EncounterLayoutData();
            encounterData.Load(value);
            Encounters.Add(encounterData);
        });

        // Get the battle replay identifier.
        BattleReplayDataID = data["BattleReplayDataID"].AsString;

        // HACK: pull out Room information from the old or new modes.
        ScriptedBattlePrototype newScriptedBattleProto = protoDB.GetPrototype<ScriptedBattlePrototype>(ScriptedBattle);
        // When the scripted battle name resolves to a prototype, the prototype's Room wins over
        // any Room stored in the JSON. The saved value is only used when no prototype matches.
        Room = newScriptedBattleProto != null ? newScriptedBattleProto.Room : data["Room"].AsString;
    }

    /// <summary>
    /// Superteams and characters are torn down before their references are cleared. ID, MapID,
    /// NodeID, CampaignID, Room, the user fields and the controllers are left as they were.
    /// </summary>
    public void Teardown() {
        if (AttackerSuperteam != null) {
            AttackerSuperteam.Teardown();
        }

        if (DefenderSuperteamData != null) {
            DefenderSuperteamData.Teardown();
        }

        if (DefenderCharacterData != null) {
            foreach (var item in DefenderCharacterData) {
                item.Teardown();
            }
        }

        if (AttackerCharacters != null) {
            foreach (var item in AttackerCharacters) {
                item.Teardown();
            }
        }

        // Clearing these references makes a later Save fail until Load runs again.
        ScriptedBattle = null;
        DefenderCharacterData = null;
        DefenderCharacterStatusData = null;
        DefenderSuperteamData = null;
        AttackerCharacters = null;
        AttackerCharacterStatusData = null;
        AttackerSuperteam = null;
        Encounters = null;
        IsNPC = false;
        IsPVP = false;
        IsSurvivalMode = false;
        // This is set to an empty string rather than null, unlike the other cleared references.
        BattleReplayDataID = string.Empty;
    }

    /// <summary>
    /// Copies only the Defenders list into a fresh EncounterLayoutData. Nothing else on the
    /// EncounterData carries over.
    /// </summary>
    private static System.Converter<EncounterData, EncounterLayoutData> toEncounterLayoutData = delegate(EncounterData e) {
        EncounterLayoutData eld = new EncounterLayoutData();  
        eld.Defenders.AddRange(e.Defenders); 
        return eld;
    };
        
    /// <summary>
    /// Given all the data required to construct an actual battle and a scripted battle prototype's name, fill in all the details
    /// such that when GameController get the BattleInstance it believes it's running a real battle, when really it's just a
    /// spoofed battle instance generated from the prototypes and the client's characters in inventory.
    /// Note that one of the key decisions to where we avoid other challenges is that the attackingCharacters are actually the
    /// NPC's data - we pass in the json of the player's characters to create _his team_ in the JSON, sue me.
    /// </summary>
    public static BattleInstance CreateFakeBattleFromScriptedBattle(Json.Value attackingCharacters,   // character JSON instances belonging to the player.
                                                                    CharacterControllerType attackerController,
                                                                    CharacterControllerType defenderController,
                                                                    string scriptedBattle,            // name of the scripted battle loaded from prototypes.
                                                                    ProgressionDataManager progressionManager,
                                                                    AssetManager assetManager,
                                                                    ProtoDBManager protoDB,
                                                                    GlobalConfigManager configs,
                                                                    CharacterAttributeIndex cache) {
        // Generate Defenders (NPC's card data)
        ScriptedBattlePrototype scriptedBattleProto = protoDB.GetPrototype<ScriptedBattlePrototype>(scriptedBattle);

        // Construct a JSON data that we'll deserialize to create the BattleInstance
        Json.Builder data = new Json.Builder();
        // The ID is built from the scripted battle name. For example, "boss1" gives
        // "Fake_Battle_boss1".
        data["ID"] = "Fake_Battle_" + scriptedBattle;
        data["ScriptedBattle"] = scriptedBattle;
        data["IsNPC"] = true;
        data["IsPVP"] = false;
        data["IsSurvivalMode"] = false;
        data["DefenderSuperteam"]["Index"] = 0;
        data["DefenderSuperteam"]["Heroes"] = Json.Builder.Build(
            scriptedBattleProto.DefendingSuperteamHeroes, 
            (string s) => Json.Factory.CreateString(s));
        // The prototype's encounter characters are put in as-is, so they must already be in the
        // shape CharacterInstance.Load reads.
        data["DefenderCharacterData"] = scriptedBattleProto.EncounterCharacters;
        // A null status makes Load build an empty dictionary for this side instead of parsing one.
        data["DefenderCharacterStatus"] = null;

        // Generate Attackers (Player's card data)
        data["AttackerSuperteam"]["Index"] = 0;
        // The player's characters fill the attacker side, and the prototype's characters fill the
        // defender side.
        attackingCharacters.ForeachArray(delegate(int i, Json.Value c) {
            data["AttackerCharacters"][i] = new Json.Builder(c);
            // The attacker superteam lists heroes by each character's "ID" at the same index as
            // the character. For example, a player character at index 2 with ID "h7" gives
            // Heroes[2] = "h7".
            data["AttackerSuperteam"]["Heroes"][i] = c["ID"].AsString;
        });
        data["AttackerCharacterStatus"] = null;
            
        // Create the battle interface.
        BattleInstance battle = new BattleInstance();
        // Load runs here, so every manager passed in must be non-null or Load returns early and
        // the battle stays mostly unset.
        battle.Load(data, progressionManager, assetManager, protoDB, configs, cache, attackerController, defenderController);
        // Load has already filled Encounters from the JSON, which holds none here. Clearing it
        // first keeps the prototype's encounters as the only ones.
        battle.Encounters.Clear();
        // Each prototype encounter becomes a layout holding only its Defenders, one per encounter
        // and in the same order.
        battle.Encounters.AddRange(Array.ConvertAll(scriptedBattleProto.Encounters, toEncounterLayoutData));
        // This flag is set only after Load and is not written by Save. A saved and reloaded fake
        // battle comes back with it false.
        battle.IsFakeBattle = true;
        return battle;
    }

    public override string ToString() {
        return string.Format(
            @"[BattleInstance: ID={0}, ScriptedBattle={1}, MapID={2}, NodeID={3}, CampaignID={4}, Room={5}, DefenderUserID={6}, DefenderUserName={7}, ModificationKey={8}, MatchmakingBand={9}, DefenderLevel={10}, IsNPC={11}, IsPVP={12}, BattleReplayDataID={13}]",
            ID, ScriptedBattle, MapID, NodeID, CampaignID, Room, DefenderUserID, DefenderUserName, 
            ModificationKey, MatchmakingBand, DefenderLevel, IsNPC, IsPVP, BattleReplayDataID);
    }

    public int GetAttackersPower()
    {
        return GetCharactersPower(AttackerCharacters);
    }

    public int GetDefendersPower()
    {
        return GetCharactersPower(DefenderCharacterData);
    }

    /// <summary>
    /// A null list or a null entry adds nothing, so an empty or missing side has a power of 0.
    /// </summary>
    public int GetCharactersPower(List<CharacterInstance> characters)
    {
        int power = 0;
        if (characters != null)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                CharacterInstance character = characters[i];

                if (character != null)
                {
                    // The total is a plain int sum of each character's GetPower, with no cap.
                    power += character.GetPower();
                }
            }
        }

        return power;
    }
}
