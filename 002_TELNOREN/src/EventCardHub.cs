/*
 * Drives one event card in a list: Setup fills the title, buttons, description and badge from a
 * campaign map pair, and Update then polls server time each frame. Each frame it refreshes the
 * countdown banner, rebuilds the buttons when the open state flips, and loads or releases the card
 * image depending on whether the card is on screen. The texture handle is shared by the async load
 * callback and teardown, and each of them releases the previous handle before dropping it. Owners
 * hear about open-state changes and self-deactivation through the two callbacks passed to Setup,
 * which must run before the first Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventCardHub : MonoBehaviour
{
	[Header("Title")]
	[SerializeField]
	private UILabel titleText;

	[SerializeField]
	private UISprite normalTitleBackground;

	[SerializeField]
	private UISprite mysticalTitleBackground;

	[SerializeField]
	private UISprite energyTitleBackground;

	[SerializeField]
	private UISprite physicalTitleBackground;

	[Header("Status Banner")]
	[SerializeField]
	private UILabel statusBannerText;

	[SerializeField]
	private UISprite normalStatusBannerBackground;

	[SerializeField]
	private UISprite inactiveStatusBannerBackground;

	[Header("Buttons")]
	[SerializeField]
	private CurrencyButton currencyButton;

	[SerializeField]
	private UIButton regularButton;

	[SerializeField]
	private UISprite regularButtonSprite;

	[SerializeField]
	private UILabel regularButtonLabel;

	[Header("Other Content")]
	[SerializeField]
	private UILabel descriptionText;

	[SerializeField]
	private UITexture eventImage;

	[SerializeField]
	private BadgeBehaviour badge;

	[Header("Elements")]
	[SerializeField]
	private UIWidget self;

	private string _lastImageLoaded;

	private bool _isLoadingEventImage;

	private AssetHandle<Texture2D> _textureHandle;

	private EventSelectionHelpers.CampaignMapPair _campaignMap;

	private Camera _uiCamera;

	private RalveRen _app;

	private bool _lastOpenState;

	private Action _onStateChanged;

	private Action _onDeactivated;

	private bool _purchaseRequired;

	/// <summary>
	/// Starts far above any real countdown, so the first frame is never treated as an increase; for
	/// example, a first value of 3600 only deactivates the card if it is zero or less.
	/// </summary>
	private long _lastTimeRemaining = 999999999L;

	/// <summary>
	/// True when any world corner of the card maps to a viewport x strictly between 0 and 1; y is
	/// ignored, and the result is false when no UI camera was found.
	/// </summary>
	private bool Visible
	{
		get
		{
			if (_uiCamera != null)
			{
				Vector3[] worldCorners = self.worldCorners;
				foreach (Vector3 worldPos in worldCorners)
				{
					Vector3 vector = _uiCamera.WorldToViewportPoint(worldPos);
					if (vector.x > 0f && vector.x < 1f)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public void Setup(EventSelectionHelpers.CampaignMapPair campaignMap, RalveRen app, Action onStateChanged, Action onDeactivated)
	{
		_uiCamera = Helpers.GetCameraInHierarchy(eventImage.transform);
		_campaignMap = campaignMap;
		_app = app;
		_onStateChanged = onStateChanged;
		_onDeactivated = onDeactivated;
		LocalizationManager localizationManager = _app.GetLocalizationManager();
		SetTitle(localizationManager.T(_campaignMap.Map.Name), _campaignMap.Map.Affinity);
		SetState(localizationManager, _campaignMap.IsOpen(ServerTime.Now));
		descriptionText.text = localizationManager.T(_campaignMap.Map.Description);
		if (Visible)
		{
			LoadEventImage();
		}
		// The badge delegate always returns this one-element list, so the badge only ever reflects
		// this card's map.
		List<EventSelectionHelpers.CampaignMapPair> badgeData = new List<EventSelectionHelpers.CampaignMapPair>
		{
			_campaignMap
		};
		badge.Setup(new LiveEventListBadgeContext
		{
			liveEventDelegate = () => badgeData
		});
	}

	public void Teardown()
	{
		TeardownEventImage();
		_app = null;
	}

	/// <summary>
	/// Exactly one title background ends up active: the one matching the affinity, or the normal
	/// one for any other affinity.
	/// </summary>
	private void SetTitle(string title, CampaignAffinity affinity)
	{
		bool flag = affinity == CampaignAffinity.Mystical;
		bool flag2 = affinity == CampaignAffinity.Energy;
		bool flag3 = affinity == CampaignAffinity.Physical;
		mysticalTitleBackground.gameObject.SetActive(flag);
		energyTitleBackground.gameObject.SetActive(flag2);
		physicalTitleBackground.gameObject.SetActive(flag3);
		normalTitleBackground.gameObject.SetActive(!flag && !flag2 && !flag3);
		titleText.text = title;
	}

	private void SetState(LocalizationManager loc, bool isOpen)
	{
		// A non-empty currency ID means the event must be bought, so only the currency button is
		// shown and the regular button stays disabled even while the event is open.
		_purchaseRequired = !string.IsNullOrEmpty(_campaignMap.Map.CurrencyID);
		if (_purchaseRequired)
		{
			currencyButton.UpdateCurrency(new List<Currency>
			{
				new Currency(_campaignMap.Map.CurrencyID, _campaignMap.Map.CurrencyValue)
			}, loc.T("tf_purchase_event"), string.Empty, string.Empty, -1, false, null, true, null, true);
		}
		// Open and free gives an enabled "tf_go_now" button; closed or paid gives a desaturated
		// "tf_upcoming" button.
		regularButton.isEnabled = (isOpen && !_purchaseRequired);
		regularButtonSprite.Desaturated = !regularButton.isEnabled;
		regularButtonLabel.text = loc.T(regularButton.isEnabled ? "tf_go_now" : "tf_upcoming");
		regularButton.gameObject.SetActive(!_purchaseRequired);
		currencyButton.gameObject.SetActive(_purchaseRequired);
		// The banner colour follows the regular button, so a paid event shows the inactive banner
		// even while it is open.
		normalStatusBannerBackground.gameObject.SetActive(regularButton.isEnabled);
		inactiveStatusBannerBackground.gameObject.SetActive(!regularButton.isEnabled);
		// Stored so that Update only rebuilds the state when IsOpen actually changes.
		_lastOpenState = isOpen;
	}

	private void Update()
	{
		UpdateTimer();
		UpdateImage();
		bool flag = _campaignMap.IsOpen(ServerTime.Now);
		if (_lastOpenState != flag)
		{
			SetState(_app.GetLocalizationManager(), flag);
			if (!flag)
			{
				// An event that has just closed is marked unseen again in the options.
				EventSelectionHelpers.MarkEventUnseen(_app.GetOptionsManager(), _campaignMap);
			}
			if (_onStateChanged != null)
			{
				_onStateChanged();
			}
		}
	}

	private void UpdateTimer()
	{
		if (_campaignMap.campaign != null)
		{
			bool flag = _campaignMap.IsOpen(ServerTime.Now);
			LocalizationManager localizationManager = _app.GetLocalizationManager();
			long num = 0L;
			string str = null;
			if (flag)
			{
				str = "tf_event_status_open";
				num = _campaignMap.GetTimeRemainingUntilCloses(ServerTime.Now);
			}
			else
			{
				str = "tf_event_status_closed";
				num = _campaignMap.GetTimeRemainingUntilOpens(ServerTime.Now);
			}
			statusBannerText.text = localizationManager.T(str, "time", TimeHelpers.FormatTimeRemaining(localizationManager, num));
			// The card hides when the countdown jumps up or reaches zero and the map is not in the
			// current day. For example, a value of 12 last frame and 86400 now triggers this.
			// Deactivating the object also stops its Update.
			if ((num > _lastTimeRemaining || num <= 0) && !_campaignMap.BelongsToDay(ServerTime.Now))
			{
				base.gameObject.SetActive(false);
				if (_onDeactivated != null)
				{
					_onDeactivated();
				}
			}
			_lastTimeRemaining = num;
		}
		else
		{
			statusBannerText.text = string.Empty;
		}
	}

	private void UpdateImage()
	{
		// A changed image name forces a reload while visible, or always when no camera was found.
		if (!string.IsNullOrEmpty(_campaignMap.Map.Image) && _campaignMap.Map.Image != _lastImageLoaded && (_uiCamera == null || Visible))
		{
			LoadEventImage();
		}
		else if (_uiCamera != null)
		{
			// With a camera, an off-screen texture is released, and a missing one is reloaded once
			// the card is visible and no load is already in flight.
			if (eventImage.mainTexture != null)
			{
				if (!Visible)
				{
					TeardownEventImage();
				}
			}
			else if (!_isLoadingEventImage && Visible)
			{
				LoadEventImage();
			}
		}
	}

	private void LoadEventImage()
	{
		// The image starts transparent and fades in over 0.3 seconds after a successful load.
		eventImage.alpha = 0f;
		// The name is recorded before the load finishes, so UpdateImage does not request the same
		// image again on every frame.
		_lastImageLoaded = _campaignMap.Map.Image;
		_isLoadingEventImage = true;
		_app.GetAssetManager().LoadAssetAsync<Texture2D>(_campaignMap.Map.Image, delegate(AssetHandle<Texture2D> handle, object _param)
		{
			_isLoadingEventImage = false;
			// The callback can arrive after this component is destroyed, and Unity's null check
			// skips touching the widget in that case.
			if (!(this == null))
			{
				eventImage.mainTexture = handle.asset;
				if (_textureHandle != null)
				{
					_textureHandle.Release();
					_textureHandle = null;
				}
				if (handle.IsLoaded)
				{
					_textureHandle = handle;
					TweenAlpha.Begin(eventImage.gameObject, 0.3f, 1f);
				}
				else
				{
					// A failed load clears the name, so UpdateImage retries while the card is
					// visible.
					_lastImageLoaded = null;
				}
			}
		}, null, false, false);
	}

	private void TeardownEventImage()
	{
		eventImage.mainTexture = null;
		if (_textureHandle != null)
		{
			_textureHandle.Release();
			_textureHandle = null;
			// The name is cleared only when a handle was held, which lets a later visible frame
			// load the image again.
			_lastImageLoaded = null;
		}
	}

	public void OnClickCurrencyButton()
	{
		if (_purchaseRequired)
		{
		}
	}

	public void OnClickGoButton()
	{
		// Both checks are needed because a paid event's button is hidden and a closed event's
		// button is disabled.
		if (regularButton.isEnabled && regularButton.gameObject.activeSelf)
		{
			_campaignMap.Go(_app);
		}
	}

	public void OnOpenPopup()
	{
		EventSelectionInfoPopupUIController.Show(_campaignMap);
	}
}
