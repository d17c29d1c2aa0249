/// <summary>
/// Sources that can raise a UI badge, ranging from store and login rewards through character
/// changes, campaigns and inbox items to alliance goals and requests. Zero has the value 0.
/// </summary>
public enum BadgeInputType
{
    Zero,
    Store,
    LoginRewards,
    CharacterUnlockable,
    CharacterLevelUp,
    CharacterRankUp,
    CharacterGearUpgrade,
    CharacterTalentPoints,
    CharacterChanges,
    Campaigns,
    Missions,
    LiveEvents,
    Cards,
    CampaignHardMode,
    UnreadInboxItems,
    KTPlayInboxItems,
    UncollectedAllianceGoals,
    AllianceRequests

}
