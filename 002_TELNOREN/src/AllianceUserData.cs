/*
 * Parses alliance member and user records from Value trees. A member holds a rank, a user id and a
 * nested user record, and each user record also loads a character instance.
 */
using Json;

public class AllianceMemberData
{
    public AllianceRank rank;
    public AllianceUserData userData;
    public string userId;

    public AllianceMemberData(Value v)
    {
        // The rank string is turned into the AllianceRank enum by the Json library's AsEnum.
        rank = v["Rank"].AsEnum<AllianceRank>();
        userId = v["UserId"].AsString;
        userData = new AllianceUserData(v["UserData"]);
    }
}

public class AllianceUserData
{
    public string name;
    public string userId;
    public int level;
    public CharacterInstance character;
    public long lastActive;
    public long lifetimeContribution;
    public string allianceId;
    public bool inAlliance;

    public AllianceUserData(Value v)
    {
        name = v["Name"].AsString;
        userId = v["UserId"].AsString;
        level = v["Level"].AsInt;
        lastActive = v["LastActive"].AsLong;
        lifetimeContribution = v["LifetimeContribution"].AsLong;
        allianceId = v["AllianceId"].AsString;
        inAlliance = v["InAlliance"].AsBoolean;

        // Grab the character
        this.character = new CharacterInstance();
        // Setup must run before Load, which then reads the "Character" value with the progression
        // data.
        this.character.Setup(RalveRen.Instance.GetAssetManager(), RalveRen.Instance.GetProtoDB(), RalveRen.Instance.GetGlobalConfig());
        this.character.Load(RalveRen.Instance.GetCharacterAttributeIndex(), v["Character"], RalveRen.Instance.GetProgressionDataManager());
    }

    /// <summary>
    /// Writes the scalar fields only; the character and inAlliance are not included.
    /// </summary>
    public Value ConvertToJson()
    {
        Builder ret = new Builder();
        ret["Name"] = name;
        ret["UserId"] = userId;
        ret["Level"] = level;
        ret["LastActive"] = lastActive;
        ret["LifetimeContribution"] = lifetimeContribution;
        ret["AllianceId"] = allianceId;

        return ret;
    }
}
