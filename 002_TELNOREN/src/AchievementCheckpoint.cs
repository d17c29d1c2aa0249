using System.Collections.Generic;

public class AchievementCheckpoint
{
	private Json.Value _data;
	private List<Reward> _rewardsOnComplete;

	/// <summary>
	/// Gets the count of the checkpoint. This is meant to be displayed in the UI,
	/// it does not correspond to the value that the player must obtain to reach
	/// this checkpoint.
	/// </summary>
	/// <value>The number to be displayed in the UI.</value>
	public long Count { get { return _data["count"].AsLong; } }

	public List<Reward> RewardsOnComplete { get { return _rewardsOnComplete; } }

	/// <summary>
	/// The checkpoint keeps the raw JSON; Count reads it on each access.
	/// </summary>
	public static AchievementCheckpoint ConvertFromJson(Json.Value data)
	{
		AchievementCheckpoint acp = new AchievementCheckpoint
		{
			_data = data,
			_rewardsOnComplete = Prototype.AsObjectList<Reward>(data["rewardsOnComplete"], RewardFactory.CreateFromJson)
		};
		return acp;
	}
}
