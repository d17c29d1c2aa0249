/*
 * Builds prototypes straight from JSON records through Setup and checks what their accessors
 * return. Gear ranks are looked up from 1, a timing sequence's length is derived from its
 * intervals, and a ranked inventory keeps counts apart by rank.
 */
using Xunit;

/// <summary>
/// Prototypes set up from ProtoDB records the way ProtoDBManager builds them (Setup with the id and
/// the record), and the rules they carry.
/// </summary>
public class PrototypeLoadingTests
{
	[Fact]
	public void GearLevelsReadFromTheRanksList()
	{
		GearPrototype gear = new GearPrototype();
		gear.Setup("gear_belt", Json.Parser.Parse(
			"{\"name\":\"tf_gear_belt\",\"ranks\":[" +
			"{\"upgradeCost\":100,\"stats\":{\"Strength\":1.5},\"recipe\":[{\"ID\":\"mat_a\",\"Type\":\"Material\",\"Amount\":2,\"Rank\":1}]}," +
			"{\"upgradeCost\":250,\"stats\":{\"Strength\":3},\"recipe\":[]}]}"));

		Assert.Equal("tf_gear_belt", gear.Name);
		Assert.Equal(100, gear.GetGearRankData(1).UpgradeCost);
		Assert.Equal(1.5f, gear.GetGearRankData(1).Stats[HeroStat.Strength]);
		Assert.Equal("mat_a", gear.GetGearRankData(1).RecipeList[0].ID);
		Assert.Equal(250, gear.GetGearRankData(2).UpgradeCost);
		// Rank 0 still returns a record, with no stats, while rank 3, one past the two listed
		// ranks, returns null; the first list entry is rank 1.
		Assert.Empty(gear.GetGearRankData(0).Stats);
		Assert.Null(gear.GetGearRankData(3));
	}

	[Fact]
	public void TimingSequenceLengthIsTheSumOfItsIntervals()
	{
		EventTimingSequencePrototype sequence = new EventTimingSequencePrototype();
		sequence.Setup("weekly", Json.Parser.Parse(
			"{\"Intervals\":[{\"Duration\":3600,\"State\":true},{\"Duration\":7200,\"State\":false}]}"));

		// 3600 + 7200 = 10800 seconds, summed across every interval.
		Assert.Equal(10800L, sequence.Duration);
		Assert.Equal(2, sequence.Intervals.Count);
		// One interval has State true and the other false, so both queries find a match.
		Assert.True(sequence.HasStates(true));
		Assert.True(sequence.HasStates(false));
	}

	[Fact]
	public void GearMaterialsCountOnlyAtTheirOwnRank()
	{
		RankedInventory inventory = new RankedInventory();
		inventory.Items = new System.Collections.Generic.List<RankedInventory.Item>
		{
			new RankedInventory.Item("mat_a", 1, 4),
			new RankedInventory.Item("mat_a", 2, 7),
			new RankedInventory.Item("mat_a", 1, 1),
		};

		// The two rank-1 stacks of mat_a add up, 4 + 1 = 5, while the rank-2 stack of 7 is counted
		// only for rank 2; an id with no entries gives 0.
		Assert.Equal(5, inventory.GetItemCountForRank("mat_a", 1));
		Assert.Equal(7, inventory.GetItemCountForRank("mat_a", 2));
		Assert.Equal(0, inventory.GetItemCountForRank("mat_b", 1));
	}
}
