/*
 * Holds the special conditions of each battle, keyed by battle proto id. Requirement and
 * restriction lists are built by GameConditionFactory, and attacker and defender moves are kept as
 * lists of proto ids. ReloadData reads one JSON object per root member, and
 * GetBattleSpecialConditions looks them up. Setup must run before ReloadData.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleSpecialConditionsData : IStaticData 
{
	public class BattleSpecialConditions
	{
		private List<GameCondition> _requirements;
		private List<GameCondition> _restrictions;
		private List<string> _attackerMoves;
		private List<string> _defenderMoves;
		
		public List<GameCondition> Requirements
		{
			get
			{
				return _requirements;
			}
		}
		
		public List<GameCondition> Restrictions
		{
			get
			{
				return _restrictions;
			}
		}
		
		public List<string> AttackerMoves
		{
			get
			{
				return _attackerMoves;
			}
		}
		
		public List<string> DefenderMoves
		{
			get
			{
				return _defenderMoves;
			}
		}
		
		/// <summary>
		/// All four lists are created before reading, so a loaded entry has no null list, and
		/// elements keep their array order.
		/// </summary>
		public static BattleSpecialConditions FromJson( Json.Value json )
		{
			var bsc = new BattleSpecialConditions();
			
			bsc._requirements = new List<GameCondition>();
			json["Requirements"].ForeachArray( (i, v) => {
				var condition = GameConditionFactory.LoadGameCondition(v);
				bsc._requirements.Add( condition ); 
			}
			);
			
			bsc._restrictions = new List<GameCondition>();
			json["Restrictions"].ForeachArray( (i, v) => {
				var condition = GameConditionFactory.LoadGameCondition(v);
				bsc._restrictions.Add( condition ); 
			}
			);
			
			bsc._attackerMoves = new List<string>();
			json["AttackerMoves"].ForeachArray( (i, v) => {
				var moveProtoId = v.AsString;
				bsc._attackerMoves.Add( moveProtoId );
			}
			);
			
			bsc._defenderMoves = new List<string>();
			json["DefenderMoves"].ForeachArray( (i, v) => {
				var moveProtoId = v.AsString;
				bsc._defenderMoves.Add( moveProtoId );
			}
			);
			
			return bsc;
		}
		
	}
	
	private Dictionary<string, BattleSpecialConditions> _batleSpecialConditions;
	public BattleSpecialConditionsData() {}
	
	public void Setup()
	{
		_batleSpecialConditions = new Dictionary<string, BattleSpecialConditions>();
	}

	public void Teardown()
	{
		// After Teardown the table is null, so Setup must run again before ReloadData or any
		// lookup.
		_batleSpecialConditions.Clear();
		_batleSpecialConditions = null;
	}

	public void ReloadData( Json.Value jsonRoot )
	{
		_batleSpecialConditions.Clear ();
		
		var memberNames = new List<string>( jsonRoot.MemberNames );
		for( int i = 0, count = memberNames.Count; i < count; ++i )
		{
			var battleProtoId = memberNames[i];
			var bsc = BattleSpecialConditions.FromJson( jsonRoot[battleProtoId] );
			// Add throws if the same battle id is added twice in one load.
			_batleSpecialConditions.Add(battleProtoId, bsc);
		}
	}

	public BattleSpecialConditions GetBattleSpecialConditions( string battleProtoId )
	{
		// Returns null when the battle has no special conditions.
		BattleSpecialConditions bsc = null;
		
		_batleSpecialConditions.TryGetValue( battleProtoId, out bsc );
		
		return bsc;
	}
}
