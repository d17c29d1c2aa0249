/*
 * Shows a popup that lists alliance emblem symbols and reports the chosen one to a caller. Show
 * queues the popup with a data object holding the app, the emblem name to preselect and a close
 * callback, and Setup receives that object. Setup clears the grid, loads a JSON array of emblem
 * names asynchronously and builds one button per name from a template. OnEmblemClick moves the
 * highlight sprite between buttons and records the selection, and Close passes the recorded name
 * to the callback. OnBack first resets the recorded name to the one the popup opened with.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Json;

public class AllianceEmblemPickerPopupHub : PopupBehaviour
{
	/// <summary>
	/// Carries Show's arguments to Setup. An empty EmblemName makes Setup preselect the first
	/// listed emblem.
	/// </summary>
	public class AllianceEmblemPickerPopupData : IPopupData
	{
		public Action<string> OnClose;
		public RalveRen App;
		public string EmblemName = string.Empty;

		public AllianceEmblemPickerPopupData(RalveRen app,  string emblemName, Action<string> onClose)
		{
			OnClose = onClose;
			EmblemName = emblemName;
			App = app;
		}

		public override string ToString()
		{
			return string.Format("[AllianceEmblemPicker emblem={0}, Onclose Action={1}", EmblemName, (OnClose != null).ToString());
		}
	}

	public static readonly string UIKey = "AllianceEmblemPickerPopup";

	[SerializeField]
	private GameObject EmblemTemplate;
	[SerializeField]
	private UIGrid Grid;
	[SerializeField]
	private UIScrollView ScrollView;

	private AllianceEmblemPickerPopupData _data;

	/// <summary>
	/// Stays null until a button is clicked or preselected. If EmblemName matches no listed name,
	/// nothing is preselected and Close hands null to the callback.
	/// </summary>
	private string _currentEmblem;
	private UIButton _currentEmblemButton;
	private RalveRen _app;

	private List<string> _emblemNames = new List<string>();
	private List<GameObject> _elements = new List<GameObject>();

	public static void Show(RalveRen app, string emblemName, Action<string> onClose)
	{
		app.GetPopupManager().QueuePopup(UIKey, new AllianceEmblemPickerPopupData(app, emblemName, onClose));
	}

	protected override void Setup(IPopupData data, bool permanent)
	{
		_data = data as AllianceEmblemPickerPopupData;
		if (_data == null)
		{
			LoggingManager.LogError("AllianceEmblemPickerPopupData null");
		}

		// Clears children left from an earlier Setup, so old entries do not sit beside the ones
		// built in the load callback.
		FrameworkHelpers.ClearChildrenUnderRootObject(Grid.transform);

		// Everything below runs only after the asset has loaded, so the grid stays empty until
		// then.
		_data.App.GetDataManager().LoadAssetAsync<TextAsset>(Files.AllianceEmblemNames, delegate(AssetHandle<TextAsset> h, object parameter)
		{
			Value json = Json.Parser.Parse(h.asset.text);

			_emblemNames.Clear();
			json.ForeachArray(delegate(int i, Value v)
			{
				_emblemNames.Add(v.AsString);
				// Each copy is activated explicitly, which lets the template itself stay inactive.
				GameObject go = UnityEngine.Object.Instantiate(EmblemTemplate) as GameObject;
				go.SetActive(true);

				// Each copy is placed at the grid origin at unit scale; Grid.Reposition afterwards
				// lays them all out.
				go.transform.parent = Grid.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;

				Transform emblemTransform = go.transform.FindChild("Texture");
				DebugUtils.Assert(emblemTransform != null,  "AllianceEmblemPickerPopupHub: The name of the widget changed, cannot find it in the Template anymore");

				UIWidget emblemWidget = emblemTransform.GetComponent<UIWidget>();
				AllianceEmblemData data = new AllianceEmblemData();
				data.SetEmblemImage(AllianceEmblemIconType.Symbol, v.AsString);
				Helpers.CreateEmblemUIElement(emblemWidget, data, false);

				UIButton button = go.GetComponentInChildren<UIButton>();

				// The lambda captures this iteration's button and value, so each button reports
				// its own emblem name.
				button.onClick.Add(new EventDelegate(() =>
				{
					OnEmblemClick(button, v.AsString);
				}));

				// Preselection example: EmblemName "" highlights entry 0; EmblemName "b" with
				// names ["a","b"] highlights entry 1.
				if (string.IsNullOrEmpty(_data.EmblemName) && i == 0)
				{
					OnEmblemClick(button, v.AsString);
				}
				else if (!string.IsNullOrEmpty(_data.EmblemName) && _data.EmblemName.Equals(v.AsString))
				{
					OnEmblemClick(button, v.AsString);
				}

				_elements.Add(go);
			});

			// Layout and scroll reset happen once, after every entry has been added.
			Grid.Reposition();
			ScrollView.ResetPosition();
		});
	}

	public void OnEmblemClick(UIButton button, string emblem)
	{
		// Restores the previous button's plain sprite before highlighting the new one. Clicking
		// the same button twice restores it and then highlights it again.
		if (_currentEmblemButton != null)
		{
			_currentEmblemButton.SetSpriteName("container_settings_box");
		}


		_currentEmblem = emblem;
		_currentEmblemButton = button;

		if (button != null)
		{
			button.SetSpriteName("container_settings_box_highlight");
		}
	}

	public override void Close()
	{
		if (_data != null && _data.OnClose != null)
		{
			_data.OnClose(_currentEmblem);
		}
		base.Close();
	}

	public override void OnBack()
	{
		// Puts back the name the popup opened with, so a later Close reports that name rather than
		// the highlighted one.
		_currentEmblem = _data.EmblemName;
		base.OnBack();
	}
}
