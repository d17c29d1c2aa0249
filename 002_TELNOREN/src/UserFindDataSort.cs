using System;

/// <summary>
/// Sort flags of a "where to find it" entry. FindDataManager ORs them into the bits above the low
/// 16 (which hold the entry's index) and sorts the keys from high to low, so a higher flag puts an
/// entry nearer the top: an open battle before a locked one, an active event before an inactive
/// one, the featured (normal) battle before the hard one, and battles before store offers before
/// missions.
/// </summary>
[Flags]
public enum UserFindDataSort
{
	None = 0,
	Locked = 1 << 16,
	EventInactive = 1 << 17,
	Mission = 1 << 18,
	Store = 1 << 19,
	Battle = 1 << 20,
	LimitedTime = 1 << 21,
	Featured = 1 << 22,
	EventActive = 1 << 23,
	Unlocked = 1 << 24
}
