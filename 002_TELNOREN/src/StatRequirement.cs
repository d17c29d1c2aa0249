using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// This requirement approves based on comparing a stat of a combatant in the move execution against another stat value.
/// </summary>
public class StatRequirement : Requirement
{
  /// <summary>
  /// Requirement type identifier
  /// </summary>
  public const string TypeID = "StatRequirement";

  /// <summary>
  /// The target type of the combatants to grab to pass the requirement
  /// </summary>
  [Json.Parsable("TargetType"),
   CombatAbilityToolEditableFieldAttribute("Target Type", "")]
  private CombatAbility.AbilityTargetType targetType;

  /// <summary>
  /// Checks if the combatant is the select character status
  /// </summary>
  [Json.Parsable("TargetStatus"),
   CombatAbilityToolEditableFieldAttribute("Target Status", "")]
  private CombatAbility.TargetStatusType targetStatus;

  /// <summary>
  /// Type of condition, usually greater than or less than to compare stats to see if passes requirement
  /// </summary>
  [Json.Parsable("ConditionalType"),
   CombatAbilityToolEditableFieldAttribute("Conditional Type", "")]
  private CombatAbility.ConditionalOperationType conditionalType;

  /// <summary>
  /// The hero stat condition on the character to pass the requirement
  /// </summary>
  [Json.Parsable("Stat"),
   CombatAbilityToolEditableFieldAttribute("Stat", "")]
  private HeroStat stat;

  /// <summary>
  /// The value of what the conditional is being compared against, flat or percent based off of scoring type
  /// </summary>
  [Json.Parsable("StatValue"),
   CombatAbilityToolEditableFieldAttribute("Stat Value", "")]
  private float statValue;

  /// <summary>
  /// Describes how to score the stat, either flat or percent for the affected combatant
  /// </summary>
  [Json.Parsable("ScoringType"),
   CombatAbilityToolEditableFieldAttribute("Scoring Type", "")]
  private CombatAbility.StatScoringType scoringType;

  /// <summary>
  /// The number of combatants in the list that require to meet the condition to pass the requirement
  /// </summary>
  [Json.Parsable("MinCombatantsToPass"),
   CombatAbilityToolEditableFieldAttribute("Min Combatants To Pass", "")]
  private BattleManager.CharactersAffectedType minCombatantsToPass;

  /// <summary>
  /// The target type of the combatants to grab to pass the requirement
  /// </summary>
  public CombatAbility.AbilityTargetType TargetType { get { return targetType; } set { targetType = value; } }
  /// <summary>
  /// Checks if the combatant is the select character status
  /// </summary>
  public CombatAbility.TargetStatusType TargetStatus { get { return targetStatus; } set { targetStatus = value; } }
  /// <summary>
  /// Type of condition, usually greater than or less than to compare stats to see if passes requirement
  /// </summary>
  public CombatAbility.ConditionalOperationType ConditionalType { get { return conditionalType; } set { conditionalType = value; } }
  /// <summary>
  /// The hero stat condition on the character to pass the requirement
  /// </summary>
  public HeroStat Stat { get { return stat; } set { stat = value; } }
  /// <summary>
  /// The value of what the conditional is being compared against, flat or percent based off of scoring type
  /// </summary>
  public float StatValue { get { return statValue; } set { statValue = value; } }
  /// <summary>
  /// Describes how to score the stat, either flat or percent for the affected combatant
  /// </summary>
  public CombatAbility.StatScoringType ScoringType { get { return scoringType; } set { scoringType = value; } }
  /// <summary>
  /// The number of combatants in the list that require to meet the condition to pass the requirement
  /// </summary>
  public BattleManager.CharactersAffectedType MinCombatantsToPass
  {
    get
    { return minCombatantsToPass; }
    set
    { minCombatantsToPass = value; }
  }

  /// <summary>
  /// See <see cref="Requirement.MeetsRequirement"/>
  /// </summary>
  public override bool MeetsRequirement(MoveExecutionInfo execInfo)
  {
    bool bPassStatRequirement = true;

    // can this requirement be applied to the move execution info provided
    if (CanApply(execInfo))
    {
      // get a combatant list
      List<CombatantInstance> combatants = CombatUtils.GetCombatantList();

      // fill it out with appropriate type of combatants
      CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatants);
      // Filtering happens before the count is taken, so "All" means every target that survives the
      // filter.
      TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

      // figure out minimum number of targets required for reqm
      int minCombatants = (MinCombatantsToPass == BattleManager.CharactersAffectedType.All) ? combatants.Count : (int)MinCombatantsToPass;

      // does the list pass the reqm
      bPassStatRequirement = CheckCombatantsForConditionIndividual(combatants, minCombatants);

      // free the combatant list
      CombatUtils.PutCombatantList(combatants);
    }

    return bPassStatRequirement;
  }

  /// <summary>
  /// Safely transfer all data to new requirement.
  /// </summary>
  protected override void OnSetup()
  {
    // Defaults to "All" until OnLoad replaces it.
    minCombatantsToPass = BattleManager.CharactersAffectedType.All;
  }

  /// <summary>
  /// Safely parses the Json info and places it into all member variables in the structure.
  /// </summary>
  /// <param name="json">The Json info that is being parsed</param>
  protected override void OnLoad(Json.Value json)
  {
    targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
    targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
    conditionalType = Json.Converter.AsEnum<CombatAbility.ConditionalOperationType>(json["ConditionalType"]);
    stat = Json.Converter.AsEnum<HeroStat>(json["Stat"]);
    statValue = json["StatValue"].AsFloat;
    scoringType = Json.Converter.AsEnum<CombatAbility.StatScoringType>(json["ScoringType"]);
    minCombatantsToPass = Json.Converter.AsEnum<BattleManager.CharactersAffectedType>(json["MinCombatantsToPass"]);
  }


  /// <summary>
  /// See <see cref="Requirement.OnValidate"/>
  /// </summary>
  protected override string OnValidate()
  {
    StringBuilder sb = new StringBuilder();

    return sb.ToString();
  }

  /// <summary>
  /// Returns true if enough combatants pass their requirements based off their stats
  /// </summary>
  /// <param name="combatants">The list of combatants to check conditions from</param>
  /// <param name="minCombatantsToPass">The min number of combatants to pass</param>
  /// <returns>returns true if the condition has been met for the stat</returns>
  private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass)
  {
    int numCombatantsThatPass = 0;

    for (int i = 0, count = combatants.Count; i < count; i++)
    {
      CombatantInstance currentCombatant = combatants[i];

      // Both values start at zero because GetConditionalCombatantStat adds to them instead of
      // assigning.
      float maxStatValue = 0.0f;
      float userStatValue = 0.0f;
      GetConditionalCombatantStat(currentCombatant, Stat, ref userStatValue, ref maxStatValue);

      // check the condition of the stat, such as Hp > 50% etc.
      // Use maxStatValue for ratio for percentages.
      bool bIndiRet = CheckStatValues(userStatValue, maxStatValue, Stat, ScoringType);

      numCombatantsThatPass += (bIndiRet ? 1 : 0);
    }

    return (numCombatantsThatPass >= minCombatantsToPass);
  }

  /// <summary>
  /// Calculates the scoring of the stat with the combatant
  /// </summary>
  /// <param name="statValue">The stat value of the combatant</param>
  /// <param name="maxStatValue">When the scorering type is percent, the max value for the stat</param>
  /// <param name="conditionalStat">The stat to operate on, HP, Shield, etc.</param>
  /// <param name="conditionalStatType">The scoring type for the stat</param>
  /// <returns>returns true if the condition passes</returns>
  private bool CheckStatValues(float statValue, float maxStatValue, HeroStat conditionalStat, CombatAbility.StatScoringType conditionalStatType)
  {
    float statUsed = 0.0f;
    float statReqValue = 0.0f;

    switch (conditionalStatType)
    {
      case CombatAbility.StatScoringType.Flat:
        statUsed = statValue;
        statReqValue = StatValue;
        break;

      case CombatAbility.StatScoringType.Percent:
        // Percent is current divided by max, times 100. For example, 30 HP out of 120 gives 25. A
        // max of zero, as with ShieldHP, gives infinity or NaN under float rules.
        float statToCheck = ((statValue / maxStatValue) * 100.0f);
        statUsed = statToCheck;
        statReqValue = StatValue;
        break;

      // An unknown scoring type compares 0 against 0.
      default:
        break;
    }

    // perform conditional check
    return Helpers.CheckConditionalValue(statUsed, statReqValue, ConditionalType);
  }

  /// <summary>
  /// Gets the current and total value scores of a specified stat
  /// </summary>
  /// <param name="combatant">Combatant instance</param>
  /// <param name="stat">The stat to get score of</param>
  /// <param name="statValue">Current value of the stat</param>
  /// <param name="maxStatValue">Max value of the specified stat</param>
  private void GetConditionalCombatantStat(CombatantInstance combatant, HeroStat stat, ref float statValue, ref float maxStatValue)
  {
    switch (stat)
    {
      case HeroStat.DRMod:
        statValue += combatant.GetStat(HeroStat.DRMod);
        maxStatValue += combatant.GetBaseStat(HeroStat.DRMod);
        break;

      case HeroStat.HP:
        statValue += combatant.CurrentHealth;
        maxStatValue += combatant.MaxHealth;
        break;

      case HeroStat.AtkMod:
        statValue += combatant.GetStat(HeroStat.AtkMod);
        maxStatValue += combatant.GetBaseStat(HeroStat.AtkMod);
        break;

      case HeroStat.HealMod:
        statValue += combatant.GetStat(HeroStat.HealMod);
        maxStatValue += combatant.GetBaseStat(HeroStat.HealMod);
        break;

      case HeroStat.Strength:
        statValue += combatant.GetStat(HeroStat.Strength);
        maxStatValue += combatant.GetBaseStat(HeroStat.Strength);
        break;

      case HeroStat.Agility:
        statValue += combatant.GetStat(HeroStat.Agility);
        maxStatValue += combatant.GetBaseStat(HeroStat.Agility);
        break;

      case HeroStat.Stamina:
        // For Stamina and Empower the max is the current stat itself, so Percent always scores 100
        // for them.
        statValue += combatant.GetStat(HeroStat.Stamina);
        maxStatValue += combatant.GetStat(HeroStat.Stamina);
        break;

      case HeroStat.Empower:
        statValue += combatant.GetStat(HeroStat.Empower);
        maxStatValue += combatant.GetStat(HeroStat.Empower);
        break;

      case HeroStat.ShieldHP:
        statValue += combatant.Shields;
        // Shields have no max here, so only Flat scoring gives a meaningful result.
        maxStatValue += 0;
        break;

      default:
        // Any stat not listed leaves both values at zero and only asserts in debug builds.
        DebugUtils.Assert(false, "StatRequirement::GetConditionalCombatantStat Unable to do Stat Requirement for Stat: ", stat);
        break;
    }
  }
}
