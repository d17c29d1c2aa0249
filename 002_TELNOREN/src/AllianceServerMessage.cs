/// <summary>
/// Server messages pertaining to an alliance.
/// </summary>
public struct AllianceServerMessage
{
    #region Create Alliance
    /// <summary>
    /// Each constant's string is identical to its identifier, so these names can be matched
    /// directly against message text.
    /// </summary>
    public const string INVALID_ALLIANCE_NAME = "INVALID_ALLIANCE_NAME";
    public const string UNAVAILABLE_ALLIANCE_NAME = "UNAVAILABLE_ALLIANCE_NAME";
    public const string INVALID_ALLIANCE_DESCRIPTION = "INVALID_ALLIANCE_DESCRIPTION";
    public const string INVALID_ALLIANCE_NOTICE = "INVALID_ALLIANCE_NOTICE";
    #endregion

    #region General
    /// <summary>
    /// General alliance messages that are not specific to creating an alliance, again holding their
    /// own names as values.
    /// </summary>
    public const string NAME_CHECKED = "NAME_CHECKED";
    public const string PLAYER_HAS_REQUEST = "PLAYER_HAS_REQUEST";
    #endregion
}
