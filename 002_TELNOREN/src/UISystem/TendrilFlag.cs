/*
 * Bit flags for a tendril. NoNavigation is 4 | 16 = 20, so it also sets NoBackKey.
 */
using System;

namespace UISystem
{
	[Flags]
	public enum TendrilFlag
	{
		None = 0,

		NoBackKey = 4,

		NoNavigation = NoBackKey | 16,

		NeuterBackKey = 32,

		Transitory = 64,
		PreferBundled = 128
	}
}
