/*
 * Holds one character's live battle state: health, shields, speed, faction, its own moves, the
 * moves other abilities placed on it, and its character modifiers. Setup builds all of this from a
 * CharacterInstance, and most members need it to have run first. Stats are computed on demand as
 * base plus gear plus the summed StatModifier contributions, so adding or expiring modifiers can
 * move max HP; CheckStamMod then carries that change over to current health. Ticking modifiers and
 * moves removes expired entries and appends MoveHistory records with combatant snapshots, while
 * queued follow-up moves wait for ExecuteQueuedMoves with a matching phase. Scratch lists and
 * MoveExecutionInfo objects are borrowed from CombatUtils pools and returned after use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CombatantInstance
{
	/// <summary>
	/// Cached stats, gear, rank and move-upgrade data from CharacterInstance.GenerateCachedData;
	/// the ID, rank and stat members read through it.
	/// </summary>
	private CharacterInstance.CachedData _instanceData;

	/// <summary>
	/// The character's own moves, one MoveInstance per move model, created in Setup with their
	/// starting cooldowns.
	/// </summary>
	private List<MoveInstance> _moveList;
	/// <summary>
	/// Moves placed on this combatant through AddAppliedMove; they are ticked by
	/// TickCharacterApplyMoveAbilities and reported as status effects and passives.
	/// </summary>
	private List<MoveInstance> _appliedMoveList;
	private List<CharacterModifier> _modifiers;
	/// <summary>
	/// Follow-up moves waiting for their execution phase; ExecuteQueuedMoves nulls each one it runs
	/// and then compacts the list.
	/// </summary>
	private List<QueuedMove> _subsequentMoveList;

	private EnrageCharacterController _enrageController;
	private int _factionID;
	private int _currentHealth;
	/// <summary>
	/// Max HP at the last CheckStamMod or Setup, used as the baseline for rescaling current health
	/// when the max changes.
	/// </summary>
	private int _lastKnownMaxHP;
	private ICharacterController _characterController;
	private CharacterPrototype _charProto;
	private bool _recalled; // set when player resigns, but end battle has not occurred
	private bool _hasBeenDead;
	private float _currentSpeed;
	/// <summary>
	/// The speedThreshold passed to Setup; SpeedPercentage divides current speed by it.
	/// </summary>
	private float _maxSpeed;
	/// <summary>
	/// Absorbs damage before health in ReceiveDamage; AddShields keeps additions within MaxShields.
	/// </summary>
	private int _shields;
	private SuperteamInstance.SuperteamMemberRole _role;

	public CharacterInstance.CachedData EditorInstanceData
	{
		get{ return null; }
	}

	public List<MoveInstance> MoveList
	{
		get { return _moveList; }
	}

	public List<MoveInstance> AppliedMoveList
	{
		get { return _appliedMoveList; }
	}

	public List<CharacterModifier> ModifierList
	{
		get { return _modifiers; }
	}

	public string ProtoId
	{
		get { return _charProto.ProtoID; }
	}

	public BattleManager.DamageType DamageType
	{
		get { return _charProto.damageType; }
	}

	public bool IsDead
	{
		get { return _currentHealth <= 0; }
	}

	public bool HasBeenDead
	{
		get { return _hasBeenDead; }
	}

	public bool IsRecalled
	{
		get { return _recalled; }
	}

	public int MaxHealth
	{
		get { return GetMaxHPAsInt(); }
	}

	public float MaxSpeed
	{
		get { return _maxSpeed; }
	}

	public int FactionID
	{
		get { return _factionID; }
	}

	public string Name
	{
		get { return _charProto.name; }
	}

	public string SubName
	{
		get { return _charProto.subname; }
	}

	public int CurrentHealth
	{
		get {
			// MaxHealth is recomputed from stats on each read, so the stored value is capped here
			// to keep it from ever being reported above the current max.
			return Mathf.Min(_currentHealth, MaxHealth);
		}
		set{ }
	}

	public string Id
	{
		get { return _instanceData.Id; }
	}

	public float CurrentSpeed
	{
		get{ return _currentSpeed; }
	}

	public ICharacterController Controller
	{
		get { return _characterController; }
	}

	public ICharacterController EnrageController
	{
		get { return _enrageController; }
	}

	public List<string> Synergies
	{
		get { return _charProto.Synergies; }
	}

	public List<string> Tags
	{
		get { return _charProto.Tags; }
	}

	public List<CharacterInstance.MoveUpgradeInfo> MoveUpgrades
	{
		get { return _instanceData.MoveUpgrades; }
	}

	public int Rank
	{
		get { return _instanceData.Rank; }
	}

	public CharacterInstance.CachedData CharInstCache
	{
		get { return _instanceData; }
	}

	public Vector3 GetHealthBarOffset()
	{
		float x = _charProto.HealthBarOffsetX;
		float y = _charProto.HealthBarOffsetY;
		float z = _charProto.HealthBarOffsetZ;
		return new Vector3(x, y, z);
	}

	public float NPCStaminaModMultiplier
	{
		get {
			return _instanceData.NPCStaminaModMultiplier;
		}
		set { }
	}

	public float NPCStrengthModMultiplier
	{
		get {
			return _instanceData.NPCStrengthModMultiplier;
		}
		set { }
	}

	public float NPCAgilityModMultiplier
	{
		get {
			return _instanceData.NPCAgilityModMultiplier;
		}
		set { }
	}

	public float NPCIntelligenceModMultiplier
	{
		get {
			return _instanceData.NPCIntelligenceModMultiplier;
		}
		set { }
	}

	public int Shields
	{
		get{ return _shields; }
		set{ }
	}

	public int MaxShields
	{
		// Uses only the rounded HP stat from cached data, with no gear or modifier contributions,
		// unlike GetStat.
		get{ return Helpers.RoundToInt(_instanceData.GetStat(HeroStat.HP)); }
	}

	public SuperteamInstance.SuperteamMemberRole Role
	{
		get { return _role; }
	}

	/// <summary>
	/// Pairs a move with the pooled MoveExecutionInfo prepared for it and the phase in which
	/// ExecuteQueuedMoves should run it.
	/// </summary>
	private class QueuedMove
	{
		public MoveExecutionType execPhase;
		public MoveInstance move;
		public MoveExecutionInfo execInfo;

		public QueuedMove(MoveInstance move, MoveExecutionInfo execInfo, MoveExecutionType execPhase)
		{
			this.execPhase = execPhase;
			this.move = move;
			this.execInfo = execInfo;
		}
	}

	public float HealthPercentage
	{
		get {
			// Float division, e.g. 150 of 200 gives 0.75; a MaxHealth of 0 yields NaN or infinity
			// rather than an exception.
			float percentage = (float)CurrentHealth / (float)MaxHealth;
			return percentage;
		}
	}

	public float SpeedPercentage
	{
		get {
			// Clamped to 0..1, so speed past the threshold reads as 1; e.g. 30 against a threshold
			// of 100 gives 0.3.
			float speedPerc = Mathf.Clamp01(CurrentSpeed / MaxSpeed);
			return speedPerc;
		}
	}

	public bool IsAvailable
	{
		get { return !IsDead && !_recalled; }
	}

	public bool CanAct(List<CombatantInstance> targetList)
	{
		// Needs the combatant alive, not recalled, not stunned, and at least one Selected move
		// that can execute against targetList.
		return (!IsDead && GetAvailableMoveCount(targetList) > 0 && !_recalled && !IsStunned);
	}

	public bool IsStunned
	{
		get
		{
			bool result = false;
			// Exact runtime-type comparison, so a subclass of StunModifier does not count as a
			// stun.
			for (int i = 0; i < _modifiers.Count; ++i)
			{
				CharacterModifier modifier = _modifiers[i];
				Type modType = modifier.Modifier.GetType();
				if (modType == typeof(StunModifier))
				{
					result = true;
					break;
				}
			}
			return result;
		}
	}

	public int GetGearLevel(string gearProtoId)
	{
		return _instanceData.GetPieceOfGearLevel(gearProtoId);
	}

	/// <summary>
	/// Picks a random living enemy from potentialTargets with the battle RNG, or returns null when
	/// none qualify.
	/// </summary>
	public CombatantInstance GetEnrageTarget(List<CombatantInstance> potentialTargets)
	{
		CombatantInstance target = null;

		// The list comes from a shared pool. The caller receives a target, never the list, so the
		// list goes back to the pool before returning.
		List<CombatantInstance> combatantList = CombatUtils.GetCombatantList();
		TargetUtils.FindEnemySingleTargets(this, potentialTargets, combatantList);
		TargetUtils.FilterTargetsByAliveStatus(CombatAbility.TargetStatusType.Alive, combatantList);

		if (combatantList.Count > 0)
		{
			int selectIndex = CombatUtils.BattleRandomNumberGenerator.Range(0, combatantList.Count);
			target = combatantList[selectIndex];
		}

		CombatUtils.PutCombatantList(combatantList);
		return target;
	}

	/// <summary>
	/// Applied moves come first, then modifiers, each in list order; a new list is built on every
	/// call, so TakeSnapshot can keep it.
	/// </summary>
	public List<IStatusEffect> GetStatusEffectList()
	{
		List<IStatusEffect> statusEffects = new List<IStatusEffect>();

		for (int i = 0; i < _appliedMoveList.Count; ++i)
		{
			MoveInstance instance = _appliedMoveList[i];
			StatusEffectSnapshot snapshot = new StatusEffectSnapshot(instance);
			statusEffects.Add(snapshot);
		}

		for (int i = 0; i < _modifiers.Count; ++i)
		{
			CharacterModifier modifier = _modifiers[i];
			StatusEffectSnapshot snapshot = new StatusEffectSnapshot(modifier);
			statusEffects.Add(snapshot);
		}

		return statusEffects;
	}

	/// <summary>
	/// Own moves come before applied moves; a move is included only if it is passive and its
	/// requirements pass for execInfo.
	/// </summary>
	public List<MoveInstance> GetPassiveList(MoveExecutionInfo execInfo)
	{
		List<MoveInstance> passiveList = new List<MoveInstance>();

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.IsPassive() && move.MeetsRequirements(execInfo))
			{
				passiveList.Add(move);
			}
		}

		for (int i = 0; i < _appliedMoveList.Count; ++i)
		{
			MoveInstance move = _appliedMoveList[i];
			if (move.IsPassive() && move.MeetsRequirements(execInfo))
			{
				passiveList.Add(move);
			}
		}

		return passiveList;
	}

	public int GetAvailableMoveCount(List<CombatantInstance> targetList)
	{
		// The pooled info is set up for this combatant and targetList, and goes back to the pool
		// before the count is returned.
		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
		execInfo.Setup(this, targetList, null, null, this, this, MoveExecutionType.None, false);

		int result = 0;

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.ExecutionType == MoveExecutionType.Selected)
			{
				bool canDo = move.CanExecute(execInfo);
				if (canDo)
				{
					++result;
				}
			}
		}

		CombatUtils.PutMoveExecutionInfo(execInfo);

		return result;
	}

	/// <summary>
	/// Matches on move type alone, with no execution-type or cooldown check, and stops at the first
	/// match.
	/// </summary>
	public bool HasSelectableMoveByType(CombatAbility.AbilityMoveType moveType)
	{
		bool found = false;

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.Type == moveType)
			{
				found = true;
				break;
			}
		}

		return found;
	}

	/// <summary>
	/// Returns the first move of that type in list order, or null.
	/// </summary>
	public MoveInstance GetSelectableMoveByType(CombatAbility.AbilityMoveType moveType)
	{
		MoveInstance found = null;

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.Type == moveType)
			{
				found = move;
				break;
			}
		}

		return found;
	}

	/// <summary>
	/// Same first-match search by Id as GetMoveById; returns null if no move has that Id.
	/// </summary>
	public MoveInstance GetSelectableMoveById(string id)
	{
		MoveInstance found = null;

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.Id == id)
			{
				found = move;
				break;
			}
		}

		return found;
	}

	/// <summary>
	/// Recreates every list, so calling it again discards earlier moves, modifiers and queued
	/// moves; cached data must exist before the max HP and controller steps below.
	/// </summary>
	public void Setup(CharacterInstance character, int factionID, CharacterControllerType controllerType, SuperteamInstance.SuperteamMemberRole role, float speedThreshold, CharacterStatusData optionalStatusData = null)
	{
		_modifiers = new List<CharacterModifier>();
		_moveList = new List<MoveInstance>();
		_appliedMoveList = new List<MoveInstance>();

		_subsequentMoveList = new List<QueuedMove>();

		_role = role;

		_instanceData = character.GenerateCachedData();

		// Prototype IDs ending in "_ftue" always get the FTUE AI controller, whatever type was
		// requested.
		if (character.ProtoID.EndsWith("_ftue"))
		{
			controllerType = CharacterControllerType.FTUEAICharacterController;
		}

		_charProto = character.GetPrototype();

		// create _characterController
		SetController(controllerType);

		_enrageController = new EnrageCharacterController();
		_enrageController.Setup();

		_factionID = factionID;
		// Computed while _modifiers is still empty, so the baseline for CheckStamMod is the
		// unmodified max HP.
		_lastKnownMaxHP = GetMaxHPAsInt();

		// Saved status data resumes health, shields, death flag and speed; otherwise the combatant
		// starts at full health with no shields and zero speed.
		if (optionalStatusData != null)
		{
			_currentHealth = optionalStatusData.Health;
			_shields = optionalStatusData.Shields;
			_hasBeenDead = optionalStatusData.HasBeenDead;
			SetSpeed(optionalStatusData.Speed);
		}
		else
		{
			_currentHealth = _lastKnownMaxHP;
			_shields = 0;
			_hasBeenDead = false;
			SetSpeed(0f);
		}

		for (int i = 0; i < character.moveList.Count; ++i)
		{
			MoveModel model = character.moveList[i];
			AIAbilityPrototype aiAbility = character.GetAIAbilityPrototypeForMove(model);

			MoveInstance moveInstance = new MoveInstance();
			int initialCooldown = model.InitialCooldown;

			// A saved cooldown for this move's Id replaces the model's InitialCooldown; moves
			// without a saved entry start from the model value.
			if (optionalStatusData != null && optionalStatusData.ContainsAbilityCooldown(model.Id))
			{
				initialCooldown = optionalStatusData.GetAbilityCooldownOrDefault(model.Id, initialCooldown);
			}

			moveInstance.Setup(model, aiAbility, initialCooldown);
			_moveList.Add(moveInstance);
		}

		_recalled = false;

		_maxSpeed = speedThreshold;
	}

	/// <summary>
	/// The target list is copied into a pooled list so later changes to the caller's list do not
	/// reach the queued move; both pooled objects stay checked out until ExecuteQueuedMoves returns
	/// them.
	/// </summary>
	public void QueueMoveExecution(MoveExecutionType executionType, MoveInstance move, CombatantInstance target, List<CombatantInstance> targetList, CombatantInstance priorityTarget, bool ignoreMoveCooldown)
	{
		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();

		List<CombatantInstance> copyList = CombatUtils.GetCombatantList();
		copyList.AddRange(targetList);

		// Here target fills the first, fifth and sixth Setup slots, which the other calls in this
		// class fill with this combatant.
		execInfo.Setup(target, copyList, priorityTarget, null, target, target, executionType, ignoreMoveCooldown);
		_subsequentMoveList.Add(new QueuedMove(move, execInfo, executionType));
	}

	public void Teardown()
	{
		_characterController.Teardown();
	}

	public string GetAIProfileID()
	{
		return _instanceData.GetAIProfileId();
	}

	/// <summary>
	/// Any existing controller is torn down before it is replaced, and the new one is set up at
	/// once.
	/// </summary>
	public void SetController(CharacterControllerType controllerType)
	{
		if (_characterController != null)
			_characterController.Teardown();


		_characterController = CharacterControllerFactory.CreateController(controllerType);
		_characterController.Setup();
	}

	public int GetStatAsInt(HeroStat stat)
	{
		return Helpers.RoundToInt(GetStat(stat));
	}

	/// <summary>
	/// If the global config's enableHPFix is on, max HP is the rounded HP stat; otherwise it is
	/// HPMod times Stamina, e.g. 10 × 25.4 = 254. Both paths go through GetStat, so stat modifiers
	/// change it, and a missing RalveRen instance or config falls through to the second path.
	/// </summary>
	public int GetMaxHPAsInt()
	{
		if (RalveRen.Instance != null && RalveRen.Instance.GetGlobalConfig() != null && RalveRen.Instance.GetGlobalConfig().enableHPFix)
			return Helpers.RoundToInt(GetStat(HeroStat.HP));

		float gearMult = _instanceData.HPMod;
		float stamina = GetStat(HeroStat.Stamina);
		return Helpers.RoundToInt((gearMult * stamina));
	}

	public void Recall()
	{
		_recalled = true;
	}

	/// <summary>
	/// Adds base and gear values, then the modifier sum computed against that base; every stat
	/// except Evasion is floored at 0.
	/// </summary>
	public float GetStat(HeroStat stat)
	{
		float cachedStat = _instanceData.GetBaseStat(stat);
		float gearStat = _instanceData.GetGearStat(stat);
		float baseValue = cachedStat + gearStat;
		float modifiedValue = baseValue + GetModifierStat(stat, baseValue);
		if (stat != HeroStat.Evasion)
			modifiedValue = Mathf.Max(modifiedValue, 0f);

		// for the speed stat also cap the negative percentage so the unit always has some motion
		// of their speed indicator during the battle simulation
		if (stat == HeroStat.Speed)
		{
			const float MIN_SPEED_PERCENTAGE = 0.2f;
			// Example: base 100 with modifiers totalling -90 gives 10, which is raised to the
			// floor of 20.
			float minSpeedValue = baseValue * MIN_SPEED_PERCENTAGE;
			if (modifiedValue < minSpeedValue)
				modifiedValue = minSpeedValue;
		}

		return modifiedValue;
	}

	// for displaying total speed, not showing modifier change
	public float GetBaseStat(HeroStat stat)
	{
		return _instanceData.GetBaseStat(stat);
	}

	public float GetGearStat(HeroStat stat)
	{
		return _instanceData.GetGearStat(stat);
	}

	/// <summary>
	/// Uses the same base-plus-gear value that GetStat passes in, so the two agree.
	/// </summary>
	public float GetModifierStat(HeroStat stat)
	{
		float cachedStat = _instanceData.GetBaseStat(stat);
		float gearStat = _instanceData.GetGearStat(stat);
		float baseValue = cachedStat + gearStat;
		return GetModifierStat(stat, baseValue);
	}

	/// <summary>
	/// Gets the modifier stat directly - for most purposes use GetStat to include the modifier
	/// </summary>
	/// <returns>The modifier stat.</returns>
	/// <param name="stat">Stat.</param>
	/// <param name="baseValue">Base value.</param>
	public float GetModifierStat(HeroStat stat, float baseValue)
	{
		// Only modifiers whose exact type is StatModifier and whose stat matches contribute; each
		// value is converted by GetCalculatedScore against baseValue according to its scoring
		// type, then summed.
		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
		execInfo.Setup(this, null, this, null, this, this, MoveExecutionType.None, false);

		float result = 0f;

		for (int i = 0; i < _modifiers.Count; ++i)
		{
			CharacterModifier charMod = _modifiers[i];
			Type modType = charMod.Modifier.GetType();
			if (modType == typeof(StatModifier))
			{
				StatModifier modifier = charMod.Modifier as StatModifier;
				if (modifier.GetStat() == stat)
				{
					float modifierValue = modifier.GetValue(execInfo);
					modifierValue = CombatUtils.GetCalculatedScore(modifier.ScoringType, modifierValue, baseValue);
					result += modifierValue;
				}
			}
		}

		CombatUtils.PutMoveExecutionInfo(execInfo);

		return result;
	}

	public MoveInstance GetMoveById(string id)
	{
		MoveInstance result = null;
		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.Id == id)
			{
				result = move;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Records only the base stat, without gear or modifiers, labelled with this combatant's
	/// ToString text.
	/// </summary>
	public void CollectStats(HeroStat stat, List<CombatUtils.StatSource> sourceData)
	{
		float baseStat = GetBaseStat(stat);

		CombatUtils.StatSource newSource = new CombatUtils.StatSource(ToString(), baseStat);
		sourceData.Add(newSource);
	}

	/// <summary>
	/// Returns the change actually applied. Max 100, shields 80, add 50: min(50, 20) = 20, so
	/// shields become 100. Shields 30, add -50: the result is capped at -30, so shields become 0.
	/// If shields already exceed the max, e.g. 120 of 100, adding 10 gives -20 and pulls them down
	/// to 100.
	/// </summary>
	public int AddShields(int shielding)
	{
		// cap shield to how much we can add without going above max
		int resultShields = Mathf.Min(shielding, MaxShields - _shields);

		// cap it so that we can't take it away
		resultShields = Mathf.Max(resultShields, -_shields);

		_shields += resultShields;

		return resultShields;
	}

	/// <summary>
	/// Shields absorb first unless bypassed, e.g. 30 shields against 50 damage leaves 0 shields and
	/// 20 health damage. Health has no lower bound here, and negative damage heals up to MaxHealth.
	/// </summary>
	public void ReceiveDamage(int damage, bool bypassShields)
	{
		int healthDamage = damage;

		if (_shields > 0 && !bypassShields)
		{
			_shields = _shields - damage;
			if (_shields < 0)
			{
				healthDamage = Mathf.Abs(_shields);
				_shields = 0;
			}
			else
			{
				healthDamage = 0;
			}
		}

		_currentHealth = Mathf.Min(_currentHealth - healthDamage, MaxHealth);
	}

	/// <summary>
	/// Clears applied moves and modifiers whose lifecycle type differs from Lifecycle, then sets
	/// health to heal clamped to 1..MaxHealth so the combatant comes back alive; _hasBeenDead stays
	/// set.
	/// </summary>
	public void ReceiveRevive(int heal)
	{
		RemoveTickOwnerLifecycles();

		_currentHealth = Mathf.Clamp(heal, 1, MaxHealth);
	}

	public void ReceiveHealing(int heal)
	{
		_currentHealth = Mathf.Min(_currentHealth + heal, MaxHealth);
	}

	/// <summary>
	/// Sets health to exactly 1, whatever its previous value.
	/// </summary>
	public void SurviveDeath()
	{
		_currentHealth = 1;
	}

	/// <summary>
	/// Adds the speed stat times factor, e.g. 120 × 0.5 = 60; there is no cap at _maxSpeed, and
	/// only SetSpeed floors the value at 0.
	/// </summary>
	public void IncrementSpeed(float factor)
	{
		float speed = GetStat(HeroStat.Speed);
		_currentSpeed += speed * factor;
	}

	public void DecrementSpeed(float amount)
	{
		_currentSpeed -= amount;
	}

	public void SetSpeed(float value)
	{
		_currentSpeed = value;
		if (_currentSpeed < 0f)
			_currentSpeed = 0f;
	}

	public void ClearSpeed()
	{
		_currentSpeed = 0;
	}

	/// <summary>
	/// Offers only Selected moves at cooldown 0, and only Basic moves while an AbilityBlockModifier
	/// is present; nothing is checked when targets is empty, and targets[0] serves as the priority
	/// target. Results are appended to foundMoves without clearing it.
	/// </summary>
	public void FindAvailableAIMoves(List<MoveInstance> foundMoves, List<CombatantInstance> targets, List<MoveHistory> turnHistory)
	{
		// blocked AI should not use special moves
		bool blocked = GetAbilityBlocked();

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];

			// we only want selected AI moves off cooldown
			if (move.ExecutionType == MoveExecutionType.Selected && move.CurrentCooldown == 0)
			{
				// If we're blocked, make sure we only offer up the basic attacks
				if (!blocked || move.Type == CombatAbility.AbilityMoveType.Basic)
				{
					if (targets.Count > 0)
					{
						MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
						execInfo.Setup(this, targets, targets[0], turnHistory, this, this, MoveExecutionType.Selected, false);

						if (move.CanExecute(execInfo))
						{
							foundMoves.Add(move);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Appends Basic, Heavy, Super and Epic moves whatever their cooldown or execution type.
	/// </summary>
	public void FindSelectableMoves(List<MoveInstance> foundInstances)
	{
		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			if (move.Type == CombatAbility.AbilityMoveType.Basic || move.Type == CombatAbility.AbilityMoveType.Heavy
				|| move.Type == CombatAbility.AbilityMoveType.Super || move.Type == CombatAbility.AbilityMoveType.Epic)
			{
				foundInstances.Add(move);
			}
		}
	}

	public Dictionary<string, int> GetMoveCooldowns()
	{
		Dictionary<string, int> cooldowns = new Dictionary<string, int>();

		for (int i = 0; i < _moveList.Count; ++i)
		{
			MoveInstance move = _moveList[i];
			// The indexer assignment means a duplicate Id keeps the later move's cooldown instead
			// of throwing.
			cooldowns[move.Id] = move.CurrentCooldown;
		}

		return cooldowns;
	}

	/// <summary>
	/// A negative health value is left as is; only positive health is forced to 0, and speed is
	/// cleared.
	/// </summary>
	public void ReceiveDeath()
	{
		if (_currentHealth > 0)
		{
			_currentHealth = 0;
		}
		_hasBeenDead = true;
		ClearSpeed();
	}

	private void RemoveTickOwnerLifecycles()
	{
		// Compared with each lifecycle's Type string; entries whose type equals the Lifecycle
		// class name are kept. The loops run backwards so RemoveAt does not skip entries.
		string lifecycleID = typeof(Lifecycle).ToString();

		for (int i = _appliedMoveList.Count - 1; i >= 0; --i)
		{
			MoveInstance moveInstance = _appliedMoveList[i];
			if (moveInstance.Lifecycle.Type != lifecycleID)
			{
				moveInstance.Teardown();
				_appliedMoveList.RemoveAt(i);
			}
		}

		for (int i = _modifiers.Count - 1; i >= 0; --i)
		{
			CharacterModifier charMod = _modifiers[i];
			if (charMod.Lifecycle.Type != lifecycleID)
			{
				charMod.Teardown();
				_modifiers.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Checks for enrage on every call, so adding or removing an EnrageModifier switches the
	/// deciding controller straight away.
	/// </summary>
	public bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
	{
		bool result;

		if (GetEnraged())
		{
			result = EnrageController.TryMakeDecision(globalConfig, battleModel, this, potentialTargets, ref decision);
		}
		else
		{
			result = Controller.TryMakeDecision(globalConfig, battleModel, this, potentialTargets, ref decision);
		}

		return result;
	}

	/// <summary>
	/// Gets whether or not this combatant belongs to the attacking team.
	/// </summary>
	/// <value><c>true</c> if this instance is part of the attacker team; otherwise, <c>false</c>.</value>
	public bool IsUserTeam
	{
		get { return (FactionID == BattleManager.AttackerFactionID); }
	}


	/// <summary>
	/// Gets whether or not this should be forced to act in the AI. Results from the enrage buff.
	/// </summary>
	/// <returns><c>true</c>, if enraged was gotten, <c>false</c> otherwise.</returns>
	public bool GetEnraged()
	{
		return HasModifier(typeof(EnrageModifier));
	}

	public bool GetAbilityBlocked()
	{
		return HasModifier(typeof (AbilityBlockModifier));
	}

	/// <summary>
	/// Exact type match, so subclasses of the given type are not found.
	/// </summary>
	public bool HasModifier(Type type)
	{
		bool found = false;
		for (int i = 0; i < ModifierList.Count; ++i)
		{
			Modifier charMod = ModifierList[i].Modifier;
			if (charMod.GetType() == type)
			{
				found = true;
				break;
			}
		}
		return found;
	}

	/// <summary>
	/// True when any modifier whose exact type is ImmunityModifier has the requested immunity type.
	/// </summary>
	public bool IsImmuneToEffect(BattleManager.ImmunityType immunityType)
	{
		bool result = false;
		for (int i = 0; i < ModifierList.Count; ++i)
		{
			Modifier charMod = ModifierList[i].Modifier;
			if (charMod.GetType() == typeof(ImmunityModifier))
			{
				ImmunityModifier immunityMod = charMod as ImmunityModifier;
				if (immunityMod.ImmunityType == immunityType)
				{
					result = true;
					break;
				}
			}
		}
		return result;
	}

	public void TickCharacterModifiers(List<MoveHistory> resultHistory,
		MoveExecutionInfo execInfo,
		MoveExecutionType executionType,
		List<CombatantInstance> combatants)
	{
		bool expired = false;
		// Runs backwards so removing expired modifiers does not skip any; every modifier is ticked
		// for this phase before its IsAlive check.
		for (int i = _modifiers.Count - 1; i >= 0; --i)
		{
			CharacterModifier charMod = _modifiers[i];
			charMod.TickUpdate(executionType, execInfo);

			if (!charMod.IsAlive)
			{
				_modifiers.RemoveAt(i);
				charMod.Teardown();
				expired = true;
			}
		}
		// Expired modifiers can change max HP, so CheckStamMod runs once, and one expire entry
		// with snapshots of all combatants covers the whole batch.
		if (expired)
		{
			CheckStamMod();
			MoveHistory moveHistory = ExpireStatusEffectAbility.GenerateExpireStatusEffectHistory(Id, executionType);
			CombatUtils.AddCombatantSnapshotsToHistory(moveHistory, combatants);
			resultHistory.Add(moveHistory);
		}
	}

	public void TickCharacterApplyMoveAbilities(List<MoveHistory> resultHistory, MoveExecutionInfo execInfo, MoveExecutionType executionType, bool checkBuffDebuff)
	{
		// Applied moves are ticked by status-effect tag, tagged or untagged as checkBuffDebuff
		// selects.
		TickMoves(executionType, _appliedMoveList, execInfo, resultHistory, checkBuffDebuff);
	}

	public void TickCharacterMoves(List<MoveHistory> resultHistory, MoveExecutionInfo execInfo, MoveExecutionType executionType)
	{
		// Own moves always use checkBuffDebuff false, so only their untagged moves tick.
		TickMoves(executionType, _moveList, execInfo, resultHistory, false);
	}

	private void TickMoves(MoveExecutionType executionType, List<MoveInstance> moves, MoveExecutionInfo execInfo,
		List<MoveHistory> moveResults, bool checkBuffDebuff)
	{
		List<CombatantInstance> targets = CombatUtils.GetCombatantList();
		List<CombatantInstance> filteredTargets = CombatUtils.GetCombatantList();
		bool expired = false;

		for (int i = moves.Count - 1; i >= 0; --i)
		{
			MoveInstance move = moves[i];

			// With checkBuffDebuff true only moves that carry a status-effect tag run; with false
			// only those tagged None run.
			bool selectMove = !(move.StatusEffectTag == CombatAbility.StatusEffectTagType.None);
			selectMove = checkBuffDebuff ? selectMove : !selectMove;

			if (selectMove)
			{
				targets.Clear();
				filteredTargets.Clear();
				TargetUtils.GetTargetsByTargetType(execInfo.owner, move.TargetType, execInfo.targetList, targets);
				// now filter the targets based on the aliveness of the ability !
				TargetUtils.FilterAliveTargets(move, targets, filteredTargets);
				// If no target survives filtering, priorityTarget keeps whatever value the
				// caller's execInfo already had.
				if (filteredTargets.Count > 0)
				{
					int selectIndex = CombatUtils.BattleRandomNumberGenerator.Range(0, filteredTargets.Count);
					execInfo.priorityTarget = filteredTargets[selectIndex];
				}

				MoveHistory result = move.TickUpdate(executionType, execInfo);

				if (!move.IsAlive)
				{
					moves.RemoveAt(i);
					move.Teardown();
					expired = true;
				}

				// only add the result into the history if it has affected someone
				if (result != null)
				{
					CombatUtils.AddCombatantSnapshotsToHistory(result, execInfo.targetList);
					moveResults.Add(result);
				}
			}
		}

		// One expire entry covers every move that ended in this pass, with snapshots taken from
		// execInfo.targetList.
		if (expired)
		{
			MoveHistory moveHistory = ExpireStatusEffectAbility.GenerateExpireStatusEffectHistory(Id, executionType);
			CombatUtils.AddCombatantSnapshotsToHistory(moveHistory, execInfo.targetList);
			moveResults.Add(moveHistory);
		}

		CombatUtils.PutCombatantList(targets);
		CombatUtils.PutCombatantList(filteredTargets);
	}

	public void ExecuteQueuedMoves(MoveExecutionType executionType, List<MoveHistory> moveResults)
	{
		List<MoveHistory> tempResults = CombatUtils.GetMoveHistoryList();
		// The history is copied once before the loop, so results added in this call are not seen
		// by later queued moves in the same call.
		tempResults.AddRange(moveResults);

		for (int i = 0; i < _subsequentMoveList.Count; ++i)
		{
			QueuedMove queued = _subsequentMoveList[i];
			// Moves queued for other phases stay in the list for a later call.
			if (queued.execPhase == executionType)
			{
				queued.execInfo.history = tempResults;
				MoveHistory result = queued.move.TryExecute(queued.execInfo);
				if (result != null)
				{
					CombatUtils.AddCombatantSnapshotsToHistory(result, queued.execInfo.targetList);
					moveResults.Add(result);
				}

				CombatUtils.PutCombatantList(queued.execInfo.targetList);
				CombatUtils.PutMoveExecutionInfo(queued.execInfo); // done with execInfo
				// Nulling instead of removing keeps the forward loop's indices stable; Count is
				// re-read on each pass, so moves appended during the loop are reached too.
				_subsequentMoveList[i] = null; // this move is finished
			}
		}

		// Second pass, backwards, removes the finished entries.
		for (int i = _subsequentMoveList.Count - 1; i >= 0; --i)
		{
			QueuedMove queued = _subsequentMoveList[i];
			if (queued == null)
				_subsequentMoveList.RemoveAt(i);
		}

		CombatUtils.PutMoveHistoryList(tempResults);
	}

	public CharacterModifier AddModifier(Modifier modifier, Lifecycle lifecycle, LifecycleInstance lifecycleInstance)
	{
		CharacterModifier charMod = new CharacterModifier();
		charMod.Setup(modifier, lifecycle, lifecycleInstance);

		_modifiers.Add(charMod);

		// mod sta does effect health pool, check it
		CheckStamMod();
		return charMod;
	}

	public void RemoveModifier(CharacterModifier modifier)
	{
		// Plain list removal; a modifier that is not in the list is ignored.
		_modifiers.Remove(modifier);
	}

	public void AdjustModifierTickLifecycle(CharacterModifier modifier, int adjustment)
	{
		// Adjusts only modifiers this combatant holds.
		if (_modifiers.Contains(modifier))
		{
			modifier.AdjustLifecycleTicks(adjustment);
		}
	}

	public void CheckStamMod()
	{
		// A higher max adds the difference, e.g. 120 of 200 becomes 170 of 250; a lower max keeps
		// the same fraction, e.g. 0.6 of 150 gives 90. If the max is unchanged, nothing happens.
		if (MaxHealth > _lastKnownMaxHP)
		{
			int dif = MaxHealth - _lastKnownMaxHP;
			_currentHealth += dif;
			_lastKnownMaxHP = MaxHealth;
		}
		else if (MaxHealth < _lastKnownMaxHP)
		{
			// which % hp is the current health at?
			float hpIn01 = (float)_currentHealth / (float)_lastKnownMaxHP;

			// take that % hp * the new hp
			_currentHealth = Helpers.RoundToInt(hpIn01 * MaxHealth);

			// remember the new max
			_lastKnownMaxHP = MaxHealth;
		}
	}

	public void AddAppliedMove(MoveInstance move)
	{
		_appliedMoveList.Add(move);
	}

	public void RemoveMove(MoveInstance move)
	{
		_appliedMoveList.Remove(move);
	}

	public void AdjustMoveTickLifecycle(MoveInstance move, int adjustment)
	{
		// Adjusts only moves that are in this combatant's applied list.
		if (_appliedMoveList.Contains(move))
		{
			move.AdjustLifecycleTicks(adjustment);
		}
	}

	public CombatantSnapshot TakeSnapshot()
	{
		CombatantSnapshot snapshot = new CombatantSnapshot();
		// Health is read through the capped property; the effect list is freshly built and the
		// execution results start empty.
		snapshot.Health = CurrentHealth;
		snapshot.MaxHealth = MaxHealth;
		snapshot.Shields = Shields;
		snapshot.MaxShields = MaxShields;
		snapshot.IsDead = IsDead;
		snapshot.Speed = CurrentSpeed;
		snapshot.CurrentEffects = GetStatusEffectList();
		snapshot.AbilityExecutionResults = new List<CombatantExecutionResultSnapshot>();
		return snapshot;
	}

	/// <summary>
	/// Loads a move through the progression data manager and does not touch this combatant's state.
	/// </summary>
	public MoveInstance LoadMoveFromCache(string moveId)
	{
		var dataManager = RalveRen.Instance.GetProgressionDataManager();
		return dataManager.MoveData.LoadMove(moveId);
	}

	public override string ToString()
	{
		return string.Format("[CombatantInstance: ProtoId={0}, Id={1}, CurrentHealth={2}, MaxHealth={3}, IsDead={4}, HasBeenDead={5}, IsRecalled={6}, CurrentSpeed={7}, MaxSpeed={8}, FactionID={9}, Name={10}, Rank={11}, Shields={12}, MaxShields={13}, IsAvailable={14}, IsStunned={15}, IsUserTeam={16}]", ProtoId, Id, CurrentHealth, MaxHealth, IsDead, HasBeenDead, IsRecalled, CurrentSpeed, MaxSpeed, FactionID, Name, Rank, Shields, MaxShields, IsAvailable, IsStunned, IsUserTeam);
	}

}
