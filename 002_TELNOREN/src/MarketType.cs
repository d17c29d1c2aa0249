/// <summary>
/// For differentiating what item a user wants to purchase
/// </summary>
public enum MarketType
{
    Xenon = 0,
    Classic = 1,
    Biocode = 2,

    Avatars = 4,
    Themes = 5,
    TopTiers = 6
}
