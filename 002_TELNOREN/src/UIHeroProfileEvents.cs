/*
 * Collects the event names that hero profile, level-up, XP shopping cart, gear and rank-up UI code
 * hands to the event manager, so senders and listeners such as the XP shopping cart refer to one
 * shared string for each event.
 */
using UnityEngine;

/// <summary>
/// Listeners match events by the string value, not by the constant's name, so two constants sharing
/// a value could not be told apart, and a changed value only reaches code that uses the constant.
/// </summary>
public class UIHeroProfileEvents {
	public const string LEVEL_UP_BUTTON = "LevelUpButton";
	public const string LEVEL_UP_SCREEN_TOGGLE = "LevelUpToggle";
	public const string LEVEL_UP_XP_APPLIED_HERO_LEVELUP = "LevelUp";
	public const string LEVEL_UP_XP_APPLIED = "LevelUpApplyXP";
	public const string LEVEL_UP_SHOPPINGCART_UPDATED = "UpdateShoppingCart";
	public const string LEVEL_UP_SHOPPINGCART_ADDED = "AddedToShoppingCart";
	public const string LEVEL_UP_SHOPPINGCART_REMOVED = "RemovedToShoppingCart";
	public const string LEVEL_UP_INVENTORY_ADDED = "AddedToInventoryPanel";
	public const string LEVEL_UP_INVENTORY_REMOVED = "RemovedToInventoryPanel";
	public const string LEVEL_UP_STATS_WINDOW_SHOWN = "StatWindowShownAfterLevelUp";
	public const string LEVEL_UP_GLOBAL_UPDATED = "GeneralUpdate";
	public const string LEVEL_UP_TRANSACTION_FAILED = "LevelUpTransactionFailed";
    public const string GEAR_STATUS_UPDATED = "GearStatusUpdated";
    public const string GEAR_TRIGGER_VFX = "GearVFXTriggered";

    public const string RANK_UP_UPDATED = "RankUpUpdated";
    public const string BECOMED_A_LEGEND = "BecomedALegend";

    public const string RANK_UP_BECOME_A_LEGEND = "RankUpBecomeALegend";
    public const string RANK_UP_BECOME_A_LEGEND_DONE = "RankUpBecomeALegendDone";
}
