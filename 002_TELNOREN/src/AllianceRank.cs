/// <summary>
/// Different ranks available in an alliance.
/// </summary>
public enum AllianceRank
{
    Member,
    Officer,
    Leader
}
