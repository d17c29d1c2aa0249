using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The UI framework (job: every screen): a screen shown through the game's UIManager, its button
/// tapped as the touch screen would, and the screen closed again by its handler.
/// </summary>
[Collection("Game")]
public class UIScreenTests
{
	private readonly GameSession _game;

	public UIScreenTests(GameSession game)
	{
		_game = game;
	}

	[Fact]
	public void ShownScreenRunsItsButtonHandlerAndClosesFromIt()
	{
		UIManager ui = _game.App.GetUIManager();

		// The basic popup's prefab holds the screen script on its root (prefabs are blank in the
		// stand-in, so the script is put on the blank one the UI manager will load).
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		GameObject prefab = Resources.Load<GameObject>(FileUtils.MakeFilePath("Prefabs/UI", "Prefabs/UI/popup.ui.basic" + aspect));
		prefab.GetComponent<BasicPopupHub>();

		int clicks = 0;
		BasicPopupData data = new BasicPopupData
		{
			title = "title",
			content = "content",
			buttonLabel = "OK",
			onClickButton = popup =>
			{
				clicks++;
				popup.Close();
			},
		};
		// Put straight on its layer (the booting app may still hold the queue of screen changes).
		int layer = (int)UILayerEnums.ConfirmationLayer;
		GameObject shown = ui.AppendToLayer(layer, BasicPopupHub.UIKey, new PopupBehaviour.Param { popupData = data, guid = "screen-test" });
		BasicPopupHub hub = shown.GetComponent<BasicPopupHub>();
		Assert.NotNull(hub);
		Assert.True(hub.IsEntered);
		Assert.False(ui.IsLayerEmpty(layer));
		Assert.Equal("title", hub.transform.Find("title").GetComponent<UILabel>().text);
		GameObject button = hub.transform.Find("buttonRoot").gameObject;
		Assert.True(button.activeInHierarchy);
		// The prefab wires its button to the screen's handler.
		EventDelegate.Add(button.AddComponent<UIButton>().onClick, hub.OnClickButton);

		UICamera.Tap(button);
		FrameLoop.Run(5);

		Assert.Equal(1, clicks);
		Assert.False(hub.IsEntered);
		Assert.True(ui.IsLayerEmpty(layer));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<BasicPopupHub>());
	}
}
