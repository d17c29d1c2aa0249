/// <summary>
/// Inbox tabs starting at Mail = 1, so the value 0 names no tab.
/// </summary>
public enum InboxTab
{
	Mail = 1,
	__LoginBonuses,
	News,
	Forums
}
