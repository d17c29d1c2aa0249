using System.Collections.Generic;
using Json;

/// <summary>
/// Gear piece definition, category "Gear": its "name" (a localization key) and "ranks", one entry
/// per gear level starting at level 1 (see GearRankData).
/// </summary>
public class GearPrototype : Prototype
{
	public string Name { get { return _name; } }

	/// <summary>
	/// Data for a gear level: level 1 is the first entry of "ranks". Level 0 (a piece not yet
	/// raised) gives an empty entry with no stats, recipe or cost; a level past the last entry gives
	/// null.
	/// </summary>
	public GearRankData GetGearRankData(int level)
	{
		if (level <= 0)
		{
			return _noRank;
		}
		if (level > _ranks.Count)
		{
			return null;
		}
		return _ranks[level - 1];
	}

	protected override void OnSetup()
	{
		_name = _data["name"].AsString;
		_ranks = AsObjectList<GearRankData>(_data["ranks"], GearRankData.ConvertFromJson);
	}

	private static readonly GearRankData _noRank = new GearRankData();

	private string _name;
	private List<GearRankData> _ranks = new List<GearRankData>();
}
