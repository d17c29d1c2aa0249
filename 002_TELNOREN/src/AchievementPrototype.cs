/*
 * Gives typed access to an achievement's JSON data. Most fields are read from the data each time
 * they are asked for. The checkpoint list is built once, during setup.
 */
using System.Collections.Generic;

public class AchievementPrototype : Prototype
{
	private List<AchievementCheckpoint> _checkpoints;

	public string Name { get { return _data["name"].AsString; } }

	public string Description { get { return _data["description"].AsString; } }

	public string ExtraTournamentDescription { get { return _data["extraTournamentDescription"].AsString; } }

	public long StartDate { get { return _data["startDate"].AsLong; } }

	public long Duration { get { return _data["duration"].AsLong; } }

	public string TriggerType { get { return _data["triggerType"].AsString; } }

	public string TriggerID { get { return _data["triggerID"].AsString; } }

	public List<AchievementCheckpoint> Checkpoints { get { return _checkpoints; } }

	protected override void OnSetup()
	{
		// Each element of "checkpoints" becomes an AchievementCheckpoint. The property returns
		// this same list until setup runs again.
		_checkpoints = AsObjectList<AchievementCheckpoint>(_data["checkpoints"], AchievementCheckpoint.ConvertFromJson);
	}
}
