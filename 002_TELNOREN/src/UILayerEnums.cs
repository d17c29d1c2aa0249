/// <summary>
/// The UI layers by name. A layer's number is its UIManager layer index: layer i owns the panel
/// depths i*2500 to (i+1)*2500-1, so a higher number draws above a lower one. The names are also
/// read from URLs ("uilayer=ConfirmationLayer") and FTUE data, so they stay as written.
/// </summary>
public enum UILayerEnums
{
	#region Scene and HUD

	/// <summary>The first layer the loading flow clears once the loading popup closes.</summary>
	StartingPlayLayer = 0,
	/// <summary>Holds the fade controller; kept when the loading flow clears the layers.</summary>
	BackgroundLayer = 1,
	RoomFloaterLayer = 5,
	MapFrameUI = 20,
	/// <summary>The lowest layer of the battle controls.</summary>
	FirstBattleShowLayer = 30,
	DefaultHUDLayer = 40,

	#endregion

	#region Screens

	/// <summary>Where a screen shown by URL goes when the URL names no layer.</summary>
	DefaultScreenLayer = 60,
	MinigameHubLayer = 70,
	FindFrameLayer = 75,

	#endregion

	#region Popups

	DefaultPopoverLayer = 100,
	OverlayLayers = 110,
	DefaultPopupLayer = 120,
	PopUpLayer = 121,
	StorePopupLayer = 130,
	PurchaseLayer = 135,
	SettingsLayer = 138,
	/// <summary>The top bar (currencies, back button) above screens and their popovers.</summary>
	TopBarLayer = 140,
	/// <summary>The battle pause popup: the highest layer a battle hides under.</summary>
	LastBattleHideLayer = 145,
	/// <summary>
	/// The last layer the loading flow clears as the loading screen opens: below the loading
	/// screen's own layer (160), which must stay to close itself when loading completes.
	/// </summary>
	SkippableCutsceneLayer = 155,
	ConfirmationLayer = 160,
	ForumConfirmationLayer = 161,
	Highlight = 165,
	TooltipLayer = 170,
	BloopLayer = 175,

	#endregion

	#region System

	FullscreenSceneTransitionLayer = 190,
	AndroidDialogLayer = 200,
	ServerMessageLayer = 210,
	GodLayer = 220,
	DebugLayer = 240,

	#endregion
}
