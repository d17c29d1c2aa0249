using Json;

/// <summary>
/// Builds rewards from the JSON the server and the data send: an object with "ID", "Type",
/// "Amount" and, for ranked items, "Rank".
/// </summary>
public static class RewardFactory
{
	/// <summary>
	/// Null for a null or non-object value, so callers converting lists can tell a missing entry.
	/// Missing members give an empty ID/Type and a 0 amount and rank.
	/// </summary>
	public static Reward CreateFromJson(Json.Value json)
	{
		if (json == null || json.IsNull || !json.IsObject)
		{
			return null;
		}

		Reward reward = new Reward();
		reward.ID = json["ID"].AsString;
		reward.Type = json["Type"].AsString;
		reward.Amount = json["Amount"].AsLong;
		reward.Rank = json["Rank"].AsInt;
		return reward;
	}
}
