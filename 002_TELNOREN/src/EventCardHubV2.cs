/*
 * Drives one event card: it fills the title, status banner, buttons, description and reward icons
 * from a ScheduledEvent, then polls each frame to follow open/close changes and load or release
 * the event image. Setup must run before the first Update, because Update, UpdateTimer and
 * UpdateImage read _scheduledEvent and _app without null checks. The image texture is held through
 * _textureHandle, and _lastImageLoaded and _isLoadingEventImage stop a second load starting while
 * one is pending. Teardown releases the badge and texture, and a later Setup can rebind the same
 * card to another event.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EventCardHubV2 : MonoBehaviour {
	[Header("Title")]
	[SerializeField] private UILabel titleText                      = null;
    
	[SerializeField] private UISprite normalTitleBackground         = null;
	[SerializeField] private UISprite mysticalTitleBackground       = null;
	[SerializeField] private UISprite energyTitleBackground         = null;
	[SerializeField] private UISprite physicalTitleBackground       = null;
	[SerializeField] private UISprite ascensionTitleBackground      = null;

	[SerializeField][Header("Status Banner")]
	private UILabel statusBannerText                                = null;
	
	[SerializeField][Header("Buttons")]
	private CurrencyButton currencyButton		               = null;
	[SerializeField] private UIButton regularButton                 = null;
	[SerializeField] private UISprite regularButtonSprite           = null;
	[SerializeField] private UILabel regularButtonLabel             = null;

	[SerializeField][Header("Other Content")]
	private UILabel imageDescriptionText                            = null;
	[SerializeField] private UILabel infoDescriptionText            = null;
	[SerializeField] private UITexture eventImage                   = null;
	[SerializeField] private BadgeBehaviour badge                   = null;
	[SerializeField] private UIWidget images                        = null;
	[SerializeField] private UIWidget rewards                       = null;
	[SerializeField] private UIGrid potentialRewardsGrid            = null;
	[SerializeField] private UILabel potentialRewardsLabel          = null;

	[SerializeField][Header("Elements")]
	private UIWidget self                                           = null;

	private string _lastImageLoaded                                 = null;
	private bool _isLoadingEventImage                               = false;
	private AssetHandle<Texture2D> _textureHandle                   = null;

	private ScheduledEvent _scheduledEvent                          = null;
	private Camera _uiCamera                                        = null;
	private RalveRen _app                                             = null;
	private bool _lastOpenState                                     = false;
	private Action<bool> _onStateChanged                            = null;
	private Action _onDeactivated                                   = null;
	private bool _purchaseRequired                                  = false;

	/// <summary>
	/// True when any world corner of the card's widget has a viewport x strictly between 0 and 1,
	/// so a card scrolled fully off either side counts as hidden. With no UI camera it is always
	/// false.
	/// </summary>
	private bool Visible
	{
		get
		{
			if (_uiCamera != null)
			{
				Vector3[] corners = self.worldCorners;
				for (int i = 0; i < corners.Length; ++i)
				{
					Vector3 viewportPos = _uiCamera.WorldToViewportPoint(corners[i]);
					if (viewportPos.x > 0.0f && viewportPos.x < 1.0)
						return true;
				}
			}
			return false;
		}
	}
	
	public void Setup(ScheduledEvent scheduledEvent, RalveRen app, Action<bool> onStateChanged, Action onDeactivated)
	{
		// The camera is found first because Visible, used a few lines below, needs it.
		_uiCamera = eventImage.transform.GetCameraInHierarchy();
		_scheduledEvent = scheduledEvent;
		_app = app;
		_onStateChanged = onStateChanged;
		_onDeactivated = onDeactivated;

		LocalizationManager loc = _app.GetLocalizationManager();
		SetAffinityBG(loc.T(_scheduledEvent.Map.Name), _scheduledEvent.Map.Affinity);
		SetState(loc, _scheduledEvent.IsEventOpen(ServerTime.Now));

		imageDescriptionText.text = loc.T(_scheduledEvent.Map.Description);
		infoDescriptionText.text = loc.T(_scheduledEvent.Map.ConditionsDescription);
		infoDescriptionText.gameObject.SetActive(false);

		if (Visible) LoadEventImage();

		// The badge delegate always returns a one-item list holding only this card's event. The
		// old badge binding is torn down first because the menu calls Setup again on reused cards.
		List<ScheduledEvent> badgeData = new List<ScheduledEvent>() { _scheduledEvent };
		badge.Teardown();
		badge.Setup(new LiveEventListBadgeContext()
			{
				liveEventDelegate = delegate {
				return badgeData;
			}
			});
		SetupPotentialRewards();
	}

	public void Teardown()
	{
		badge.Teardown();
		TeardownEventImage();

		_app = null;
	}

	/// <summary>
	/// Exactly one title background ends up active. Mystical, Energy, Physical and Ascension each
	/// get their own, and any other affinity gets the normal one.
	/// </summary>
	private void SetAffinityBG(string title, CampaignAffinity affinity)
	{
		bool mysticTitleActive = affinity == CampaignAffinity.Mystical;
		bool energyTitleActive = affinity == CampaignAffinity.Energy;
		bool physicalTitleActive = affinity == CampaignAffinity.Physical;
        bool ascensionTitleActive = affinity == CampaignAffinity.Ascension;

		mysticalTitleBackground.gameObject.SetActive(mysticTitleActive);
		energyTitleBackground.gameObject.SetActive(energyTitleActive);
		physicalTitleBackground.gameObject.SetActive(physicalTitleActive);
        ascensionTitleBackground.gameObject.SetActive(ascensionTitleActive);
		normalTitleBackground.gameObject.SetActive(!mysticTitleActive && !energyTitleActive && !physicalTitleActive && !ascensionTitleActive);

		titleText.text = title;
	}

	private void SetState(LocalizationManager loc, bool isOpen)
	{
		// A non-empty CurrencyID means the event must be bought. The currency button then replaces
		// the regular button, which is hidden.
		_purchaseRequired = !String.IsNullOrEmpty(_scheduledEvent.Map.CurrencyID);
		if (_purchaseRequired) currencyButton.UpdateCurrency(new List<Currency>() {
			new Currency(_scheduledEvent.Map.CurrencyID, _scheduledEvent.Map.CurrencyValue)},
			loc.T("tf_purchase_scheduledEvent"), string.Empty, string.Empty, -1, false, null, true, null, true, null);

		// Example: an open event with no currency gives an enabled, saturated "tf_go_now" button.
		// A closed one gives a desaturated, disabled "tf_upcoming" button.
		regularButton.isEnabled = isOpen && !_purchaseRequired;
		regularButtonSprite.Desaturated = !regularButton.isEnabled;
		regularButtonLabel.text = loc.T(regularButton.isEnabled ? "tf_go_now" : "tf_upcoming");
		regularButton.gameObject.SetActive(!_purchaseRequired);

		currencyButton.gameObject.SetActive(_purchaseRequired);
		
		// Stored so that Update can detect when the event opens or closes.
		_lastOpenState = isOpen;
	}

	private void Update()
	{
		UpdateTimer();
		UpdateImage();

		// Only a change in open state triggers work: the buttons are rebuilt, a closing event is
		// marked unseen in the options, and then the owner's callback runs.
		bool isOpen = _scheduledEvent.IsEventOpen(ServerTime.Now);
		if (_lastOpenState != isOpen)
		{
			SetState(_app.GetLocalizationManager(), isOpen);
			if (!isOpen)
			{
				EventSeenTracking.MarkEventUnseen(_app.GetOptionsManager(), _scheduledEvent);
			}
			if (_onStateChanged != null) _onStateChanged(isOpen);
		}
	}

	private void UpdateTimer()
	{
		if (_scheduledEvent.Campaign != null)
		{
			bool isOpen = _scheduledEvent.IsEventOpen(ServerTime.Now);
			LocalizationManager loc = _app.GetLocalizationManager();
			long timeRemaining = _scheduledEvent.GetTimeRemainingForCurrentState(ServerTime.Now);
			string locKey =  isOpen ? "tf_event_status_open" : "tf_event_status_closed";
			statusBannerText.text = loc.T(locKey, new string[] {
				"time", TimeHelpers.FormatTimeRemaining(loc, timeRemaining) });

			// The deactivation callback is cleared before it is invoked, so it fires at most once
			// per Setup even though this check runs every frame.
			if (_scheduledEvent.BelongsToPast(ServerTime.Now))
			{
				Action onDeativated = _onDeactivated;
				_onDeactivated = null;
				if (onDeativated != null) onDeativated();
			}
		}
		else
		{
			// Events without a campaign show an empty status banner.
			statusBannerText.text = string.Empty;
		}
	}

	private void UpdateImage()
	{
		// A new, non-empty image name starts a load once the card is visible and no load is
		// pending. Otherwise the current texture is dropped while the card is off screen and
		// reloaded when it comes back.
		if (!string.IsNullOrEmpty(_scheduledEvent.Map.Image) && _scheduledEvent.Map.Image != _lastImageLoaded)
		{
			if (!_isLoadingEventImage && Visible)
				LoadEventImage();
		}
		else if (_uiCamera != null)
		{
			if (eventImage.mainTexture != null)
			{
				if (!Visible)
					TeardownEventImage();
			}
			else if (!_isLoadingEventImage && Visible)
			{
				LoadEventImage();
			}
		}
	}

	private void LoadEventImage()
	{
		// The image is hidden until the load finishes. Then it fades in over 0.3 seconds.
		eventImage.alpha = 0.0f;
		_lastImageLoaded = _scheduledEvent.Map.Image;
		_isLoadingEventImage = true;
		_app.GetAssetManager().LoadAssetAsync<Texture2D>(_scheduledEvent.Map.Image, delegate (AssetHandle<Texture2D> handle, object _param)
		{
			_isLoadingEventImage = false;

			// Unity's overloaded == treats a destroyed card as null, so a callback arriving after
			// destruction does nothing except clear the loading flag above.
			if (this == null) return;

			eventImage.mainTexture = handle.asset;
			// Any previously held handle is released before the new one is stored, so at most one
			// texture is kept per card.
			if (_textureHandle != null)
			{
				_textureHandle.Release();
				_textureHandle = null;
			}
			if (handle.IsLoaded)
			{
				_textureHandle = handle;
				TweenAlpha.Begin(eventImage.gameObject, 0.3f, 1.0f);
			}
			else
				_lastImageLoaded = null;
		});
	}

	private void TeardownEventImage()
	{
		eventImage.mainTexture = null;
		if (_textureHandle != null)
		{
			_textureHandle.Release();
			_textureHandle = null;
			// Forgetting the name makes UpdateImage load the image again when the card becomes
			// visible.
			_lastImageLoaded = null;
		}
	}

	public void OnClickCurrencyButton()
	{
		if (_purchaseRequired)
		{
		}
	}

	/// <summary>
	/// Returns true only when navigation happened. The button must be enabled and active, and it is
	/// never active for purchase-required events.
	/// </summary>
	public bool ClickGoButton()
	{
		if (regularButton.isEnabled && regularButton.gameObject.activeSelf)
		{
			EventUtils.GoToLiveEventMap(_app, _scheduledEvent, true);
			return true;
		}
		return false;
	}

	public void OnClickGoButton()
	{
		ClickGoButton();
	}

	public void OnInfoToggle()
	{
		// swap is true while the images are shown. The toggle then switches to the rewards and
		// info text and fades them in, or switches back and fades the images in.
		bool swap = images.gameObject.activeSelf;
		images.gameObject.SetActive(!swap);

		potentialRewardsGrid.gameObject.SetActive(swap);
		potentialRewardsLabel.gameObject.SetActive(swap);
		infoDescriptionText.gameObject.SetActive(swap);
		
		if (swap)
		{
			TweenAlpha tweenIn = rewards.GetComponent<TweenAlpha>();
			tweenIn.ResetToBeginning();
			tweenIn.PlayForward();

			TweenAlpha tween = infoDescriptionText.GetComponent<TweenAlpha>();
			tween.ResetToBeginning();
			tween.PlayForward();
		}
		else
		{
			TweenAlpha tweenOut = images.GetComponent<TweenAlpha>();
			tweenOut.ResetToBeginning();
			tweenOut.PlayForward();
		}
	}

	private void SetupPotentialRewards()
	{
		// Icons from an earlier Setup are removed first, since cards are reused.
		FrameworkHelpers.ClearChildrenUnderRootObject(potentialRewardsGrid.transform, null);

		int numRewards = 0;

		// add potential rewards
		if (!string.IsNullOrEmpty(_scheduledEvent.Map.ScriptedBattleRewardsID))
		{
			ScriptedBattleRewardsPrototype rewardSummary = _app.GetRewardsManager().GetRewardSummary(_scheduledEvent.Map.ScriptedBattleRewardsID);
			
			if (rewardSummary != null)
			{
				for (int i = 0; i < rewardSummary.RewardTypes.Length; i++)
				{
					if (!string.IsNullOrEmpty(rewardSummary.RewardTypes[i]))
					{
						if (Reward.IsValidRewardType(rewardSummary.RewardTypes[i]))
						{
							// RewardIDs and RewardAmounts are read at the same index as
							// RewardTypes, so they must be at least as long. The decorator mask is
							// the common corner set with the PlusIcon bit flipped.
							Helpers.CreateItemUIElementForReward(_app, new Reward { ID = rewardSummary.RewardIDs[i], Type = rewardSummary.RewardTypes[i], Amount = rewardSummary.RewardAmounts[i], Rank = 0 }, potentialRewardsGrid, potentialRewardsGrid,
								Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.CommonCornerSet ^ ItemRewardIconHub.DecoratorDisplayMask.PlusIcon);
						}
						else
						{
							Debug.LogError("Data Problem: Invalid reward type " + rewardSummary.RewardTypes[i]);
						}
						++numRewards;
					}
				}
			}
		}

		// hide/show
		potentialRewardsGrid.gameObject.SetActive(false);
		potentialRewardsLabel.gameObject.SetActive(false);
		potentialRewardsGrid.Reposition();
	}
}
