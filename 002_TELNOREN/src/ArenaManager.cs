/*
 * Runs a battle made of a sequence of encounters against one attacking team. Setup builds the
 * EncounterInstance and subscribes to battle events; CombatBeginEvent then starts encounter 0 and
 * announces the simulation, and Update advances play whenever input is accepted and no moves are
 * pending. Each encounter pushes its defender team into the BattleModel, applies battle moves and
 * fires move updates in a fixed order. EndEncounter increments CurrentEncounter, which Update uses
 * to start the next encounter. When every encounter has run or the attackers resign, rewards are
 * recorded and SimArenaFinishEvent is sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArenaManager : IEventListener, IBattleSim {
    public static readonly string SimArenaBeginEvent = "SimArenaBeginEvent";
    public static readonly string SimArenaFinishEvent = "SimArenaFinishEvent";

    public EncounterInstance Encounter {
        get {
            return _encounter;
        }
    }

    public int MaxEncounters {
        get {
            return _maxEncounters;
        }
    }

    /// <summary>
    /// Uses an exact comparison: with three encounters, the third EndEncounter raises
    /// CurrentEncounter to 3 and the arena is complete. Attacker resignation ends it earlier.
    /// </summary>
    public bool ArenaComplete {
        get {
            return _battleModel.CurrentEncounter == _maxEncounters || _battleModel.Attackers.HasResigned;
        }
    }

    /// <summary>
    /// Set by Setup and cleared by Teardown, so Teardown can tell whether listeners were
    /// registered.
    /// </summary>
    public bool ArenaInitialized {
        get {
            return _protoDB != null;
        }
    }

    /// <summary>
    /// Must run before any event arrives. The move lists are kept by reference and applied later:
    /// defender moves to every encounter's defenders, attacker moves once, at encounter 0.
    /// </summary>
    public void Setup(RalveRen app, BattleInstance battleInstance, List<string> attackerMoves, List<string> defenderMoves, BattleModel battleModel) {
        _battleModel = battleModel;
        _globalConfig = app.GetGlobalConfig();
        _protoDB = app.GetProtoDB();
        _battleInstance = battleInstance;
        _maxEncounters = battleInstance.Encounters.Count;
        _encounterRunning = false;
        _arenaRunning = false;

        _attackerMoves = attackerMoves;
        _defenderMoves = defenderMoves;

        _encounter = new EncounterInstance();
        _encounter.Setup(_battleModel, _globalConfig, _protoDB, app.GetCharacterAttributeIndex());
        _battleModel.CurrentEncounter = 0;

        EventManager em = _battleModel.EventManager;
        em.AddListener(this, BattleManager.CombatBeginEvent);
        em.AddListener(this, BattleManager.CombatFinishedTransitionEvent);
        em.AddListener(this, BattleManager.ResignDefendersEvent);
        em.AddListener(this, BattleManager.RequestSelectAbilityEvent);
        em.AddListener(this, BattleManager.DidSelectAbilityAndEnemyEvent);
        em.AddListener(this, BattleManager.ChangeAutoModeEvent);
        em.AddListener(this, BattleManager.ChangeAnimationSpeedEvent);
    }

    public void Teardown() {
        if(ArenaInitialized) {
            EventManager em = _battleModel.EventManager;
            em.DetachListener(this, BattleManager.CombatBeginEvent);
            em.DetachListener(this, BattleManager.CombatFinishedTransitionEvent);
            em.DetachListener(this, BattleManager.ResignDefendersEvent);
            em.DetachListener(this, BattleManager.RequestSelectAbilityEvent);
            em.DetachListener(this, BattleManager.DidSelectAbilityAndEnemyEvent);
            em.DetachListener(this, BattleManager.ChangeAutoModeEvent);
            em.DetachListener(this, BattleManager.ChangeAnimationSpeedEvent);

            _protoDB = null;

            if(_encounter != null) {
                _encounter.Teardown();
                _encounter = null;
            }
        }
        _battleInstance = null;
    }

    /// <summary>
    /// ResignDefendersEvent force-resigns only the current encounter's defenders.
    /// RequestSelectAbilityEvent is passed on as ShouldSelectAbilityEvent only while no recall has
    /// been triggered. ChangeAutoModeEvent data must be a boxed bool, since it is unboxed with a
    /// cast. Always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt) {
        string eventName = evt.GetName();

        if(eventName == BattleManager.CombatBeginEvent) {
            StartArena();
            this.ConstructAndSendSimStartEvent();
        } else if(eventName == BattleManager.CombatFinishedTransitionEvent) {
            _waitingForCombatTransitionToFinish = false;
        } else if(eventName == BattleManager.ResignDefendersEvent) {
            _battleModel.EncounterDefenders[_battleModel.CurrentEncounter].ForceResign();
        } else if(eventName == BattleManager.RequestSelectAbilityEvent) {
            CombatantInstance character = evt.GetData() as CombatantInstance;
            if(_battleModel.RecallTrigger == false) {
                _battleModel.EventManager.TriggerEvent(new ObjectEvent(BattleManager.ShouldSelectAbilityEvent, character));
            }
        } else if(eventName == BattleManager.DidSelectAbilityAndEnemyEvent) {
            AbilitySelectionData data = evt.GetData() as AbilitySelectionData;
            this.OnAbilitySelected(data.characterID, data.priorityTargetID, data.abilityProtoID);
        } else if(eventName == BattleManager.ChangeAutoModeEvent) {
            bool auto = (bool)evt.GetData();
            this.OnSetAutoController(auto);
        }
        return false;
    }

    public void PassDecisionToController(string abilityID, string priorityTargetID) {
        Encounter.PassDecisionToController(abilityID, priorityTargetID);
    }

    /// <summary>
    /// Largest defender count across all encounters, or 0 when there are none. For encounters with
    /// 2, 4 and 3 defenders it returns 4.
    /// </summary>
    public int GetMaxDefenderCount() {
        int maxDefenders = 0;
        for (int i = 0; i < _battleInstance.Encounters.Count; ++i) {
            maxDefenders = _battleInstance.Encounters[i].Defenders.Count > maxDefenders ? _battleInstance.Encounters[i].Defenders.Count : maxDefenders;
        }
        return maxDefenders;
    }

    /// <summary>
    /// Runs right after StartArena, so _encounter.Defenders is the first encounter's team. Defender
    /// cached data is merged into the attacker dictionary through the indexer, so a defender that
    /// shares an id overwrites the attacker entry.
    /// </summary>
    private void ConstructAndSendSimStartEvent() {
        Dictionary<string, CharacterInstance.CachedData> attackerCda = _battleModel.Attackers.GetCharacterInstanceCachedDataDictionary();
        List<Dictionary<string, CharacterInstance.CachedData>> defenderCda = new List<Dictionary<string, CharacterInstance.CachedData>>();
        Dictionary<string, CharacterInstance.CachedData> defenderCdaFirstEncounter = _encounter.Defenders.GetCharacterInstanceCachedDataDictionary();
        defenderCda.Add(defenderCdaFirstEncounter);
            
        for (int byEncounter = 0; byEncounter < defenderCda.Count; ++byEncounter) {
            Dictionary<string, CharacterInstance.CachedData> cdaList = defenderCda[byEncounter];
            foreach (KeyValuePair<string, CharacterInstance.CachedData> entry in cdaList) {
                attackerCda[entry.Key] = entry.Value;
            }
        }

        // Attacker ids are added with Add, which throws on a duplicate id. Defender health then
        // uses the indexer, replacing any attacker entry with the same id.
        Dictionary<string, int> initialHealth = new Dictionary<string, int>();
        Dictionary<string, List<StatusEffectTimelineData>> statusEffects = new Dictionary<string, List<StatusEffectTimelineData>>();
        for(int i = 0; i < _battleModel.Attackers.TeamMembers.Count; ++i) {
            CombatantInstance c = _battleModel.Attackers.TeamMembers[i];
            string id = c.Id;
            int startingHealth = c.CurrentHealth;

            initialHealth.Add(id, startingHealth);
        }

        for(int i = 0; i < _encounter.Defenders.TeamMembers.Count; ++i) {
            CombatantInstance c = _encounter.Defenders.TeamMembers[i];
            string id = c.Id;
            int startingHealth = c.CurrentHealth;
            // Each defender gets an empty status-effect list; attackers get no entry in
            // statusEffects.
            List<StatusEffectTimelineData> se = new List<StatusEffectTimelineData>();

            // set health
            initialHealth[id] = startingHealth;

            // dict the status effects
            statusEffects[id] = se;
        }

        SimArenaBeginData data = new SimArenaBeginData(attackerCda, initialHealth, statusEffects);
        _battleModel.EventManager.TriggerEvent(new ObjectEvent(ArenaManager.SimArenaBeginEvent, data));
    }

    private void ConstructAndSendSimEndEvent() {
        bool attackerWon;
        // The attackers win unless they resigned, either because every member is dead or recalled
        // or because of a forced resign such as a recall.
        if(_battleModel.Attackers.HasResigned == false) {
            attackerWon = true;
        } else {
            attackerWon = false;
        }
        SimArenaFinishData data = new SimArenaFinishData(attackerWon);
        _battleModel.EventManager.TriggerEvent(new ObjectEvent(ArenaManager.SimArenaFinishEvent, data));
    }

    /// <summary>
    /// A missing attacker team also counts as complete. AutoWin is checked only to log an error and
    /// call Application.Quit; the returned value is unaffected.
    /// </summary>
    private bool IsEncounterComplete() {
        bool encounterComplete = false;
        if(_battleModel.Attackers == null || _encounter.EncounterComplete) {
            encounterComplete = true;
        }
        if(_battleModel.AutoWin) {
            Debug.LogError("AutoWin should never be true");
            Application.Quit();
        }
        return encounterComplete;
    }

    /// <summary>
    /// The cooldown adjustment must follow StartEncounter, which pushes the defenders and applies
    /// the battle moves that the first-turn lookup and its move list rely on.
    /// </summary>
    private void StartArena() {
        _arenaRunning = true;
        _battleModel.CurrentEncounter = 0;
        StartEncounter(_battleModel.CurrentEncounter, _battleInstance, _globalConfig);

        // hack
        ApplyFudgeFirstCharacterAbilityCooldownHack();
    }

    /// <summary>
    /// Finds who acts first among the current combatants and calls AdjustCooldown(1) on each of
    /// that combatant's moves that has a cooldown and is currently cooling down. Nothing happens if
    /// no combatant is found.
    /// </summary>
    private void ApplyFudgeFirstCharacterAbilityCooldownHack() {
        List<CombatantInstance> combatants = new List<CombatantInstance>();
        _battleModel.GetCurrentCombatants(combatants);
        CombatantInstance firstCombatant = SpeedInstance.CalculateNextCombatantInList(combatants);

        if (firstCombatant != null) {
            List<MoveInstance> firstCombatantMoves = firstCombatant.MoveList;

            for (int i = 0; i < firstCombatantMoves.Count; ++i) {
                if (firstCombatantMoves[i].Cooldown > 0 && firstCombatantMoves[i].CurrentCooldown > 0) {
                    firstCombatantMoves[i].AdjustCooldown(1);
                }
            }
        }
    }

    public void Update() {
        // Stays idle until the arena is running, attackers exist and the combat transition has
        // finished.
        if(!_arenaRunning || _battleModel.Attackers == null || _waitingForCombatTransitionToFinish)
            return;

        // Also waits while input is closed or move history is still queued, so the encounter never
        // steps on top of pending moves.
        if (!_battleModel.AcceptingInput || _battleModel.MoveHistoryCount > 0) {
            return;
        }

        // A running encounter is closed before the battle ends, so the EndEncounter move updates
        // fire before EndBattle's.
        if (ArenaComplete) {
            if(_encounterRunning) {
                EndEncounter();
            }
            EndBattle();
        } else {
            if(!_encounterRunning) {
                // Starts the encounter at CurrentEncounter after the previous one has ended.
                // StartEncounter sets the transition wait flag, which makes later calls return
                // early until CombatFinishedTransitionEvent arrives.
                StartEncounter(_battleModel.CurrentEncounter, _battleInstance, _globalConfig);
            }
            bool encounterComplete = IsEncounterComplete();
            if(encounterComplete) {
                EndEncounter();
            } else {
                bool updateAgain = false;
                // Keeps stepping the encounter within this call for as long as
                // EncounterInstance.Update returns true.
                do {                
                    updateAgain = _encounter.Update();
                } while(updateAgain);
            }
        }
    }

    /// <summary>
    /// Clearing _arenaRunning makes later Update calls return at once. Rewards are computed before
    /// the finish event, so BattleResults is filled in before SimArenaFinishEvent goes out.
    /// </summary>
    private void EndBattle() {
        _arenaRunning = false;
        _battleModel.CallMoveUpdate(MoveExecutionType.EndBattle);
        _waitingForCombatTransitionToFinish = true;
        CalculateBattleRewards();
        this.ConstructAndSendSimEndEvent();
    }

    /// <summary>
    /// Snapshots every attacker and the current encounter's defenders into BattleResults and counts
    /// attackers that have ever died. Conquered is set when the defenders' recorded health sums to
    /// 0 or less; defenders at 0 and 5 sum to 5, so the result is not conquered.
    /// </summary>
    private void CalculateBattleRewards() {
        _battleModel.BattleResults.NumberOfDeath = 0;
        for(int i = 0; i < _battleModel.Attackers.TeamMembers.Count; ++i) {
            CombatantInstance c = _battleModel.Attackers.TeamMembers[i];
            _battleModel.BattleResults.AttackerCharacterStatus[c.Id] = CharacterStatusData.CreateFromCombatant(c);

            if(c.HasBeenDead) {
                _battleModel.BattleResults.NumberOfDeath++;
            }
        }

        for(int i = 0; i < _encounter.Defenders.TeamMembers.Count; ++i) {
            CombatantInstance c = _encounter.Defenders.TeamMembers[i];
            _battleModel.BattleResults.DefenderCharacterStatus[c.Id] = CharacterStatusData.CreateFromCombatant(c);
        }

        int defenderHealthRemaining = 0;
        for(int i = 0; i < _encounter.Defenders.TeamMembers.Count; ++i) {
            CombatantInstance c = _encounter.Defenders.TeamMembers[i];
            defenderHealthRemaining += _battleModel.BattleResults.DefenderCharacterStatus[c.Id].Health;
        }
        _battleModel.BattleResults.Conquered = defenderHealthRemaining <= 0;
    }

    /// <summary>
    /// Each defender slot is resolved by matching CharacterID in battle.DefenderCharacterData. Move
    /// updates fire in this order: BeginBattle and an Alive call per attacker (encounter 0 only),
    /// then an Alive call per defender, then BeginEncounter.
    /// </summary>
    private void StartEncounter(int index, BattleInstance battle, GlobalConfigManager globalConfig) {
        _encounterRunning = true;
        _waitingForCombatTransitionToFinish = true;
        EncounterLayoutData encounter = battle.Encounters[index];
        List<CharacterInstance> defenders = new List<CharacterInstance>(encounter.Defenders.Count);
        for(int i = 0; i < encounter.Defenders.Count; ++i) {
            EncounterCharacterSlotMapping mapping = encounter.Defenders[i];
            CharacterInstance inst = battle.DefenderCharacterData.Find(c => c.ID == mapping.CharacterID);
            defenders.Add(inst);
        }
        ArenaTeamInstance defenderTeam = _battleModel.PushDefenders(battle, defenders);
        _encounter.Start(defenderTeam, battle, index);

        this.ApplyBattleMoves(_defenderMoves, defenderTeam.TeamMembers);

        if(index == 0) {
            List<CombatantInstance> attackers = _battleModel.Attackers.TeamMembers;
            this.ApplyBattleMoves(_attackerMoves, attackers);

            _battleModel.CallMoveUpdate(MoveExecutionType.BeginBattle);
            for(int i = 0; i < attackers.Count; ++i) {
                _battleModel.CallMoveUpdate(MoveExecutionType.Alive, attackers[i]);
            }
        }

        // alive check defenders
        for(int i = 0; i < defenderTeam.TeamMembers.Count; ++i) {
            _battleModel.CallMoveUpdate(MoveExecutionType.Alive, defenderTeam.TeamMembers[i]);
        }

        _battleModel.CallMoveUpdate(MoveExecutionType.BeginEncounter);
    }

    /// <summary>
    /// EndEncounter move updates fire before the encounter is ended. The index advances last, so
    /// ArenaComplete and the next StartEncounter see the new value.
    /// </summary>
    private void EndEncounter() {
        _encounterRunning = false;
        _battleModel.CallMoveUpdate(MoveExecutionType.EndEncounter);
        _encounter.End();
        _battleModel.CurrentEncounter++;
    }

    /// <summary>
    /// Loads each listed move from every combatant's cache and adds it as an applied move,
    /// asserting that the move exists. A null move list or combatant list does nothing.
    /// </summary>
    private void ApplyBattleMoves(List<string> moveIds, List<CombatantInstance> combatants) {
        if(moveIds != null && combatants != null) {
            for(int c = 0, cl = combatants.Count; c < cl; ++c) {
                CombatantInstance combatant = combatants[c];

                for(int m = 0, ml = moveIds.Count; m < ml; ++m) {
                    string mid = moveIds[m];
                    MoveInstance move = combatant.LoadMoveFromCache(mid);
                    DebugUtils.Assert(move != null, "ArenaManager::ApplyBattleMoves: Cannot find move " + mid);

                    combatant.AddAppliedMove(move);
                }
            }
        }
    }

    /// <summary>
    /// Auto switches every attacker to PlayerAICharacterController and manual switches to
    /// PlayerCharacterController. The choice is recorded in CachedTrackingAIState, then Update runs
    /// at once.
    /// </summary>
    public void SetAutoController(bool auto) {
        CharacterControllerType control = auto ? CharacterControllerType.PlayerAICharacterController : CharacterControllerType.PlayerCharacterController;
        _battleModel.CachedTrackingAIState = auto;
        _battleModel.Attackers.SetController(control);
        Update();
    }

    /// <summary>
    /// Clears the shown target first, then hands the ability and priority target to the encounter's
    /// controller.
    /// </summary>
    private void OnAbilitySelected(string attackerID, string priorityTargetID, string abilityProtoID) {
        // stop any AI thinking going on (animation showing damage of intended moves etc)
        _battleModel.EventManager.TriggerEvent(new ObjectEvent(BattleManager.ClearSelectedTargetEvent, null));
        this.PassDecisionToController(abilityProtoID, priorityTargetID);
        LoggingManager.Log("RPGBattleManager: Ability selection made: " + attackerID + " " + abilityProtoID);
    }

    private void OnSetAutoController(bool auto) {
        this.SetAutoController(auto);
    }

    /// <summary>
    /// Forcing the attackers to resign makes ArenaComplete true, and RecallTrigger stops
    /// ShouldSelectAbilityEvent from being sent. Switching to manual control also runs Update,
    /// before this method's own Update call ends the battle once input is accepted and no moves are
    /// pending.
    /// </summary>
    public void OnRecall() {
        _battleModel.Attackers.ForceResign();
        _battleModel.RecallTrigger = true;
        this.OnSetAutoController(false);
        Update();
    }

    private EncounterInstance _encounter;
    private GlobalConfigManager _globalConfig;
    private ProtoDBManager _protoDB;

    private BattleModel _battleModel;
    private BattleInstance _battleInstance;

    private List<string> _attackerMoves;
    private List<string> _defenderMoves;

    private int _maxEncounters = 0;

    /// <summary>
    /// Set when an encounter starts and when the battle ends; cleared only by
    /// CombatFinishedTransitionEvent.
    /// </summary>
    private bool _waitingForCombatTransitionToFinish = false;
    private bool _encounterRunning = false;
    private bool _arenaRunning = false;
}
