/*
 * Runs one encounter of a battle. Setup creates the SpeedInstance and listens for the
 * combat-finished-transition event. Start stores the defending team and this encounter's layout,
 * sets up speed and sends a begin-encounter event carrying attacker and defender slot maps. Update
 * advances the SpeedInstance only while no transition is pending and neither team has resigned;
 * sending the begin event sets that flag, and the finished-transition event clears it. Teardown
 * detaches the listener and releases the speed instance.
 */
using System.Collections.Generic;

public class EncounterInstance : IEventListener
{
	private ArenaTeamInstance _defenders;
	private SpeedInstance _speedInstance;
	private EncounterLayoutData _defenderLayoutData;
	private BattleModel _battleModel;
	private bool _combatTransitionInProgress;

	public ArenaTeamInstance Defenders
	{
		get { return _defenders; }
	}

	// one of the active teams resigned
	public bool EncounterComplete
	{
		get {
			return _battleModel.Attackers.HasResigned || _defenders.HasResigned;
		}
	}

	public SpeedInstance SpeedInstance
	{
		get { return _speedInstance; }
	}

	public void Setup(BattleModel battleModel, GlobalConfigManager globalConfig, ProtoDBManager protoDB, CharacterAttributeIndex cache)
	{
		_battleModel = battleModel;

		_speedInstance = new SpeedInstance();

		_battleModel.EventManager.AddListener(this, BattleManager.CombatFinishedTransitionEvent);
	}

	public void Teardown()
	{
		_battleModel.EventManager.DetachListener(this, BattleManager.CombatFinishedTransitionEvent);

		if (_speedInstance != null)
		{
			_speedInstance.Teardown();
			_speedInstance = null;
		}

		_battleModel = null;
		_defenders = null;
	}

	public void ConstructAndSendBeginEncounter(BattleModel battleModel, int encounterIndex, int totalEncounters)
	{
		Dictionary<string, int> attackerPositions = GetAttackingCharacterPositions();
		Dictionary<string, int> defenderPositions = new Dictionary<string, int>();

		// Dictionary.Add throws if two defenders share a character ID.
		foreach (EncounterCharacterSlotMapping defender in _defenderLayoutData.Defenders)
		{
			defenderPositions.Add(defender.CharacterID, defender.SlotID);
		}

		// Set before the event is triggered, so a finished-transition event raised during
		// TriggerEvent can still clear it.
		_combatTransitionInProgress = true;
		CombatBeginEncounterData data = new CombatBeginEncounterData(encounterIndex, totalEncounters, attackerPositions, defenderPositions);
		battleModel.EventManager.TriggerEvent(new ObjectEvent(BattleManager.CombatBeginEncounterEvent, data));
	}

	public void Start(ArenaTeamInstance defenders, BattleInstance battle, int encounterIndex)
	{
		_defenders = defenders;
		_defenderLayoutData = battle.Encounters[encounterIndex];

		_speedInstance.Setup(_battleModel, _defenders);

		ConstructAndSendBeginEncounter(_battleModel, encounterIndex, battle.Encounters.Count);
	}

	public bool HandleEvent(IEvent evt)
	{
		string eventName = evt.GetName();

		if (eventName == BattleManager.CombatFinishedTransitionEvent)
		{
			_combatTransitionInProgress = false;
		}

		return false; // not blocked
	}

	public void End()
	{
		_defenderLayoutData = null;
	}

	public void PassDecisionToController(string abilityID, string priorityTargetID)
	{
		_speedInstance.PassDecisionToController(abilityID, priorityTargetID);
	}

	/// <summary>
	/// Returns false without ticking while a transition is pending or after either side resigns.
	/// </summary>
	public bool Update()
	{
		bool result = false;

		if (!_combatTransitionInProgress && !EncounterComplete)
		{
			result = _speedInstance.Update();
		}

		return result;
	}

	/// <summary>
	/// Positions are list indices, e.g. IDs ["a", "b"] map to a:0 and b:1; a duplicate ID throws.
	/// </summary>
	public Dictionary<string, int> GetAttackingCharacterPositions()
	{
		int charIndex = 0;

		Dictionary<string, int> attackingCharPositions = new Dictionary<string, int>();
		List<string> charIDs = _battleModel.Attackers.GetCharacterIDList();
		foreach (string charID in charIDs)
		{
			attackingCharPositions.Add(charID, charIndex);
			charIndex++;
		}

		return attackingCharPositions;
	}
}
