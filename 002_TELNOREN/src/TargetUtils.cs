/*
 * Picks combat targets from a list of candidates and appends them to a list owned by the caller,
 * without ever clearing it. GetTargetsByTargetType dispatches on the ability's target type to a
 * friendly search or to one of two enemy searches. Both enemy searches call
 * FindEnemyTargetsPrioritized, which sorts living opponents into taunt, normal and invisible
 * buckets. The buckets are lists borrowed from CombatUtils and handed back once their contents
 * have been copied out. Other helpers drop targets by alive or dead status, and
 * FilterTargetsBySearchCondition scores candidates by a stat, by HP or by type matchup and keeps
 * every candidate tied for the highest or lowest score.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TargetUtils
{
    /// <summary>
    /// Keeps candidates whose FactionID equals the combatant's, dead ones included; when
    /// includeSelf is false, only the combatant's own reference is skipped.
    /// </summary>
    public static void FindFriendlyTargets(CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets, bool includeSelf)
    {
        foreach (var target in potentialTargets)
        {
            if (target.FactionID == combatant.FactionID)
            {
                if (!includeSelf && combatant == target)
                    continue;

                foundTargets.Add(target);
            }
        }
    }

    /// <summary>
    /// Results are grouped by bucket, and within each bucket the candidates keep their input order.
    /// </summary>
    public static void FindEnemyTargets(CombatantInstance attacker, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        // Run a check for if a target has taunt or invisibility status.
        // All living enemies are returned: taunt targets first, then normal targets, then invisible targets.

        var listOfTauntTargets = CombatUtils.GetCombatantList();
        var listOfNormalTargets = CombatUtils.GetCombatantList();
        var listOfInvisibleTargets = CombatUtils.GetCombatantList();

        FindEnemyTargetsPrioritized(attacker, potentialTargets, listOfTauntTargets, listOfNormalTargets, listOfInvisibleTargets);

        if (listOfTauntTargets.Count > 0)
        {
            foundTargets.AddRange(listOfTauntTargets);
        }
        if (listOfNormalTargets.Count > 0)
        {
            foundTargets.AddRange(listOfNormalTargets);
        }
        if (listOfInvisibleTargets.Count > 0)
        {
            foundTargets.AddRange(listOfInvisibleTargets);
        }

        // Each list taken from GetCombatantList above is given back here, after its contents have
        // been copied into foundTargets.
        CombatUtils.PutCombatantList(listOfTauntTargets);
        CombatUtils.PutCombatantList(listOfNormalTargets);
        CombatUtils.PutCombatantList(listOfInvisibleTargets);
    }

    /// <summary>
    /// Returns the same foundTargets list it was given. For example, with one taunting enemy and
    /// two plain enemies, only the taunting one is added.
    /// </summary>
    public static List<CombatantInstance> FindEnemySingleTargets(CombatantInstance attacker, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        // Run a check for if a target has taunt or invisibility status.
        // If someone has taunt, only return the taunt people.
        // Otherwise return the visible people, or the invisible people if there are no visible ones.

        var listOfTauntTargets = CombatUtils.GetCombatantList();
        var listOfNormalTargets = CombatUtils.GetCombatantList();
        var listOfInvisibleTargets = CombatUtils.GetCombatantList();

        FindEnemyTargetsPrioritized(attacker, potentialTargets, listOfTauntTargets, listOfNormalTargets, listOfInvisibleTargets);

        if (listOfTauntTargets.Count > 0)
        {
            foundTargets.AddRange(listOfTauntTargets);
        }
        else if (listOfNormalTargets.Count > 0)
        {
            foundTargets.AddRange(listOfNormalTargets);
        }
        else
        {
            // Also reached when all three buckets are empty, such as when no living enemy exists;
            // adding an empty list changes nothing.
            foundTargets.AddRange(listOfInvisibleTargets);
        }

        CombatUtils.PutCombatantList(listOfTauntTargets);
        CombatUtils.PutCombatantList(listOfNormalTargets);
        CombatUtils.PutCombatantList(listOfInvisibleTargets);

        return foundTargets;
    }

    /// <summary>
    /// Same-faction and dead candidates are skipped, and every remaining candidate goes into
    /// exactly one of the three lists.
    /// </summary>
    private static void FindEnemyTargetsPrioritized(CombatantInstance attacker, List<CombatantInstance> potentialTargets
        , List<CombatantInstance> tauntTargets, List<CombatantInstance> normalTargets, List<CombatantInstance> invisibleTargets)
    {
        for (int i = 0; i < potentialTargets.Count; ++i)
        {
            var target = potentialTargets[i];

            // Filter out non-enemies and fainted combatants.
            if (target.FactionID == attacker.FactionID || target.IsDead)
                continue;

            var hasTaunt = false;
            var hasInvis = false;

            // Loop through the status effects for the current target checking for taunt and invisibility.
            for (int j = 0; j < target.ModifierList.Count; j++)
            {
                var modifier = target.ModifierList[j].Modifier;

                // Exact type comparison: a subclass of TauntModifier or InvisibilityModifier is
                // not recognised.
                if (modifier.GetType() == typeof(TauntModifier))
                {
                    hasTaunt = true;
                    break;
                }

                if (modifier.GetType() == typeof(InvisibilityModifier))
                {
                    hasInvis = true;
                }
            }

            if (hasTaunt)
            {
                tauntTargets.Add(target);
            }
            else if (hasInvis)
            {
                invisibleTargets.Add(target);
            }
            else
            {
                normalTargets.Add(target);
            }
        }
    }

    /// <summary>
    /// None and Caster add nothing, leaving foundTargets as the caller passed it; unsupported types
    /// are logged and also add nothing.
    /// </summary>
    public static void GetTargetsByTargetType(CombatantInstance self, CombatAbility.AbilityTargetType targetType, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        switch (targetType)
        {
            case CombatAbility.AbilityTargetType.EnemySingle:
            case CombatAbility.AbilityTargetType.EnemyRandom:
                // EnemyRandom uses the same narrowed pool as EnemySingle (taunt, else visible,
                // else invisible).
                FindEnemySingleTargets(self, potentialTargets, foundTargets);
                break;

            case CombatAbility.AbilityTargetType.EnemyAOE:
                FindEnemyTargets(self, potentialTargets, foundTargets);
                break;

            case CombatAbility.AbilityTargetType.FriendlyRandom:
            // These three types exclude the caster; the two below include it.
            case CombatAbility.AbilityTargetType.FriendlyAOEExcludeSelf:
            case CombatAbility.AbilityTargetType.Teammate:
                FindFriendlyTargets(self, potentialTargets, foundTargets, false);
                break;

            case CombatAbility.AbilityTargetType.FriendlySingle:
            case CombatAbility.AbilityTargetType.FriendlyAOE:
                FindFriendlyTargets(self, potentialTargets, foundTargets, true);
                break;

            case CombatAbility.AbilityTargetType.TargetSelf:
                foundTargets.Add(self);
                break;

            case CombatAbility.AbilityTargetType.None:
            case CombatAbility.AbilityTargetType.Caster:
                //We don't count this as an error, it is a valid case where we'll want to just use the original targets.
                break;

            default:
                LoggingManager.Log("TargetUtils:GetTargetsByTargetType: targetType = " + targetType + " is not supported.");
                break;
        }
    }

    /// <summary>
    /// Appends targets whose dead state equals move.TargetsDead: when it is true only dead targets
    /// are kept, and when it is false only living ones.
    /// </summary>
    public static void FilterAliveTargets(MoveInstance move, List<CombatantInstance> potentialTargets, List<CombatantInstance> filteredTargets)
	{
        for (int i = 0; i < potentialTargets.Count; i++)
        {
            CombatantInstance target = potentialTargets[i];
            if (target.IsDead == move.TargetsDead)
                filteredTargets.Add(target);
        }
	}
    /// <summary>
    /// Filters in place, walking backwards so that RemoveAt never shifts an index not yet visited;
    /// a status other than Alive or Dead removes nothing.
    /// </summary>
    public static void FilterTargetsByAliveStatus(CombatAbility.TargetStatusType status, List<CombatantInstance> targets)
    {
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            CombatantInstance target = targets[i];
            if ((status == CombatAbility.TargetStatusType.Alive && target.IsDead) || (status == CombatAbility.TargetStatusType.Dead && !target.IsDead))
            {
                targets.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Pairs a candidate with the score it received, for the winner selection below.
    /// </summary>
    public struct SearchScore
    {
        public float score;  			//Score value
        public CombatantInstance combatant;                   //Combatant value from the arrays
        public SearchScore (CombatantInstance theCombatant, float theScore)						//constructor with two inputs
        {			
            score = theScore;
            combatant = theCombatant;
        }
    }

    /// <summary>
    /// Works in two passes: the search type fills scoredList, then the condition type collects the
    /// tied best entries into winnerList. If no entry wins, every candidate is returned.
    /// </summary>
    public static void FilterTargetsBySearchCondition(CombatantInstance self, SearchCondition searchCondition, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        List<SearchScore> scoredList = new List<SearchScore> ();
        List<SearchScore> winnerList = new List<SearchScore> ();

        switch(searchCondition.SearchType)
        {
            case AISearchType.DRMod:
            case AISearchType.AtkMod:
            case AISearchType.HealMod:
            case AISearchType.StrMod:
            case AISearchType.AgiMod:
            case AISearchType.Stamina:
                AIDebug.Log("Using Stat Search Type");
                // The search type's name is parsed as a HeroStat, so each of these names must also
                // exist in HeroStat, or Enum.Parse throws ArgumentException.
                HeroStat myStat = (HeroStat) System.Enum.Parse( typeof (HeroStat), searchCondition.SearchType.ToString ());

                for(int i = 0; i < potentialTargets.Count; i++)
                {
                    CombatantInstance currentCombatant = potentialTargets[i];
                    float score = currentCombatant.GetStat(myStat);
                    scoredList.Add (new SearchScore(currentCombatant, score));
                }
            break;

            case AISearchType.HitPoints:
                AIDebug.Log("Using HitPoint Search Type");
                for(int i = 0; i < potentialTargets.Count; i++)
                {
                    CombatantInstance currentCombatant = potentialTargets[i];
                    float score = currentCombatant.GetStat(HeroStat.HP);
                    scoredList.Add (new SearchScore(currentCombatant, score));
                }
            break;

            // Buff and Debuff give every candidate a score of 0, so all of them tie and all of
            // them win under any condition.
            case AISearchType.Buff:
                AIDebug.Log("Using Buff Search Type");
                for(int i = 0; i < potentialTargets.Count; i++)
                {
                    CombatantInstance currentCombatant = potentialTargets[i];
                    float score = 0;
                    scoredList.Add (new SearchScore(currentCombatant, score));
                }
            break;

            case AISearchType.Debuff:
                AIDebug.Log("Using Stat Debuff Search Type");
                for(int i = 0; i < potentialTargets.Count; i++)
                {
                    CombatantInstance currentCombatant = potentialTargets[i];
                    float score = 0;
                    scoredList.Add (new SearchScore(currentCombatant, score));
                }
            break;

            // Immune, and any search type not listed, scores nothing, which leaves winnerList
            // empty and falls back to returning all candidates.
            case AISearchType.Immune:
            break;

            case AISearchType.Type:
                AIDebug.Log("Using Matchup Search Type");
                for(int i = 0; i < potentialTargets.Count; i++)
                {
                    CombatantInstance currentCombatant = potentialTargets[i];
                    float matchup = CombatUtils.GetMatchupAttackModifier(self, currentCombatant);
                    scoredList.Add (new SearchScore(currentCombatant, matchup));
                }
            break;
        }

        AIDebug.Log("Scored " + scoredList.Count + " Combatant(s)" );

        // Ties use exact float equality. Example for Highest with scores 5, 8, 8, 3: 5 is added
        // first, the first 8 replaces it, the second 8 ties and joins, and 3 is ignored, giving
        // two winners.
        switch(searchCondition.ConditionType)
        {
            case AIConditionType.Advantage:
            case AIConditionType.Highest:
                AIDebug.Log("Using Highest/Advantage Condition Type");
                for (int j = 0; j < scoredList.Count; j++)
                {
                    SearchScore scoreOfCurrentCombatant = scoredList[j];
                    AIDebug.Log(scoreOfCurrentCombatant.combatant.Name + " " + scoreOfCurrentCombatant.score);
                    if (winnerList.Count == 0)
                    {
                        winnerList.Add (scoreOfCurrentCombatant);
                    }
                    else if (scoreOfCurrentCombatant.score > winnerList[0].score)
                    {
                        winnerList.Clear ();
                        winnerList.Add (scoreOfCurrentCombatant);
                    }
                    else if (scoreOfCurrentCombatant.score == winnerList[0].score)
                    {
                        winnerList.Add (scoreOfCurrentCombatant);
                    }
                }
            break;

            case AIConditionType.Disadvantage:
            // Mirror of the branch above. With scores 5, 2, 2, 9, the first 2 replaces 5, the
            // second 2 joins it, and 9 is ignored.
            case AIConditionType.Lowest:
                AIDebug.Log("Using Lowest/Disadvantage Condition Type");
                for (int j = 0; j < scoredList.Count; j++)
                {
                    SearchScore scoreOfCurrentCombatant = scoredList[j];
                    AIDebug.Log(scoreOfCurrentCombatant.combatant.Name + " " + scoreOfCurrentCombatant.score);
                    if (winnerList.Count == 0)
                    {
                        winnerList.Add (scoreOfCurrentCombatant);
                    }
                    else if (scoreOfCurrentCombatant.score < winnerList[0].score)
                    {
                        winnerList.Clear ();
                        winnerList.Add (scoreOfCurrentCombatant);
                    }
                    else if (scoreOfCurrentCombatant.score == winnerList[0].score)
                    {
                        winnerList.Add (scoreOfCurrentCombatant);
                    }
                }
            break;
        }

        AIDebug.Log("Found " + winnerList.Count + " winner(s)" );

        // Reached when there were no scores, or when the condition type is not one of the four
        // handled; an empty candidate list then adds nothing.
        if (winnerList.Count == 0)
        {
            AIDebug.Log("Putting all potential targets on the winning list" );
            foundTargets.AddRange(potentialTargets);
        }
        else
        {
            for (int j = 0; j < winnerList.Count; j++)
            {
                SearchScore currentWinner = winnerList[j];
                foundTargets.Add (currentWinner.combatant);
                AIDebug.Log(currentWinner.combatant.Name + " " + currentWinner.score);
            }
        }        
    }
}
