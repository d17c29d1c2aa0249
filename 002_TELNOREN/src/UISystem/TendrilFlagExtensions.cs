namespace UISystem
{
	/// <summary>
	/// Bit tests on TendrilFlag values.
	/// </summary>
	public static class TendrilFlagExtensions
	{
		/// <summary>True when every bit of mask is set in flags.</summary>
		public static bool AllSet(this TendrilFlag flags, TendrilFlag mask)
		{
			return (flags & mask) == mask;
		}

		/// <summary>True when no bit of mask is set in flags.</summary>
		public static bool NoneSet(this TendrilFlag flags, TendrilFlag mask)
		{
			return (flags & mask) == 0;
		}

		/// <summary>True when at least one bit of mask is missing from flags.</summary>
		public static bool AnyUnset(this TendrilFlag flags, TendrilFlag mask)
		{
			return (flags & mask) != mask;
		}
	}
}
