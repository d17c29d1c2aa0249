/// <summary>
/// Character context data for character based badge updates
/// </summary>
public class CharacterBadgeContext : IBadgeContext
{
	/// <summary>
	/// Characters are looked up by this id through the profile's character manager.
	/// </summary>
	public string characterId;
}

public class CharacterTalentBadgeContext : IBadgeContext
{
	public string characterID;
}

/// <summary>
/// Character list context data for character list based badge updates
/// </summary>
public class CharacterListBadgeContext : IBadgeContext
{  
	/// <summary>
	/// Each entry gets its own sub badge in CharacterChangesBadgeInput.
	/// </summary>
	public System.Collections.Generic.List<CharacterInstance> characters;
}

/// <summary>
/// Mission list context data for time based badge updates
/// </summary>
public class MissionListBadgeContext : IBadgeContext {

	public delegate System.Collections.Generic.List<MissionInstance> MissionsDelegate();
	public MissionsDelegate missionsDelegate;

	/// <summary>
	/// Returns null when no delegate is set; callers must handle that.
	/// </summary>
	public System.Collections.Generic.List<MissionInstance> GetMissions() {
		if(missionsDelegate != null)
			return missionsDelegate();
		else
			return null;
	}
	
}

/// <summary>
/// Live event list context data for time based badge updates
/// </summary>
public class LiveEventListBadgeContext : IBadgeContext {

	public delegate System.Collections.Generic.List<ScheduledEvent> LiveEventDelegate();
	public LiveEventDelegate liveEventDelegate;
	
	/// <summary>
	/// Returns null when no delegate is set.
	/// </summary>
	public System.Collections.Generic.List<ScheduledEvent> GetLiveEvents() {
		if(liveEventDelegate != null)
			return liveEventDelegate();
		else
			return null;
	}
	
}

/// <summary>
/// Campaign hard mode badge context data for ui filtered badge updates
/// </summary>
public class CampaignHardModeBadgeContext : IBadgeContext {
	
	public CampaignPrototype campaignProto;
	public string mapID;
	
}
