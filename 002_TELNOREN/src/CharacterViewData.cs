/*
 * Holds view settings for each character proto id as a list indexed by rank. The settings are the
 * model prefab, the portraits, size, model scale, and flags for legendary and cinematic cameras.
 * ReloadData builds one list per root member in array order, and GetViewData picks one entry.
 * Setup must run before ReloadData.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterViewData : IStaticData
{
	public class CharacterViewEntry
	{
		private string _modelPrefabAsset;
		private string _portrait;
		private string _characterDropPortrait;
		private int _characterSize;
		private float _modelScale;
		private bool _legendary;
		private bool _useCinematicCameras;

		/// <summary>
		/// Each field is read by member name from one array element.
		/// </summary>
		public CharacterViewEntry(Json.Value data)
		{
			_modelPrefabAsset = data["ModelPrefabAsset"].AsString;
			_portrait = data["Portrait"].AsString;
			_characterDropPortrait = data["CharacterDropPortrait"].AsString;
			_characterSize = data["CharacterSize"].AsInt;
			_modelScale = data["ModelScale"].AsFloat;
			_legendary = data["Legendary"].AsBoolean;
			_useCinematicCameras = data["UseCinematicCameras"].AsBoolean;
		}
		
		public string ModelPrefabAsset{
			get{return _modelPrefabAsset;}
		}
		public string Portrait{
			get{return _portrait;}
		}
		public string CharacterDropPortrait{
			get{return _characterDropPortrait;}
		}
		public int CharacterSize{
			get{return _characterSize;}
		}
		public float ModelScale{
			get{return _modelScale;}
		}
		public bool Legendary
		{
			get{return _legendary;}
		}
		public bool UseCinematicCameras
		{
			get{return _useCinematicCameras;}
		}
	}

	public CharacterViewData(){}

	private Dictionary<string, List<CharacterViewEntry>> _characterViewDictionary;

	public void Setup()
	{
		_characterViewDictionary = new Dictionary<string, List<CharacterViewEntry>>();
	}

	public void ReloadData( Json.Value jsonRoot )
	{
		_characterViewDictionary.Clear();
		List<string> list = new List<string>( jsonRoot.MemberNames );
		foreach( var entry in list)
		{
			List<CharacterViewEntry> characterViewData = new List<CharacterViewEntry>();
			jsonRoot[entry].ForeachArray( (i, v) => {
				var entry1 = new CharacterViewEntry( v );
				characterViewData.Add( entry1 );
			}
			);
			// The indexer assignment replaces any list already stored under the same name.
			_characterViewDictionary[entry] = characterViewData;
		}
	}

	public void Teardown()
	{
		_characterViewDictionary = null;
	}

	public CharacterViewEntry GetViewData(string protoId, int rank)
	{
		CharacterViewEntry viewDataEntry = null;
		// Returns null for an unknown proto id or for a rank outside 0 to count minus 1. Example:
		// with three entries, rank 2 gives the third and rank 3 gives null.
		if (_characterViewDictionary.ContainsKey(protoId)
		    && rank < _characterViewDictionary[protoId].Count
		    && rank >= 0)
		{
			viewDataEntry = _characterViewDictionary[protoId][rank];
		}

		return viewDataEntry;
	}
}
