/*
 * Popup importance levels with explicit values from 0 to 99999. Important is the largest.
 */
using System;

public enum PopupImportance
{
	Unimportant,
	Normal = 10,
	Alert = 25,
	Action = 50,
	LoginBonuses = 60,
	PurchaseAction = 80,
	FTUEHighlightAction = 90,
	Notification = 100,
	Error = 200,
	Important = 99999
}
