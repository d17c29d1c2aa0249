/// <summary>
/// Character sizes Small=1, Large=2, Medium=3. The numeric order differs from size order, and 0 is
/// unnamed.
/// </summary>
public enum SuperteamLayoutCharacterSize
{
	Small = 1,
	Large,
	Medium
}
