using System.Collections.Generic;

/// <summary>
/// Container class for combat bounce data.
/// </summary>
public class CombatBeginEncounterData
{
    /// <summary>
    /// Constructs the object with the necessary data.
    /// </summary>
    /// <param name="encounterIndex">The index of the current encounter.</param>
    /// <param name="totalEncounters">The total number of encounters.</param>
    /// <param name="attackingCharacterPositions">The character positions of the attackers.</param>
    /// <param name="defendingCharacterPositions">The character positions of the defenders.</param>
    public CombatBeginEncounterData(int encounterIndex, int totalEncounters, Dictionary<string, int> attackingCharacterPositions, Dictionary<string, int> defendingCharacterPositions)
    {
        EncounterIndex = encounterIndex;
        TotalEncounters = totalEncounters;
        AttackingCharacterPositions = attackingCharacterPositions;
        DefendingCharacterPositions = defendingCharacterPositions;
    }

    /// <summary>
    /// The encounter index.
    /// </summary>
    public int EncounterIndex { get; set; }

    /// <summary>
    /// The total number of encounters.
    /// </summary>
    public int TotalEncounters { get; set; }

    /// <summary>
    /// The attacking character positions, as well as the final position of the attacker.
    /// </summary>
    public Dictionary<string, int> AttackingCharacterPositions { get; set; }

    /// <summary>
    /// The defending character positions.
    /// </summary>
    public Dictionary<string, int> DefendingCharacterPositions { get; set; }
}


/// <summary>
/// Container class for PlayCombatMove data. This data is stored over multiple
/// combat bounces to record the results of a command sequence (such as Basic, Basic, Heavy Move by an actor).
/// </summary>
public class CombatPlayMoveData
{
    public enum TimelineTurnType
    {
        Attack,
        Cinematic,
        StatusEffect,
        HitReact
    }

    /// <summary>
    /// Construts a play move container object.
    /// </summary>
    /// <param name="turnType">The character's combat turn type.</param>
    /// <param name="characterId">The character instance's unique id.</param>
    /// <param name="executions">Combat executions.</param>
    public CombatPlayMoveData(TimelineTurnType turnType, string characterId, List<ExecutionData> executions)
    {
        TurnType = turnType;
        CharacterId = characterId;
        Executions = executions;
    }

    /// <summary>
    /// The character's combat turn type.
    /// </summary>
    public TimelineTurnType TurnType { get; set; }

    /// <summary>
    /// The character instance's unique id.
    /// </summary>
    public string CharacterId { get; set; }

    /// <summary>
    /// Combat executions.
    /// </summary>
    public List<ExecutionData> Executions { get; set; }

    /// <summary>
    /// The inner class container class to store execution data for a character.
    /// </summary>
    public class ExecutionData
    {
        /// <summary>
        /// The parameterless constructor starts with an empty status effect list, so readers never
        /// see null there.
        /// </summary>
        public ExecutionData()
        {
            StatusEffectData = new List<StatusEffectTimelineData>();
        }

        /// <summary>
        /// Constructs a move dataq container object.
        /// </summary>
        /// <param name="abilityType">The type of ability.</param>
        /// <param name="choreographyId">The id of the choreography associated with this execution.</param>
        /// <param name="allowInstigatorTinting">A flag to set whether the character should turn white to indicate a critical.</param>
        /// <param name="instigatorId">The character who instigated the execution.</param>
        /// <param name="targetId">The target id of the victim character of the execution.</param>
        /// <param name="health">The current health of the victim character.</param>
        /// <param name="maxHealth">The maximum health of the victim character.</param>
        /// <param name="statusEffectData">The current status effect data of the victim character.</param>
        /// <param name="effectChoreographyId">The id of the choreo to play on the victim's character after the execution.</param>
        /// <param name="textChoreographyId">The id of the choreo to display after (usually damage over time effects).</param>
        /// <param name="result">The result of the execution.</param>
        public ExecutionData(CombatAbility.CombatAbilityType abilityType, string choreographyId, bool allowInstigatorTinting, string instigatorId, string targetId, int health, int maxHealth,
            List<StatusEffectTimelineData> statusEffectData, string effectChoreographyId, string textChoreographyId, AbilityExecutionResultType result)
        {
            AbilityType = abilityType;
            ChoreographyId = choreographyId;
            AllowInstigatorTinting = allowInstigatorTinting;
            InstigatorId = instigatorId;
            TargetId = targetId;
            Health = health;
            // This constructor keeps the list passed in by reference and may store null.
            StatusEffectData = statusEffectData;
            EffectChoreographyId = effectChoreographyId;
            TextChoreographyId = textChoreographyId;
            // Health and MaxHealth are separate values; nothing here checks that Health stays
            // within MaxHealth.
            MaxHealth = maxHealth;
            Result = result;
        }

        /// <summary>
        /// The CombatAbility type of the ability that caused this execution.
        /// </summary>
        public CombatAbility.CombatAbilityType AbilityType { get; set; }

        /// <summary>
        /// The choreography id to bounce for the execution.
        /// </summary>
        public string ChoreographyId { get; set; }

        /// <summary>
        /// Sets whether the actor that dealt the damage should tint white.
        /// </summary>
        public bool AllowInstigatorTinting { get; set; }

        /// <summary>
        /// The actor instigating the execution.
        /// </summary>
        public string InstigatorId { get; set; }

        /// <summary>
        /// The target of the execution.
        /// </summary>
        public string TargetId { get; set; }

        /// <summary>
        /// How much health the target character should have.
        /// </summary>
        public int Health { get; set; }

        /// <summary>
        /// The maximum amount of health the target character can have.
        /// </summary>
        public int MaxHealth { get; set; }

        /// <summary>
        /// The result of the execution.
        /// </summary>
        public AbilityExecutionResultType Result { get; set; }

        /// <summary>
        /// The list of status effects the target character should have.
        /// </summary>
        public List<StatusEffectTimelineData> StatusEffectData { get; set; }

        /// <summary>
        /// The choreography id to bounce for the status effect execution.
        /// </summary>
        public string EffectChoreographyId { get; set; }

        /// <summary>
        /// Any text choreography id to bounce.
        /// </summary>
        public string TextChoreographyId { get; set; }
    }
};
