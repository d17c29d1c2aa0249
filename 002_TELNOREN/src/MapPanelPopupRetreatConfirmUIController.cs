/*
 * Retreat confirmation popup opened with the PvP map panel as its parameter; it shows the abandon
 * cooldown and, on confirm, closes and calls back into that panel.
 */
using UnityEngine;

public class MapPanelPopupRetreatConfirmUIController : UIElement {
	public static readonly string UIKey = "retreat.confirm";

	public UILabel messageBody;
	
	private MapPanelPvPBaseUIController _controller;
	
	protected override void OnEnter(int direction, object param) {
		_controller = param as MapPanelPvPBaseUIController;

		RalveRen app = RalveRen.Instance;
		LocalizationManager loc = app.GetLocalizationManager();

		// The cooldown comes from the node's matchmaking band and is shown in minutes by dividing
		// by 60, so 1800 becomes 30.
		MatchmakingBandPrototype proto = app.GetProtoDB().GetPrototype<MatchmakingBandPrototype>(_controller.PvPNode.MatchmakingBand);
		messageBody.text = loc.T("tf_retreat_confirm_body", new string[] {
			"minutes", (proto.CooldownAfterAbandon / 60).ToString()
		});
	}

	public void OnCancel() {
		Close();
	}

	public void OnRetreat() {
		Close();
		_controller.OnRetreatConfirmed();
	}

	/// <summary>
	/// Closing also dismisses everything on the default popup layer.
	/// </summary>
	public override void Close() {
		base.Close();
		RalveRen.Instance.GetUIManager().DismissAllFromLayer((int)UILayerEnums.DefaultPopupLayer, false);
	}
}
