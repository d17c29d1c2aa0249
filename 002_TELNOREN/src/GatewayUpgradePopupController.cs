using UnityEngine;

public class GatewayUpgradePopupController : UIElement
{
	public static readonly string UIKey = "gatewaypopup";

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void OnCloseButton()
	{
		RalveRen app = RalveRen.Instance;
		// The close is queued rather than done at once, so removal happens through the UI
		// manager's queue.
		app.GetUIManager().QueueRemoveFromLayer((int)UILayerEnums.PopUpLayer, gameObject);
	}
}
