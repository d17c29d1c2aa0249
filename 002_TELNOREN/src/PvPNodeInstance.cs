using System;

/// <summary>
/// The player's hold on one PvP map node (one entry of "ConquestStates"): which team holds it, in
/// which matchmaking band, and the harvest countdown. The countdown runs from "StartTime" for the
/// band's NodeHarvestTime seconds; while paused it stands still with the time it had left at
/// "PausedTime". After a resume the node is shielded for the band's ShieldCooldownAfterResume
/// seconds from "ResumedTime". An abandoned node may not be taken again until the band's
/// CooldownAfterAbandon seconds have passed since LastModified.
/// </summary>
public class PvPNodeInstance
{
	#region Private fields

	private long _startTime;
	private long _pausedTime;
	private long _resumedTime;
	private long _harvestTime;
	private long _shieldTime;
	private long _cooldownAfterAbandon;

	#endregion

	#region Properties

	public string ConquestStateID { get; private set; }

	public string CampaignId { get; private set; }

	public string MapId { get; private set; }

	public string NodeId { get; private set; }

	/// <summary>
	/// Index of the superteam holding the node.
	/// </summary>
	public int SuperteamId { get; private set; }

	public string MatchmakingBand { get; private set; }

	public bool CountdownActive { get; set; }

	public bool Paused { get; private set; }

	public bool Abandoned { get; set; }

	/// <summary>
	/// Server time of the last change of the node; set locally on a retreat.
	/// </summary>
	public long LastModified { get; set; }

	/// <summary>
	/// Seconds of shield left after the last resume; 0 when none.
	/// </summary>
	public long GraceTimeLeft
	{
		get
		{
			if (_resumedTime <= 0)
			{
				return 0;
			}
			return Math.Max(0, _resumedTime + _shieldTime - ServerTime.Now);
		}
	}

	#endregion

	public PvPNodeInstance()
	{
	}

	/// <summary>
	/// Reads a conquest state record; the band's timings come from its MatchmakingBand prototype
	/// (all zero when the band is unknown).
	/// </summary>
	public void Load(Json.Value data, ProtoDBManager protoDB)
	{
		ConquestStateID = data["ConquestStateId"].AsString;
		CampaignId = FrameworkHelpers.GetNullableLowercasedString(data["CampaignId"].AsString);
		MapId = FrameworkHelpers.GetNullableLowercasedString(data["MapId"].AsString);
		NodeId = data["NodeId"].AsString;
		SuperteamId = data["SuperteamId"].AsInt;
		MatchmakingBand = FrameworkHelpers.GetNullableLowercasedString(data["MatchmakingBand"].AsString);
		CountdownActive = data["CountdownActive"].AsBoolean;
		Paused = data["Paused"].AsBoolean;
		Abandoned = data["Abandoned"].AsBoolean;
		LastModified = data["LastModified"].AsLong;
		_startTime = data["StartTime"].AsLong;
		_pausedTime = data["PausedTime"].AsLong;
		_resumedTime = data["ResumedTime"].AsLong;

		_harvestTime = 0;
		_shieldTime = 0;
		_cooldownAfterAbandon = 0;
		MatchmakingBandPrototype band = (protoDB == null || string.IsNullOrEmpty(MatchmakingBand)) ? null : protoDB.GetPrototype<MatchmakingBandPrototype>(MatchmakingBand);
		if (band != null)
		{
			_harvestTime = band.NodeHarvestTime;
			_shieldTime = band.ShieldCooldownAfterResume;
			_cooldownAfterAbandon = band.CooldownAfterAbandon;
		}
	}

	/// <summary>
	/// Seconds until the node can be harvested; 0 once the countdown has run out or when it is not
	/// running. A paused countdown keeps the time it had left when it was paused.
	/// </summary>
	public long GetTimeLeft()
	{
		if (!CountdownActive)
		{
			return 0;
		}
		long now = (Paused && _pausedTime > 0) ? _pausedTime : ServerTime.Now;
		return Math.Max(0, _startTime + _harvestTime - now);
	}

	/// <summary>
	/// Seconds until an abandoned node may be taken again; 0 for a node that is not abandoned.
	/// </summary>
	public long GetCooldownLeft()
	{
		if (!Abandoned)
		{
			return 0;
		}
		return Math.Max(0, LastModified + _cooldownAfterAbandon - ServerTime.Now);
	}
}
