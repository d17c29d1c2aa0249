/*
 * Drives one store offer card in the UI: it fills labels from an offer, shows its price, purchase
 * limit and countdown, and greys the card out once the offer has expired or sold out. SetupCard or
 * SetupPurchasedCard must run first, because they set the offer and the UI camera that Update and
 * the visibility test rely on. Update then frees the product textures while the card is off-screen
 * and loads them again when it comes back into view, using per-image loading flags so loads don't
 * overlap. Currency and profile events refresh the price button and the limit text until Teardown
 * detaches the listeners, stops the timer and releases the textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoreCardHub : MonoBehaviour, IEventListener
{
	[Header("Details")]
	[SerializeField] private UILabel title;
	[SerializeField] private UILabel description;
	[SerializeField] private UILabel marketingLabel;
	/// <summary>
	/// Seconds over which the fore and back product images fade from alpha 0 to 1 once their
	/// texture arrives.
	/// </summary>
	[SerializeField] private float textureFadeTime = 0.1f;
	[SerializeField] private UILabel countLabel;
	[SerializeField] private UIWidgetContainer itemContainer;

	[SerializeField] private UITexture productImageFore;
	[SerializeField] private UITexture productImageGlow;
	[SerializeField] private UITexture productImageBack;

	[Header("Purchase")]
	[SerializeField] private CurrencyButton payButton;
	[SerializeField] private UIButton inputDispatcher;
	[SerializeField] private UILabel soldLabel;
	[SerializeField] private List<UIBasicSprite> desaturationTargets;

	[Header("Purchase Limit")]
	[SerializeField] private GameObject purchaseLimitRoot;
	[SerializeField] private UILabel purchaseLimitLabel;

	[Header("Expiration")]
	[SerializeField] private GameObject expirationTimerRoot;
	[SerializeField] private UILabel expirationTimerLabel;

	protected StoreManagerV2.StoreOffer _offer;
	/// <summary>
	/// Each handle holds its loaded texture until Release is called, either in
	/// TeardownTextureHandles or when a newer load for the same image replaces it.
	/// </summary>
	protected AssetHandle<Texture2D> _productForeTextureHandle;
	protected AssetHandle<Texture2D> _productBackTextureHandle;
	protected AssetHandle<Texture2D> _productGlowTextureHandle;

	/// <summary>
	/// Stays null until a setup method runs, and Update does nothing while it is null.
	/// </summary>
	private Camera _uiCamera;
	/// <summary>
	/// These flags are set just before an async load starts and cleared in its callback, and
	/// IsLoading combines them so Update and LoadProductTextures don't start a second load while
	/// one is in flight.
	/// </summary>
	private bool _isLoadingProductForeTexture;
	private bool _isLoadingProductBackTexture;
	private bool _isLoadingProductGlowTexture;
	private bool _isLoadingSashTexture;
	/// <summary>
	/// Set only by StartTimer and cleared by StopTimer, so at most one countdown runs per card.
	/// </summary>
	private Coroutine _timerCoroutine;

	public StoreManagerV2.StoreOffer Offer
	{
		get { return _offer; }
	}

	public void SetPayButtonState(bool state)
	{
		payButton.SetEnableState(state, true);
	}

	/// <summary>
	/// Refreshes the price button and the limit text when currency or the profile changes, and
	/// returns false whatever the event is.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if(evt.GetName().Equals(Profile.CurrencyChangedEventName) ||
			evt.GetName().Equals(Profile.ProfileLoadedEventName))
		{
			UpdateCurrencyButton();
			SetupPurchaseLimited();
		}
		return false;
	}

	/// <summary>
	/// Fills the card for a shop listing, registers for profile events, starts the countdown when
	/// the offer has an end time, and ends by applying the active or inactive look.
	/// </summary>
	public void SetupCard(StoreManagerV2.StoreOffer offer)
	{
		// For this one offer id, and only while the profile has not seen that flag, the card shows
		// a duplicate of the offer with its cost made free, so MakeFree acts on the copy and not
		// on the offer that was passed in.
		if(offer.id == "proto_loottable_store_premiumhc_001" && !RalveRen.Instance.GetProfile().ProfileData.HasSeen("FTUE_FirstPurchase"))
		{
			var offerClone = StoreManagerV2.StoreOffer.Duplicate(offer);
			offerClone.cost.MakeFree();
			offer = offerClone;
		}

		RalveRen app = RalveRen.Instance;
		EventManager em = app.GetEventManager();
		em.AddListener(this, Profile.CurrencyChangedEventName);
		em.AddListener(this, Profile.ProfileLoadedEventName);

		LocalizationManager loc = app.GetLocalizationManager();

		_uiCamera = Helpers.GetCameraInHierarchy(productImageFore.transform);

		// Clearing the flags lets LoadProductTextures start fresh loads for the new offer.
		_isLoadingProductForeTexture = false;
		_isLoadingProductBackTexture = false;
		_isLoadingProductGlowTexture = false;
		_isLoadingSashTexture = false;

		_offer = offer;

		if(title != null)
		{
			if(_offer.randomized)
			{
				// For randomized offers the title comes from the reward's type and name, not from
				// the offer title.
				title.text = loc.T(Helpers.GetRewardName(app, _offer.Reward.type, _offer.Reward.name));
			}
			else
			{
				title.text = loc.T(_offer.title);
			}
		}

		if(description != null)
		{
			description.text = loc.T(_offer.description);
		}

		if(countLabel != null)
		{
			countLabel.text = loc.T("tf_count", "count", _offer.Reward.amount.ToString());
		}

		if(marketingLabel != null)
		{
			if(!string.IsNullOrEmpty(_offer.marketing))
			{
				marketingLabel.text = loc.T(_offer.marketing);
			}
			else
			{
				marketingLabel.text = string.Empty;
			}
		}

		// Stops any timer from a previous offer before a new one may start, since StartTimer does
		// nothing while a coroutine is stored.
		StopTimer();
		if(EndTime > 0)
		{
			StartTimer(loc);
		}
		if(expirationTimerRoot != null)
		{
			expirationTimerRoot.SetActive(_offer.expires);
		}

		// Writes the limit text before the limit root is shown or hidden for this offer.
		SetupPurchaseLimited();
		if(purchaseLimitRoot != null)
		{
			purchaseLimitRoot.SetActive(_offer.isPurchaseLimited);
		}

		if(payButton != null && _offer != null)
		{
			UpdateCurrencyButton();
		}
		else if(payButton != null)
		{
			payButton.SetVisible(false);
		}

		// Randomized offers show a reward icon built from the offer's reward in place of product
		// textures, and the container is cleared first so icons don't pile up when the card is set
		// up again.
		if(_offer.randomized)
		{
			Reward r = new Reward();
			r.Amount = _offer.Reward.amount;
			r.ID = _offer.Reward.name;
			r.Rank = _offer.Reward.rank;
			r.Type = _offer.Reward.type;

			FrameworkHelpers.ClearChildrenUnderRootObject(itemContainer.transform);
			Helpers.CreateItemUIElementForReward(RalveRen.Instance, r, itemContainer, itemContainer, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.LEVEL, false);
		}

		if(Visible() && !_offer.randomized)
		{
			LoadProductTextures();
		}

		SetCardActivationState();
	}

	/// <summary>
	/// Worked example: with a limit of 3 and 1 purchased, the label gets remaining 2, purchased 1
	/// and total 3; with 3 or more purchased it shows the out-of-stock text. Then the activation
	/// state is refreshed, because the purchase count decides whether the card is active.
	/// </summary>
	private void SetupPurchaseLimited()
	{
		if(purchaseLimitLabel != null)
		{
			if(_offer != null && _offer.isPurchaseLimited)
			{
				LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
				var profile = RalveRen.Instance.GetProfile();
				int purchased = profile.ProfileData.NumOffersPurchased(_offer.id);
				if(purchased < _offer.purchaseLimit)
				{
					purchaseLimitLabel.text = loc.T("tf_store_limited", "remaining", (_offer.purchaseLimit - purchased).ToString(), "purchased", purchased.ToString(), "total", _offer.purchaseLimit.ToString());
				}
				else
				{
					purchaseLimitLabel.text = loc.T("tf_store_out_of_stock");
				}
			}
			else
			{
				purchaseLimitLabel.text = string.Empty;
			}
		}

		SetCardActivationState();
	}

	/// <summary>
	/// Fills the card for an offer that is already bought: no marketing text, no timer, no limit
	/// root, and no event listeners, while the reward icon uses the ALL decorator mask.
	/// </summary>
	public void SetupPurchasedCard(StoreManagerV2.StoreOffer product)
	{
		LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

		_uiCamera = Helpers.GetCameraInHierarchy(productImageFore.transform);

		_isLoadingProductForeTexture = false;
		_isLoadingProductBackTexture = false;
		_isLoadingProductGlowTexture = false;

		_offer = product;

		if(title != null)
		{
			title.text = loc.T(_offer.title);
		}

		if(description != null)
		{
			description.text = loc.T(_offer.description);
		}

		if(marketingLabel != null)
		{
			marketingLabel.text = string.Empty;
		}

		if(expirationTimerRoot != null)
		{
			expirationTimerRoot.SetActive(false);
		}

		if(purchaseLimitRoot != null)
		{
			purchaseLimitRoot.SetActive(false);
		}

		if(_offer.randomized)
		{
			Reward r = new Reward();
			r.Amount = _offer.Reward.amount;
			r.ID = _offer.Reward.name;
			r.Rank = _offer.Reward.rank;
			r.Type = _offer.Reward.type;

			FrameworkHelpers.ClearChildrenUnderRootObject(itemContainer.transform);
			Helpers.CreateItemUIElementForReward(RalveRen.Instance, r, itemContainer, itemContainer, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, false);
		}

		// Start async loading of texture.
		if(Visible() && !_offer.randomized)
		{
			LoadProductTextures();
		}

		SetCardActivationState();
	}

	/// <summary>
	/// An inactive card hides its pay button, desaturates its images, sprites and reward icon, and
	/// shows the sold label. An active card reverses each of these.
	/// </summary>
	private void SetCardActivationState()
	{
		var profile = RalveRen.Instance.GetProfile();
		var isActive = IsOfferActive(_offer, profile);

		// Active-specific things
		if(payButton != null)
		{
			payButton.gameObject.SetActive(isActive);
		}
		if(productImageFore != null)
		{
			productImageFore.Desaturated = !isActive;
		}
		if(productImageBack != null)
		{
			productImageBack.Desaturated = !isActive;
		}
		if(productImageGlow != null)
		{
			productImageGlow.Desaturated = !isActive;
		}

		if(itemContainer != null)
		{
			var r = itemContainer.GetComponentInChildren<ItemRewardIconHub>();
			if(r != null)
			{
				r.SetEnableState(isActive);
			}
		}
		if(inputDispatcher != null)
		{
			inputDispatcher.GetComponent<UISprite>().Desaturated = !isActive;
		}

		if(soldLabel != null)
		{
			soldLabel.gameObject.SetActive(!isActive);
		}

		// Each target is tried as a UISprite and then as a UITexture, and any other widget type is
		// left as it is.
		for(int i = 0; desaturationTargets != null && i < desaturationTargets.Count; ++i)
		{
			var sprite = desaturationTargets[i] as UISprite;
			if(sprite != null)
			{
				sprite.Desaturated = !isActive;
			}
			else
			{
				var texture = desaturationTargets[i] as UITexture;
				if(texture != null)
				{
					texture.Desaturated = !isActive;
				}
			}
		}

		// Text is not desaturated; its color is always turned into a gray of its brightest channel.
		if(title != null)
		{
			// Example: a color of (0.9, 0.6, 0.2) becomes (0.9, 0.9, 0.9), and the three-argument
			// Color constructor sets alpha back to 1.
			float inactiveColor = Mathf.Max(Mathf.Max(title.color.r, title.color.g), title.color.b);
			title.color = new Color(inactiveColor, inactiveColor, inactiveColor);
		}
		if(description != null)
		{
			float inactiveColor = Mathf.Max(Mathf.Max(description.color.r, description.color.g), description.color.b);
			description.color = new Color(inactiveColor, inactiveColor, inactiveColor);
		}
	}

	/// <summary>
	/// An offer counts as expired when it expires and its end time is at or before the server time.
	/// It counts as sold out when it is purchase-limited and the purchase count has reached the
	/// limit. Either one makes it inactive.
	/// </summary>
	private bool IsOfferActive(StoreManagerV2.StoreOffer offer, Profile profile)
	{
		var profileData = profile.ProfileData;

		// It has expired
		var isExpired = _offer.expires && !(EndTime > ServerTime.Now);

		// Or we've sold our limit
		var isSoldOut = _offer.isPurchaseLimited && !(profileData.NumOffersPurchased(_offer.id) < _offer.purchaseLimit);

		return !isExpired && !isSoldOut;
	}

	/// <summary>
	/// Call this when the card is done with. It undoes what SetupCard set up: the countdown, both
	/// event listeners and the loaded textures.
	/// </summary>
	public void Teardown()
	{
		StopTimer();

		EventManager em = RalveRen.Instance.GetEventManager();
		em.DetachListener(this, Profile.CurrencyChangedEventName);
		em.DetachListener(this, Profile.ProfileLoadedEventName);

		TeardownTextureHandles();
	}

	/// <summary>
	/// Each image's texture is cleared before its handle is released, and each handle is set to
	/// null so a later teardown or load doesn't release it twice.
	/// </summary>
	private void TeardownTextureHandles()
	{
		if(productImageFore != null)
		{
			productImageFore.mainTexture = null;
		}
		if(_productForeTextureHandle != null)
		{
			_productForeTextureHandle.Release();
			_productForeTextureHandle = null;
		}

		if(productImageGlow != null)
		{
			productImageGlow.mainTexture = null;
		}
		if(_productGlowTextureHandle != null)
		{
			_productGlowTextureHandle.Release();
			_productGlowTextureHandle = null;
		}

		if(productImageBack != null)
		{
			productImageBack.mainTexture = null;
		}
		if(_productBackTextureHandle != null)
		{
			_productBackTextureHandle.Release();
			_productBackTextureHandle = null;
		}
	}

	/// <summary>
	/// Off-screen cards free their textures each frame, and visible cards with no texture start a
	/// load. Randomized offers never load textures here.
	/// </summary>
	private void Update()
	{
		// Canary
		if(_uiCamera == null)
		{
			return;	// Needs to have been configured once first.
		}

		// If a texture is currently loaded and no longer visible, teardown the material.
		if(productImageFore.mainTexture != null)
		{
			if(!Visible())
			{
				TeardownTextureHandles();
			}
		}
		else if(!IsLoading() && Visible() && !_offer.randomized)
		{
			LoadProductTextures();
		}
	}

	private long EndTime
	{
		get { return _offer.endTime; }
	}

	private void StartTimer(LocalizationManager loc)
	{
		if(_timerCoroutine == null)
		{
			_timerCoroutine = StartCoroutine(ProcessTimer(loc));
		}
	}

	private void StopTimer()
	{
		if(_timerCoroutine != null)
		{
			StopCoroutine(_timerCoroutine);
			_timerCoroutine = null;
		}
	}

	/// <summary>
	/// The countdown runs at least once, yields one frame per pass, and rewrites the label only
	/// when the remaining value changes. Negative values are shown as 0. Example: an end of 1000
	/// and a server time of 940 show 60 until the time moves on. When the remaining value reaches
	/// 0, the label switches to the expired text and the card is greyed out.
	/// </summary>
	private IEnumerator ProcessTimer(LocalizationManager loc)
	{
		long remaining;
		long last = 0;
		long endTime = RalveRen.Instance.GetStoreManagerV2().GetSpecialOfferExpireTimestamp(_offer, EndTime);
		do
		{
			remaining = endTime - ServerTime.Now;
			if(expirationTimerLabel != null && last != remaining)
			{
				expirationTimerLabel.text = loc.T("tf_store_sale_timer", "remaining", TimeHelpers.FormatTimeRemaining(loc, remaining > 0 ? remaining : 0));
			}
			last = remaining;
			yield return null;
		}
		while(remaining > 0);

		if(expirationTimerLabel != null)
		{
			expirationTimerLabel.text = loc.T("tf_store_sale_expired");
		}
		SetCardActivationState();
	}

	/// <summary>
	/// Does nothing while a load is running or the asset manager isn't set up. Each image is set to
	/// alpha 0 first, so it only appears once its callback assigns the texture and, for fore and
	/// back, the fade-in starts.
	/// </summary>
	private void LoadProductTextures()
	{
		if(IsLoading() == false && RalveRen.Instance.GetAssetManager().IsSetup)
		{
			if(productImageFore != null)
			{
				productImageFore.alpha = 0;
			}
			if(productImageBack != null)
			{
				productImageBack.alpha = 0;
			}
			if(productImageGlow != null)
			{
				productImageGlow.alpha = 0;
			}

			if(productImageFore != null && !string.IsNullOrEmpty(_offer.spriteName))
			{
				_isLoadingProductForeTexture = true;
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(_offer.spriteName,
					(handle, param) =>
					{
						// The callback can fire after this component is destroyed, and Unity's
						// overloaded equality makes a destroyed component compare equal to null.
						if(this == null)
						{
							return;
						}

						// Releasing the previous handle first means each image holds only one
						// handle.
						if(_productForeTextureHandle != null)
						{
							_productForeTextureHandle.Release();
						}

						_productForeTextureHandle = handle;
						productImageFore.mainTexture = _productForeTextureHandle.asset;
						TweenAlpha.Begin(productImageFore.gameObject, textureFadeTime, 1);
						_isLoadingProductForeTexture = false;

						var c = new List<string>(){description.text};
						if(!string.IsNullOrEmpty(_offer.moreInfo))
						{
							c.Add(RalveRen.Instance.GetLocalizationManager().T(_offer.moreInfo));
						}
					});
			}

			if(productImageBack != null && !string.IsNullOrEmpty(_offer.spriteBackground))
			{
				_isLoadingProductBackTexture = true;
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(_offer.spriteBackground,
				    (handle, param) =>
					{
						if(this == null)
						{
							return;
						}

						if(_productBackTextureHandle != null)
						{
							_productBackTextureHandle.Release();
						}
						
						_productBackTextureHandle = handle;
						productImageBack.mainTexture = _productBackTextureHandle.asset;
						TweenAlpha.Begin(productImageBack.gameObject, textureFadeTime, 1);
						_isLoadingProductBackTexture = false;
					});
			}

			if(productImageGlow != null && !string.IsNullOrEmpty(_offer.spriteGlow))
			{
				_isLoadingProductGlowTexture = true;
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(_offer.spriteGlow,
					(handle, param) =>
					{
						if(this == null)
						{
							return;
						}

						if(_productGlowTextureHandle != null)
						{
							_productGlowTextureHandle.Release();
						}
						
						_productGlowTextureHandle = handle;
						productImageGlow.mainTexture = _productGlowTextureHandle.asset;
						_isLoadingProductGlowTexture = false;
					});
			}
		}
	}

	/// <summary>
	/// The sash flag is included in the check but is only ever reset to false in this class.
	/// </summary>
	private bool IsLoading()
	{
		return _isLoadingProductForeTexture || _isLoadingProductBackTexture || _isLoadingProductGlowTexture || _isLoadingSashTexture;
	}

	/// <summary>
	/// With no camera it reports visible. Otherwise the foreground image counts as visible when any
	/// corner's viewport x is strictly between 0 and 1, and the y coordinate is not checked.
	/// </summary>
	private bool Visible()
	{
		if(_uiCamera == null)
		{
			return true;
		}

		var corners = productImageFore.worldCorners;
		for(int i = 0; i < corners.Length; ++i)
		{
			var corner = _uiCamera.WorldToViewportPoint(corners[i]);
			if(corner.x > 0 && corner.x < 1)
			{
				return true;
			}
		}

		return false;
	}

	public void OnConfirmationClicked()
	{
		RalveRen.Instance.GetStoreManagerV2().PurchaseOffer(_offer);
	}

	/// <summary>
	/// Stops quietly if the offer is sold out or expired. For non-IAP offers it checks each
	/// currency in the cost, and the first one the profile can't afford is tracked and shown in a
	/// popup before returning. IAP offers keep an empty cost list and show the store's localized
	/// price, which stays null when no product matches. Confirming closes the popup and then
	/// purchases the offer.
	/// </summary>
	public void OnPurchaseClicked()
	{
		var app = RalveRen.Instance;
		var profile = app.GetProfile();
		LocalizationManager loc = app.GetLocalizationManager();

		var numPurchased = profile.ProfileData.NumOffersPurchased(_offer.id);

		if(_offer.isPurchaseLimited && numPurchased >= _offer.purchaseLimit)
		{
			return;
		}

		if(_offer.expires && EndTime <= ServerTime.Now)
		{
			return;
		}

		List<Currency> cost = new List<Currency>();
		if(!_offer.IsIAP())
		{
			cost = _offer.cost.AsList();

			// Check enough of each item in the cost heap
			for(int i = 0; i < cost.Count; i++)
			{
				var currency = cost[i];
				if(!profile.HasEnoughCurrency(currency.Type, currency.Value))
				{
					app.GetTrackingManager().InsufficientCurrency(cost, TrackingManager.st1Economy, TrackingManager.st2Store);
					Helpers.QueueBasicPopup(loc.T("tf_insufficient_currency_title", "0", loc.T("tf_currency_" + currency.Type)), loc.T("tf_insufficient_currency_body", "0",
						currency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture), "1", loc.T("tf_currency_" + currency.Type)),
						null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer, 0f);
					return;
				}
			}
		}

		var confirmButtonText = loc.T("store_buy");
		var cancelButtonText = loc.T("tf_cancel");
		var title = loc.T("store_confirmation_title");
		var desc = loc.T("store_confirmation_desc");

		// Look up the localized iap price
		string iapCost = null;
		if(_offer.IsIAP())
		{
			PurchaseManager pm = app.GetPurchaseManager ();
			var item = pm.GetProducts().Find(x => x.identifier == _offer.iapPackageId);
			if(item != null)
			{
				iapCost = item.localizedPrice;
			}
		}

		GenericPurchaseController.ShowPopup(title, desc, _offer.id, cost, (popup) =>
			{
				popup.Close();
				OnConfirmationClicked();
			}, confirmButtonText, PopupManager.ClosePopup, cancelButtonText, iapCost, null, 80);
	}

	/// <summary>
	/// For IAP offers it uses the matching store product when it is loaded, then falls back to the
	/// offer's cost list. Only when neither is there does it request product data and try the same
	/// two steps in the callback. Non-IAP offers always show their cost list.
	/// </summary>
	private void UpdateCurrencyButton()
	{
		if(_offer.IsIAP())
		{
			PurchaseManager purchaseManager = RalveRen.Instance.GetPurchaseManager();
			var thisItem = purchaseManager.GetProducts().Find(x => x.identifier == _offer.iapPackageId);
			
			// If we already have the item in memory, just use it
			if(thisItem != null)
			{
				payButton.UpdatePremiumCurrency (thisItem, RalveRen.Instance.GetLocalizationManager().T("store_buy"));
			}
			// Full list of products will provide a good enough substitute if they're in memory
			else if(_offer != null && _offer.cost != null)
			{
				payButton.UpdateCurrency(_offer.cost.AsList(), RalveRen.Instance.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy, _offer.iapPackageId, -1, true, null, false, null, true, null);
			}
			// Attempt to request async
			else
			{
				RalveRen.Instance.GetStoreManagerV2().RequestInAppProductData (false, () =>
				{
					thisItem = purchaseManager.GetProducts ().Find (x => x.identifier == _offer.iapPackageId);
					// If we found it, just use it
					if (thisItem != null)
					{
						payButton.UpdatePremiumCurrency (thisItem, RalveRen.Instance.GetLocalizationManager ().T("store_buy"));
					}
					// Full list of products will provide a good enough substitute if they're in memory
					else if (_offer != null && _offer.cost != null)
					{
						payButton.UpdateCurrency (_offer.cost.AsList (), RalveRen.Instance.GetLocalizationManager ().T("store_buy"), TrackingManager.st1Economy, _offer.iapPackageId, -1, true, null, false, null, true, null);
					}
				});
			}
		}
		// It is soft currency or we don't have the data to be able to interpret the IAP identifier
		else if(_offer.cost != null)
		{
			payButton.UpdateCurrency(_offer.cost.AsList(), RalveRen.Instance.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy, _offer.id, -1, false, new List<Currency>(), true, null, true, null);
		}
	}
}
