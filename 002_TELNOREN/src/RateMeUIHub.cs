/*
 * Drives the rate-me popup through three text states. flagForShow marks the popup as pending in
 * static fields when its trigger exists in config, and Show, called later with a popup group,
 * queues the popup only if that flag is set and the controller's CanShow passes. The first press
 * of either button chooses "positive" (rate) or "negative" (feedback) and cross-fades to that
 * state's texts. A second press then tracks the choice and closes, possibly opening the store or
 * customer service. Close clears the pending flag, while tempClose closes without clearing it.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using System.Linq;

public class RateMeUIHub : PopupBehaviour {

	public class RateMeUIParams: IPopupData{
	
		public RateMeUIController rateMeController;
		public RateMeUIManager.ScreenParams rateMeManagerParams;
		public LocalizationManager localizationManager;
		public TrackingManager trackingManager;
		public RalveRen app;
	}

	public UILabel HeaderText;
	public UILabel DescriptionText;
	public UILabel FeedbackButtonText;
	public UILabel RateButtonText;
	public SmartUITexture CharacterImage;

	public UIButton CloseButton;

	private RalveRen _app;
	private RateMeUIController _controller;
	private TrackingManager _trackingManager;
	private LocalizationManager _loc;
	private Profile _profile;
	private RateMeUIParams _screenParams;
	
	private string _state;

	public static readonly string RateMeFourthCharacterTrigger = "showRateMeFourthCharacterVictory";
	public static readonly string RateMeFourthCharacterTriggerReason = "FTUE4thCharacterVictory";

	public static readonly string UIKey = "rateMe";
	/// <summary>
	/// These are static, so the reasons from the last flagForShow go out with every tracking event
	/// until another call replaces them.
	/// </summary>
	private static string _popupReasonGeneral;
	private static string _popupReasonSpecifics;

	/// <summary>
	/// Set by flagForShow and cleared only by Close.
	/// </summary>
	public static bool ShowAtWatchtower = false;

	public static void flagForShow(string triggerName, string generalReason, string specifics)
	{
		// A trigger missing from showRateMeBools only logs; the flag and the reasons keep their
		// earlier values.
		if(RalveRen.Instance.GetGlobalConfig().showRateMeBools.ContainsKey(triggerName))
		{
			ShowAtWatchtower = true;
			_popupReasonGeneral = generalReason;
			_popupReasonSpecifics = specifics;

		}
		else
		{
			LoggingManager.Log(triggerName + " is missing from showRateMeBools");
		}
	}

	public static void Show(RalveRen app, string groupIdentifier) {

		if(ShowAtWatchtower)
		{
			PopupManager popupMgr = app.GetPopupManager();
			RateMeUIController RMU_controller = app.GetRateMeController();
			RateMeUIHub.RateMeUIParams screenParams = new RateMeUIHub.RateMeUIParams
			{
				rateMeController = app.GetRateMeController(),
				rateMeManagerParams = app.GetRateMeUIManager().GetAssetInfoForCategory(RMU_controller.GetLoadingCategory(app)),
				localizationManager = app.GetLocalizationManager(),
				trackingManager = app.GetTrackingManager(),
				app = app
			};

			// The params are built before this check; when CanShow fails, nothing is queued and
			// the flag stays set for a later Show.
			if(RMU_controller.CanShow())
			{
				// Passed to the popup queue; it kills the last UI registered under UIKey.
				System.Action function = delegate() {
					UIManager uiMgr = app.GetUIManager();
					uiMgr.KillLastUI(UIKey, null, true);
				};

				popupMgr.QueuePopup(UIKey, screenParams, DepthManager.Depth.Popup, DepthManager.OverlayDepth.EventPopup, function, false, groupIdentifier);
			}
		}
	}

	protected override void Setup(IPopupData _data, bool _permanent) {

		base.Setup(_data, _permanent);

		// _data must be a RateMeUIParams; otherwise 'as' gives null and the next line throws.
		_screenParams = _data as RateMeUIParams;
		_app = _screenParams.app;
		_controller = _screenParams.rateMeController;
		_loc = _screenParams.localizationManager;
		RateMeUIManager.ScreenParams managerParams = _screenParams.rateMeManagerParams;
		_trackingManager = _screenParams.trackingManager;
		
		// Each label takes its localization key from the asset info for the experiment category,
		// and an empty key hides the label.
		SetLabel(_loc,HeaderText , managerParams.InitialHeaderText);
		SetLabel(_loc,DescriptionText , managerParams.InitialDescriptionText);
		SetLabel(_loc,FeedbackButtonText , managerParams.InitialFeedbackButtonText);
		SetLabel(_loc,RateButtonText , managerParams.InitialRateButtonText);
		CharacterImage.textureName = managerParams.ImageAssetName;
		_state = "initial";

	}

	protected override void Teardown() {
		base.Teardown();
		_app = null;
		_controller = null;
		_loc = null;
		_trackingManager = null;
		_screenParams = null;
	}

	
	/// <summary>
	/// Reads _state, so callers must set the new state first. "initial" is not handled here and
	/// only logs an error.
	/// </summary>
	public void SwitchText() {
		RateMeUIManager.ScreenParams managerParams = _screenParams.rateMeManagerParams;
		if(_state == "positive")
		{
			SetLabel(_loc,HeaderText , managerParams.PositiveHeaderText);
			SetLabel(_loc,DescriptionText , managerParams.PositiveDescriptionText);
			SetLabel(_loc,FeedbackButtonText , managerParams.PositiveFeedbackButtonText);
			SetLabel(_loc,RateButtonText , managerParams.PositiveRateButtonText);
		}
		else if(_state == "negative")
		{		
			SetLabel(_loc,HeaderText , managerParams.NegativeHeaderText);
			SetLabel(_loc,DescriptionText , managerParams.NegativeDescriptionText);
			SetLabel(_loc,FeedbackButtonText , managerParams.NegativeFeedbackButtonText);
			SetLabel(_loc,RateButtonText , managerParams.NegativeRateButtonText);
		}
		else
		{
			LoggingManager.LogError("called switchtext with unknown state");
		}
	}

	/// <summary>
	/// Fades the four labels and the close button to zero over 0.5 s, and disables clicks on every
	/// child button so that no press lands mid-transition. When the header fade-out finishes, the
	/// texts switch and only the four labels fade back in, leaving the close button at alpha zero.
	/// Clicks are enabled again once the header fade-in ends.
	/// </summary>
	public void FadeTransition(){
		float fadeOutTime = .5f;
		float fadeInTime = .5f;
		TweenAlpha HeaderFadeOut = TweenAlpha.Begin(HeaderText.gameObject , fadeOutTime , 0.0f);
		TweenAlpha DescFadeOut = TweenAlpha.Begin(DescriptionText.gameObject , fadeOutTime , 0.0f);
		TweenAlpha RateFadeOut = TweenAlpha.Begin(RateButtonText.gameObject , fadeOutTime , 0.0f);
		TweenAlpha FeedFadeOut = TweenAlpha.Begin(FeedbackButtonText.gameObject , fadeOutTime , 0.0f);
		foreach(UIButton button in this.GetComponentsInChildren<UIButton>())
		{
			button.isClickEnabled = false;
		}
		TweenAlpha closeFadeOut = TweenAlpha.Begin(CloseButton.gameObject , fadeOutTime , 0.0f);

		HeaderFadeOut.AddOnFinished( () => {
			this.SwitchText();

			TweenAlpha HeaderFadeIn = TweenAlpha.Begin(HeaderText.gameObject , fadeInTime , 1.0f);
			TweenAlpha DescFadeIn = TweenAlpha.Begin(DescriptionText.gameObject , fadeInTime , 1.0f);
			TweenAlpha RateFadeIn = TweenAlpha.Begin(RateButtonText.gameObject , fadeInTime , 1.0f);
			TweenAlpha FeedFadeIn = TweenAlpha.Begin(FeedbackButtonText.gameObject , fadeInTime , 1.0f);

			HeaderFadeIn.AddOnFinished(() => {
				
				foreach(UIButton button in this.GetComponentsInChildren<UIButton>())
				{
					button.isClickEnabled = true;
				}
			});

		});
	}

	/// <summary>
	/// In "initial" this marks the popup seen, tracks, moves to "positive" and fades. In "positive"
	/// it tracks, opens the store, opts out for good and closes. In "negative" it tracks, closes,
	/// and then opens customer service.
	/// </summary>
	public void RateButtonPress(){

		if(_state == "initial")
		{
			_controller.Seen();
			_trackingManager.TrackRateMe(CharacterImage.textureName + "/goToRateMe" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));
			_state = "positive";
			this.FadeTransition();
		}
		else if (_state == "positive")
		{
			_trackingManager.TrackRateMe(CharacterImage.textureName + "/rateMeYes" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));

			_controller.openStore();

			LoggingManager.Log("This should open a page on your phone");

			_controller.SetNoMoreRateMe();
			Close();
		}
		else if (_state == "negative")
		{
			_trackingManager.TrackRateMe(CharacterImage.textureName + "/rateMeNo" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));
			LoggingManager.Log("This should open a page on your phone");
			Close();
			CustomerServiceController.Show(CustomerServicePopReason.USER_RATE_ME);
		}
		else{
			LoggingManager.Log("Unknown RateMe state");
		}
	}

	/// <summary>
	/// In "initial" this marks the popup seen and moves to "negative". In "positive" it tracks and
	/// closes without opting out. In "negative" it tracks, opts out for good and closes. Any other
	/// state does nothing.
	/// </summary>
	public void FeedBackButtonPress(){
		if(_state == "initial")
		{
			_controller.Seen();
			_trackingManager.TrackRateMe(CharacterImage.textureName + "/goToFeedback" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));
			_state = "negative";
			this.FadeTransition();
		}
		else if (_state == "positive")
		{
			_trackingManager.TrackRateMe(CharacterImage.textureName + "/feedbackYes" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));
			Close();
		}
		else if (_state == "negative")
		{
			_trackingManager.TrackRateMe(CharacterImage.textureName + "/feedbackNo" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));
			_controller.SetNoMoreRateMe();
			Close();
		}
	}
	
	public void CloseButtonPress(){
		// Sets the controller's session flag, so CanShow fails for the rest of that controller's
		// life, but it does not opt out.
		_controller.Seen();
		_trackingManager.TrackRateMe(CharacterImage.textureName + "/XButton" , _popupReasonGeneral , _popupReasonSpecifics , _controller.GetLoadingCategory(_app));
		Close();
	}
	
	/// <summary>
	/// A null or empty key hides the label. Otherwise the label is shown again, since an earlier
	/// state may have hidden it, and set to the translation.
	/// </summary>
	public void SetLabel(LocalizationManager loc, UILabel l, string text) {

		if(!string.IsNullOrEmpty(text)) {
			l.gameObject.SetActive(true);

			string str = loc.T(text);
			
			l.text = str;
        } else {
			l.gameObject.SetActive(false);
		}
    }

	public override void Close() {
		// Cleared before base.Close, so a later Show does nothing until flagForShow runs again.
		ShowAtWatchtower = false;
		base.Close ();
	}

	/// <summary>
	/// Closes without clearing ShowAtWatchtower, so the popup stays pending for the next Show.
	/// </summary>
	public void tempClose() {
		base.Close ();
	}
}
