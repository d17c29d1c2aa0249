/// <summary>
/// Room parameters that carry a character ID through JSON under "room_characterID". They resolve it
/// on first use to a CharacterInstance from the profile currently inspected in the hero library,
/// and cache the result until new JSON is loaded.
/// </summary>
public class HeroesWatchtowerRoomParams : BaseWatchtowerRoomParams
{
	public string characterID;

	private CharacterInstance characterInstance;

	public CharacterInstance CharacterInstance
	{
		get
		{
			// The lookup repeats on every access while it keeps returning null.
			if (characterInstance == null && !string.IsNullOrEmpty(characterID))
			{
				HeroLibraryUIController heroLibraryUIController = RalveRen.Instance.GetHeroLibraryUIController();
				characterInstance = heroLibraryUIController.CurrentProfileInspecting.CharacterManager.GetCharacterById(characterID);
			}
			return characterInstance;
		}
	}

	public override Json.Value ToJsonObject()
	{
		Json.Value value = base.ToJsonObject();
		value["room_characterID"] = Json.Factory.CreateString(characterID);
		return value;
	}

	protected override void FromJsonObject(Json.Value jsonObject)
	{
		base.FromJsonObject(jsonObject);
		characterID = jsonObject["room_characterID"].AsString;
		// Cleared so the next access resolves the newly loaded ID.
		characterInstance = null;
	}
}
