/*
 * Owns the player's character instances, rebuilds them from saved JSON and looks them up by ID,
 * prototype ID or shard name. The constructor registers the manager with the app as a managed
 * container, and Teardown tears down every character before unregistering it. Load replaces the
 * whole list and starts a model download for each character ready to ascend.
 */
using System.Collections.Generic;
public class CharacterManager
{
	private RalveRen _app;

	private List<CharacterInstance> _ownedCharacters = new List<CharacterInstance>();

	public List<CharacterInstance> OwnedCharacters
	{
		get
		{
			return _ownedCharacters;
		}
		private set
		{
			_ownedCharacters = value;
		}
	}

	public CharacterManager(RalveRen app)
	{
		_app = app;
		_app.AddManagedContainer<CharacterManager>();
	}

	public void Teardown()
	{
		ClearCharacters();
		_app.RemoveManagedContainer<CharacterManager>();
		_app = null;
	}

	/// <summary>
	/// A null value leaves the list untouched. Otherwise the existing characters are torn down and
	/// the list is refilled in JSON order.
	/// </summary>
	public void Load(Json.Value jsonValue)
	{
		if (!jsonValue.IsNull)
		{
			Json.Value value = jsonValue["OwnedCharacters"];
			ClearCharacters();
			_ownedCharacters.Capacity = value.Size;
			value.ForeachArray(delegate(int i, Json.Value v)
			{
				CharacterInstance characterInstance = new CharacterInstance();
				characterInstance.Setup(_app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig());
				characterInstance.Load(_app.GetCharacterAttributeIndex(), v, _app.GetProgressionDataManager());
				_ownedCharacters.Add(characterInstance);
				PrefetchLegendaryModelIfNeeded(characterInstance);
			});
		}
	}

	/// <summary>
	/// Uses the view data for Rank + 1 to find the model prefab, which the manifest maps to a
	/// bundle; the download callback only logs.
	/// </summary>
	private void PrefetchLegendaryModelIfNeeded(CharacterInstance characterInstance)
	{
		if (!characterInstance.IsReadyToAscend(_app.GetGlobalConfig()))
		{
			return;
		}
		CharacterViewData.CharacterViewEntry viewData = null;
		viewData = _app.GetProgressionDataManager().CharacterViewData.GetViewData(characterInstance.ProtoID, characterInstance.Rank + 1);
		uint crc = 0u;
		int bundleIndex = 0;
		string bundleName = _app.GetAssetManifest().GetBundleName(viewData.ModelPrefabAsset, out crc, out bundleIndex);
		_app.GetAssetManager().DownloadAsset(bundleName, delegate(string bundleNameOut, object p)
		{
			LoggingManager.Log("Legendary model preloaded for character: " + characterInstance.ProtoID + " (" + bundleNameOut + ")");
		}, null);
	}

	/// <summary>
	/// Copies the list and clears it before tearing down, so the owned list is already empty while
	/// each Teardown runs.
	/// </summary>
	public void ClearCharacters()
	{
		List<CharacterInstance> list = new List<CharacterInstance>(_ownedCharacters);
		_ownedCharacters.Clear();
		foreach (CharacterInstance item in list)
		{
			item.Teardown();
		}
	}

	public bool OwnsCharacter(string protoId)
	{
		CharacterInstance characterInstance = _ownedCharacters.Find((CharacterInstance x) => x.ProtoID == protoId);
		return characterInstance != null;
	}

	/// <summary>
	/// When the character isn't owned, this returns a new instance whose ID is "temp_" plus the
	/// prototype ID; that instance is not added to the owned list.
	/// </summary>
	public CharacterInstance GetCharacterByProtoId(string protoId)
	{
		CharacterInstance characterInstance = _ownedCharacters.Find((CharacterInstance x) => x.ProtoID == protoId);
		if (characterInstance == null)
		{
			characterInstance = Helpers.GenerateCharacterInstance(_app, "temp_" + protoId, protoId, 0);
		}
		return characterInstance;
	}

	public CharacterInstance GetCharacterById(string id)
	{
		return _ownedCharacters.Find((CharacterInstance x) => x.ID == id);
	}

	public static CharacterInstance GetCharacterById(string id, ICollection<CharacterInstance> source)
	{
		CharacterInstance characterInstance = null;
		foreach (CharacterInstance item in source)
		{
			if (item.ID == id)
			{
				characterInstance = item;
				break;
			}
		}
		return characterInstance;
	}

	public static CharacterInstance GetCharacterByProtoId(string protoId, List<CharacterInstance> source)
	{
		return source.Find((CharacterInstance x) => x.ProtoID == protoId);
	}

	/// <summary>
	/// Resolves the shard name to a character ID through the owned list, then looks up that ID,
	/// returning null if no owned character has it.
	/// </summary>
	public CharacterInstance GetCharacterByShardName(string shardName)
	{
		string characterIdByShardName = Helpers.GetCharacterIdByShardName(shardName, _ownedCharacters);
		return GetCharacterById(characterIdByShardName);
	}
}
