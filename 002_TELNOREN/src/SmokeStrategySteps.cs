using System;
using System.Collections.Generic;

/// <summary>
/// Command sequences and look-ups that several smoke strategies share.
/// </summary>
public static class SmokeStrategySteps
{
	#region Constants

	/// <summary>
	/// Longest wait for the characters to beam into a battle.
	/// </summary>
	public const float BEAM_IN_TIMEOUT_SECS = 20f;

	/// <summary>
	/// Time given to a freshly loaded scene or model before it is measured.
	/// </summary>
	public const float SETTLE_SECS = 5f;

	/// <summary>
	/// Moves tried per character in the choreography tool; an index past a character's last move
	/// completes without a data point.
	/// </summary>
	public const int MOVES_PER_CHARACTER = 4;

	/// <summary>
	/// The layer that holds the characters, left out of environment profiles.
	/// </summary>
	private const string COMBATANTS_LAYER = "Combatants";

	#endregion

	#region Command Sequences

	/// <summary>
	/// From a campaign or event map: picks a random team, fights the next battle on auto and waits
	/// for the rewards screen.
	/// </summary>
	public static void PlayBattleOnAuto(SmokeTool smokeTool)
	{
		smokeTool.GoToSuperTeamScreen();
		smokeTool.BuildRandomSuperteam();
		smokeTool.GoToBattle();
		smokeTool.WaitForBattleToLoad();
		smokeTool.WaitForBeamIn(BEAM_IN_TIMEOUT_SECS);
		smokeTool.SetBattleAutoMode(true);
		smokeTool.WaitForBattleToEnd();
	}

	/// <summary>
	/// From the watchtower: opens the campaign map, fights its next battle on auto and goes home.
	/// </summary>
	public static void PlayCampaignBattle(SmokeTool smokeTool)
	{
		smokeTool.GoToCampaignMap();
		PlayBattleOnAuto(smokeTool);
		smokeTool.GoHome();
	}

	/// <summary>
	/// From the watchtower: opens the live event card with the given name, fights its next battle
	/// on auto and goes home.
	/// </summary>
	public static void PlayLiveEventBattle(SmokeTool smokeTool, string cardName)
	{
		smokeTool.GoToHeroChallenges();
		smokeTool.GoToLiveChallenge(cardName);
		PlayBattleOnAuto(smokeTool);
		smokeTool.GoHome();
	}

	/// <summary>
	/// Grants currency, then fights one battle of the scheduled live event of the given affinity.
	/// Nothing is run when no such event is scheduled.
	/// </summary>
	public static void ProgramLiveEventTest(SmokeTool smokeTool, string affinity)
	{
		string cardName = LiveEventCardName(affinity);
		if (cardName == null)
		{
			return;
		}

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugGrantCurrency();
		PlayLiveEventBattle(smokeTool, cardName);
		smokeTool.EndAndExecute();
	}

	/// <summary>
	/// Switches to the choreography tool and plays every move of every store hero in it, measuring
	/// each one.
	/// </summary>
	public static void ProfileAllChoreographies(SmokeTool smokeTool)
	{
		smokeTool.ForceSmokeState(typeof(ChoreographyToolSmokeState).FullName);
		string[] characterIDs = StoreCharacterProtoIDs();
		for (int i = 0; i < characterIDs.Length; ++i)
		{
			smokeTool.LoadCharacter(characterIDs[i], false);
			smokeTool.WaitForSeconds(SETTLE_SECS);
			smokeTool.ProfileCharacter();
			for (int move = 0; move < MOVES_PER_CHARACTER; ++move)
			{
				smokeTool.ProfileMove(move);
			}
		}
	}

	/// <summary>
	/// From the watchtower: clicks the daily spin room, which opens the Void. The room is looked up
	/// by its room name, so its object must carry that name.
	/// </summary>
	public static void OpenVoid(SmokeTool smokeTool)
	{
		smokeTool.TriggerObject(typeof(DailySpinWatchtowerRoom).FullName, DailySpinWatchtowerRoom.RoomName, 0, "OnClick", typeof(UnknownSmokeState).FullName);
		smokeTool.WaitForSeconds(SETTLE_SECS);
	}

	/// <summary>
	/// In the Void: presses the pay-to-spin button and waits for the spin to finish. The screen is
	/// looked up by the name its prefab instance gets from its UI key.
	/// </summary>
	public static void SpinVoid(SmokeTool smokeTool)
	{
		smokeTool.TriggerObject(typeof(DailySpinUIHub).FullName, DailySpinUIHub.UIKey + "(Clone)", 0, "CurrencyButtonPress", typeof(UnknownSmokeState).FullName);
		smokeTool.WaitForSeconds(SETTLE_SECS);
	}

	#endregion

	#region Look-ups

	/// <summary>
	/// The ownable heroes that the store shows, the same ones the unlock cheat grants.
	/// </summary>
	public static string[] StoreCharacterProtoIDs()
	{
		ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
		string[] characterIDs = RalveRen.Instance.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();

		List<string> storeCharacterIDs = new List<string>();
		for (int i = 0; i < characterIDs.Length; ++i)
		{
			CharacterPrototype characterProto = protoDB.GetPrototype<CharacterPrototype>(characterIDs[i]);
			if (characterProto != null && characterProto.showInStore)
			{
				storeCharacterIDs.Add(characterIDs[i]);
			}
		}
		return storeCharacterIDs.ToArray();
	}

	/// <summary>
	/// The project's layers without the characters' layer.
	/// </summary>
	public static HashSet<string> EnvironmentLayers()
	{
		HashSet<string> layers = Profiling.GetUserLayers();
		layers.Remove(COMBATANTS_LAYER);
		return layers;
	}

	/// <summary>
	/// How many cards the event menu shows.
	/// </summary>
	public static int LiveEventCount()
	{
		return ScheduledEvents().Count;
	}

	/// <summary>
	/// The name the event menu gives the card of the first scheduled event whose campaign ID or map
	/// name contains the keyword (case ignored), or null when there is none. The menu names its
	/// cards by their place in the same sorted list.
	/// </summary>
	public static string LiveEventCardName(string keyword)
	{
		List<ScheduledEvent> events = ScheduledEvents();
		for (int i = 0; i < events.Count; ++i)
		{
			if (Contains(events[i].Campaign.ProtoID, keyword) || Contains(events[i].Map.Name, keyword))
			{
				return EventCardName(i);
			}
		}
		LoggingManager.LogWarning("Smoke strategy: no scheduled live event matches: " + keyword);
		return null;
	}

	/// <summary>
	/// The name the event menu gives the card at that place in its list.
	/// </summary>
	public static string EventCardName(int index)
	{
		return "Card-" + index.ToString("00000");
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// The scheduled events in the order the event menu (opened from the watchtower) lists them.
	/// </summary>
	private static List<ScheduledEvent> ScheduledEvents()
	{
		return RalveRen.Instance.GetCampaignManager().ScheduleManager.GetCachedSortedScheduledEvents(
			EventUtils.CacheIdForCampaignSubType(CampaignSubType.None), ServerTime.Now, CampaignSubType.None).Data;
	}

	private static bool Contains(string text, string keyword)
	{
		return text != null && text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	#endregion
}
