/// <summary>
/// Why the customer service popup opens; the value is the importance it is queued with.
/// </summary>
public static class CustomerServicePopReason
{
	/// <summary>The player rated the game low and chose to tell us why.</summary>
	public const int USER_RATE_ME = 10;
}
