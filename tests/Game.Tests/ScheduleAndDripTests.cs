/*
 * Checks time-based rules by feeding explicit Unix times in seconds, counted from a fixed UTC
 * midnight. Campaign and map windows are queried as static functions of a campaign and a time. The
 * daily drip reads the shared ServerTime.Now instead, so that test sets the clock and restores it
 * afterwards.
 */
using Xunit;

/// <summary>
/// Time rules: when a live-event campaign and its maps are open, and how much the daily drip holds.
/// </summary>
[Collection("Game")] // sets the game's ServerTime, so not while the booted game runs frames
public class ScheduleAndDripTests
{
	private const long Hour = 3600;
	private const long Start = 1700006400; // a UTC midnight

	/// <summary>
	/// The campaign opens at Start for 48 hours. Its one map opens 1 hour into the day, stays open
	/// 2 hours, then stays locked for 1; the assertions below read these values in hours.
	/// </summary>
	private static CampaignPrototype TwoDayEvent()
	{
		CampaignPrototype campaign = new CampaignPrototype();
		campaign.Setup("event_a", Json.Parser.Parse(
			"{\"Type\":\"LiveEvent\",\"Name\":\"tf_event_a\",\"InitialStartTime\":" + Start + ",\"OpenDuration\":48," +
			"\"Maps\":[{\"MapID\":\"mapset_a\",\"Type\":\"LiveEvent\",\"Affinity\":\"None\"," +
			"\"OpenDuration\":2,\"LockedInterval\":1,\"RelativeStartTimeOfDay\":1}]}"));
		return campaign;
	}

	[Fact]
	public void CampaignIsOpenForItsDurationFromItsStart()
	{
		CampaignPrototype campaign = TwoDayEvent();

		Assert.False(CampaignPrototype.IsCampaignOpen(campaign, Start - 1));
		Assert.Equal(Hour, CampaignPrototype.GetTimeUntilCampaignOpens(campaign, Start - Hour));
		Assert.True(CampaignPrototype.IsCampaignOpen(campaign, Start));
		Assert.Equal(Hour, CampaignPrototype.GetTimeUntilCampaignCloses(campaign, Start + 47 * Hour));
		Assert.True(CampaignPrototype.IsCampaignClosed(campaign, Start + 48 * Hour));
		// Once the campaign has closed, the time until it opens is -1 rather than a wait for a
		// later run.
		Assert.Equal(-1, CampaignPrototype.GetTimeUntilCampaignOpens(campaign, Start + 48 * Hour));
	}

	[Fact]
	public void MapOpensAfterItsOffsetAndRestsForItsLockedInterval()
	{
		CampaignPrototype campaign = TwoDayEvent();

		// At Start the map's 1-hour offset has not passed yet, so it is shut. It opens at Start+1h
		// and closes at Start+3h. After the 1-hour lock it reopens at Start+4h, which is half an
		// hour after Start+3.5h.
		Assert.False(CampaignPrototype.IsCampaignMapOpen(campaign, 0, Start));
		Assert.True(CampaignPrototype.IsCampaignMapOpen(campaign, 0, Start + Hour));
		Assert.Equal(Hour, CampaignPrototype.GetTimeUntilCampaignMapCloses(campaign, 0, Start + 2 * Hour));
		Assert.True(CampaignPrototype.IsCampaignMapClosed(campaign, 0, Start + 3 * Hour));
		Assert.Equal(Hour / 2, CampaignPrototype.GetTimeUntilCampaignMapOpens(campaign, 0, Start + 3 * Hour + Hour / 2));
		// 30 hours in falls inside the campaign's 48 hours; 50 hours in falls outside, so the map
		// is not available that day.
		Assert.True(CampaignPrototype.IsCampaignMapAvailableToday(campaign, 0, Start + 30 * Hour));
		Assert.False(CampaignPrototype.IsCampaignMapAvailableToday(campaign, 0, Start + 50 * Hour));
	}

	[Fact]
	public void DripRestsThenFillsAtItsRateUpToItsMaximum()
	{
		DailyDripStaticDataManager tuning = new DailyDripStaticDataManager();
		tuning.Load(Json.Parser.Parse("{\"Currency\":\"HeroPoints\",\"FillRate\":100,\"MaxAmount\":500,\"CooldownSeconds\":7200}"));
		// Only the tuning and the saved state are used here, so the other two dependencies are
		// null.
		DailyDripManager drip = new DailyDripManager(null, tuning, null);
		// The running game's clock is saved so that the finally block can put it back whatever the
		// assertions do.
		long gameNow = ServerTime.Now;
		try
		{
			ServerTime.Now = Start + 10 * Hour;
			drip.Load(Json.Parser.Parse("{\"LastCollected\":" + Start + "}"));

			ServerTime.Now = Start + Hour;
			// The 7200-second cooldown counts from LastCollected. At Start+1h one hour of it is
			// left and nothing can be collected.
			Assert.Equal(DailyDripState.InCooldown, drip.GetDisplayState());
			Assert.Equal(Hour, drip.GetTimeLeftInCooldown());
			Assert.Equal(0, drip.GetCollectableCurrencyAmount());

			// The cooldown ended at Start+2h. At 100 per hour, the 1.5 hours since then give 150,
			// and outside cooldown the time left is -1.
			ServerTime.Now = Start + 3 * Hour + Hour / 2;
			Assert.Equal(DailyDripState.Active, drip.GetDisplayState());
			Assert.Equal(-1, drip.GetTimeLeftInCooldown());
			Assert.Equal(150, drip.GetCollectableCurrencyAmount());

			// 18 hours of filling would give 1800, but the amount is capped at MaxAmount 500,
			// which shows as Full.
			ServerTime.Now = Start + 20 * Hour;
			Assert.Equal(DailyDripState.Full, drip.GetDisplayState());
			Assert.Equal(500, drip.GetCollectableCurrencyAmount());
		}
		finally
		{
			ServerTime.Now = gameNow;
		}
	}
}
