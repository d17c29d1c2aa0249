/*
 * A loading screen panel that, on entering, fills its left and right labels and affinity sprites
 * from per-category screen parameters, places the spinner, loading label and a logo spinner on one
 * side, sets the background image and a random hint, and then listens for two events.
 * LoadingScreenUC builds the LoadingScreenParams it receives and queues those events. Progress
 * events update a stored fraction that Update turns into a percentage every frame, and the
 * completion event notifies the controller and closes the panel. OnExit detaches both listeners,
 * matching the AddListener calls at the end of OnEnter, and drops the shared references.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoadingScreenHub: UIElement, IEventListener {
	public static readonly string UIKey = "loading";
	
	public SmartUITexture screenBackgroundImage;
	public UILabel statusMessageLabel;
	public UILabel versionLabel;

	public UILabel LeftText0;
	public UILabel LeftText1;
	public UILabel LeftText2;
	public UILabel LeftText3;
	public UILabel LeftText4;
	public UILabel LeftText5;
	public UISprite LeftAffinity;

	public UILabel RightText0;
	public UILabel RightText1;
	public UILabel RightText2;
	public UILabel RightText3;
	public UILabel RightText4;
	public UILabel RightText5;
	public UISprite RightAffinity;

	public SpinnerV3 Spinner;
	public GameObject SpinnerPosLeft;
	public GameObject SpinnerPosRight;
	public List<GameObject> AnimatedWidgets;

	public UILabel loadingLabel;
	public GameObject loadingLabelPosLeft;
	public GameObject loadingLabelPosRight;
	
	public GameObject logoSpinnerPrefab;

	private Texture2D _screen;
	private string _statusMessageContext;
	private string _statusMessage = string.Empty;

	private LoadingScreenUC _controller;
	private EventManager _eventManager;
	private LocalizationManager _loc;
	private SuggestionsManager _suggestionsManager;

	/// <summary>
	/// Fraction of download progress, set only from ChangeLoadingProgressValue events; Update
	/// multiplies it by 100 for display.
	/// </summary>
	private float _progress;

	protected override void OnEnter(int direction, object param) {
        // param must be a LoadingScreenParams; any other object makes the as-cast yield null, and
        // the next line then throws.
        LoadingScreenUC.LoadingScreenParams arguments = param as LoadingScreenUC.LoadingScreenParams;
		_loc = arguments.localizationManager;
		
		LoadingScreenManager.ScreenParams screenParams = arguments.loadingManagerParams;
		_statusMessageContext = arguments.statusMessageContext;
		_controller = arguments.screenController;
		_eventManager = arguments.eventManager;
		_suggestionsManager = arguments.suggestionsManager;

		screenParams.SetLabel(_loc, LeftText0, screenParams.LeftText0);
		screenParams.SetLabel(_loc, LeftText1, screenParams.LeftText1);
		screenParams.SetLabel(_loc, LeftText2, screenParams.LeftText2);
		screenParams.SetLabel(_loc, LeftText3, screenParams.LeftText3);
		screenParams.SetLabel(_loc, LeftText4, screenParams.LeftText4);
		screenParams.SetLabel(_loc, LeftText5, screenParams.LeftText5);
		screenParams.SetSprite(LeftAffinity, screenParams.LeftAffinity);

		screenParams.SetLabel(_loc, RightText0, screenParams.RightText0);
		screenParams.SetLabel(_loc, RightText1, screenParams.RightText1);
		screenParams.SetLabel(_loc, RightText2, screenParams.RightText2);
		screenParams.SetLabel(_loc, RightText3, screenParams.RightText3);
		screenParams.SetLabel(_loc, RightText4, screenParams.RightText4);
		screenParams.SetLabel(_loc, RightText5, screenParams.RightText5);
		screenParams.SetSprite(RightAffinity, screenParams.RightAffinity);

		// Spinner.Colors needs at least two slots; an empty color name leaves that slot's existing
		// color.
		if (!string.IsNullOrEmpty(screenParams.SpinnerColor1)) {
			Spinner.Colors[0] = arguments.colorManager.GetColorByName(screenParams.SpinnerColor1).MainColor;
		}
        if (!string.IsNullOrEmpty(screenParams.SpinnerColor2)) {
			Spinner.Colors[1] = arguments.colorManager.GetColorByName(screenParams.SpinnerColor2).MainColor;
		}

		Spinner.CollectGameObjects(AnimatedWidgets);

		// A null or empty SpinnerPos counts as Left. A value other than Left, Right or empty
		// matches neither branch, so the spinner and label stay where they are and no logo spinner
		// is created.
		if (screenParams.SpinnerPos == "Left" || string.IsNullOrEmpty(screenParams.SpinnerPos)) {
			Spinner.transform.parent = SpinnerPosLeft.transform;
			Spinner.transform.localPosition = Vector3.zero;

			loadingLabel.transform.parent = loadingLabelPosLeft.transform;
			loadingLabel.transform.localPosition = Vector3.zero;

			BusyIndicatorController logoSpinner =
				FrameworkUIHelpers.InstantiateUIPrefab<BusyIndicatorController>(logoSpinnerPrefab, SpinnerPosLeft.GetComponent<UIWidget>());

			// Moves the new logo spinner's widget depths into the range from one to a hundred
			// above the background, so it draws over the image.
			UILayer.OffsetDepth(
				gameObject: logoSpinner.gameObject, 
				lowerThreshold: screenBackgroundImage.depth + 1, 
				upperThreshold: screenBackgroundImage.depth + 100);

			logoSpinner.gameObject.transform.localScale = Vector3.one * 0.6f;
		}

		if (screenParams.SpinnerPos == "Right") {
			Spinner.transform.parent = SpinnerPosRight.transform;
			Spinner.transform.localPosition = Vector3.zero;

			loadingLabel.transform.parent = loadingLabelPosRight.transform;
			loadingLabel.transform.localPosition = Vector3.zero;

			BusyIndicatorController logoSpinner =
				FrameworkUIHelpers.InstantiateUIPrefab<BusyIndicatorController>(logoSpinnerPrefab, SpinnerPosRight.GetComponent<UIWidget>());

			UILayer.OffsetDepth(
				gameObject: logoSpinner.gameObject, 
				lowerThreshold: screenBackgroundImage.depth + 1, 
				upperThreshold: screenBackgroundImage.depth + 100);

			logoSpinner.gameObject.transform.localScale = Vector3.one * 0.6f;
		}

		// Hints are shown only when the screen parameters ask for rotating hints.
		statusMessageLabel.gameObject.SetActive(screenParams.ShowRotatingHints);

		screenBackgroundImage.EnableVisibilityChecks = false;
		screenBackgroundImage.textureName = screenParams.ImageAssetName;

		// Picks one hint. If localized text is not loaded yet, the stored message stays as it was
		// (empty on first entry), and that is what is shown.
		ChangeStatusMessage();

		// Queues the controller's LoadingPopupClosed event as soon as the panel is set up.
		_controller.OnLoadingScreenClosed();

		// Registered last, after _controller is assigned, because HandleEvent calls into it.
		_eventManager.AddListener(this, LoadingScreenUC.LoadingComplete);
		_eventManager.AddListener(this, LoadingScreenUC.ChangeLoadingProgressValue);
	}

	protected override void OnExit(int direction) {
		_eventManager.DetachListener(this, LoadingScreenUC.LoadingComplete);
		_eventManager.DetachListener(this, LoadingScreenUC.ChangeLoadingProgressValue);

		_controller = null;
		_eventManager = null;
		_loc = null;
		_suggestionsManager = null;
	}

	public bool HandleEvent(IEvent evt) {
		// Loading has completed, so the loading screen can be closed.
		if (evt.GetName().Equals(LoadingScreenUC.LoadingComplete)) {
			// The controller queues LoadingPopupOpened and stops polling progress before the panel
			// closes.
			_controller.OnLoadingScreenOpen();
			Close();
		} else if (evt.GetName().Equals(LoadingScreenUC.ChangeLoadingProgressValue)) {
			// The event data must be a boxed float, or this unboxing throws.
			_progress = (float)evt.GetData();
		}

		// Returns false in every case.
		return false;
	}

	public void Update() {
		// Truncates: 0.375 gives 37, and anything below 0.01 gives 0, which clears the label
		// rather than showing 0%.
		int progressInt = (int)(_progress * 100);
		if (progressInt > 0) {
			loadingLabel.text = _loc.T("tf_spinner_loading", new[] { "pct", progressInt.ToString() });
		} else {
			loadingLabel.text = string.Empty;
		}
	}

	private void ChangeStatusMessage() {
		if (_loc.TextIsLoaded) {
			_statusMessage = _suggestionsManager.GetRandomSuggestion(_statusMessageContext);
		}

		// Assigns only when the text differs, so the label is not updated needlessly.
		if (statusMessageLabel.text != _statusMessage) {
			statusMessageLabel.text = _statusMessage;
		}
	}
}
