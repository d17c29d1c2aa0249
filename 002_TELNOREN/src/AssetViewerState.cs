/*
 * Sets up the asset viewer game state. On entry it clears the default popup and server message
 * layers and queues the asset viewer UI onto the debug layer; on exit it clears the debug layer
 * again.
 */
using System;
using UnityEngine;

public class AssetViewerState : RALTARIOGameState
{
	public static readonly String StateKey = "AssetViewerState";

  public override string Name { get { return StateKey; } }
  public override string SceneID { get { return "AssetViewer"; } }

	public override void OnStateEntered( System.Object param )
	{
		UIManager uiManager = App.GetUIManager();
		uiManager.DismissAllFromLayer( (int)UILayerEnums.DefaultPopupLayer );
		uiManager.DismissAllFromLayer( (int)UILayerEnums.ServerMessageLayer );
		uiManager.QueueReplaceLayer( (int)UILayerEnums.DebugLayer, AssetViewerController.UIKey, null );
	}

	public override void OnStateExited()
	{
		UIManager uiManager = App.GetUIManager();
		uiManager.DismissAllFromLayer( (int)UILayerEnums.DebugLayer );
	}
}
