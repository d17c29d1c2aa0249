using System;
using System.Collections.Generic;

/// <summary>
/// This is our turn manager. It keeps track of the current turn, and pulls combatants out when it's time.
/// </summary>
public class SpeedInstance
{
  private TurnInstance _currentTurnInstance; //!< Current turn for the battle
  private List<TurnInstance> _turnHistory; //!< Turn History through out the battle
  private BattleModel _battleModel; //!< Battle instance making references easier
  private ArenaTeamInstance _defenders;  //!<  Enemies on the defending teams
  /// <summary>
  /// Attackers are listed first, then defenders. When speeds tie, this order decides who acts.
  /// </summary>
  private List<CombatantInstance> _characters;  //!<  InMotion and TaskWaiting combatant lists

  public SpeedInstance()
  {
  }

  /// <summary>
  /// This is the turn that's running right now.
  /// May be null!
  /// </summary>
  public TurnInstance CurrentTurnInstance { get { return _currentTurnInstance; } }
  public List<TurnInstance> TurnHistory { get { return _turnHistory; } }

  /// <summary>
  /// Setup must run before Update, since Update reads the current turn and the character list.
  /// </summary>
  public void Setup(BattleModel battleModel, ArenaTeamInstance defenders)
  {
    _battleModel = battleModel;
    _defenders = defenders;

    // Prep the characters list which is both players in the battle
    _characters = new List<CombatantInstance>(_battleModel.Attackers.TeamMembers.Count + _defenders.TeamMembers.Count);
    for (int i = 0; i < _battleModel.Attackers.TeamMembers.Count; i++)
    {
      _characters.Add(_battleModel.Attackers.TeamMembers[i]);
    }
    for (int i = 0; i < _defenders.TeamMembers.Count; i++)
    {
      _characters.Add(_defenders.TeamMembers[i]);
    }

    // Prep the first turn
    _currentTurnInstance = new TurnInstance();
    _currentTurnInstance.Setup();
  }

  /// <summary>
  /// Like Setup(), this should be callable as many times as you'd like, even if
  /// you never setup in the first place.
  /// </summary>
  public void Teardown()
  {
    // Clear internal state
    _defenders = null;

    // End the current turn
    _battleModel = null;
    if (_currentTurnInstance != null)
    {
      _currentTurnInstance.Teardown();
    }
    _currentTurnInstance = null;
  }

  /// <summary>
  /// Calls pass decision to controller on the current turn instance.
  /// </summary>
  public void PassDecisionToController(string abilityID, string priorityTargetID)
  {
    _currentTurnInstance.PassDecisionToController(abilityID, priorityTargetID);
  }

  private void FillPotentialTargets(List<CombatantInstance> potentialTargets)
  {
    potentialTargets.AddRange(_battleModel.Attackers.TeamMembers);
    potentialTargets.AddRange(_defenders.TeamMembers);
  }

  /// <summary>
  /// Picks the available combatant whose speed has reached its max. Strictly higher speed wins, so
  /// on a tie the earlier entry in the list keeps the turn. Returns null if no one is ready.
  /// </summary>
  public static CombatantInstance CalculateNextCombatantInList(List<CombatantInstance> characters)
  {
    CombatantInstance current = null;

    if (characters != null)
    {
      for (int i = 0; i < characters.Count; i++)
      {
        // No one can be onscreen
        if (!characters[i].IsAvailable)
        {
          continue;
        }

        if (characters[i].CurrentSpeed >= characters[i].MaxSpeed) // maxspeed has a cap
        {
          if (current == null || characters[i].CurrentSpeed > current.CurrentSpeed)
          {
            current = characters[i];
          }
        }
      }
    }

    return current;
  }

  // Call this in your update() method to advance the simulation.
  public bool Update()
  {
    bool keepRunning = false;

    // First look for an ability execute event
    if (!_currentTurnInstance.Initialized)
    {
      // A turn starts only when someone is ready. Otherwise the fill step below runs in the same
      // call.
      CombatantInstance nextCombatant = CalculateNextCombatantInList(_characters);
      if (nextCombatant != null)
      {
        // Setup Speedbar Display info
        int numCombatants = _characters.Count;
        for (int i = 0; i < numCombatants; ++i)
        {
          ObjectEvent eventModel_new = new ObjectEvent(CharacterSpeedbar.CharacterSpeedbarEvent,
            new CharacterSpeedbar.CharacterSpeedbarEventData() { CombatantID = _characters[i].Id, Speed = GetSpeedOfCurrentMode(_characters[i]) }
          );
          _battleModel.EventManager.TriggerEvent(eventModel_new);
        }


        List<CombatantInstance> potentialTargets = CombatUtils.GetCombatantList();
        FillPotentialTargets(potentialTargets);
        _currentTurnInstance.Start(nextCombatant, _battleModel, potentialTargets, _battleModel.ProtoDB);
      }
    }

    // Otherwise fill up everyone's bars
    if (!_currentTurnInstance.Initialized)
    {
      keepRunning = true;

      // Handle building up people's speed
      float factor = GetFactorForSpeedFrame();
      for (int i = 0; i < _characters.Count; i++)
      {
        if (_characters[i].IsAvailable)
        {
          _characters[i].IncrementSpeed(factor);
          if (_characters[i].CurrentSpeed >= _characters[i].MaxSpeed)
          {
            // Returns false once someone is ready, so the caller can stop stepping.
            keepRunning = false;
          }
        }
      }
    }
    else
    {
      _currentTurnInstance.Update(_battleModel, _battleModel.GlobalConfig, _battleModel.ProtoDB);

      // See if the turn is over and clean it up if it is
      if (_currentTurnInstance.IsOver())
      {
        // Store the history
        if (_currentTurnInstance.History != null)
        {
          List<CombatantInstance> combatants = CombatUtils.GetCombatantList();
          _battleModel.GetCurrentCombatants(combatants);
          CombatUtils.AddCombatantSnapshotsToHistory(_currentTurnInstance.History, combatants);
          CombatUtils.PutCombatantList(combatants);
        }

        // Call the move subsystem
        _battleModel.CallMoveUpdate(MoveExecutionType.EndTurn, _currentTurnInstance.Combatant);

        // We're done with the turn! Remove it from the "VFX queue" and detach it from our game clock
        _currentTurnInstance.End();

        // Update die & revive flags
        _battleModel.CheckForDeathOrRevive();

        // Setup Speedbar Display info
        int numCombatants = _characters.Count;
        for (int i = 0; i < numCombatants; ++i)
        {
          ObjectEvent eventModel_new = new ObjectEvent(CharacterSpeedbar.CharacterSpeedbarEvent,
            new CharacterSpeedbar.CharacterSpeedbarEventData() { CombatantID = _characters[i].Id, Speed = GetSpeedOfCurrentMode(_characters[i]) }
          );
          _battleModel.EventManager.TriggerEvent(eventModel_new);
        }
      }
    }

    return keepRunning;
  }

  private float GetFactorForSpeedFrame()
  {
    float bestFactor = 1;
    for (int i = 0; i < _characters.Count; i++)
    {
      CombatantInstance combatant = _characters[i];
      if (combatant.IsAvailable)
      {
        float speedRate = combatant.GetStat(HeroStat.Speed);
        float newSpeed = combatant.CurrentSpeed + speedRate;
        if (newSpeed > combatant.MaxSpeed)
        {
          float delta = newSpeed - combatant.MaxSpeed;
          // For example, current 90, rate 20 and max 100 give a delta of 10 and a factor of 0.5. A
          // rate of zero or less never overshoots, so it never gets here.
          float candidate = 1.0f - ((delta / speedRate));
          if (candidate < bestFactor)
          {
            bestFactor = candidate;
          }
        }
      }
    }
    return bestFactor;
  }

  private float CalcAdjustedPercentages(CombatantInstance combatant)
  {
    if (_characters.Count > 0)
    {
      float avaerageSpeed = 0.0f;
      // Both start from the first character's current Speed stat but are then compared with base
      // speeds, so the range can mix the two.
      float minSpeed = _characters[0].GetStat(HeroStat.Speed);
      float maxSpeed = _characters[0].GetStat(HeroStat.Speed);

      for (int i = 0; i < _characters.Count; ++i)
      {
        HeroStatsData.HeroStatsEntry characterStats = RalveRen.Instance.GetProgressionDataManager().HeroStatsData.GetHeroStats(_characters[i].ProtoId, _characters[i].Rank);
        float speed = characterStats.SpeedBase;
        avaerageSpeed += speed / _characters.Count;
        maxSpeed = (speed > maxSpeed) ? speed : maxSpeed;
        minSpeed = (speed < minSpeed) ? speed : minSpeed;
      }
      // If all base speeds are equal, the divisor is zero and the float division gives infinity or
      // NaN.
      float divisor = maxSpeed - minSpeed;
      // This maps speed relative to the average, about 1 when it equals the average. It returns -1
      // for an empty roster.
      return ((1.0f / divisor) * (combatant.GetStat(HeroStat.Speed) - avaerageSpeed)) + 1.0f;
    }

    return -1.0f;
  }

  public float GetSpeedOfCurrentMode(CombatantInstance combatant)
  {
    float result = 0.0f;
    // When the pref is 1, the raw percentage is shown. Otherwise the percentage is reshaped using
    // the relative speed above.
    bool showAdjustedValue = (UnityEngine.PlayerPrefs.GetInt("ToggleSpeedBar") == 1);
    if (showAdjustedValue)
    {
      result = combatant.SpeedPercentage;
    }
    else
    {
      result = combatant.SpeedPercentage - (combatant.SpeedPercentage * (1.0f - combatant.SpeedPercentage)
        / CalcAdjustedPercentages(combatant));
    }

    return result;
  }

}
