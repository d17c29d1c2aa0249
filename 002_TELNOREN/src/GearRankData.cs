using System;
using System.Collections.Generic;
using Json;

/// <summary>
/// What one level of a gear piece gives and costs: the stat bonuses at that level, the HeroPoints
/// it costs to reach it and the materials it takes (rewards of type "Material" with their rank).
/// Read from an entry of a gear prototype's "ranks" list:
/// {"upgradeCost": n, "stats": {"Strength": 1.5, ...}, "recipe": [reward, ...]}.
/// </summary>
public class GearRankData
{
	private Dictionary<HeroStat, float> _stats;
	private List<Reward> _recipeList;
	private int _upgradeCost;

	public GearRankData()
	{
		_stats = new Dictionary<HeroStat, float>();
		_recipeList = new List<Reward>();
	}

	#region Properties

	public Dictionary<HeroStat, float> Stats { get { return _stats; } }

	public List<Reward> RecipeList { get { return _recipeList; } }

	public int UpgradeCost { get { return _upgradeCost; } }

	#endregion Properties

	/// <summary>
	/// Stat names must be HeroStat names (exact case); a repeated stat keeps the last value.
	/// </summary>
	public static GearRankData ConvertFromJson(Json.Value data)
	{
		GearRankData rankData = new GearRankData();
		rankData._upgradeCost = data["upgradeCost"].AsInt;
		data["stats"].ForeachObject((string key, Json.Value value) =>
		{
			HeroStat stat = (HeroStat)Enum.Parse(typeof(HeroStat), key);
			rankData._stats[stat] = value.AsFloat;
		});
		data["recipe"].ForeachArray((int index, Json.Value value) =>
		{
			Reward item = RewardFactory.CreateFromJson(value);
			if (item != null)
			{
				rankData._recipeList.Add(item);
			}
		});
		return rankData;
	}
}
