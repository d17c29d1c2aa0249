/*
 * Loads a scripted battle from the ScriptedBattle data source. OnSetup copies most values into
 * fields up front, normalizing the cost, auto-resolve cost and arena ids with
 * GetNullableLowercasedString. It turns the Encounters array into EncounterData objects, keeps
 * each raw EncounterCharacters element, and turns the defending superteam's hero list into
 * strings. GetHeroDataById then searches those raw character entries by their ID. EncounterData
 * wraps one encounter: its defenders become EncounterCharacterSlotMapping objects loaded from
 * JSON, while its other values are read from its JSON on access.
 */
using System;
using System.Collections.Generic;
using Json;

[DataSource( "ScriptedBattle", "/../ProtoDBData/ScriptedBattle" )]
[ValidationJsonInitializer( "Setup" )]
[ValidateDataSourceReference( "Arena", "Arena", false )]
[ValidateDataSourceReference( "Cost", "Cost", false )]
[ValidateLocStringElement( "Characters/Names", "Encounters=>BossAnnouncement", true )]
[ValidateAssetManifestElement( "Encounters=>IntroCameraPrefab", true )]
public class ScriptedBattlePrototype : Prototype
{
  public String Name { get { return _name; } }
  public String Cost { get { return _cost; } }
  public String AutoResolveCost { get { return _autoresolve; } }
  public String Arena { get { return _arena; } }
  public String Room { get { return _room; } }
  public String TextScroll { get { return _textScroll; } }
  public String FirstRewardTable { get { return _firstRewardTable; } }
  public String SubsequentRewardTable { get { return _subsequentRewardTable; } }
  public String EndCutscene { get { return _endCutscene; } }
  public String ReturnToMapCutscene { get { return _returnToMapCutscene; } }
  public String PvPBattle { get { return _pvpBattle; } }
  /// <summary>
  /// XP is the only battle value that is not cached; it is read from _data on each access.
  /// </summary>
  public int XP { get { return _data["XP"].AsInt; } }
  public String ReplacementBattleId { get { return _replacementBattleId; } }
  public EncounterData[] Encounters { get { return _encounterLayouts; } }
  public List<Json.Value> EncounterCharacters { get { return _encounterCharacters; } }
  public List<String> DefendingSuperteamHeroes { get { return _defendingSuperteam; } }
	public int DailyMaximum { get { return _dailyMaximum; } }
	public int RefreshMaximum { get { return _refreshMaximum; } }
  public int RecommendedPowerScore { get { return _recommendedPowerScore; } }

  protected override void OnSetup()
  {
    _encounterLayouts = AsObjectArray<EncounterData>( _data["Encounters"], EncounterData.ConvertFromJson );
    // Both lists must be created before the ForeachArray calls below. Those callbacks add through
    // the public properties that return these fields.
    _encounterCharacters = new List<Json.Value>();
    _data["EncounterCharacters"].ForeachArray( (index, data) => EncounterCharacters.Add( data ) );
    _defendingSuperteam = new List<string>();
    // Reads the Heroes array nested inside the DefendingSuperteam object, keeping each entry as a
    // plain string.
    _data["DefendingSuperteam"]["Heroes"].ForeachArray( (index,data) => DefendingSuperteamHeroes.Add( data.AsString ) );
    _autoresolve = FrameworkHelpers.GetNullableLowercasedString( _data["AutoResolveCost"].AsString );
    _cost = FrameworkHelpers.GetNullableLowercasedString(_data["Cost"].AsString);
    _name = _data["Name"].AsString;
    _arena = FrameworkHelpers.GetNullableLowercasedString( _data["Arena"].AsString );
    _room = _data["Room"].AsString;
    _textScroll = _data["TextScroll"].AsString;
    _firstRewardTable = _data["FirstRewardTable"].AsString;
    _subsequentRewardTable = _data["SubsequentRewardTable"].AsString;
    _endCutscene = _data["EndCutscene"].AsString;
    _returnToMapCutscene = _data["ReturnToMapCutscene"].AsString;
    _pvpBattle = _data["PvPBattle"].AsString;
    _replacementBattleId = _data["ReplacementBattleId"].AsString;
    _refreshMaximum = _data["RefreshMaximum"].AsInt;
    _dailyMaximum = _data["DailyMaximum"].AsInt;
    _recommendedPowerScore = _data["RecommendedPowerScore"].AsInt;
  }

  /// <summary>
  /// Scans the characters in order and compares each ID with heroId using case-sensitive string
  /// equality. The first match wins. It returns null when nothing matches or the list is empty, and
  /// heroId is not lowercased first.
  /// </summary>
  public Value GetHeroDataById(string heroId)
  {
    Value result = null;
    for (int i = 0; i < EncounterCharacters.Count; ++i)
    {
      Value characterData = EncounterCharacters[i];
      string characterId = characterData["ID"].AsString;
      if (characterId == heroId)
      {
        result = characterData;
        break;
      }
    }
    return result;
  }

  private EncounterData[] _encounterLayouts;
  private List<Json.Value> _encounterCharacters;
  private List<string> _defendingSuperteam;
  private string _name;
  private string _cost;
  private string _autoresolve;
  private string _arena;
  private string _room;
  private string _textScroll;
  private string _firstRewardTable;
  private string _subsequentRewardTable;
  private string _endCutscene;
  private string _returnToMapCutscene;
  private string _pvpBattle;
  private string _replacementBattleId;
  private int _dailyMaximum;
  private int _refreshMaximum;
  private int _recommendedPowerScore;
}

public class EncounterData
{
  public int MaxEnemies { get { return _data["MaxEnemies"].AsInt; } }
  public String[] DefenderStatusEffects { get { return _defenderStatusEffects; } }
  public EncounterCharacterSlotMapping[] Defenders { get { return _defenders; } }
  public String IntroCameraPrefab { get { return _data["IntroCameraPrefab"].AsString; } }
  public String BossAnnouncement { get { return _data["BossAnnouncement"].AsString; } }
  public String Cutscene { get { return _data["Cutscene"].AsString; } }
  /// <summary>
  /// Converts the status effects and defender arrays when the object is created. Its other
  /// properties keep reading from the stored JSON value.
  /// </summary>
  public static EncounterData ConvertFromJson( Value data )
  {
    return new EncounterData()
    {
      _data = data,
      _defenderStatusEffects = Prototype.AsStringArray( data["DefenderStatusEffects"], false ),
      _defenders = Prototype.AsObjectArray<EncounterCharacterSlotMapping>( data["Defenders"], (Json.Value d) =>
      {
        EncounterCharacterSlotMapping mapping = new EncounterCharacterSlotMapping();
        // Each defender slot mapping fills itself from its own JSON element.
        mapping.Load( d );
        return mapping;
      } )
    };
  }
  private Json.Value _data;
  private string[] _defenderStatusEffects;
  private EncounterCharacterSlotMapping[] _defenders;
}
