/*
 * Converts room parameters to and from a Json object, with every key prefixed by "room_". The
 * generic FromJsonObject makes the subclass instance and lets it read its own fields.
 */
using System.Linq;
using Json;

public class BaseWatchtowerRoomParams
{
	public const string RoomKeyPrefix = "room_";

    public string cutscene;

	public virtual Json.Value ToJsonObject()
	{
		Json.Value jsonObject = Json.Factory.CreateObject();
		jsonObject[RoomKeyPrefix + "cutscene"] = Json.Factory.CreateString(cutscene);
		return jsonObject;
	}

	protected virtual void FromJsonObject(Json.Value jsonObject)
	{
		cutscene = jsonObject[RoomKeyPrefix + "cutscene"].AsString;
	}

	public static T FromJsonObject<T>(Json.Value jsonObject) where T : BaseWatchtowerRoomParams, new()
	{
		// A null object, or one with no "room_" key, yields null instead of a default instance.
		if (jsonObject != null && jsonObject.MemberNames.Any(x => x.StartsWith(RoomKeyPrefix)))
		{
			T room = new T();
			room.FromJsonObject(jsonObject);
			return room;
		}
		return null;
	}
}
