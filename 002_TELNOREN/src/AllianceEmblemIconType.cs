/// <summary>
/// Different types of emblem icon groups
/// </summary>
public enum AllianceEmblemIconType
{
    /// <summary>
    /// Used for Xenon emblems
    /// </summary>
    Symbol,

    /// <summary>
    /// Used for All worlds emblems
    /// </summary>
    Shield,

    /// <summary>
    /// Used for Sol military
    /// </summary>
    Mantle
}
