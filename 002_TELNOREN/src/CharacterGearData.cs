/*
 * Maps character proto ids to lists of item proto ids, read from a JSON object of string arrays.
 * Setup must run before use.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterGearData : IStaticData
{
	private Dictionary<string, List<string>> _characterGearList; // ProtoId -> ItemProtoId
	public CharacterGearData(){}
	
	public void Setup()
	{
		_characterGearList = new Dictionary<string, List<string>>();
	}

	public void Teardown()
	{
		_characterGearList = null;
	}

	/// <summary>
	/// Returns null for an unknown character. Otherwise it returns the stored list itself, so edits
	/// to that list change the table.
	/// </summary>
	public List<string> GetCharacterGear( string characterProtoId )
	{
		List<string> gearList = null;

		if( _characterGearList.ContainsKey( characterProtoId ) )
		{
			gearList = _characterGearList[characterProtoId];
		}

		return gearList;
	}

	public string[] GetCharacterList()
	{
		// Copies the keys into a new array sized to the key count.
		var result = new string[_characterGearList.Count];

		_characterGearList.Keys.CopyTo( result, 0 );

		return result;
	}

	public void ReloadData( Json.Value jsonRoot )
	{
		_characterGearList.Clear();

		jsonRoot.ForeachObject( (key, v) => {
			var gearList = new List<string>();
			jsonRoot[key].ForeachArray( (i, itemValue) => {
				var itemProtoId = itemValue.AsString;
				gearList.Add( itemProtoId );
			}
			);
			_characterGearList.Add( key, gearList );
		}
		);
	}
}
