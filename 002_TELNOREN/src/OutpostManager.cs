/*
 * Coordinates the client side of outpost battles: it keeps the BattleInstance objects loaded from
 * profile JSON and checks a requested PvP, PvE, revenge or auto-resolve fight against costs,
 * superteams, campaign schedules and special battle conditions. Once the checks pass, it sends a
 * profile transaction to the battle controller on the server. Each request names a private
 * callback that parses the reply, updates CurrentBattleInstance or the battle results, and
 * announces the outcome through the event manager using the name constants at the top. The
 * attacking superteam index is remembered from a start request until FinishBattle, and one shared
 * list of pending IDs keeps cooldown queries from being sent twice. Condition helpers turn
 * BattleSpecialConditionsData into requirements, restrictions and attacker or defender moves for
 * the team screens.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Holds battle state for one profile; the constructor registers a managed container with the app
/// and Teardown unregisters it, so each instance must be torn down exactly once.
/// </summary>
public class 
OutpostManager
{
  #region Notification and Request Name Constants
  
  /// <summary>
  /// Event names queued or triggered through the app's event manager after a server reply has been
  /// handled; listeners match on these exact strings.
  /// </summary>
  public static readonly string 
  PVPTargetsFoundEventName = "PVPTargetsFound";

  public static readonly string 
  BattleFinishedEventName = "BattleFinished";

  public static readonly string 
  BattleReplayLoadedEventName = "BattleReplayLoaded";

  public static readonly string 
  AutoResolveEventName = "AutoResolve";

  public static readonly string 
  CoolDownDataEventName = "Cooldown";

  /// <summary>
  /// Used for per map set cooldown replies, while CoolDownDataEventName carries per battle instance
  /// replies.
  /// </summary>
  public static readonly string 
  MapCoolDownDataEventName = "MapCooldownEvent";

  #endregion // Notification and Request Name Constants

  #region Server Call Name Constants
  
  /// <summary>
  /// Controller name passed as the first argument of every SendProfileTransaction call here; the
  /// constants that follow are the action names sent with it.
  /// </summary>
  public static readonly string 
  ServerBattleController = "BattleController";
  
  public static readonly string 
  ServerFindTargets = "FindTarget";

  public static readonly string 
  ServerRevengePvPBattle = "Revenge";

  public static readonly string 
  ServerStartPvPBattle = "StartPvPBattle";
  
  public static readonly string 
  ServerStartPvEBattle = "StartPvEBattle";

  public static readonly string 
  ServerFinishBattle = "FinishBattle";

  public static readonly string 
  ServerLoadBattleReplay = "LoadBattleReplay";

  public static readonly string 
  ServerPreviewPvPBattle = "PreviewPvPBattle";

  public static readonly string
  ServerPreviewPvPHarvestRewards = "PreviewPvPHarvestRewards";

  public static readonly string 
  ServerPreviewPvEBattle = "PreviewPvEBattle";

  /// <summary>
  /// Although it sits among the server call names, this string is queued as an event name by
  /// StartBattleCallback when the server reports unmet requirements.
  /// </summary>
  public static readonly string 
  StartBattleFailed = "StartBattleFailed";

  public static readonly string 
  ServerAutoResolve = "AutoResolveBattle";
  
  public static readonly string 
  ServerMultiAutoResolve = "MultiAutoResolveBattle";

  public static readonly string 
  ServerGetCooldownData = "GetCooldownData";

  public static readonly string 
  ServerGetMapCooldownData = "GetMapCooldownData";

  public static readonly string 
  ServerRefreshBattle = "RefreshBattle";

  public static readonly string 
  ServerRefreshMap = "RefreshMap";

  public static readonly string 
  ServerResetMapBattleCount = "ResetMapBattleCount";

  #endregion // Server Call Name Constants

  /// <summary>
  /// Read from the "TargetOutpostSlot" field in Load; there is no setter, so only Load changes it.
  /// </summary>
  public int TargetSlotIndex { get { return _targetSlotIndex; } }  
  /// <summary>
  /// The battle being started or fought; the start paths and their callbacks set it, and
  /// FinishBattle and both auto-resolve calls clear it.
  /// </summary>
  public BattleInstance CurrentBattleInstance { get; set; }
  /// <summary>
  /// Returns the live list, not a copy, so a caller that modifies it changes the manager's own
  /// state.
  /// </summary>
  public List<BattleInstance> BattleInstances { get { return _battleInstances; } }
  /// <summary>
  /// Filled from the "PvPBattleIDs" array in Load, which replaces the contents on each call.
  /// </summary>
  public List<string> PvPBattleIDs { get; private set; }
  /// <summary>
  /// Server timestamp of the last target search, compared with ServerTime.Now in
  /// PvPLastSearchValid.
  /// </summary>
  public long PvPLastSearchTime { get; private set; }
  public int AttackSuperTeamID { get { return _attackSuperTeamId; } set { _attackSuperTeamId = value; } }

  /// <summary>
  /// -1 means no attack is in progress; the start methods set it to the chosen superteam index, and
  /// FinishBattle copies it into the results and then sets it back to -1.
  /// </summary>
  int _attackSuperTeamId = -1;

  int _targetSlotIndex;
  List<BattleInstance> _battleInstances;
  /// <summary>
  /// IDs with a cooldown query in flight, holding both battle instance IDs and map set IDs; an
  /// entry is removed only when a reply carries the same ID back.
  /// </summary>
  List<string> _currentMapCooldownRequest;
  Profile _profile;
  RalveRen _app;

  /// <summary>
  /// Starts with empty lists and a zero search time, so PvPLastSearchValid stays false until
  /// instances are loaded.
  /// </summary>
  public OutpostManager(RalveRen app, Profile profile)
  {
    _profile = profile;
    _app = app;
    _battleInstances = new List<BattleInstance>();
    PvPBattleIDs = new List<string>();
    PvPLastSearchTime = 0;
    _currentMapCooldownRequest = new List<string>();
    _app.AddManagedContainer<OutpostManager>();
  }

    /// <summary>
    /// Releases both real and fake battle instances, unregisters the managed container and drops
    /// the app and profile references, so the manager must not be used afterwards.
    /// </summary>
    public void Teardown()
    {
        _currentMapCooldownRequest.Clear();
        _currentMapCooldownRequest = null;
        ClearBattleInstances();
        ClearFakeBattleInstances();
        _app.RemoveManagedContainer<OutpostManager>();
        _app = null;
        _profile = null;        
    }

  /// <summary>
  /// A null value returns at once and leaves every earlier value in place; otherwise the search
  /// time, the PvP battle ID list and the target slot are all overwritten.
  /// </summary>
  public void Load(Json.Value jsonValue)
  {
    if(jsonValue.IsNull)
        return;
    PvPLastSearchTime = jsonValue["PvPLastSearchTime"].AsLong;

    // load list of currently available pvp battlees
    Json.Value pvpIDs = jsonValue["PvPBattleIDs"];
    // Cleared before the array is walked so that IDs from an earlier load do not remain beside the
    // new ones.
    PvPBattleIDs.Clear();
    pvpIDs.ForeachArray(delegate(int i, Json.Value v) 
    { 
      PvPBattleIDs.Add(v.AsString); 
    });

    // Load outpost slot
    Json.Value targetOutpostSlot = jsonValue["TargetOutpostSlot"];
    _targetSlotIndex = targetOutpostSlot.AsInt;
  }

  /// <summary>
  /// Tears down and removes only instances whose IsFakeBattle is false; fake battles survive this
  /// call and are released by ClearFakeBattleInstances.
  /// </summary>
  public void ClearBattleInstances()
  {
    foreach(var battleInstance in _battleInstances)
      if (battleInstance.IsFakeBattle == false)
        battleInstance.Teardown();

      // Teardown runs in the loop and removal happens afterwards, because removing items while the
      // foreach walks the list would throw.
      _battleInstances.RemoveAll(x => x.IsFakeBattle == false);
    }

  /// <summary>
  /// Counterpart of ClearBattleInstances for instances marked IsFakeBattle.
  /// </summary>
  public void ClearFakeBattleInstances()
  {
    foreach(var battleInstance in _battleInstances)
        if(battleInstance.IsFakeBattle) 
            battleInstance.Teardown();

      _battleInstances.RemoveAll(x => x.IsFakeBattle == true);
  }

  /// <summary>
  /// Replaces every real battle instance with those in the JSON array; fake instances already in
  /// the list are kept, and null entries are skipped.
  /// </summary>
  public void LoadBattleInstances(Json.Value v, ProgressionDataManager progressionManager, AssetManager assetManager, ProtoDBManager protoDB, GlobalConfigManager globalConfigs, CharacterAttributeIndex cache)
  {
    ClearBattleInstances();

    v.ForeachArray(delegate(int i, Json.Value jsonValue)
      {
        if(jsonValue.IsNull)
          return;

        BattleInstance battleInstance = new BattleInstance();
        // The attacker side is given the player controller and the defender side the AI
        // controller.
        battleInstance.Load(jsonValue, progressionManager, assetManager, protoDB, globalConfigs, cache, CharacterControllerType.PlayerCharacterController, CharacterControllerType.AICharacterControllerV2);
        AddNewBattleInstance(battleInstance);
      });
  }

  /// <summary>
  /// Sets up each defender and attacker character with the app's asset manager, prototype database
  /// and global config before the instance is stored; either list may be null and is then skipped.
  /// </summary>
  public void AddNewBattleInstance(BattleInstance battleInstance)
  {
      if (battleInstance.DefenderCharacterData != null)
      {
          foreach (CharacterInstance character in battleInstance.DefenderCharacterData)
          {
              character.Setup(_app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig());
          }
      }

      if (battleInstance.AttackerCharacters != null)
      {
          foreach (CharacterInstance character in battleInstance.AttackerCharacters)
          {
              character.Setup(_app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig());
          }
      }

    _battleInstances.Add(battleInstance);
  }

  /// <summary>
  /// Linear search by ID; returns null when no instance matches, which the start paths treat as an
  /// unknown battle.
  /// </summary>
  public BattleInstance GetBattleInstanceById(string battleID)
  {
    return _battleInstances.Find(x => x.ID == battleID);
  }

  // search for targets
  public bool FindPvPTarget(string campaignId, string mapId, string nodeId, bool force)
  {
    LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();

    // can't search back to back too quickly
    if(force == false)
    {
      // Example: a last search at 1000, a refresh cooldown of 300 and a current time of 1200 give
      // 1300 > 1200, so with at least one battle instance loaded the search is refused.
      if(PvPLastSearchValid() == true)
      {
        Helpers.QueueBasicPopup(lm.T("tf_invalid_search_time_title"),
                                lm.T("tf_invalid_search_time_body"));

        return false;
      }
    }
    else    // forcing another search, do a cost check
    {
      Profile profile = _app.GetProfile();

      List<Currency> cost = new List<Currency>();
      _app.GetCostManager().GetCost("pvp_find_targets", cost);

      if(profile.HasEnoughCurrencies(cost) == false)
      {
        Helpers.QueueBasicPopup(lm.T("tf_insufficient_funds_title"),
                                lm.T("tf_insufficient_funds_body"));

        return false;
      }
    }

    PvPNodeInstance pvpNode = _app.GetProfile().PvPNodeManager.FindNode(campaignId, mapId, nodeId);
    // The node's countdown is stopped before the request goes out; a missing node does not stop
    // the search.
    if (pvpNode != null)
    {
      pvpNode.CountdownActive = false;
    }

    // send search request
    Json.Builder searchData = new Json.Builder();
    searchData["force"] = force;
    searchData["campaignId"] = campaignId;
    searchData["nodeId"] = nodeId;
    searchData["mapId"] = mapId;
    // The reply goes to FindTargetsCallback, which makes the returned battle current.
    _profile.SendProfileTransaction(ServerBattleController, ServerFindTargets, searchData, FindTargetsCallback);

    return true;
  }

  // start a revenge battle
  public bool RevengePvP(string campaignId, string mapId, string nodeId)
  {
    LocalizationManager lm = _app.GetLocalizationManager();
    Profile profile = _app.GetProfile();

    List<Currency> cost = new List<Currency>();
    _app.GetCostManager().GetCost("pvp_find_targets", cost);

    if (profile.HasEnoughCurrencies(cost) == false)
    {
      Helpers.QueueBasicPopup(lm.T("tf_insufficient_funds_title"),
                              lm.T("tf_insufficient_funds_body"));

      return false;
    }

    PvPNodeInstance pvpNode = _app.GetProfile().PvPNodeManager.FindNode(campaignId, mapId, nodeId);
    if (pvpNode == null || !pvpNode.Paused)
    {
      Helpers.QueueBasicPopup(lm.T("tf_bad_revenge_title"),
                              lm.T("tf_bad_revenge_body"));

      return false;
    }

    Json.Builder searchData = new Json.Builder();
    searchData["force"] = true;
    searchData["campaignId"] = campaignId;
    searchData["nodeId"] = nodeId;
    searchData["mapId"] = mapId;
    searchData["superteamIndex"] = pvpNode.SuperteamId;
    _profile.SendProfileTransaction(ServerBattleController, ServerRevengePvPBattle, searchData, StartBattleCallback);

    return true;
  }

  // search for targets response
  void FindTargetsCallback(Json.Value v)
  {
    string inId = v["ID"].AsString;

    // set the outpost as being targeted
    OutpostManager mgr = _app.GetProfile().OutpostManager;
    mgr.CurrentBattleInstance = mgr.GetBattleInstanceById(inId);

    _app.GetEventManager().QueueEvent(new ObjectEvent(OutpostManager.PVPTargetsFoundEventName, inId));
  }

  /// <summary>
  /// Returns a copy of the requirement list so callers may change it; a battle without special
  /// conditions yields an empty list.
  /// </summary>
  public List<GameCondition> GetBattleRequirements(string battleProtoId)
  {
    BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
    BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
    return (conditions != null) ? new List<GameCondition>(conditions.Requirements) : new List<GameCondition>();
  }

  /// <summary>
  /// Same as GetBattleRequirements but for the restriction list.
  /// </summary>
  public List<GameCondition> GetBattleRestrictions(string battleProtoId)
  {
    BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
    BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
    return (conditions != null) ? new List<GameCondition>(conditions.Restrictions) : new List<GameCondition>();
  }

  /// <summary>
  /// Loads the battle's attacker move IDs as MoveInstance objects and returns them as status
  /// effects; IDs that fail to load are dropped by GetCombatMoves.
  /// </summary>
  public List<IStatusEffect> GetBattleAttackerEffects(string battleProtoId)
  {
    BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
    BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
    List<IStatusEffect> effects = new List<IStatusEffect>();
    if (conditions != null)
    {
      List<MoveInstance> moves = GetCombatMoves(conditions.AttackerMoves);
      for (int i = 0, iMax = moves.Count; i < iMax; ++i)
      {
        effects.Add(moves[i]);
      }
    }
    return effects;
  }

  /// <summary>
  /// Defender counterpart of GetBattleAttackerEffects.
  /// </summary>
  public List<IStatusEffect> GetBattleDefenderEffects(string battleProtoId)
  {
    BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
    BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
    List<IStatusEffect> effects = new List<IStatusEffect>();
    if (conditions != null)
    {
      List<MoveInstance> moves = GetCombatMoves(conditions.DefenderMoves);
      for (int i = 0, iMax = moves.Count; i < iMax; ++i)
      {
        effects.Add(moves[i]);
      }
    }

    return effects;
  }

  /// <summary>
  /// Convenience overload that discards the lists of failed conditions.
  /// </summary>
  public bool CanStartBattle(string battleProtoId, int superteamIndex)
  {
    List<GameCondition> requirements = null;
    List<GameCondition> restrictions = null;
    return CanStartBattle(battleProtoId, superteamIndex, out requirements, out restrictions);
  }

  /// <summary>
  /// Collects every failed condition instead of stopping at the first, so a caller can show all of
  /// them. A requirement fails when it evaluates false and a restriction fails when it evaluates
  /// true; with no special conditions both lists stay empty and the result is true.
  /// </summary>
  public bool CanStartBattle(string battleProtoId, int superteamIndex, out List<GameCondition> requirementsFailed, out List<GameCondition> restrictionsFailed)
  {
    requirementsFailed = new List<GameCondition>();
    restrictionsFailed = new List<GameCondition>();

    SuperteamInstance superteam = _profile.SuperteamManager.GetSuperteamInstanceByIndex(superteamIndex);
    DebugUtils.Assert(superteam != null, "Invalid superteam: " + superteamIndex);
    // Conditions are judged against the characters of the chosen superteam, taken from the owned
    // characters.
    List<CharacterInstance> characters = superteam.GetCharacters(_profile.CharacterManager.OwnedCharacters);

    BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
    BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
    if (conditions != null)
    {
      List<GameCondition> requirements = conditions.Requirements;
      for (int i = 0, iMax = requirements.Count; i < iMax; ++i)
      {
        GameCondition requirement = requirements[i];
        // Example: requirements A and B with B false, plus a restriction R that is true, leave
        // requirementsFailed = [B] and restrictionsFailed = [R], and the method returns false.
        if (requirement.Evaluate(_profile, characters, GameCondition.EvaluationSemanticType.Requirement) == false)
        {
          requirementsFailed.Add(requirement);
        }
      }

      List<GameCondition> restrictions = conditions.Restrictions;
      for (int i = 0, iMax = restrictions.Count; i < iMax; ++i)
      {
        GameCondition restriction = restrictions[i];
        if (restriction.Evaluate(_profile, characters, GameCondition.EvaluationSemanticType.Restriction) == true)
        {
          restrictionsFailed.Add(restriction);
        }
      }
    }

    // If no requirements failed and no restrictions failed, then we're good to go!
    return requirementsFailed.Count == 0 && restrictionsFailed.Count == 0;
  }

  /// <summary>
  /// Pairs an eligible character with the attacker moves that would affect it in a given battle.
  /// </summary>
  public class BattleAllowedCharacter
  {
      public CharacterInstance character;
      public List<IStatusEffect> battleEffects;
  }

  // returns the list of characters that will not be filtered out by the filters for this battle
  public List<BattleAllowedCharacter> GetAllowedCharactersForBattle(string battleProtoId)
  {
      List<BattleAllowedCharacter> validCharacters = new List<BattleAllowedCharacter>();

      List<CharacterInstance> ownedCharacters = _profile.CharacterManager.OwnedCharacters;

      BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
      BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
      if (conditions != null)
      {
          List<GameCondition> requirements = conditions.Requirements;
          List<GameCondition> restrictions = conditions.Restrictions;
          List<MoveInstance> attackerMoves = GetCombatMoves(conditions.AttackerMoves);

          // A single combatant object is reused and set up again for each character, so each test
          // sees only that character as the attacker.
          CombatantInstance combatant = new CombatantInstance();

          for (int i = 0, iMax = ownedCharacters.Count; i < iMax; ++i)
          {
              CharacterInstance character = ownedCharacters[i];
              if (CharacterMeetsCriteria(character, requirements, restrictions) == true)
              {
                  combatant.Setup(character, BattleManager.AttackerFactionID, CharacterControllerType.PlayerCharacterController, SuperteamInstance.SuperteamMemberRole.Any, 0.0f, null);
                  BattleAllowedCharacter result = new BattleAllowedCharacter();
                  result.character = character;
                  result.battleEffects = GetMovesAffectingCharacter(combatant, attackerMoves);
                  validCharacters.Add(result);
              }
          }
      }
    else
    {
      for (int i = 0, iMax = ownedCharacters.Count; i < iMax; ++i)
      {
        CharacterInstance character = ownedCharacters[i];
        BattleAllowedCharacter result = new BattleAllowedCharacter();
        result.character = character;
        result.battleEffects = new List<IStatusEffect>();
        validCharacters.Add(result);

      }
    }

    return validCharacters;
    }

    /// <summary>
    /// Only restrictions are checked, because the requirement list passed on is empty, against each
    /// character found by prototype ID. Passing IDs are returned in input order; when the battle
    /// has no special conditions the result is empty.
    /// </summary>
    public List<string> GetAllowedCharactersIDForBattle(string battleProtoId, string[] characterProtoID)
    {
        List<string> validCharacters = new List<string>();

        BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
        BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
        if (conditions != null)
        {
            List<GameCondition> requirements = new List<GameCondition>();
            List<GameCondition> restrictions = conditions.Restrictions;

            for (int i = 0, iMax = characterProtoID.Length; i < iMax; ++i)
            {
                CharacterInstance character = _app.GetProfile().CharacterManager.GetCharacterByProtoId(characterProtoID[i]);
                if (CharacterMeetsCriteria(character, requirements, restrictions) == true)
                {

                    validCharacters.Add(characterProtoID[i]);
                }
            }
        }

        return validCharacters;
    }

    /// <summary>
    /// Builds an attacker combatant for the character and returns the battle's attacker moves whose
    /// requirements it meets; the list is empty when the battle has no special conditions.
    /// </summary>
    public List<IStatusEffect> GetModifiersAffectingCharacter(CharacterInstance character, string battleProtoId)
  {
    BattleSpecialConditionsData data = _app.GetProgressionDataManager().BattleSpecialConditionsData;
    BattleSpecialConditionsData.BattleSpecialConditions conditions = data.GetBattleSpecialConditions(battleProtoId);
    if (conditions != null)
    {
      List<MoveInstance> attackerMoves = GetCombatMoves(conditions.AttackerMoves);
      CombatantInstance combatant = new CombatantInstance();
      combatant.Setup(character, BattleManager.AttackerFactionID, CharacterControllerType.PlayerCharacterController, SuperteamInstance.SuperteamMemberRole.Any, 0.0f, null);
      return GetMovesAffectingCharacter(combatant, attackerMoves);
    }


    return new List<IStatusEffect>();
  }

  /// <summary>
  /// Keeps input order and skips any ID for which LoadMove returns null.
  /// </summary>
  private List<MoveInstance> GetCombatMoves(List<string> moveIds)
  {
    List<MoveInstance> results = new List<MoveInstance>();
    MoveData moveData = _app.GetProgressionDataManager().MoveData;
    for (int i = 0, iMax = moveIds.Count; i < iMax; ++i)
    {
      string moveId = moveIds[i];
      MoveInstance move = moveData.LoadMove(moveId);
      if (move != null)
      {
        results.Add(move);
      }
    }

    return results;
  }

  /// <summary>
  /// Applies Filter to a single character, rather than Evaluate to a team. Returns false at the
  /// first requirement that filters false or the first restriction that filters true; two empty
  /// lists accept any character.
  /// </summary>
  public bool CharacterMeetsCriteria(CharacterInstance character, List<GameCondition> requirements, List<GameCondition> restrictions)
  {
    for (int i = 0, iMax = requirements.Count; i < iMax; ++i)
    {
      GameCondition requirement = requirements[i];
      if (requirement.Filter(character, GameCondition.EvaluationSemanticType.Requirement) == false)
      {
        return false;
      }
    }

    for (int i = 0, iMax = restrictions.Count; i < iMax; ++i)
    {
      GameCondition restriction = restrictions[i];
      if (restriction.Filter(character, GameCondition.EvaluationSemanticType.Restriction) == true)
      {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// The combatant fills every role in the execution info and the history is empty, so each move's
  /// requirements are tested against this one character as if nothing had yet happened in the
  /// battle.
  /// </summary>
  private List<IStatusEffect> GetMovesAffectingCharacter(CombatantInstance combatant, List<MoveInstance> movesToTest)
  {
    List<IStatusEffect> effects = new List<IStatusEffect>();

    List<MoveHistory> history = CombatUtils.GetMoveHistoryList(); // empty history
    MoveExecutionInfo info = CombatUtils.GetMoveExecutionInfo();
    info.actor = combatant;
    info.executionType = MoveExecutionType.Alive;
    info.history = history;
    info.instigator = combatant;
    info.owner = combatant;
    info.priorityTarget = combatant;

    for (int i = 0, iMax = movesToTest.Count; i < iMax; ++i)
    {
      MoveInstance move = movesToTest[i];
      if (move.MeetsRequirements(info) == true)
      {
        effects.Add(move);
      }
    }
    // The info and history obtained from CombatUtils are handed back with the matching Put calls
    // after the loop and must not be used past this point.
    CombatUtils.PutMoveExecutionInfo(info);
    CombatUtils.PutMoveHistoryList(history);
    return effects;
  }

  /// <summary>
  /// Checks run in a fixed order, and the first failure shows its popup and returns false. The
  /// superteam must exist, the scripted battle prototype must exist, its campaign must be found,
  /// the map must be available, the schedule must be active now, the conditions must pass, and
  /// every cost currency must be affordable. Only then is the request sent.
  /// </summary>
  public bool StartPvEFight(string scriptedBattleId, int superteamIndex)
  {
    LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();

    SuperteamInstance superteam = _profile.SuperteamManager.GetSuperteamInstanceByIndex(superteamIndex);
    if(superteam == null)
    {
      Helpers.QueueBasicPopup(lm.T("tf_invalid_superteam_title"),
                              lm.T("tf_invalid_superteam_body"));
      return false;
    }

    ScriptedBattlePrototype battlePrototypeData = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(scriptedBattleId);
    if (battlePrototypeData == null)
    {
      Helpers.QueueBasicPopup
      (
          lm.T("tf_invalid_battle_title"),
          lm.T("tf_invalid_battle_body", new string[] { "battle", scriptedBattleId })
      );
      return false;
    }

    CampaignPrototype scriptedBattleCampaign;
    int scriptedBattleMapIndex;
    string scriptedBattleNodeId;
    bool success = Helpers.GetCampaignForScriptedBattle(_app.GetProtoDB(),
                                                        _app.GetCampaignManager(),
                                                        scriptedBattleId,
                                                        out scriptedBattleCampaign,
                                                        out scriptedBattleMapIndex,
                                                        out scriptedBattleNodeId);
    if (success == false)
    {
      string text = lm.T("tf_battle_event_closed");
      Helpers.QueueBasicPopup(lm.T("tf_invalid_battle_title"), text);
      return false;
    }

    success = _app.GetCampaignManager().IsMapAvailableInCampaign(scriptedBattleCampaign, scriptedBattleMapIndex, scriptedBattleNodeId);
    if (success == false)
    {
      string text = lm.T("tf_battle_event_closed");
      Helpers.QueueBasicPopup(lm.T("tf_invalid_battle_title"), text);
      return false;
    }

    // The schedule is checked against ServerTime.Now, so a campaign outside its active window is
    // refused even when its map is listed as available.
    success = _app.GetCampaignManager().ScheduleManager.IsCampaignWithBattleIDActive(scriptedBattleCampaign, ServerTime.Now, scriptedBattleId);
    if (success == false)
    {
      string text = lm.T("tf_battle_event_closed");
      Helpers.QueueBasicPopup(lm.T("tf_invalid_battle_title"), text);
      return false;
    }

    success = CanStartBattle(scriptedBattleId, superteamIndex);
    if (success == false)
    {
      Helpers.QueueBasicPopup(lm.T("tf_dont_met_battle_conditions_title"),
                              lm.T("tf_dont_met_battle_conditions_body"));
      return false;
    }

    Profile profile = _app.GetProfile();
    // Each currency is checked on its own; the same list is then written into the request under
    // "Cost", keyed by currency type.
    List<Currency> costs = Helpers.GetBattleCost(battlePrototypeData, null);
    foreach (Currency cost in costs)
    {
      if (profile.HasEnoughCurrency(cost) == false)
      {
        Helpers.QueueBasicPopup(lm.T("tf_insufficient_funds_title"),
                                lm.T("tf_insufficient_funds_body"));
        return false;
      }
    }

    Json.Builder searchData = new Json.Builder();
    searchData["scriptedBattleID"] = scriptedBattleId;
    searchData["superteamIndex"] = superteamIndex;
    foreach (Currency cost in costs)
    {
      searchData["Cost"][cost.Type] = cost.Value;
    }

    _profile.SendProfileTransaction(ServerBattleController, ServerStartPvEBattle, searchData, StartPvEFightCallback);

    // Recorded once the request is sent so FinishBattle can report which superteam attacked.
    _attackSuperTeamId = superteamIndex;

    return true;
  }

  /// <summary>
  /// The battle whose ID the profile holds as PvEBattleID is made current first;
  /// StartBattleCallback then replaces it with the instance named in the reply when that lookup
  /// succeeds.
  /// </summary>
  private void StartPvEFightCallback(Json.Value jsonValue)
  {
    CurrentBattleInstance = GetBattleInstanceById(_app.GetProfile().ProfileData.PvEBattleID);
    StartBattleCallback(jsonValue);
  }

  /// <summary>
  /// Starts from an already loaded battle instance, checks its cost before the superteam, and sets
  /// CurrentBattleInstance before the request goes out.
  /// </summary>
  public bool StartPvPBattle(string battleId, int superteamIndex)
  {
    LocalizationManager lm = RalveRen.Instance.GetLocalizationManager();

    BattleInstance battleInstance = GetBattleInstanceById(battleId);
    if(battleInstance == null)
    {
      Helpers.QueueBasicPopup(lm.T("tf_unable_to_find_battle_title"),
                              lm.T("tf_unable_to_find_battle_body"));
      return false;
    }

    MapPrototype stage = _app.GetProtoDB().GetPrototype<MapPrototype>(battleInstance.MapID);

    MapNode node;
    // The node is looked up on the instance's map prototype; a missing node aborts with a popup.
    bool validNode = stage.Nodes.TryGetValue(battleInstance.NodeID, out node);
    if(validNode == false)
    {
      Helpers.QueueBasicPopup(lm.T("tf_unable_to_get_map_node_title"),
                              lm.T("tf_unable_to_get_map_node_body"));
      return false;
    }

    // The first battle listed on the node is taken as the scripted battle for the cost, campaign
    // and condition checks.
    string scriptedBattleId = node.Battles[0];
    ScriptedBattlePrototype battlePrototypeData = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(scriptedBattleId);
    // Unlike the PvE path, the battle instance is passed to the cost helper here.
    List<Currency> cost = Helpers.GetBattleCost(battlePrototypeData, battleInstance);
    bool canAfford = _app.GetProfile().HasEnoughCurrencies(cost);
    if (canAfford == false)
    {
      Helpers.QueueBasicPopup(lm.T("tf_insufficient_funds_title"),
                              lm.T("tf_insufficient_funds_body"));
      return false;
    }

    SuperteamInstance superteam = _profile.SuperteamManager.GetSuperteamInstanceByIndex(superteamIndex);
    if(superteam == null)
    {
      Helpers.QueueBasicPopup(lm.T("tf_invalid_superteam_title"),
                              lm.T("tf_invalid_superteam_body"));
      return false;
    }

    CampaignPrototype scriptedBattleCampaign;
    int scriptedBattleMapIndex;
    string scriptedBattleNodeId;
    bool success = Helpers.GetCampaignForScriptedBattle(_app.GetProtoDB(),
                                                        _app.GetCampaignManager(),
                                                        scriptedBattleId,
                                                        out scriptedBattleCampaign,
                                                        out scriptedBattleMapIndex,
                                                        out scriptedBattleNodeId);
    if (success == false)
    {
      string text = lm.T("tf_battle_event_closed");
      Helpers.QueueBasicPopup(lm.T("tf_invalid_battle_title"), text);
      return false;
    }

    success = _app.GetCampaignManager().IsMapAvailableInCampaign(scriptedBattleCampaign, scriptedBattleMapIndex, scriptedBattleNodeId);
    if (success == false)
    {
      string text = lm.T("tf_battle_event_closed");
      Helpers.QueueBasicPopup(lm.T("tf_invalid_battle_title"), text);
      return false;
    }

    success = _app.GetCampaignManager().ScheduleManager.IsCampaignWithBattleIDActive(scriptedBattleCampaign, ServerTime.Now, scriptedBattleId);
    if (success == false)
    {
      string text = lm.T("tf_battle_event_closed");
      Helpers.QueueBasicPopup(lm.T("tf_invalid_battle_title"), text);
      return false;
    }

    success = CanStartBattle(scriptedBattleId, superteamIndex);
    if (success == false)
    {
      Helpers.QueueBasicPopup(lm.T("tf_dont_met_battle_conditions_title"),
                              lm.T("tf_dont_met_battle_conditions_body"));
    return false;
  }

    CurrentBattleInstance = battleInstance;

    Json.Builder searchData = new Json.Builder();
    searchData["battleInstanceID"] = battleId;
    searchData["superteamIndex"] = superteamIndex;
    _profile.SendProfileTransaction(ServerBattleController, ServerStartPvPBattle, searchData, StartBattleCallback);

    _attackSuperTeamId = superteamIndex;

    return true;
  }

    /// <summary>
    /// A reply without an "error" field counts as success: the ready state is told that the server
    /// answered, the returned battle is made current and the game switches to the turn-based ready
    /// state. On failure, any listed requirements become the popup text; otherwise a generic
    /// no-battle popup is shown.
    /// </summary>
    private void StartBattleCallback(Json.Value jsonValue)
    {
        bool success = jsonValue["error"].IsNull;
        if (success)
        {
            string BattleId = jsonValue["battleID"].AsString;

            TurnBasedCombatReadyState readyState = _app.GetGameStateManager().GetState(TurnBasedCombatReadyState.StateKey) as TurnBasedCombatReadyState;
            // Runs before the battle lookup, so the ready state hears about the response even when
            // the returned ID is unknown.
            readyState.OnStartBattleServerCallResponse();

            BattleInstance battleInstance = GetBattleInstanceById(BattleId);

            DebugUtils.Assert(battleInstance != null, "Start battle returned, but battle is NULL");

            if (battleInstance != null)
            {
                CurrentBattleInstance = battleInstance;

                var turnBasedReadyState = _app.GetGameStateManager().GetState<TurnBasedCombatReadyState>(TurnBasedCombatReadyState.StateKey);
                turnBasedReadyState.InitializeState(battleInstance);
                _app.SwitchToState(TurnBasedCombatReadyState.StateKey);
            }

            // First, send event to close *any* open McSpots (e.g. battle opens)
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIHub.StartBattleSuccessEventName, null));
        }
        else
      {
            // First, send failure to everyone to close *any* open McSpots (e.g. battle opens)
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(VersusUIHub.StartBattleFailEventName, null));

            // Each requirement entry adds one line of the form "string: value" followed by a
            // newline; two entries give a two-line description.
            if (!jsonValue["requirements"].IsEmpty)
            {
                string title = "Unable to Battle";
                string description = string.Empty;

                jsonValue["requirements"].ForeachArray(
                    delegate(int i, Json.Value value)
                    {
                        description += value["string"].AsString + ": " + value["value"].AsString + "\n";
                    });

                Helpers.QueueBasicPopup(title, description);
                // Only this branch queues StartBattleFailed; the generic failure popup below does
                // not.
                _app.GetEventManager().QueueEvent(new ObjectEvent(OutpostManager.StartBattleFailed, null));
            }
            else
            {
                LocalizationManager lm = _app.GetLocalizationManager();
                string noBattleTitle = lm.T("tf_no_battle_title");
                string noBattleBody = lm.T("tf_no_battle_body");

                Helpers.QueueBasicPopup(noBattleTitle, noBattleBody);
            }
        }
    }

    /// <summary>
    /// Stamps the attacking superteam and both sides' power into the model's results, then sends
    /// them with this manager's CurrentBattleInstance ID, so that instance must still be set.
    /// CurrentBattleInstance is cleared whether or not the request was sent, and the superteam
    /// index goes back to -1 after sending.
    /// </summary>
    public bool FinishBattle(BattleModel battleModel)
    {
        BattleResultData battleResults = battleModel.BattleResults;
        battleResults.AttackerSuperTeamID = _attackSuperTeamId;
        battleResults.AttackerPowerScore = battleModel.CurrentBattleInstance.GetAttackersPower();
        battleResults.DefenderPowerScore = battleModel.CurrentBattleInstance.GetDefendersPower();
        if (battleResults != null)
      {
            Json.Builder battleStateData = new Json.Builder();
            battleStateData["battleInstanceID"] = CurrentBattleInstance.ID;
            battleStateData["battleResults"] = battleResults.Store(this);
            _profile.SendProfileTransaction(ServerBattleController, ServerFinishBattle, battleStateData, FinishBattleCallback);

            _attackSuperTeamId = -1;
        }

        CurrentBattleInstance = null;

        return (battleResults != null);
    }

  /// <summary>
  /// The string serves both as the scripted battle prototype ID and as the battleInstanceID sent to
  /// the server. The battle cost and the auto-resolve cost are each checked currency by currency
  /// and written under "Cost" and "AutoResolveCost".
  /// </summary>
  public bool AutoResolve(string battleInstance)
  {
    ScriptedBattlePrototype battlePrototypeData = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleInstance);
    List<Currency> cost = Helpers.GetBattleCost(battlePrototypeData, null);
    foreach (Currency c in cost)
    {
      if (_profile.HasEnoughCurrency(c) == false)
      {
        Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_insufficient_funds_title"),
                                _app.GetLocalizationManager().T("tf_insufficient_funds_body"));
        return false;
      }
    }

      Json.Builder savedBattleData = new Json.Builder();
      savedBattleData["battleInstanceID"] = battleInstance;
      foreach (Currency c in cost)
      {
          savedBattleData["Cost"][c.Type] = c.Value;
      }

      List<Currency> costRS = Helpers.GetBattleAutoResolveCost(battlePrototypeData, null);
      foreach (Currency c in costRS)
      {
          if (_profile.HasEnoughCurrency(c) == false)
          {
              Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_insufficient_funds_title"),
                                      _app.GetLocalizationManager().T("tf_insufficient_funds_body"));
              return false;
          }
      }

      foreach (Currency c in costRS)
      {
          savedBattleData["AutoResolveCost"][c.Type] = c.Value;                            
      }

      _profile.SendProfileTransaction(ServerBattleController, ServerAutoResolve, savedBattleData, FinishAutoResolveCallback);

      // Cleared as soon as the request is sent; the result arrives through
      // FinishAutoResolveCallback rather than through a current battle.
      CurrentBattleInstance = null;

      return true;
  }

  /// <summary>
  /// Builds a fresh BattleResultData from the reply, tracks it and queues it with
  /// AutoResolveEventName; Conquered starts as true but is overwritten by the reply's value.
  /// </summary>
  private void FinishAutoResolveCallback(Json.Value jsonValue)
  {
    Json.Value rewards = jsonValue["Rewards"];

    BattleResultData results = new BattleResultData();
    results.Conquered = true;

    results.Rewards.Clear();
    // Rewards are read only when the field is an array; anything else leaves the list empty.
    if (rewards.IsArray == true)
    {
      rewards.ForeachArray(delegate(int i, Json.Value value)
      {
        results.Rewards.Add(RewardFactory.CreateFromJson(value));
      });
    }

    results.Conquered = jsonValue["Conquered"].AsBoolean;
    results.ScriptedBattleID = jsonValue["ScriptedBattleID"].AsString;
    results.IsPVP = jsonValue["IsPVP"].AsBoolean;
    results.IsSurvivalMode = jsonValue["IsSurvivalMode"].AsBoolean;
    results.MatchmakingBand = jsonValue["MatchmakingBand"].AsString;
    results.CampaignId = jsonValue["CampaignId"].AsString;
    results.NodeId = jsonValue["NodeId"].AsString;
    results.MapId = jsonValue["MapId"].AsString;
    results.BattleID = jsonValue["BattleID"].AsString;
    _app.GetTrackingManager().TrackAutoResolve(results); 

    _app.GetEventManager().QueueEvent(new ObjectEvent(OutpostManager.AutoResolveEventName, results));
  }

  /// <summary>
  /// Unlike the auto-resolve path, this writes into the BattleResultData held by the battle
  /// manager's current model, so every holder of that object sees the server's final values. The
  /// battle ID here comes from the lowercase "battleID" field.
  /// </summary>
  private void FinishBattleCallback(Json.Value jsonValue)
  {
    Json.Value rewards = jsonValue["Rewards"];

      BattleResultData results = RalveRen.Instance.GetBattleManager().BattleModel.BattleResults;

      results.Rewards.Clear();
      if (rewards.IsArray == true)
      {
          rewards.ForeachArray(delegate(int i, Json.Value value)
          {
              results.Rewards.Add(RewardFactory.CreateFromJson(value));
          });
      }

      results.Conquered = jsonValue["Conquered"].AsBoolean;
      results.ScriptedBattleID = jsonValue["ScriptedBattleID"].AsString;
      results.IsPVP = jsonValue["IsPVP"].AsBoolean;
      results.IsSurvivalMode = jsonValue["IsSurvivalMode"].AsBoolean;
      results.MatchmakingBand = jsonValue["MatchmakingBand"].AsString;
      results.CampaignId = jsonValue["CampaignId"].AsString;
      results.NodeId = jsonValue["NodeId"].AsString; // Field Name
      results.MapId = jsonValue["MapId"].AsString;   // Field Name

      results.BattleID = jsonValue["battleID"].AsString;

      results.AttackerPowerScore = jsonValue["AttackerPowerScore"].AsInt;
      results.DefenderPowerScore = jsonValue["DefenderPowerScore"].AsInt;

      // Victory point fields are read only for PvP results and otherwise keep their earlier
      // values.
      if (results.IsPVP)
      {
          results.AttackerVictoryPointCount = jsonValue["AttackerVictoryPointCount"].AsInt;
          results.DefenderVictoryPointCount = jsonValue["DefenderVictoryPointCount"].AsInt;
          results.AttackerVictoryPointGain = jsonValue["AttackerVictoryPointGain"].AsInt;
          results.DefenderVictoryPointGain = jsonValue["DefenderVictoryPointGain"].AsInt;
      }

      // In survival mode the per-character status maps are read, a conquered node is counted, and
      // the survival data is fetched again.
      if (results.IsSurvivalMode)
      {
          results.AttackerCharacterStatus = jsonValue["attackCharacterStatus"].AsObjectDictionary<CharacterStatusData>(CharacterStatusData.FromJson);
          results.DefenderCharacterStatus = jsonValue["defendCharacterStatus"].AsObjectDictionary<CharacterStatusData>(CharacterStatusData.FromJson);

          if (results.Conquered == true)
          {
              _app.GetSurvivalModeManager().IncrementNumNodesCleared();
          }

          _app.GetSurvivalModeManager().RefetchData();
      }

      _app.GetEventManager().QueueEvent(new ObjectEvent(OutpostManager.BattleFinishedEventName, results));
  }

  /// <summary>
  /// Works like AutoResolve, except that each currency must cover autoResolveCount runs while the
  /// request carries the cost of one run plus the count. Example: a cost of 5 in one currency and a
  /// count of 3 requires 15 of it.
  /// </summary>
  public bool MultiAutoResolve(string battleInstance, int autoResolveCount)
  {
    ScriptedBattlePrototype battlePrototypeData = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleInstance);
    List<Currency> cost = Helpers.GetBattleCost(battlePrototypeData, null);
    foreach (Currency c in cost)
    {
      if (_profile.HasEnoughCurrency(c.Type, autoResolveCount * c.Value) == false)
      {
        Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_insufficient_funds_title"),
                                _app.GetLocalizationManager().T("tf_insufficient_funds_body"));
        return false;
      }
    }

      Json.Builder savedBattleData = new Json.Builder();
      savedBattleData["battleInstanceID"] = battleInstance;
      savedBattleData["AutoResolveCount"] = autoResolveCount;
      foreach (Currency c in cost)
      {
          savedBattleData["Cost"][c.Type] = c.Value;
      }

      List<Currency> costRS = Helpers.GetBattleAutoResolveCost(battlePrototypeData, null);

      foreach (Currency c in costRS)
      {
          if (_profile.HasEnoughCurrency(c.Type, autoResolveCount * c.Value) == false)
          {
              Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_insufficient_funds_title"),
                                      _app.GetLocalizationManager().T("tf_insufficient_funds_body"));
              return false;
          }
      }
      foreach (Currency c in costRS)
      {
          savedBattleData["AutoResolveCost"][c.Type] = c.Value;
      }
                  
    _profile.SendProfileTransaction(ServerBattleController, ServerMultiAutoResolve, savedBattleData, FinishAutoResolveCallback);

    CurrentBattleInstance = null;

    return true;
  }

    /// <summary>
    /// True means a search is still on cooldown: at least one battle instance is loaded and the
    /// last search time plus findTargetsRefreshCooldown is still later than ServerTime.Now. With no
    /// instances it is always false.
    /// </summary>
    public bool PvPLastSearchValid()
    {
        bool hasError = false;
        
        long curTime = ServerTime.Now;

        if (_battleInstances.Count > 0 &&
            (PvPLastSearchTime + _app.GetGlobalConfig().findTargetsRefreshCooldown) > curTime)
        {
            hasError = true;
        }            

        return hasError;
    }
  
    /// <summary>
    /// Replaces costs with a new list filled by the profile's cost lookup. The result is true only
    /// when the lookup succeeds and every currency in it is affordable; a successful lookup that
    /// returns no currencies yields true.
    /// </summary>
    private bool HasEnoughCurrency(string costId, ref List<Currency> costs)
    {
        bool hasEnough = false;

        Profile profile = _app.GetProfile();

        costs = new List<Currency>();

        if (profile.GetCost(costId, costs))
        {
            hasEnough = true;

            foreach (Currency cost in costs)
                hasEnough &= profile.HasEnoughCurrency(cost);
        }

        return hasEnough;
    }

  /// <summary>
  /// The reply is handled by GetBattleReplaySuccess.
  /// </summary>
  public void LoadBattleReplay(string battleReplayId)
  {
    Json.Builder jbuilder = new Json.Builder();
    jbuilder["battleReplayId"] = battleReplayId;

    _profile.SendProfileTransaction(
        ServerBattleController,
        ServerLoadBattleReplay,
        jbuilder,
        GetBattleReplaySuccess);

  }

  /// <summary>
  /// The replay is passed on unparsed, as the encoded string from the "Replay" field, with
  /// BattleReplayLoadedEventName.
  /// </summary>
  private void GetBattleReplaySuccess(Json.Value value)
  {
    string encodedReplay = value["Replay"].AsString;
    _app.GetEventManager().QueueEvent(new ObjectEvent(BattleReplayLoadedEventName, encodedReplay));
  }

  private BattleInstance CreateNewBattleInstance()
  {
    return new BattleInstance();
  }

  /// <summary>
  /// Picks the normal campaign active now and its last available map for the mode last used. If
  /// that mode has no available map and is not mode 0, mode 0 is saved as the new last-used mode
  /// and tried; any index still out of range becomes 0. Example: mode 1 yields -1 and mode 0 yields
  /// 2, so the third map's ID for mode 0 is returned.
  /// </summary>
  public void GetNextCampaignAndMap(RalveRen app, out string campaignID, out string mapID)
  {
    OptionsManager optionsManager = app.GetOptionsManager();
    CampaignManager campaignManager = app.GetCampaignManager();
    int lastUsedMode = MapWatchtowerRoom.GetLastUsedCampaignMode(optionsManager);
    CampaignPrototype campaign = campaignManager.GetCurrentlyActiveCampaign(CampaignType.Normal);
    int mapIndex = campaignManager.GetLastAvailableCampaignMapIndex(campaign, lastUsedMode);

    // Fall back to normal mode if we don't have a valid mode
    if (mapIndex < 0 && lastUsedMode != 0)
    {
      lastUsedMode = 0;
      MapWatchtowerRoom.SetLastUsedCampaignMode(optionsManager, lastUsedMode);
      mapIndex = campaignManager.GetLastAvailableCampaignMapIndex(campaign, lastUsedMode);
    }

    // Fall back to first map
    if (mapIndex < 0 || mapIndex >= campaign.Maps.Length)
    {
      mapIndex = 0;
    }

    mapID = campaign.Maps[mapIndex].GetMapID(lastUsedMode);
    campaignID = campaign.ProtoID;
  }

    /// <summary>
    /// Per battle instance counts filled by CoolDownDataCallback and published with
    /// CoolDownDataEventName.
    /// </summary>
    public class CoolDownData
    {
        public string BattleInstanceID;
        public int DailyRefreshCount;
        public int DailyBattleFought;
  }

  /// <summary>
  /// Does nothing while a query for the same ID is pending; the ID is cleared from the pending list
  /// when a reply carrying it arrives.
  /// </summary>
  public void GetCoolDownData(string battleInstance)
  {
    if(_currentMapCooldownRequest.Contains(battleInstance))
      return;

    _currentMapCooldownRequest.Add(battleInstance);

    Json.Builder searchData = new Json.Builder();
    searchData["battleInstanceID"] = battleInstance;
    _profile.SendProfileTransaction(ServerBattleController, ServerGetCooldownData, searchData, CoolDownDataCallback, null, false);
  }

  /// <summary>
  /// Reads the counts and ID from the reply, clears the pending entry and raises the event with
  /// TriggerEvent, where the battle callbacks use QueueEvent.
  /// </summary>
  private void CoolDownDataCallback(Json.Value jsonValue)
  {
    Json.Value value = jsonValue;

    OutpostManager.CoolDownData data = new OutpostManager.CoolDownData();
    data.DailyRefreshCount = value["RefreshCount"].AsInt;
    data.DailyBattleFought = value["BattleFought"].AsInt;
    data.BattleInstanceID = value["BattleInstanceID"].AsString;

    if (_currentMapCooldownRequest.Contains(data.BattleInstanceID))
      _currentMapCooldownRequest.Remove(data.BattleInstanceID);

    _app.GetEventManager().TriggerEvent(new ObjectEvent(OutpostManager.CoolDownDataEventName, data));
  }
  
  /// <summary>
  /// Sends one currency as the "Cost" object; a successful reply is tracked and then parsed like a
  /// cooldown query, so it must carry the same fields.
  /// </summary>
  public void RefreshBattle(string battleInstance, Currency cost)
  {
    Json.Builder searchData = new Json.Builder();
    searchData["battleInstanceID"] = battleInstance;
    searchData["Cost"][cost.Type] = cost.Value;
    _profile.SendProfileTransaction(ServerBattleController, ServerRefreshBattle, searchData, RefreshBattleCallback, null, false);
  }

  private void RefreshBattleCallback(Json.Value jsonValue)
  {
    if(jsonValue["error"].IsNull == true)
    {
      _app.GetTrackingManager().TrackHeroicBattleRefresh(jsonValue);
      CoolDownDataCallback(jsonValue);
    }
    else
    {
        Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_refresh_failed_title"),
                                _app.GetLocalizationManager().T("tf_refresh_failed_body"));
    }
  }

  /// <summary>
  /// Per map set counters and cooldown end time, filled by MapCoolDownDataCallback and published
  /// with MapCoolDownDataEventName.
  /// </summary>
  public class MapCoolDownData
  {
    public string MapSetId;
    public int DailyBattlesFought;
    public long CooldownEndTime;
    public int ResetCount;
  }

  /// <summary>
  /// Shares the pending list with GetCoolDownData, so a map set ID equal to a pending battle
  /// instance ID is also skipped.
  /// </summary>
  public void GetMapCoolDownData(string mapSetId)
  {
    if (_currentMapCooldownRequest.Contains(mapSetId))
        return;

    _currentMapCooldownRequest.Add(mapSetId);

    Json.Builder searchData = new Json.Builder();
    searchData["mapSetId"] = mapSetId;
    _profile.SendProfileTransaction(ServerBattleController, ServerGetMapCooldownData, searchData, MapCoolDownDataCallback, null, false);
  }

  /// <summary>
  /// Map set counterpart of CoolDownDataCallback, also used to publish the replies to refresh and
  /// reset requests.
  /// </summary>
  private void MapCoolDownDataCallback(Json.Value jsonValue)
  {
    Json.Value value = jsonValue;

    OutpostManager.MapCoolDownData data = new OutpostManager.MapCoolDownData();
    data.MapSetId = value["MapSetId"].AsString;
    data.DailyBattlesFought = value["DailyBattlesFought"].AsInt;
    data.CooldownEndTime = value["CooldownEndTime"].AsLong;
    data.ResetCount = value["ResetCount"].AsInt;
      
    if (_currentMapCooldownRequest.Contains(data.MapSetId))
        _currentMapCooldownRequest.Remove(data.MapSetId);

    _app.GetEventManager().TriggerEvent(new ObjectEvent(OutpostManager.MapCoolDownDataEventName, data));
  }

  /// <summary>
  /// A successful reply is parsed by MapCoolDownDataCallback, so listeners receive the updated
  /// cooldown through MapCoolDownDataEventName.
  /// </summary>
  public void RefreshMap(string mapSetId, Currency cost)
  {
    Json.Builder searchData = new Json.Builder();
    searchData["mapSetId"] = mapSetId;
    searchData["Cost"][cost.Type] = cost.Value;
    _profile.SendProfileTransaction(ServerBattleController, ServerRefreshMap, searchData, RefreshMapCallback, null, false);
  }

  private void RefreshMapCallback(Json.Value jsonValue)
  {
    if (jsonValue["error"].IsNull == true)
    {
      MapCoolDownDataCallback(jsonValue);
    }
    else
    {
        Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_refresh_failed_title"),
                                _app.GetLocalizationManager().T("tf_refresh_failed_body"));
    }
  }

  /// <summary>
  /// Follows the same flow as RefreshMap, with its own server action and its own failure popup.
  /// </summary>
  public void ResetMapBattleCount(string mapSetId, Currency cost)
  {
    Json.Builder searchData = new Json.Builder();
    searchData["mapSetId"] = mapSetId;
    searchData["Cost"][cost.Type] = cost.Value;

    _profile.SendProfileTransaction(ServerBattleController, ServerResetMapBattleCount, searchData, ResetMapCountCallback, null, false);
  }

  private void ResetMapCountCallback(Json.Value jsonValue)
  {
    if (jsonValue["error"].IsNull == true)
    {
      MapCoolDownDataCallback(jsonValue);
    }
    else
    {
        Helpers.QueueBasicPopup(_app.GetLocalizationManager().T("tf_map_reset_failed_title"),
                                _app.GetLocalizationManager().T("tf_map_reset_failed_body"));
    }
  }
}
