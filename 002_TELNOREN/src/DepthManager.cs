/// <summary>
/// The UI layer and the importance popups are queued with.
/// </summary>
public static class DepthManager
{
	/// <summary>
	/// UI layers.
	/// </summary>
	public static class Depth
	{
		public static readonly int Popup = (int)UILayerEnums.DefaultPopupLayer;
	}

	/// <summary>
	/// Importance among queued popups; higher shows first.
	/// </summary>
	public static class OverlayDepth
	{
		public static readonly int EventPopup = 0;
	}
}
