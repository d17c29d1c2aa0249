using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The UI framework (every screen): a screen shown through the game's UIManager, its button
/// tapped as the touch screen would, and the screen closed again by its handler; a screen shown
/// over the hub that queues popups through the PopupManager and is backed out of.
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

		Prefab(BasicPopupHub.UIKey).GetComponent<BasicPopupHub>();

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

	[Fact]
	public void ScreenOverTheHubShowsItsQueuedPopupsInTurnAndBacksOutToTheHub()
	{
		UIManager ui = _game.App.GetUIManager();
		string hub = ui.TendrilManager.Current.Id;
		Prefab(AccountConflictController.UIKey).GetComponent<AccountConflictController>();
		Prefab(BasicPopupHub.UIKey).GetComponent<BasicPopupHub>();

		ui.Show(AccountConflictController.UIKey, null, allowWhileQueueIsBusy: true);
		Assert.True(_game.RunUntil(() => !ui.QueueIsBusy && ui.TendrilManager.Current.Id == AccountConflictController.UIKey, 10f));
		AccountConflictController screen = Object.FindObjectsOfType<AccountConflictController>().Single();
		Assert.True(screen.IsEntered);
		// The hub's screen sleeps under the new one.
		Assert.DoesNotContain(Object.FindObjectsOfType<UIElement>(), e => e.PanelId == hub);

		// Popups queued on the screen show one at a time; closing one runs its onClosed and shows the next.
		var closed = new List<string>();
		ui.PopupManager.QueuePopup(BasicPopupHub.UIKey, new BasicPopupData { title = "first" }, onClosed: () => closed.Add("first"));
		ui.PopupManager.QueuePopup(BasicPopupHub.UIKey, new BasicPopupData { title = "second" }, onClosed: () => closed.Add("second"));
		foreach (string title in new[] { "first", "second" })
		{
			FrameLoop.Run(2);
			BasicPopupHub popup = Object.FindObjectsOfType<BasicPopupHub>().Single();
			Assert.Equal(title, popup.transform.Find("title").GetComponent<UILabel>().text);
			Assert.DoesNotContain(title, closed);
			popup.Close();
		}
		FrameLoop.Run(2);
		Assert.Equal(new[] { "first", "second" }, closed);
		Assert.Empty(Object.FindObjectsOfType<BasicPopupHub>());
		Assert.False(ui.PopupManager.IsDisplayingPopup);

		ui.GoBackBy(1, allowWhileQueueIsBusy: true);
		Assert.True(_game.RunUntil(() => !ui.QueueIsBusy && ui.TendrilManager.Current.Id == hub, 10f));
		Assert.False(screen.IsEntered);
		Assert.Empty(Object.FindObjectsOfType<AccountConflictController>());
		Assert.True(Object.FindObjectsOfType<UIElement>().Single(e => e.PanelId == hub).IsEntered);
	}

	/// <summary>
	/// The blank prefab the UI manager loads for a UI key: prefabs are blank in the stand-in, so a
	/// test puts the screen script on it that the prefab holds on its root.
	/// </summary>
	private static GameObject Prefab(string uiKey)
	{
		string aspect = AspectRatio.GetAspectRatio().ToString().Replace("r", string.Empty);
		return Resources.Load<GameObject>(FileUtils.MakeFilePath("Prefabs/UI", "Prefabs/UI/" + uiKey + aspect));
	}
}
