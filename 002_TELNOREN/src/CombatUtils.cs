/*
 * Holds static helpers for resolving combat: pools of reusable lists and execution-info objects,
 * debug records that show how damage and heal numbers were derived, a stat-to-prototype lookup,
 * damage, heal and power formulas, random chance rolls, and a step that copies targets' state into
 * a move history. Each pool is a Get/Put pair over a GenericPool. The Get side clears the object
 * before handing it out, so a caller borrows, fills, and returns with the matching Put. Debug
 * records implement CombatUtilDebugInfo, go into the shared static combatDebugInfo list through
 * LogDebugData, and are released together by CleanupDebugData. Many formulas and every roll read
 * configuration, prototypes or the random number generator through the RalveRen singleton, so it
 * must exist when they are called.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Class: CombatUtils
/// Description: This is a collection of functions helpful in testing and resolving combat functions.
/// </summary>
public static class CombatUtils
{
	// DEBUG TOOLS
	public interface CombatUtilDebugInfo
	{
		/// <summary>
		/// Label for the kind of calculation recorded; the implementations below return either a
		/// fixed string or one built from the stat.
		/// </summary>
		string TypeName { get; }
		string AttackerName { get; }
		string DefenderName { get; }

		HeroStat Stat { get; }
		int Result { get; }

		/// <summary>
		/// Captures names and stat breakdowns from both combatants. Every implementation below
		/// reads attacker.ProtoId and target.ProtoId straight away, so both arguments must be
		/// non-null.
		/// </summary>
		void Setup( CombatantInstance attacker, CombatantInstance target, HeroStat stat );
		/// <summary>
		/// Releases whatever Setup built; CleanupDebugData calls it on every logged entry before
		/// emptying the list.
		/// </summary>
		void Teardown();
	}

	// This logs debug info in a list that can be used later to see how we calculated what we calculated. NOTE: If DEBUG
	// is false this collection will stay empty.
	public static List<CombatUtilDebugInfo> combatDebugInfo = new List<CombatUtilDebugInfo>();
	
	// Clearn all the debug info and cleanup any potentially unmanaged memory. If debug is false this also is moot.
	public static void CleanupDebugData()
	{
		// Each entry is torn down while the list still holds it, then the whole list is cleared.
		// The shared list therefore starts empty for the next batch of calculations.
		for( int i = 0; i < combatDebugInfo.Count; i++ )
		{
			CombatUtilDebugInfo d = combatDebugInfo[i];

			d.Teardown();
		}

		combatDebugInfo.Clear();
	}

	//memory pools
	private static GenericPool<List<CombatantInstance>> tempPoolCombatantList
        = new GenericPool<List<CombatantInstance>>(MakeCombatantList);
    /// <summary>
    /// Each pool is constructed with a factory method from the region below, which returns a fresh,
    /// empty instance.
    /// </summary>
    private static GenericPool<List<StatSource>> tempPoolStatSourceList
        = new GenericPool<List<StatSource>>(MakeStatSourceList);
    private static GenericPool<List<TurnInstance.ExecutionData[]>> tempPoolTurnInstanceExecutionDataList
        = new GenericPool<List<TurnInstance.ExecutionData[]>>(MakeTurnInstanceExecutionDataList);
    private static GenericPool<List<MoveInstance>> tempPoolMoveList
        = new GenericPool<List<MoveInstance>>(MakeMoveList);
    private static GenericPool<List<MoveHistory>> tempPoolMoveHistoryList
        = new GenericPool<List<MoveHistory>>(MakeMoveHistoryList);
    /// <summary>
    /// This pool holds MoveExecutionInfo objects rather than a collection; GetMoveExecutionInfo
    /// resets each one through its own Clear before reuse.
    /// </summary>
    private static GenericPool<MoveExecutionInfo> tempExecutionInfo
        = new GenericPool<MoveExecutionInfo>(MakeMoveExecutionInfo);
    private static GenericPool<List<Modifier>> tempPoolModifierList
        = new GenericPool<List<Modifier>>(MakeModifierList);
    private static GenericPool<HashSet<CombatantInstance>> tempPoolCombatantSet
        = new GenericPool<HashSet<CombatantInstance>>(MakeCombatantSet);

    /// <summary>
    /// Appends the record as given, with no duplicate check; a record added twice is torn down
    /// twice by CleanupDebugData.
    /// </summary>
    public static void LogDebugData(CombatUtilDebugInfo debugInfo)
    {
        combatDebugInfo.Add(debugInfo);
    }

    /// <summary>
    /// Sums the value field of every entry, and an empty list yields 0. Example: sources of 12, 3.5
    /// and -2 give 13.5.
    /// </summary>
    public static float GetStatSourceTotalScore(List<StatSource> statSourceList)
	{
		var totalScore = 0f;
		for (int i = 0; i < statSourceList.Count; i++)
		{
			var statSource = statSourceList[i];
			totalScore += statSource.value;
		}
		return totalScore;
	}

    #region Memory Pools
    /// <summary>
    /// The list is cleared when it is handed out, not when it is returned. A list put back still
    /// full keeps its entries inside the pool until someone borrows it again.
    /// </summary>
    public static List<StatSource> GetStatSourceList()
    {
        List<StatSource> list = tempPoolStatSourceList.GetObject();
        list.Clear();
        return list;
    }

    /// <summary>
    /// Hands the list back for a later GetStatSourceList, which clears it before reuse.
    /// </summary>
    public static void PutStatSourceList(List<StatSource> list)
    {
        tempPoolStatSourceList.PutObject(list);
    }

    public static List<CombatantInstance> GetCombatantList()
    {
        List<CombatantInstance> list = tempPoolCombatantList.GetObject();
        list.Clear();
        return list;
    }

    public static void PutCombatantList(List<CombatantInstance> list)
    {
        tempPoolCombatantList.PutObject(list);
    }

    public static List<MoveInstance> GetMoveList()
    {
        List<MoveInstance> list = tempPoolMoveList.GetObject();
        list.Clear();
        return list;
    }

    public static void PutMoveList(List<MoveInstance> list)
    {
        tempPoolMoveList.PutObject(list);
    }

    public static List<MoveHistory> GetMoveHistoryList()
    {
        List<MoveHistory> list = tempPoolMoveHistoryList.GetObject();
        list.Clear();
        return list;
    }

    public static void PutMoveHistoryList(List<MoveHistory> list)
    {
        tempPoolMoveHistoryList.PutObject(list);
    }

    public static List<TurnInstance.ExecutionData[]> GetTurnInstanceExecutionList()
    {
        List<TurnInstance.ExecutionData[]> list = tempPoolTurnInstanceExecutionDataList.GetObject();
        list.Clear();
        return list;
    }

    public static void PutTurnInstanceExecutionList(List<TurnInstance.ExecutionData[]> list)
    {
        tempPoolTurnInstanceExecutionDataList.PutObject(list);
    }

    /// <summary>
    /// Follows the same pattern as the list getters, but relies on MoveExecutionInfo.Clear to reset
    /// the reused object.
    /// </summary>
    public static MoveExecutionInfo GetMoveExecutionInfo()
    {
        MoveExecutionInfo execInfo = tempExecutionInfo.GetObject();
        execInfo.Clear();
        return execInfo;
    }

    public static void PutMoveExecutionInfo(MoveExecutionInfo execInfo)
    {
        tempExecutionInfo.PutObject(execInfo);
    }

    public static List<Modifier> GetModifierList()
    {
        var list = tempPoolModifierList.GetObject();
        list.Clear();
        return list;
    }

    public static void PutModifierList(List<StatSource> list)
    {
        tempPoolStatSourceList.PutObject(list);
    }

    /// <summary>
    /// Set counterpart of the list getters. It is cleared on handout, so membership left by an
    /// earlier borrower does not reach the next one.
    /// </summary>
    public static HashSet<CombatantInstance> GetCombatantSet()
    {
        var set = tempPoolCombatantSet.GetObject();
        set.Clear();
        return set;
    }

    public static void PutCombatantSet(HashSet<CombatantInstance> combatantSet)
    {
        tempPoolCombatantSet.PutObject(combatantSet);
    }

    /// <summary>
    /// Factory given to the tempPoolCombatantList constructor; it returns a new empty list.
    /// </summary>
    private static List<CombatantInstance> MakeCombatantList()
    {
        List<CombatantInstance> list = new List<CombatantInstance>();
        return list;
    }

    private static List<MoveInstance> MakeMoveList()
    {
        List<MoveInstance> list = new List<MoveInstance>();
        return list;
    }

    private static List<MoveHistory> MakeMoveHistoryList()
    {
        List<MoveHistory> list = new List<MoveHistory>();
        return list;
    }

    private static List<StatSource> MakeStatSourceList()
    {
        List<StatSource> list = new List<StatSource>();
        return list;
    }

    private static List<TurnInstance.ExecutionData[]> MakeTurnInstanceExecutionDataList()
    {
        List<TurnInstance.ExecutionData[]> list = new List<TurnInstance.ExecutionData[]>();
        return list;
    }

    private static MoveExecutionInfo MakeMoveExecutionInfo()
    {
        return new MoveExecutionInfo();
    }

    private static List<Modifier> MakeModifierList()
    {
        List<Modifier> list = new List<Modifier>();
        return list;
    }

    private static HashSet<CombatantInstance> MakeCombatantSet()
    {
        HashSet<CombatantInstance> set = new HashSet<CombatantInstance>();
        return set;
    }
    #endregion
    #region Utility Functions

    //Class StatSource
    public class StatSource
    {
        /// <summary>
        /// Display label such as "Base Strength" or "Gear AtkMod", built from the stat's enum name
        /// by the Setup methods below.
        /// </summary>
        public string source;
        /// <summary>
        /// Numeric contribution that GetStatSourceTotalScore adds up.
        /// </summary>
        public float value;

        public StatSource(string sourceObject, float number)
        {
            source = sourceObject;
            value = number;
        }
    }

    /// <summary>
    /// Debug record for a physical or special damage calculation. Setup snapshots the stats of both
    /// sides that feed the formula.
    /// </summary>
    public class UpdatedDamageDebugInfo : CombatUtils.CombatUtilDebugInfo
    {
        public string TypeName
        {
            // Any stat other than AtkMod, SpcMod included, is labelled as special damage.
            get { return damageStat == HeroStat.AtkMod ? "Physical Damage" : "Special Damage"; }
        }

        /// <summary>
        /// Set by Setup; it also chooses which extra stat block Setup records.
        /// </summary>
        public HeroStat damageStat;
        /// <summary>
        /// Neither Setup nor Teardown touches these numeric fields, so whoever logs the calculation
        /// has to assign them directly.
        /// </summary>
        public float computedStatMod;
        public string attackerName;
        public string defenderName;
        public CombatUtils.AttackSeverity attackSeverity;
        /// <summary>
        /// The critical roll, chance and contribution are kept separately, so a reader can see both
        /// whether a crit happened and how much it added.
        /// </summary>
        public float criticalRoll;
        public float criticalChance;
        public float criticalContribution;
        public float affinityContribution;
        public float baseDamage;
        public int result;
        /// <summary>
        /// Created by Setup and set to null by Teardown, so they are null both before Setup and
        /// after cleanup.
        /// </summary>
        public List<CombatUtils.StatSource> attackerStats;
        public List<CombatUtils.StatSource> defenderStats;

        #region Implement CombatUtilDebugInfo
        public HeroStat Stat
        {
            get { return damageStat; }
        }

        public string AttackerName
        {
            get { return attackerName; }
        }

        public string DefenderName
        {
            get { return defenderName; }
        }

        public int Result
        {
            get { return result; }
        }

        public void Setup( CombatantInstance attacker, CombatantInstance target, HeroStat stat )
        {
            // ProtoId is stored rather than an instance id, so two combatants from the same
            // prototype show the same name.
            attackerName = attacker.ProtoId;
            defenderName = target.ProtoId;
            damageStat = stat;

            // Allocated with new rather than taken from the stat source pool; Teardown later
            // clears and drops them.
            attackerStats = new List<CombatUtils.StatSource>();
            defenderStats = new List<CombatUtils.StatSource>();

            // For the damage stat this records base, gear, modifier and current values in that
            // order, so the current value sits beside its parts. Example: for AtkMod the labels
            // are Base AtkMod, Gear AtkMod, Modifier AtkMod and Current AtkMod.
            attackerStats.Add( new CombatUtils.StatSource( "Base " + stat.ToString(), attacker.GetBaseStat( stat ) ) );
            attackerStats.Add( new CombatUtils.StatSource( "Gear " + stat.ToString(), attacker.GetGearStat( stat ) ) );
            attackerStats.Add( new CombatUtils.StatSource( "Modifier " + stat.ToString(),
                attacker.GetModifierStat( stat ) ) );
            attackerStats.Add( new CombatUtils.StatSource( "Current " + stat.ToString(), attacker.GetStat( stat ) ) );

            // AffinityPower and CriticalDamage record only base and current values, with no gear
            // or modifier split.
            attackerStats.Add( new CombatUtils.StatSource( "Base AffinityPower",
                attacker.GetBaseStat( HeroStat.AffinityPower ) ) );
            attackerStats.Add( new CombatUtils.StatSource( "Current AffinityPower",
                attacker.GetStat( HeroStat.AffinityPower ) ) );

            attackerStats.Add( new CombatUtils.StatSource( "Base CriticalDamage",
                attacker.GetBaseStat( HeroStat.CriticalDamage ) ) );
            attackerStats.Add( new CombatUtils.StatSource( "Current CriticalDamage",
                attacker.GetStat( HeroStat.CriticalDamage ) ) );

            // The defender's AffinityDefense is recorded whatever the damage stat, because the
            // Weak matchup in DetermineDamageV2 reads it.
            defenderStats.Add( new CombatUtils.StatSource( "Base AffinityDefense",
                target.GetBaseStat( HeroStat.AffinityDefense ) ) );
            defenderStats.Add( new CombatUtils.StatSource( "Gear AffinityDefense",
                target.GetGearStat( HeroStat.AffinityDefense ) ) );
            defenderStats.Add( new CombatUtils.StatSource( "Modifier AffinityDefense",
                target.GetModifierStat( HeroStat.AffinityDefense ) ) );
            defenderStats.Add( new CombatUtils.StatSource( "Current AffinityDefense",
                target.GetStat( HeroStat.AffinityDefense ) ) );

            // Only AtkMod and SpcMod add stat lines here; any other stat leaves just the common
            // entries above.
            switch( stat )
            {
                // Physical branch: attacker Strength plus defender DRMod and Agility, which are
                // the inputs CalculatePhysicalDamage reads.
                case HeroStat.AtkMod:
                    attackerStats.Add( new CombatUtils.StatSource( "Base Strength",
                        attacker.GetBaseStat( HeroStat.Strength ) ) );
                    attackerStats.Add( new CombatUtils.StatSource( "Gear Strength",
                        attacker.GetGearStat( HeroStat.Strength ) ) );
                    attackerStats.Add( new CombatUtils.StatSource( "Modifier Strength",
                        attacker.GetModifierStat( HeroStat.Strength ) ) );
                    attackerStats.Add( new CombatUtils.StatSource( "Current Strength",
                        attacker.GetStat( HeroStat.Strength ) ) );

                    defenderStats.Add( new CombatUtils.StatSource( "Base DRMod",
                        target.GetBaseStat( HeroStat.DRMod ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Gear DRMod",
                        target.GetGearStat( HeroStat.DRMod ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Modifier DRMod",
                        target.GetModifierStat( HeroStat.DRMod ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Current DRMod",
                        target.GetStat( HeroStat.DRMod ) ) );

                    defenderStats.Add( new CombatUtils.StatSource( "Base Agility",
                        target.GetBaseStat( HeroStat.Agility ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Gear Agility",
                        target.GetGearStat( HeroStat.Agility ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Modifier Agility",
                        target.GetModifierStat( HeroStat.Agility ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Current Agility",
                        target.GetStat( HeroStat.Agility ) ) );
                    break;

                // Special branch: Intelligence for both sides plus defender Resistance, which are
                // the inputs CalculateSpecialDamage reads.
                case HeroStat.SpcMod:
                    attackerStats.Add( new CombatUtils.StatSource( "Base Intelligence",
                        attacker.GetBaseStat( HeroStat.Intelligence ) ) );
                    attackerStats.Add( new CombatUtils.StatSource( "Gear Intelligence",
                        attacker.GetGearStat( HeroStat.Intelligence ) ) );
                    attackerStats.Add( new CombatUtils.StatSource( "Modifier Intelligence",
                        attacker.GetModifierStat( HeroStat.Intelligence ) ) );
                    attackerStats.Add( new CombatUtils.StatSource( "Current Intelligence",
                        attacker.GetStat( HeroStat.Intelligence ) ) );

                    defenderStats.Add( new CombatUtils.StatSource( "Base Intelligence",
                        target.GetBaseStat( HeroStat.Intelligence ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Gear Intelligence",
                        target.GetGearStat( HeroStat.Intelligence ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Modifier Intelligence",
                        target.GetModifierStat( HeroStat.Intelligence ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Current Intelligence",
                        target.GetStat( HeroStat.Intelligence ) ) );

                    defenderStats.Add( new CombatUtils.StatSource( "Base Resistance",
                        target.GetBaseStat( HeroStat.Resistance ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Gear Resistance",
                        target.GetGearStat( HeroStat.Resistance ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Modifier Resistance",
                        target.GetModifierStat( HeroStat.Resistance ) ) );
                    defenderStats.Add( new CombatUtils.StatSource( "Current Resistance",
                        target.GetStat( HeroStat.Resistance ) ) );
                    break;
            }
        }

        public void Teardown()
        {
            // Clearing first empties the lists even for any other holder of a reference; nulling
            // then marks this record as torn down.
            attackerStats.Clear();
            defenderStats.Clear();

            attackerStats = null;
            defenderStats = null;
        }
        #endregion
    }

    /// <summary>
    /// Debug record for a heal. It keeps the healer's Intelligence, HealMod and CriticalDamage
    /// values, while the target contributes only its name.
    /// </summary>
    public class HealDebugInfo : CombatUtils.CombatUtilDebugInfo
    {
        public string TypeName
        {
            // The label includes the enum name, giving "Heal (HealMod)" when the stat is HealMod.
            get { return "Heal (" + healStat.ToString() + ")"; }
        }

        public string attackerName;
        public string targetName;
        public HeroStat healStat;
        /// <summary>
        /// Like the critical fields and result, this is assigned outside Setup.
        /// </summary>
        public float computedStatMod;
        public float criticalRoll;
        public float criticalChance;
        public float criticalContribution;
        public int result;
        public List<CombatUtils.StatSource> healerStats;

        #region Implement CombatUtilDebugInfo
        public string AttackerName
        {
            get { return attackerName; }
        }

        public string DefenderName
        {
            // Maps the heal target onto the interface's DefenderName, so heals and damage records
            // list the same way.
            get { return targetName; }
        }

        public int Result
        {
            get { return result; }
        }

        public HeroStat Stat
        {
            get { return healStat; }
        }

        public void Setup( CombatantInstance attacker, CombatantInstance target, HeroStat stat )
        {
            attackerName = attacker.ProtoId;
            targetName = target.ProtoId;
            healStat = stat;

            // Only base and current values are recorded, with no gear or modifier split, unlike
            // the damage record.
            healerStats = new List<CombatUtils.StatSource>();

            healerStats.Add( new CombatUtils.StatSource( "Base Intelligence",
                attacker.GetBaseStat( HeroStat.Intelligence ) ) );
            healerStats.Add( new CombatUtils.StatSource( "Current Intelligence",
                attacker.GetStat( HeroStat.Intelligence ) ) );

            healerStats.Add( new CombatUtils.StatSource( "Base HealMod", attacker.GetBaseStat( HeroStat.HealMod ) ) );
            healerStats.Add( new CombatUtils.StatSource( "Current HealMod", attacker.GetStat( HeroStat.HealMod ) ) );

            healerStats.Add( new CombatUtils.StatSource( "Base CriticalDamage",
                attacker.GetBaseStat( HeroStat.CriticalDamage ) ) );
            healerStats.Add( new CombatUtils.StatSource( "Current CriticalDamage",
                attacker.GetStat( HeroStat.CriticalDamage ) ) );
        }

        public void Teardown()
        {
            healerStats.Clear();
            healerStats = null;
        }
        #endregion
    }

    /// <summary>
    /// Debug record for damage taken as a percentage of max health. It builds no stat lists, so
    /// Teardown has nothing to release.
    /// </summary>
    public class TrueDamageInfo : CombatUtils.CombatUtilDebugInfo
    {
        public string TypeName
        {
            get { return "True Damage"; }
        }

        public string attackerName;
        public string defenderName;
        public int defenderMaxHP;
        public float computedStatMod;
        public int result;

        #region Implement CombatUtilDebugInfo
        public string AttackerName
        {
            get { return attackerName; }
        }

        public string DefenderName
        {
            get { return defenderName; }
        }

        public int Result
        {
            get { return result; }
        }

        public HeroStat Stat
        {
            // Reports HP whatever stat was passed in, because Setup ignores its stat argument.
            get { return HeroStat.HP; }
        }

        public void Setup( CombatantInstance attacker, CombatantInstance target, HeroStat stat )
        {
            attackerName = attacker.ProtoId;
            defenderName = target.ProtoId;
            // MaxHealth is captured at Setup time; it is the figure CalculateTrueDamage multiplies
            // by the percentage.
            defenderMaxHP = target.MaxHealth;
        }

        public void Teardown() { }
        #endregion
    }

    /// <summary>
    /// Reuses every field and method of TrueDamageInfo and only changes the label.
    /// </summary>
    public class TrueHealInfo : TrueDamageInfo
    {
        /// <summary>
        /// new hides the property rather than overriding it. Through the CombatUtilDebugInfo
        /// interface, which only TrueDamageInfo declares, TypeName still returns "True Damage";
        /// only a TrueHealInfo-typed reference sees "True Heal".
        /// </summary>
        new public string TypeName
        {
            get { return "True Heal"; }
        }
    }

    #endregion

    /// <summary>
    /// Returns the first HeroStatPrototype associated with the given HeroStat, or null if none were found.
    /// </summary>
    public static StatPrototype GetPrototypeFromHeroStat(HeroStat stat)
    {
        // Stays null when no id is mapped or when the lookup returns nothing.
        StatPrototype proto = null;
        string prototypeId = null;
        
        // Stats with an empty case, and any stat not listed, leave prototypeId null, so the method
        // returns null for them. GetPowerFromStatsV2 reads fields on the nine prototypes it
        // requests, and each of those stats has an id here.
        switch (stat) {
        case HeroStat.Agility:
            prototypeId = "proto_stat_agility";
            break;
        case HeroStat.Cooldown:
            break;
        case HeroStat.DRMod:
            prototypeId = "proto_stat_defense";
            break;
        case HeroStat.Empower:
            break;
        case HeroStat.HealMod:
            break;
        case HeroStat.HitChanceMod:
            break;
        case HeroStat.HP:
            prototypeId = "proto_stat_hp";
            break;
        case HeroStat.Intelligence:
            prototypeId = "proto_stat_intelligence";
            break;
        case HeroStat.None:
            break;
        case HeroStat.Stamina:
            prototypeId = "proto_stat_stamina";
            break;
        case HeroStat.Strength:
            prototypeId = "proto_stat_strength";
            break;
        case HeroStat.Taunt:
            break;
        case HeroStat.Turn:
            break;
        case HeroStat.XPMod:
            break;
        case HeroStat.CriticalChance:
            prototypeId = "proto_stat_criticalchance";
            break;
        case HeroStat.CriticalDamage:
            prototypeId = "proto_stat_criticaldamage";
            break;
        case HeroStat.Evasion:
            prototypeId = "proto_stat_evasion";
            break;
        case HeroStat.SpcMod:
            prototypeId = "proto_stat_specialdamage";
            break;
        case HeroStat.AtkMod:
            prototypeId = "proto_stat_physicaldamage";
            break;
        case HeroStat.Resistance:
            prototypeId = "proto_stat_resistance";
            break;
        case HeroStat.Speed:
            prototypeId = "proto_stat_speed";
            break;
        case HeroStat.ShieldHP:
            prototypeId = "proto_stat_shield";
            break;
        case HeroStat.AffinityDefense:
            prototypeId = "proto_stat_affinityresistance";
            break;
        case HeroStat.AffinityPower:
            prototypeId = "proto_stat_affinitypower";
            break;
        }
        
        // The prototype database is consulted only when an id was chosen, and that path needs
        // RalveRen.Instance to be non-null.
        if (!string.IsNullOrEmpty(prototypeId)) {
            proto = RalveRen.Instance.GetProtoDB().GetPrototype<StatPrototype>(prototypeId);
        }
        
        return proto;
    }

    #region Formulas

    // Accessors

    /// <summary>
    /// Returns the random number generator currently attached to the BattleModel
    /// </summary>
    public static IRandomNumberGenerator BattleRandomNumberGenerator {
        // Null when RalveRen.Instance is absent; the roll methods and CalculateDamageScore call
        // Range on the result directly.
        get { 
            IRandomNumberGenerator rng = null;    

            if(RalveRen.Instance != null) {
                // Read through the battle manager's current BattleModel, so rolls use whichever
                // model is active at call time.
                rng = RalveRen.Instance.GetBattleManager().BattleModel.RandomNumberGenerator;
            }

            return rng;
        }
    }

    // General
    public static bool CheckForValidMoveInstigator( MoveExecutionInfo execInfo,
                                                   MoveInstigatorType InstigatorType )
    {
        // Execution is allowed by default; each case below can only veto it.
        bool bExecute = true;
        if( execInfo.instigator != null )
        {
            // Types without a case here, All among them, allow execution whenever an instigator
            // exists.
            switch( InstigatorType )
            {
                case MoveInstigatorType.Self:
                    // Reference comparison, so only the exact owner instance passes.
                    if( execInfo.owner != execInfo.instigator )
                    {
                        bExecute = false;
                    }
                    break;

                case MoveInstigatorType.Team:
                    // The owner itself counts as its own team, since its faction matches.
                    if( execInfo.owner.FactionID != execInfo.instigator.FactionID )
                    {
                        bExecute = false;
                    }
                    break;

                case MoveInstigatorType.Teammate:
                    // Same faction but not the owner. Example: owner A and instigator B both in
                    // faction 1 pass, while A instigating itself fails.
                    if( execInfo.owner.FactionID != execInfo.instigator.FactionID 
                       || execInfo.owner == execInfo.instigator )
                    {
                        bExecute = false;
                    }
                    break;

                case MoveInstigatorType.EnemyTeam:
                    // Any differing FactionID passes, so every faction other than the owner's
                    // counts as the enemy team.
                    if( execInfo.owner.FactionID == execInfo.instigator.FactionID )
                    {
                        bExecute = false;
                    }
                    break;

                default: //just here to make it obvious it's not part of this switch
                    break;
            }
        }
        else //no explicit instigator, but trying to use it against a specific instigator check!
        {
            // Without an instigator only All lets the move run; every specific filter fails.
            if( InstigatorType != MoveInstigatorType.All )
            {
                bExecute = false;
            }
        }

        return bExecute;
    }

    // Damage Calculation

    public static int CalculateTrueDamageScore( CombatantInstance attacker, CombatantInstance target, 
        HeroStat statSkillModifier, float modifierValue )
    {
        // The assertion only checks the stat; attacker and target take no part in the math.
        DebugUtils.Assert( statSkillModifier == HeroStat.HP, "Currently can only heal Hit points" );

        // modifierValue is used as a flat amount: 12.6 rounds to 13, and 0.3 rounds to 0 before
        // the floor below lifts it to 1.
        int result = Mathf.RoundToInt( modifierValue );

        // You must deal at least 1 damage to get credit for dealing damage
        result = Mathf.Max( result, 1 );

        return result;
    }

    public static float GetTotalAttackMod( CombatantInstance attacker, HeroStat statSkillModifier, float modifierValue, 
        float matchupAttackModifier )
    {
        // The skill modifier adds only when it targets AtkMod, while the matchup multiplier
        // applies either way. Example: AtkMod 50, a +10 AtkMod modifier and matchup 0.25 give (50
        // + 10) * 1.25 = 75; a matchup of -0.25 would give 45.
        var baseAttack = attacker.GetStat( HeroStat.AtkMod );
        if ( statSkillModifier == HeroStat.AtkMod )
        {
            // Apply modifier to Attack
            baseAttack += modifierValue;
        }
        
        // Apply Matchup bonus
        baseAttack *= 1 + matchupAttackModifier;

        return baseAttack;
    }

    /// <summary>
    /// Same pattern as GetTotalAttackMod without the matchup factor: Strength 40 with a +5 Strength
    /// modifier gives 45, and a modifier on any other stat leaves 40.
    /// </summary>
    public static float GetTotalStrength(CombatantInstance attacker, HeroStat statSkillModifier, float modifierValue)
    {
        float strength = attacker.GetStat(HeroStat.Strength);
        if (statSkillModifier == HeroStat.Strength)
        {
            // Apply modifier to strength
            strength += modifierValue;
        }

        return strength;
    }

    /// <summary>
    /// Config-driven damage. It takes matchup-scaled attack and strength from the attacker and
    /// agility and DRMod from the defender, applies a random variance and the strength/agility
    /// mitigation curve, then divides by DRMod.
    /// </summary>
    public static int CalculateDamageScore( CombatantInstance attacker, CombatantInstance target, 
        HeroStat statSkillModifier, float modifierValue )
    {
        GlobalConfigManager globalConfig = null;
        if( RalveRen.Instance != null )
        {
            globalConfig = RalveRen.Instance.GetGlobalConfig();
        }

        DebugUtils.Assert( globalConfig != null, 
            "CombatUtils::CalculateDamageScore - unable to get GlobalConfig" );

        // The base, the variance range and both decay rates come from global config, so they can
        // be tuned without touching this formula.
        float mitigationBase = globalConfig.combatMitigationBase;

        //special case for attackMod to account for matchups
        float attackerSeverity = GetMatchupAttackModifier( attacker, target );
        // The same modifierValue goes to both totals, but each adds it only when statSkillModifier
        // matches its own stat, so at most one of them grows.
        float baseAttack = GetTotalAttackMod( attacker, statSkillModifier, modifierValue, attackerSeverity );

        float strength = GetTotalStrength( attacker, statSkillModifier, modifierValue );
        
        float agility = target.GetStat( HeroStat.Agility );
        
        float drmod = target.GetStat( HeroStat.DRMod );
        
        // Roll the number generator for some variance
        float variance = BattleRandomNumberGenerator.Range( globalConfig.combatMitigationNumeratorVariableMin,
            globalConfig.combatMitigationNumeratorVariableMax );
        // our variance is not allowed to be 0 or less and should not be zero as it messes with ints
        variance = Mathf.Max( variance, 0.1f );

        // Perform the formula for mitigation amount inside a handy variable
        float rateOfDecayStrength = globalConfig.strengthRateOfDecay;
        float rateOfDecayAgility = globalConfig.agilityRateOfDecay;

        // safeDRMod keeps the divisor at 1 or more, so a DRMod below 1 never raises damage through
        // the final division. resolvedAgility caps the agility weight at 1, so only a DRMod below
        // 1 scales agility down.
        float safeDRMod = Mathf.Max(drmod, 1);
        float resolvedAgility = Mathf.Min (drmod, 1);
        float resolvedAgilityMitigation = agility * resolvedAgility;

        // Example: variance 1, base 1, strength 10, both decay rates 1, agility 10 and DRMod 2
        // give a weight of 1, so 100 / (10 + 10) = 5. With baseAttack 20 that is damage 100,
        // divided by 2 gives 50.
        float mitigationAmount = variance * mitigationBase * (strength * strength) / (rateOfDecayStrength * strength + rateOfDecayAgility * (resolvedAgilityMitigation));

        // Perform the final damage math
        float damage = mitigationAmount * baseAttack;

        // Apply DRMod as a divisor
        damage /= safeDRMod;
        
        // Finally, we return the total damage to the battle manager
        var result = Mathf.FloorToInt( damage );
        
        // You must deal at least 1 damage to get credit for dealing damage
        result = Mathf.Max( result, 1 );

        return result;
    }

    /// <summary>
    /// Heals from the healer's own HP stat rather than the target's; target takes no part in the
    /// math.
    /// </summary>
    public static int CalculateHealScore( 
        CombatantInstance combatant, float statValue, HeroStat statModifier, CombatantInstance target )
    {
        var healMod = GetTotalHealMod( combatant, statModifier, statValue );

        float health = combatant.GetStat( HeroStat.HP );

        // 2/3f is float division because 3f is a float, so the exponent is about 0.667 and not
        // integer 0. Example: HealMod 1.5 and HP 1000 give 1000^(2/3) = 100, times 4 is 400, times
        // 1.5 is 600.
        var healScore = healMod * ( Mathf.Pow( health, 2/3f ) * 4 );

        var result = Mathf.RoundToInt( healScore );

        // You must heal at least 1 hp to get credit for healing
        result = Mathf.Max( result, 1 );

        return result;
    }

    /// <summary>
    /// Get the amount to heal based on the combatant's heal power
    /// </summary>
    public static float GetTotalHealMod(CombatantInstance attacker, HeroStat statSkillModifier, float modifierValue)
    {
        // modifierValue is added only when the skill targets HealMod; otherwise the stat is
        // returned unchanged.
        var healMod = attacker.GetStat(HeroStat.HealMod);

        if (statSkillModifier == HeroStat.HealMod) {
            // Apply modifier to HealMod
            healMod += modifierValue;
        }

        return healMod;
    }

    public static float GetCalculatedScore( CombatAbility.StatScoringType scoringType,
                                           float scoringValue,
                                           float staticStatValue )
    {
        // Any scoring type other than Flat or Percent returns 0.
        float result = 0.0f;

        if( scoringType == CombatAbility.StatScoringType.Flat )
        {
            result = scoringValue;
        }
        else if( scoringType == CombatAbility.StatScoringType.Percent )
        {
            // Percent treats scoringValue as a whole percent: 25 of a 400 stat gives 100.
            result = scoringValue * 0.01f * staticStatValue;
        }

        return result;
    }

    /// <summary>
    /// OBSOLETE
    /// Calculate the damage this combatant has dealt: true damage for HP, otherwise based on stats.
    /// The minimum damage dealt is 1.
    /// </summary>
    public static int DetermineDamage( CombatantInstance combatant, CombatantInstance target, HeroStat statSkillModifier, float modifierValue )
    {
        int damage;

        // HP takes the flat true-damage path; every other stat goes through the config-driven
        // mitigation formula.
        if( statSkillModifier == HeroStat.HP )
            damage = CombatUtils.CalculateTrueDamageScore( combatant, target, statSkillModifier, modifierValue );
        else
            damage = CombatUtils.CalculateDamageScore( combatant, target, statSkillModifier, modifierValue );

        return damage;
    }

    public static int DetermineCriticalHitDamage( CombatantInstance combatant, int initialDamage, float modifierValue )
    {
        int result = initialDamage;

        // The multiplier is CriticalDamage plus modifierValue: 80 damage with CriticalDamage 1.5
        // and modifier 0.25 gives 140. A multiplier below 1 lowers damage, and a zero or negative
        // one ends at the floor of 1.
        float damage = initialDamage *
            ( combatant.GetStat( HeroStat.CriticalDamage ) + modifierValue );

        result = Mathf.FloorToInt( damage );

        result = Mathf.Max( result, 1 );

        return result;
    }

    /// <summary>
    /// Version 2
    /// Returns either Intelligence * HealMod, or a percentage of the target's max health if it is true damage.
    /// </summary>
    public static int CalculateHealScoreV2( 
        CombatantInstance healer, CombatantInstance target, 
        HeroStat statSkillModifier, float modifierValue )
    {
        DebugUtils.Assert( statSkillModifier == HeroStat.Intelligence || statSkillModifier == HeroStat.HealMod ||
            statSkillModifier == HeroStat.HP, 
            "CombatUtils.CalculateHealScoreV2: Only Intelligence, HealMod or HP supported.");

        int result;
        float damage;

        // HP heals a whole-percent share of the target's max health through CalculateTrueDamage.
        if( statSkillModifier == HeroStat.HP )
            damage = CombatUtils.CalculateTrueDamage( healer, target, modifierValue );
        else
        {
            // The skill value replaces the matching stat instead of adding to it. Example: an
            // Intelligence skill of 30 with a HealMod stat of 2 heals 60.
            float intelligence = ( statSkillModifier == HeroStat.Intelligence ? 
                modifierValue : healer.GetStat( HeroStat.Intelligence ));
            float healMod = ( statSkillModifier == HeroStat.HealMod ? 
                modifierValue : healer.GetStat( HeroStat.HealMod ));

            damage = intelligence * healMod;
        }

        // CalculateTrueDamage has already floored its result, so this floor only affects the stat
        // product; the max then lifts 0 to 1.
        result = Mathf.FloorToInt( damage );

        result = Mathf.Max( result, 1 );

        return result;
    }

    /// <summary>
    /// Version 2
    /// Calculate the damage this combatant has dealt based on stats.
    /// </summary>
    public static int DetermineDamageV2( 
        CombatantInstance attacker, CombatantInstance defender, 
        HeroStat statSkillModifier, float modifierValue )
    {
        DebugUtils.Assert( 
            statSkillModifier == HeroStat.AtkMod || statSkillModifier == HeroStat.SpcMod ||
            statSkillModifier == HeroStat.HP,
            "CombatUtils.DetermineDamageV2: Only AtkMod, SpcMod or HP supported.");

        int result;
        float damage = 0;
        float bonusDamage = 0;
        // Stays Normal for HP damage, which skips matchups entirely.
        AttackSeverity attackSeverity = AttackSeverity.Normal;

        if( statSkillModifier == HeroStat.HP )
            damage = CombatUtils.CalculateTrueDamage( attacker, defender, modifierValue );
        else 
        {
            // Anything that is not AtkMod, SpcMod included, uses the special formula; the int
            // results widen to float here.
            if (statSkillModifier == HeroStat.AtkMod)
                damage = CalculatePhysicalDamage( attacker, defender, modifierValue );
            else
                damage = CalculateSpecialDamage( attacker, defender, modifierValue );

            // The matchup adjusts only stat-based damage.
            attackSeverity = CombatUtils.GetMatchupAttackSeverity( 
                attacker, defender );

            // Strong adds damage times the attacker's AffinityPower: 100 with AffinityPower 0.3
            // becomes 130.
            if( attackSeverity == AttackSeverity.Strong )
            {
                float affinityPower = attacker.GetStat(HeroStat.AffinityPower);
                bonusDamage = damage * affinityPower;
                damage += bonusDamage;
            }
            else if( attackSeverity == AttackSeverity.Weak )
            {
                // Weak subtracts damage times the defender's AffinityDefense: 100 with 0.2 becomes
                // 80. A value of 1 or more takes it to zero or below, and the floor below then
                // returns 1.
                float affinityDefense = defender.GetStat(HeroStat.AffinityDefense);
                bonusDamage = damage * affinityDefense;
                damage -= bonusDamage;
            }
        }

        result = Mathf.FloorToInt( damage );

        result = Mathf.Max( result, 1 );

        return result;
    }

    /// <summary>
    /// Peforms the new damge calc math for physical damge
    /// </summary>
    public static int CalculatePhysicalDamage( CombatantInstance attacker, 
        CombatantInstance defender, float modifierValue )
    {
        // Physical damage has no config or randomness; it uses only the two combatants' stats and
        // modifierValue.
        float strength = attacker.GetStat( HeroStat.Strength );
        float damageModifierValue = modifierValue;
        float defenderDendingResistance = defender.GetStat( HeroStat.DRMod );
        float defenderAgility = defender.GetStat( HeroStat.Agility );

        float damage = 0f;

        // A DRMod of 1 or more divides the result. Below 1 it instead scales the defender's
        // agility inside the denominator, so a DRMod of 0 removes agility entirely.
        if( defenderDendingResistance >= 1 )
        {
            // Example: strength 50, agility 50, DRMod 2 and modifier 1 give 2 * 2500 / 100 = 50,
            // times 1/2 = 25.
            damage = 2 * ( strength * strength ) / ( strength + defenderAgility ) 
                * ( damageModifierValue / defenderDendingResistance );
        }
        else
        {
            // Same stats with DRMod 0.5: 5000 / (50 + 25) = 66.67 times 1, which floors to 66.
            damage = 2 * ( strength * strength ) / ( strength + defenderAgility * defenderDendingResistance ) 
                * damageModifierValue;
        }

        // Floors here, so DetermineDamageV2 applies the affinity adjustment to a whole number.
        int intDamage = Mathf.FloorToInt( damage );

        return intDamage;
    }

    /// <summary>
    /// Peforms the new damge calc math for special damge
    /// </summary>
    public static int CalculateSpecialDamage( CombatantInstance attacker, 
        CombatantInstance defender, float modifierValue )
    {
        // Mirrors the physical formula, with Intelligence on both sides and Resistance in place of
        // DRMod.
        float intelligence = attacker.GetStat( HeroStat.Intelligence );
        float damageModifierValue = modifierValue;

        float defenderIntelligence = defender.GetStat( HeroStat.Intelligence );
        float defenderResistance = defender.GetStat( HeroStat.Resistance );

        float damage = 0f;

        // Example: intelligence 60 against 40, Resistance 1.5 and modifier 1 give 2 * 3600 / 100 =
        // 72, divided by 1.5 = 48.
        if( defenderResistance >= 1 )
        {
            damage = 2 * ( intelligence * intelligence ) / ( intelligence + defenderIntelligence ) 
                * ( damageModifierValue / defenderResistance );
        }

        else
        {
            damage = 2 * ( intelligence * intelligence ) / ( intelligence + defenderIntelligence * defenderResistance ) 
                * damageModifierValue;
        }
       
        int intDamage = Mathf.FloorToInt( damage );

        return intDamage;
    }

    /// <summary>
    /// Peforms the new damge calc math for true damge.
    /// ( Defender.MaxHealth * TargetHealthPercent )
    /// </summary>
    public static int CalculateTrueDamage( CombatantInstance attacker, 
        CombatantInstance defender, float modifierValue )
    {
        float damage = 0f;
        int maxHealth = defender.MaxHealth;

        // modifierValue is a whole percent: 25 against MaxHealth 480 gives 120. The attacker takes
        // no part.
        damage = maxHealth * modifierValue / 100f;

        // Floors, so a small percentage of a low max health can give 0; the callers in this class
        // then lift that to 1.
        int intDamage = Mathf.FloorToInt( damage );

        return intDamage;
    }

    /// <summary>
    /// Result of a matchup lookup; DetermineDamageV2 branches on it and the matchupBonuses table is
    /// keyed by it.
    /// </summary>
    public enum AttackSeverity
    {
        Normal,
        Weak,
        Strong
    }

    /// <summary>
    /// Class: Matchup
    /// Description: This class contains the table of severity between two types.
    /// </summary>         
    public class Matchup
    {
        /// <summary>
        /// Damage type this row applies to; the lookups below take the first row whose attacker
        /// matches.
        /// </summary>
        public BattleManager.DamageType attacker;
        /// <summary>
        /// Maps each defending damage type to a severity. A defender type missing from it makes the
        /// Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public Dictionary<BattleManager.DamageType, AttackSeverity> severity
            = new Dictionary<BattleManager.DamageType, AttackSeverity>();
    }

    /// <summary>
    /// GetMatchupAttackSeverity returns the severity of one attacker vs the defender.
    /// </summary>
    public static AttackSeverity GetMatchupAttackSeverity( CombatantInstance attacker, CombatantInstance defender )
    {
        GlobalConfigManager globalConfig = null;
        if( RalveRen.Instance != null )
        {
            globalConfig = RalveRen.Instance.GetGlobalConfig();
        }

        // Null combatants log an error and fall back to Normal instead of throwing.
        if( attacker == null || defender == null )
        {
            UnityEngine.Debug.LogError("GetMatchupAttackSeverity: Attacker or Defender is null");
            return AttackSeverity.Normal;
        }

        var attackMatchups = globalConfig.attackMatchups;

        // Find the attackers severity matchups.
        CombatUtils.Matchup result = null;
        // Linear scan in config order; only the first matching row counts, and later rows for the
        // same attacker type are ignored.
        foreach( CombatUtils.Matchup m in attackMatchups )
        {
            if( m.attacker == attacker.DamageType )
            {
                result = m;
                break;
            }
        }

        // Use the matchup severity list to evaluate the defender and return the severity.
        var defDamageType = defender.DamageType;
        return result.severity[ defDamageType ];
    }

    /// <summary>
    /// GetMatchupAttackSeverity returns the severity of one attacker vs the defender.
    /// </summary>
    public static AttackSeverity GetMatchupAttackSeverity( string attacker, string defender )
    {
        // Resolves both ids through the battle UI controller. Without an app instance both stay
        // null, and the overload above logs and returns Normal.
        CombatantInstance atk = null;
        CombatantInstance def = null;
        RalveRen app = RalveRen.Instance;
        if( app != null )
        {
            atk = app.GetBattleUIController().GetCombatantInstance( attacker );
            def = app.GetBattleUIController().GetCombatantInstance( defender );
        }
        return GetMatchupAttackSeverity( atk, def );
    }

    /// <summary>
    /// GetMatchupAttackModifier returns the bonus modifier for the severity of one attacker vs the defender.
    /// </summary>
    public static float GetMatchupAttackModifier( CombatantInstance attacker, CombatantInstance defender )
    {
        // Uses the same first-match row lookup as GetMatchupAttackSeverity, then turns the
        // severity into a number through matchupBonuses.
        GlobalConfigManager globalConfig = null;
        if( RalveRen.Instance != null )
        {
            globalConfig = RalveRen.Instance.GetGlobalConfig();
        }

        var attackMatchups = globalConfig.attackMatchups;
        var matchupBonuses = globalConfig.matchupBonuses;

        // Find the attackers severity matchups.
        CombatUtils.Matchup result = null;
        foreach( CombatUtils.Matchup m in attackMatchups )
        {
            if( m.attacker == attacker.DamageType )
            {
                result = m;
                break;
            }
        }

        // Use the matchup severity list to evaluate the defender and return the modifier.
        var defDamageType = defender.DamageType;
        var severity = result.severity[ defDamageType ];
        // GetTotalAttackMod adds this bonus to 1, so 0.2 means 20% more attack and -0.2 means 20%
        // less.
        return matchupBonuses[ severity ];
    }

    public static void RecallTarget(CombatantInstance combatant)
    {
        // Forwards to the combatant's own Recall, so the result is whatever that method does.
        combatant.Recall();
    }

    // Parses the moveList and determines each move that has associated with the passed in ability type.
    public static void FilterAbilitiesByAbilityType(
        CombatAbility.AbilityMoveType moveType, List<MoveInstance> moveList, List<MoveInstance> outList)
    {
        // Appends to outList without clearing it, so matches pile onto whatever it already holds;
        // a list from GetMoveList starts empty.
        for (var i = 0; i < moveList.Count; i++)
        {
            var currentMove = moveList[i];
            
            if (currentMove.Type == moveType)
                outList.Add(currentMove);
        }
    }

    public static int GetPowerFromStats(float attack, float defense, float stamina, float powerModifier, float attackPercentage, float hpPercentage, float defensePercentage)
    {
        var globalConfig = RalveRen.Instance.GetGlobalConfig();

        var strengthPowerMultiplier = globalConfig.strengthPowerScoreModifier;
        var agilityPowerMultiplier = globalConfig.agilityPowerScoreModifier;
        var staminaPowerMultiplier = globalConfig.staminaPowerScoreModifier;

        float attackValue = attack;
        float defenseValue = defense;
        float staminaValue = stamina;

        // Each stat is scaled by its config multiplier and a percentage weight before the three
        // scores are combined.
        float attackScore = attackValue * strengthPowerMultiplier * attackPercentage; // attack
        float physicalDefenseScore = defenseValue * agilityPowerMultiplier * defensePercentage; // defense
        float healthScore = staminaValue * staminaPowerMultiplier * hpPercentage; // health

        // The scores are multiplied, so a zero in any one gives 0 power. Example: scores 8, 8 and
        // 8 give 512^0.66 ≈ 61.4, which rounds to 61 with powerModifier 1.
        var totalPowerScore = Mathf.Pow(attackScore * physicalDefenseScore * healthScore, .66f) * powerModifier;

        // calculate for straight up combined stats
        return Mathf.RoundToInt(totalPowerScore);
    }

    public static int GetPowerFromStatsV2(
        float strength,
        float agility,
        float stamina,
        float intelligence,
        float critDamage,
        float critChance,
        float affinityPwr,
        float affinityDef,
        float speed
        )
    {

        // Looks up nine stat prototypes on every call; each supplies an offset and a multiplier
        // from configuration.
        var str = GetPrototypeFromHeroStat(HeroStat.Strength);
        var agi = GetPrototypeFromHeroStat(HeroStat.Agility);
        var sta = GetPrototypeFromHeroStat(HeroStat.Stamina);
        var intel = GetPrototypeFromHeroStat(HeroStat.Intelligence);
        var critDmg = GetPrototypeFromHeroStat(HeroStat.CriticalDamage);
        var critChnce = GetPrototypeFromHeroStat(HeroStat.CriticalChance);
        var affPwr = GetPrototypeFromHeroStat(HeroStat.AffinityPower);
        var affDef = GetPrototypeFromHeroStat(HeroStat.AffinityDefense);
        var spd = GetPrototypeFromHeroStat(HeroStat.Speed);

        //use config values
        var finalPower = Helpers.RoundToInt(
            (strength - str.PowerScoreOffset) * str.PowerScoreMultiplier +
            (agility - agi.PowerScoreOffset) * agi.PowerScoreMultiplier +
            (stamina - sta.PowerScoreOffset) * sta.PowerScoreMultiplier +
            (intelligence - intel.PowerScoreOffset) * intel.PowerScoreMultiplier +
            (critDamage - critDmg.PowerScoreOffset) * critDmg.PowerScoreMultiplier +
            (critChance - critChnce.PowerScoreOffset) * critChnce.PowerScoreMultiplier +
            (affinityPwr - affPwr.PowerScoreOffset) * affPwr.PowerScoreMultiplier +
            (affinityDef - affDef.PowerScoreOffset) * affDef.PowerScoreMultiplier +
            (speed - spd.PowerScoreOffset) * spd.PowerScoreMultiplier);

        // Each term is (value - offset) * multiplier and the terms are summed, so a stat at its
        // offset adds 0 and one below it subtracts. Example: strength 120 with offset 100 and
        // multiplier 2 contributes 40.
        return finalPower;
    }
    
    public static AISet SelectAISet( List<MoveInstance> moves )
    {
        var aiSet = AISet.Basic;
        
        return aiSet;
    }

    /// <summary>
    /// Peform a chance check for whether our ability should execute or not.
    /// </summary>
    public static bool RollAbilityExecutionChance( float executionChance )
    {
        // Success needs the roll to be strictly below executionChance, which uses the MinHitChance
        // to MaxHitChance scale.
        float roll = BattleRandomNumberGenerator.Range( CombatAbility.MinHitChance, CombatAbility.MaxHitChance );

        bool isSuccess = roll < executionChance;

        return isSuccess;
    }

    /// <summary>
    /// Peform a chance check for whether our ability should hit or be evaded, based on scores.
    /// </summary>
    public static bool RollAbilityHitChance( CombatantInstance combatant, CombatAbility combatAbility, CombatantInstance target )
    {
        bool isSuccess = true;

        // One roll is drawn up front and used by whichever branch runs.
        float roll = BattleRandomNumberGenerator.Range( CombatAbility.MinHitChance, CombatAbility.MaxHitChance );

        // Check to see if we are targeting the combatant or another ally on the same team.
        if( combatant != target && combatant.FactionID != target.FactionID )
        {
            // These are whole numbers in a 1-100 scale, so (15 + 100 - 100 + 90 - 10 = 95%)
            float hitChanceMod = combatant.GetStat( HeroStat.HitChanceMod );

            // HitChanceMod is offset by 100, so a mod of 100 is neutral. Example: mod 110, ability
            // 85 and evasion 20 give 110 - 100 + 85 - 20 = 75.
            var attackerHitChance = hitChanceMod - 100 + combatAbility.EffectiveHitChance;
            var evasion = target.GetStat( HeroStat.Evasion );
            var hitChance = attackerHitChance - evasion;

            isSuccess = roll < hitChance;
        }
        else
        {   // No hit chance modifier because we are targeting ourselves or a teammate!
            // Self and allies skip both HitChanceMod and evasion and use the ability's chance
            // alone.
            isSuccess = roll < combatAbility.EffectiveHitChance;
        }

        return isSuccess;
    }

    /// <summary>
    /// Peform a chance check for whether our damaging ability should be a critical hit or not.
    /// <returns>CritSuccess - whether critical hit succeeded.</returns>
    /// </summary>
    public static bool RollCriticalHitChance( CombatantInstance combatant, float modifierValue )
    {
        // modifierValue adds to the stat on the roll's scale: CriticalChance 15 plus 10 gives 25,
        // and the roll must fall below it.
        float critChance = combatant.GetStat( HeroStat.CriticalChance ) + modifierValue;

        var roll = BattleRandomNumberGenerator.Range( CombatAbility.MinHitChance, CombatAbility.MaxHitChance );

        bool isSuccess = roll < critChance;

        return isSuccess;
    }

    /// <summary>
    /// Peform a chance check for whether our ability effect should be applied or not.
    /// </summary>
    public static bool RollEffectChance( CombatantInstance combatant, int effectChance )
    {
        float roll = effectChance;

        roll = BattleRandomNumberGenerator.Range( CombatAbility.MinHitChance, CombatAbility.MaxHitChance );

        // The int chance is compared as a float against the roll, and success needs the roll
        // strictly below it.
        bool isSuccess = roll < effectChance;

        return isSuccess;
    }

    public static bool CombatAbilityTypeUsesCharacterTinting( CombatAbility.CombatAbilityType abilityClass )
    {
        // Only the heal-over-time and damage-over-time ability types return true.
        return abilityClass == CombatAbility.CombatAbilityType.HealOverTimeCombatAbility ||
                abilityClass == CombatAbility.CombatAbilityType.DamageOverTimeCombatAbility;
    }

    public static void AttachToHealthModelNode( Transform model3D, GameObject currentObject, out int releaseHandle )
    {
        // FindObjectOfType searches the loaded objects on each call and returns the first
        // FloatersUIController it finds, or null.
        FloatersUIController floatersUI = UnityEngine.Object.FindObjectOfType<FloatersUIController>(); //performance concerns?

        // A missing node falls back to the model root through the ?? below.
        Transform positionNode = model3D.FindChild("EnemyHealthBarNode");
        if( floatersUI != null )
        {
            floatersUI.BindFloaterToObject( positionNode ?? model3D, currentObject, 4, out releaseHandle, false );
        }
        else
        {
            // The out parameter must be assigned on every path, and -1 is returned when no
            // controller exists.
            releaseHandle = -1;
            LoggingManager.LogError( "CombatUtils::AttachToHealthModelNode - Cannot Find FloatersUI." );
        }
    }

    #region  Mechanic snapshot update
    public static void AddCombatantSnapshotsToHistory(MoveHistory history, List<CombatantInstance> combatants)
    {
        // Each history is given snapshots once; a second call for the same history trips this
        // assert.
        DebugUtils.Assert(history.combatantSnapshots == null, "Trying to add a snapshot to move history ", history.moveId, " that already has one!");
        history.combatantSnapshots = new Dictionary<string, CombatantSnapshot>();
        // Walks every execution of every ability in order. The dictionary is keyed by target id,
        // so each target is captured once on its first appearance, and later executions append to
        // that same snapshot.
        for (int i = 0, n = history.abilityHistoryList.Count; i < n; ++i)
        {
            var abilityHistory = history.abilityHistoryList[i];
            for (int j = 0, m = abilityHistory.executionList.Count; j < m; ++j)
            {
                var execHistory = abilityHistory.executionList[j];
                var combatantId = execHistory.targetId;
                CombatantSnapshot targetSnapshot;
                if (!history.combatantSnapshots.TryGetValue(combatantId, out targetSnapshot))
                {
                    //get combatant from list
                    var targetCombatant = combatants.Find(c => c.Id == combatantId);
                    DebugUtils.Assert(targetCombatant != null, "CombatUtils.AddCombatnatSnapshotToHistory: Cannot find combatant " + combatantId);
                    targetSnapshot = targetCombatant.TakeSnapshot();
                    history.combatantSnapshots.Add(combatantId, targetSnapshot);
                }
                // Root means the ability is the first entry of the move's ability list; an empty
                // list makes every ability non-root.
                var moveAbilities = history.move.Abilities; //use this to determine if it's a root ability
                var isRootAbility = moveAbilities.Count > 0 && moveAbilities[0] == abilityHistory.ability;
                // One result is appended per execution, so a target hit by three executions gets
                // three entries in walk order.
                targetSnapshot.AbilityExecutionResults.Add(new CombatantExecutionResultSnapshot()
                {
                    Value = execHistory.value,
                    AbilityType = abilityHistory.abilityType,
                    ChoreographyText = abilityHistory.ability.GetChoreographyText(),
                    ChoreographyTextColorConfigName = abilityHistory.ability.GetChoreographyTextColorConfigName(),
                    isRootAbility = isRootAbility,
                    ExecutionResult = execHistory.executionResult
                });
            }
        }
    }
    #endregion

    #endregion
}
