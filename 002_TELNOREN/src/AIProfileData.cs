/*
 * Loads named AI profiles from JSON and uses one of them to pick a combat move by a weighted
 * random roll. ReloadData turns each top-level member into a list of AIProfileEntry rows, each
 * read by position from an array of numbers. EvaluateAIProfile takes the row for an AISet and
 * zeroes the weights the mask turns off. It then rolls over the remaining total and walks Basic,
 * Heavy, Super, Epic and then the eight specials until the roll is used up. Setup must run before
 * ReloadData or any lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIProfileData : IStaticData
{
	/// <summary>
	/// One weight row: four attack weights, eight special weights and an optimal chance, all taken
	/// from array positions rather than from named members.
	/// </summary>
	public class AIProfileEntry
	{
		public AIProfileEntry( Json.Value json )
		{
			Load( json );
		}
		
		public long Basic { get { return _basic; } }
		public long Heavy { get { return _heavy; } }
		public long Super { get { return _super; } }
		public long Epic { get { return _epic; } }
		public long[] Special { get { return _special; } }
		public long Optimal { get { return _optimal; } }
		
		private long _basic;
		private long _heavy;
		private long _super;
		private long _epic;
		private long[] _special;
		private long _optimal;
		
		/// <summary>
		/// Expects an array of at least 13 values. Positions 0 to 3 are Basic, Heavy, Super and
		/// Epic, 4 to 11 fill the eight specials in order, and 12 is Optimal. Each call replaces
		/// the special array.
		/// </summary>
		public void Load( Json.Value json )
		{
			_basic = json[0].AsLong;
			_heavy = json[1].AsLong;
			_super = json[2].AsLong;
			_epic = json[3].AsLong;
			
			_special = new long[SpecialActionCount];
			_special[0] = json[4].AsLong;
			_special[1] = json[5].AsLong;
			_special[2] = json[6].AsLong;
			_special[3] = json[7].AsLong;
			_special[4] = json[8].AsLong;
			_special[5] = json[9].AsLong;
			_special[6] = json[10].AsLong;
			_special[7] = json[11].AsLong;

			_optimal = json[12].AsLong;		
		}
	}
	
	/// <summary>
	/// Sizes the special array in Load and bounds both special loops in EvaluateAIProfile, which
	/// also index mask.special with it.
	/// </summary>
	public static readonly long SpecialActionCount = 8;
	
	protected Dictionary<string, List<AIProfileEntry>> _aiProfileTable;
	
	public AIProfileData() {}
	
	public void Setup()
	{
		_aiProfileTable = new Dictionary<string, List<AIProfileEntry>>();
	}
	
	public void Teardown()
	{
		_aiProfileTable = null;
	}
	
	public List<string> MemberNames()
	{
		var memberNames = new List<string>();
		foreach( string memberName in _aiProfileTable.Keys )
		{
			memberNames.Add( memberName );
		}
		return memberNames;
	}
	
	public void ReloadData( Json.Value jsonRoot )
	{
		_aiProfileTable.Clear();
		
		var keys = new List<string>( jsonRoot.MemberNames );
		foreach( string key in keys )
		{
			var profileName = key;
			_aiProfileTable.Add( profileName, new List<AIProfileEntry>() );

			// Array order is kept, so the entry at index n is the one EvaluateAIProfile uses when
			// aiSet converts to n.
			jsonRoot[profileName].ForeachArray( (i, v) => {
				var entry = new AIProfileEntry( v );
				_aiProfileTable[profileName].Add( entry );
			}
			);
		}
	}
	
	public List<AIProfileEntry> GetAIProfileEntryListByName( string name )
	{
		List<AIProfileEntry> profileEntries = null;

		// Returns null for an unknown name. Otherwise it returns the stored list itself, so
		// changes to that list change the table.
		if( _aiProfileTable.ContainsKey( name ) )
		{
			profileEntries = _aiProfileTable[name];
		}
		return profileEntries;
	}

	public AIProfileResultData EvaluateAIProfile( string name, AISet aiSet, AIProfileMask mask )
	{
		var result = new AIProfileResultData();
		AIDebug.Log("Using AIProfile " + name + " " + aiSet.ToString());
		// Throws if the name was not loaded or if its list has no entry at aiSet's integer value.
		var profile = _aiProfileTable[name][(int)aiSet];
		var basicWeight = mask.basic ? profile.Basic : 0;
		var heavyWeight = mask.heavy ? profile.Heavy : 0;
		var superWeight = mask.super ? profile.Super : 0;
		var epicWeight = mask.epic ? profile.Epic : 0;
		var atkWeight = basicWeight + heavyWeight + superWeight + epicWeight;
		string weight = "Basic Weight: " + basicWeight.ToString() + " Heavy Weight: " + heavyWeight.ToString() + " Super Weight: " + superWeight.ToString() + " Epic Weight: " + epicWeight.ToString();
		
		long specialWeight = 0;
		for(int i = 0; i < SpecialActionCount; i++)
		{
			var special = mask.special[i] ? profile.Special[i] : 0;
			specialWeight += special;
			weight += " Special" + (i+1).ToString() + ": " + special;
		}
		weight += " Optimal:" + profile.Optimal.ToString();
		AIDebug.Log(weight);
		
		// Unity's integer Random.Range excludes the max, so the max is the total plus one and the
		// roll is 1 to the total. A zero total rolls 0, which picks Basic.
		int roll = atkWeight + specialWeight > 0 ? Random.Range(1, (int)(atkWeight + specialWeight) + 1) : 0;
		
		// Each band is checked after subtracting the bands before it. Example: with Basic 10,
		// Heavy 5, one unmasked Special2 of 5 and the rest 0, rolls 1-10 give Basic and 11-15 give
		// Heavy. Rolls 16-20 fall through to the special loop, where Special2 absorbs the
		// remainder.
		if( roll <= basicWeight )
		{
			result.moveType = CombatAbility.AbilityMoveType.Basic;
		}
		else if( roll - basicWeight <= heavyWeight )
		{
			result.moveType = CombatAbility.AbilityMoveType.Heavy;
		}
		else if( roll - basicWeight - heavyWeight <= superWeight )
		{
			result.moveType = CombatAbility.AbilityMoveType.Super;
		}
		else if( roll - basicWeight - heavyWeight - superWeight <= epicWeight)
		{
			result.moveType = CombatAbility.AbilityMoveType.Epic;
		}
		else
		{
			// Subtracts masked special weights, so a masked-out special cannot absorb the roll here.
			var unusedRoll = roll - basicWeight - heavyWeight - superWeight - epicWeight;
			for( int i = 0; i < SpecialActionCount; i++ )
			{
				unusedRoll -= mask.special[i] ? profile.Special[i] : 0;
				
				if( unusedRoll <= 0)
				{
					// The move type is Special1's integer value plus i.
					result.moveType = (CombatAbility.AbilityMoveType)((int)(CombatAbility.AbilityMoveType.Special1) + i);
					break;
				}
			}
			
			if( unusedRoll > 0 )
			{
				DebugUtils.Assert(false, "Unable to choose move from AI Profile ", name, " ", aiSet);
				result.moveType = CombatAbility.AbilityMoveType.Basic;
			}
		}
		
		// Integer Random.Range excludes 100, so this rolls 1 to 99. An Optimal of 30 succeeds on
		// 30 of those 99 rolls.
		var optimalRoll = Random.Range(1, 100);
		result.optimal = optimalRoll <= profile.Optimal;
		AIDebug.Log("Roll Result: " + roll.ToString() + " Choosing: " + result.moveType.ToString() + " OptimalRoll: " + optimalRoll.ToString() + " OptimalUse: " + result.optimal.ToString());
		
		return result;
	}
}
