/// <summary>
/// Map node animations, from locked and unlocked idles to unlock and selection changes.
/// </summary>
public enum MapNodeAnimation
{
	None,
	IdleLocked,
	IdleUnlocked,
	Unlock,
	Selected,
	IdleSelected,
	Deselected
}
