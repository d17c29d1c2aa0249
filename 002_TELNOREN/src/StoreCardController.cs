/*
 * Drives one store card. SetupCard or SetupPurchasedCard fills the labels, the countdown, the
 * purchase-limit text and the pay button from an offer and its product. SetCardActivationState
 * then greys the card and hides the pay button once the offer has expired or reached its purchase
 * limit. Product textures load asynchronously through asset handles only while the front image is
 * on screen, and Update releases them again once it leaves view. SetupCard registers for
 * currency-changed and profile-loaded events, so Teardown must be called to detach them, stop the
 * countdown and release the handles. OnPurchaseClicked checks limit, expiry and funds before
 * showing a confirmation popup that forwards to the purchase item controller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class StoreCardController : MonoBehaviour, IEventListener
{
	[Header("Details")]
	[SerializeField] private UILabel title;
	[SerializeField] private UILabel description;
	[SerializeField] private UILabel marketingLabel;
	[SerializeField] private UITexture productImageFore;
	[SerializeField] private UITexture productImageGlow;
	[SerializeField] private UITexture productImageBack;
	
	[Header("Purchase")]
	[SerializeField] private CurrencyButton payButton;
	[SerializeField] private List<UIBasicSprite> desaturationTargets;
	
	[Header("Purchase Limit")]
	[SerializeField] private GameObject purchaseLimitRoot;
	[SerializeField] private UILabel purchaseLimitLabel;
	
	[Header("Expiration")]
	[SerializeField] private GameObject expirationTimerRoot;
	[SerializeField] private UILabel expirationTimerLabel;	

	protected StoreManager.StoreProduct _product;
	protected StoreManager.StoreProductOffer _offer;
	/// <summary>
	/// Offer whose costs are handed to the pay button as comparison costs for non-IAP offers; it is
	/// null unless a caller or the free first-purchase case supplies one.
	/// </summary>
	protected StoreManager.StoreProductOffer _badOffer;
	protected IPurchaseItemController _purchaseItemController;
	/// <summary>
	/// Each handle keeps its texture loaded while it is shown on the matching UITexture; it is
	/// released in TeardownTextureHandles or when a newer load callback replaces it.
	/// </summary>
	protected AssetHandle<Texture2D> _productForeTextureHandle;
	protected AssetHandle<Texture2D> _productBackTextureHandle;
	protected AssetHandle<Texture2D> _productGlowTextureHandle;
	private Camera _uiCamera;
	/// <summary>
	/// Each flag is set when its texture request starts and cleared by that request's callback;
	/// while any flag is true, IsLoading blocks new requests from LoadProductTextures and Update.
	/// </summary>
	private bool _isLoadingProductForeTexture = false;
	private bool _isLoadingProductBackTexture = false;
	private bool _isLoadingProductGlowTexture = false;
	private bool _isLoadingSashTexture = false;
	/// <summary>
	/// Seconds the front and back images take to fade from alpha 0 to 1 after their texture
	/// arrives.
	/// </summary>
	[SerializeField] private float textureFadeTime = 0.1f;
	
	/// <summary>
	/// The running countdown coroutine, or null when none is running; StartTimer checks it so two
	/// countdowns never run at once.
	/// </summary>
	private Coroutine _timerCoroutine;

	public StoreManager.StoreProduct Product { get { return _product; } }
	public StoreManager.StoreProductOffer Offer { get { return _offer; } }
	public StoreManager.StoreProductOffer BadOffer { get { return _badOffer; } }
	public IPurchaseItemController PurchaseItemController { get { return _purchaseItemController; } }

	/// <summary>
	/// Returns an empty string when the card has no offer; StoreTab compares this value with a
	/// catalog id to find a card's button.
	/// </summary>
	public string OfferCatalogId { get {
		string ret = string.Empty;
		if (_offer != null) {
			ret = _offer.catalogId;
		}
		return ret;
	} }
	
	public void SetPayButtonState(bool state) {
		payButton.SetEnableState(state);
	}
	
	/// <summary>
	/// Both profile events refresh the button prices and the limit text; the method always returns
	/// false.
	/// </summary>
	public bool HandleEvent(IEvent evt) {
		if (evt.GetName().Equals(Profile.CurrencyChangedEventName) ||
			evt.GetName().Equals(Profile.ProfileLoadedEventName)) {
			UpdateCurrencyButton();
			SetupPurchaseLimited();
		}
		
		return false;
	}
	
	public void SetupCard(StoreManager.StoreProductOffer offer, IPurchaseItemController purchaseItemController, StoreManager.StoreProductOffer badOffer = null) {
		
		// Show the FTUE offer as free until the first purchase has been seen
		Profile prof = RalveRen.Instance.GetProfile();
		// For this one catalog id, until the profile has seen the first-purchase flag, the card
		// shows a duplicate offer made free and passes the real offer as the bad offer, so the
		// button can show the real cost next to the free one.
		if (offer.catalogId == "proto_loottable_store_premiumhc_001" && !prof.ProfileData.HasSeen("FTUE_FirstPurchase")) {
			var fakeFreeOffer = StoreManager.StoreProductOffer.Duplicate(offer);
			fakeFreeOffer.cost.MakeFree();

			badOffer = offer;
			offer = fakeFreeOffer;
		}
		
		RalveRen app = RalveRen.Instance;
		EventManager eventManager = app.GetEventManager();
		// Listeners are added on every SetupCard call; Teardown detaches both names.
		eventManager.AddListener(this, Profile.CurrencyChangedEventName);
		eventManager.AddListener(this, Profile.ProfileLoadedEventName);
		
		LocalizationManager loc = app.GetLocalizationManager();
		// Visible needs this camera, and it treats a null camera as always visible.
		_uiCamera = Helpers.GetCameraInHierarchy(productImageFore.transform);

		// The loading flags are reset so a reused card can start new texture requests even if an
		// earlier request never cleared its flag.
		_isLoadingProductForeTexture = false;
		_isLoadingProductBackTexture = false;
		_isLoadingProductGlowTexture = false;
		_isLoadingSashTexture = false;
		_offer = offer;
		// If the same object is passed as both offer and bad offer, _badOffer keeps whatever value
		// it held before.
		if (badOffer != offer) {
			_badOffer = badOffer;
		}
		_product = offer.Product;

		_purchaseItemController = purchaseItemController;

		// Set up main texts
		if (title != null) {
			title.text = loc.T(_product.title);
		}

		if (description != null) {
			description.text = loc.T(_product.description);
		}

		if (marketingLabel != null) {
			if (!String.IsNullOrEmpty(_offer.marketing)) {
				marketingLabel.text = loc.T(_offer.marketing);
			} else {
				marketingLabel.text = String.Empty;
			}
		}

		// Set up timer label
		StopTimer();
		if (EndTime > 0) {
			StartTimer(loc);
		}
		
		if (expirationTimerRoot != null) {
			expirationTimerRoot.SetActive(_offer.expires);
		}

		// Set up purchase limited label
		SetupPurchaseLimited();
		if (purchaseLimitRoot != null) {
			purchaseLimitRoot.SetActive(_offer.isPurchaseLimited);
		}
		
		// Set up pay button
		if (payButton != null && _offer != null) {
			UpdateCurrencyButton();
		} else {
			payButton.SetVisible(false);
		}
		
		// Featured treatment
		if (_offer.featured) {
			title.color = UIStyleguide.GoldButtonFontColor.Color;
		}

		// Off-screen cards skip loading here; Update loads their textures once they scroll into
		// view.
		if (Visible()) {
			LoadProductTextures();
		}
		
		SetCardActivationState();
	}
	
	/// <summary>
	/// Example: with a limit of 3 and 1 bought, the label gets remaining 2, purchased 1, total 3;
	/// at 3 or more bought it shows the out-of-stock text, and it is blanked for unlimited offers
	/// or when there is no offer.
	/// </summary>
	private void SetupPurchaseLimited() {
		if (purchaseLimitLabel != null) {
			if (_offer != null && _offer.isPurchaseLimited) {
				LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();
				
				int numPurchased = RalveRen.Instance.GetProfile().ProfileData.NumOffersPurchased(_offer.id);
				if (numPurchased < _offer.purchaseLimit) {
					purchaseLimitLabel.text = loc.T("tf_store_limited", new string[]{"remaining", (_offer.purchaseLimit - numPurchased).ToString(), 
																					 "purchased", numPurchased.ToString(),
																					 "total", _offer.purchaseLimit.ToString()});
				} else {
					purchaseLimitLabel.text = loc.T("tf_store_out_of_stock");
				}
			} else {
				purchaseLimitLabel.text = String.Empty;
			}
		}
		
		SetCardActivationState();
	}
	
	/// <summary>
	/// Shows a product that has no live offer: it clears the offer and the purchase controller,
	/// blanks the marketing text, and hides the timer and limit roots.
	/// </summary>
	public void SetupPurchasedCard(StoreManager.StoreProduct product) {
		RalveRen app = RalveRen.Instance;
		LocalizationManager loc = app.GetLocalizationManager();
		_uiCamera = Helpers.GetCameraInHierarchy(productImageFore.transform);

		_isLoadingProductForeTexture = false;
		_isLoadingProductBackTexture = false;
		_isLoadingProductGlowTexture = false;
		_offer = null;
		_product = product;
		_purchaseItemController = null;

		// Set up main texts
		if (title != null) {
			title.text = loc.T(_product.title);
		}

		if (description != null) {
			description.text = loc.T(_product.description);
		}

		if (marketingLabel != null) {
			marketingLabel.text = String.Empty;
		}

		// Set up timer label		
		if (expirationTimerRoot != null) {
			expirationTimerRoot.SetActive(false);
		}

		// Set up purchase limited label
		if (purchaseLimitRoot != null) {
			purchaseLimitRoot.SetActive(false);
		}
		
		if (Visible()) {
			LoadProductTextures();
		}
		
		SetCardActivationState();
	}
	
	/// <summary>
	/// The active result sets the pay button visibility and the desaturation of the three product
	/// images and of each target; targets that are neither UISprite nor UITexture are skipped.
	/// </summary>
	private void SetCardActivationState() {
		Profile profile = RalveRen.Instance.GetProfile();
		
		bool active = IsOfferActive(_offer, profile);
		
		if (payButton != null) {
			payButton.gameObject.SetActive(active);
		}
		
		if (productImageFore != null) {
			productImageFore.Desaturated = !active;
		}
		
		if (productImageBack != null) {
			productImageBack.Desaturated = !active;
		}
		
		if (productImageGlow != null) {
			productImageGlow.Desaturated = !active;
		}
		
		for (int i = 0; desaturationTargets != null && i < desaturationTargets.Count; i++) {
			UISprite sprite = desaturationTargets[i] as UISprite;
			if (sprite != null) {
				sprite.Desaturated = !active;
			}
			else {
				UITexture requestSprite = desaturationTargets[i] as UITexture;
				if (requestSprite != null) {
					requestSprite.Desaturated = !active;
				}
			}
		}
		
		// Active or not, the title and description become grey at their brightest channel; for
		// example (0.9, 0.6, 0.2) becomes (0.9, 0.9, 0.9).
		if (title != null) {
			float oldMax = Mathf.Max(Mathf.Max(title.color.r, title.color.g), title.color.b);
			title.color = new Color(oldMax, oldMax, oldMax);
		}
		
		if (description != null) {
			float oldMax = Mathf.Max(Mathf.Max(description.color.r, description.color.g), description.color.b);
			description.color = new Color(oldMax, oldMax, oldMax);
		}
	}
	
	/// <summary>
	/// Inactive when an expiring offer's EndTime is at or before server time, or when a limited
	/// offer's purchase count has reached the limit; with a limit of 2, two purchases make it
	/// inactive.
	/// </summary>
	private bool IsOfferActive(StoreManager.StoreProductOffer offer, Profile profile) {
		ProfileData profileData = profile.ProfileData;
		
		bool expired = _offer.expires && EndTime <= ServerTime.Now;
		bool purchaseLimited = _offer.isPurchaseLimited && profileData.NumOffersPurchased(_offer.id) >= _offer.purchaseLimit;
		
		return !expired && !purchaseLimited;
	}
	
	/// <summary>
	/// Counterpart to SetupCard: stops the countdown, detaches both event listeners and releases
	/// all texture handles.
	/// </summary>
	public void Teardown() {
		StopTimer();
		
		EventManager eventManager = RalveRen.Instance.GetEventManager();
		eventManager.DetachListener(this, Profile.CurrencyChangedEventName);
		eventManager.DetachListener(this, Profile.ProfileLoadedEventName);

		TeardownTextureHandles();
	}

	/// <summary>
	/// Each UITexture is cleared before its handle is released, so no widget still shows an asset
	/// whose handle has been given up.
	/// </summary>
	private void TeardownTextureHandles() {
		if (productImageFore != null) {
			productImageFore.mainTexture = null;
		}
		
		if (_productForeTextureHandle != null) {
			_productForeTextureHandle.Release();
			_productForeTextureHandle = null;
		}

		if (productImageGlow != null) {
			productImageGlow.mainTexture = null;
		}
		
		if (_productGlowTextureHandle != null) {
			_productGlowTextureHandle.Release();
			_productGlowTextureHandle = null;
		}

		if (productImageBack != null) {
			productImageBack.mainTexture = null;
		}
		
		if (_productBackTextureHandle != null) {
			_productBackTextureHandle.Release();
			_productBackTextureHandle = null;
		}
	}

	/// <summary>
	/// Runs only once a camera has been found. A loaded front texture is released when the card is
	/// off screen; with no texture and no load pending, textures load when the card is on screen.
	/// </summary>
	private void Update() {
		if (_uiCamera != null) {		
			if (productImageFore.mainTexture != null) {
				if (!Visible()) {
					// Release resources while not in view
					TeardownTextureHandles();
				}
			} else if (!IsLoading()) {
				// On screen and no texture? load it in
				if (Visible()) {
					LoadProductTextures();
				}
			}
		}
	}

	/// <summary>
	/// The special offer manager receives the offer and its own end time, and its result is
	/// compared with ServerTime.Now, so both use the same unit.
	/// </summary>
	private long EndTime { get { return RalveRen.Instance.GetProfile().SpecialOfferManager.GetSpecialOfferExpireTimestamp(_offer, _offer.endTime); } }

	private void StartTimer(LocalizationManager loc) {
		if (_timerCoroutine == null) {
			_timerCoroutine = StartCoroutine(ProcessTimer(loc));
		}
	}
	
	private void StopTimer() {
		if (_timerCoroutine != null) {
			StopCoroutine(_timerCoroutine);
			_timerCoroutine = null;
		}
	}
	
	/// <summary>
	/// The end time is read once at the start. Each frame the remaining time is recomputed, and the
	/// label is rewritten only when that value changes, shown as 0 once it goes negative. After the
	/// loop ends, the expired text is set and the activation state is recomputed, which hides the
	/// pay button.
	/// </summary>
	private IEnumerator ProcessTimer(LocalizationManager loc) {
		long remaining = 0;
		long last = 0;
		
		long endTime = EndTime;
		
		do {
			remaining = endTime - ServerTime.Now;
			if (expirationTimerLabel != null && last != remaining) {	// Only update label if it changed.
				expirationTimerLabel.text = loc.T("tf_store_sale_timer", new string[] {"remaining", TimeHelpers.FormatTimeRemaining(loc, (remaining > 0) ? remaining : 0)});
			}
			last = remaining;
			yield return null;
		} while (remaining > 0);
		
		expirationTimerLabel.text = loc.T("tf_store_sale_expired");
		SetCardActivationState();
	}
	
	/// <summary>
	/// Does nothing while any load is pending or before the asset manager is set up. The three
	/// images are made transparent first; the front and back fade in when their textures arrive,
	/// while the glow callback sets its texture without a fade.
	/// </summary>
	private void LoadProductTextures() {
		
		if (!IsLoading() && RalveRen.Instance.GetAssetManager().IsSetup) {
			
			if (productImageFore != null) {
				productImageFore.alpha = 0.0f;
			}

			if (productImageBack != null) {
				productImageBack.alpha = 0.0f;
			}

			if (productImageGlow != null) {
				productImageGlow.alpha = 0.0f;
			}

			if (productImageFore != null && !String.IsNullOrEmpty(_product.spriteName)) {
				
				_isLoadingProductForeTexture = true;
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(_product.spriteName,
																	  		(handle, param) => {
				
					// A Unity object that has been destroyed compares equal to null, so a card
					// destroyed before the load finished ignores the result.
					if (this == null) {
						return;
					}
					
					// Any previous handle is released before the new one is stored, so each image
					// holds at most one handle.
					if (_productForeTextureHandle != null) {
						_productForeTextureHandle.Release();
					}
					
					_productForeTextureHandle = handle;
					productImageFore.mainTexture = _productForeTextureHandle.asset;
					TweenAlpha.Begin(productImageFore.gameObject, textureFadeTime, 1.0f);
					_isLoadingProductForeTexture = false;
					
					List<string> descriptions = new List<string>(){ description.text };
					if (!String.IsNullOrEmpty(_product.moreInfo)) {
						descriptions.Add(RalveRen.Instance.GetLocalizationManager().T(_product.moreInfo));
					}
				});
			}

			if (productImageBack != null && !String.IsNullOrEmpty(_product.spriteBackground)) {
				
				_isLoadingProductBackTexture = true;
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(_product.spriteBackground,
																	  		(handle, param) => {
				
					if (this == null) {
						return;
					}

					if (_productBackTextureHandle != null) {
						_productBackTextureHandle.Release();
					}

					_productBackTextureHandle = handle;
					productImageBack.mainTexture = _productBackTextureHandle.asset;
					TweenAlpha.Begin(productImageBack.gameObject, textureFadeTime, 1.0f);
					_isLoadingProductBackTexture = false;
				});
			}

			if (productImageGlow != null && !String.IsNullOrEmpty(_product.spriteGlow)) {
				
				_isLoadingProductGlowTexture = true;
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<Texture2D>(_product.spriteGlow,
																	  		(handle, param) => {
				
					if (this == null) {
						return;
					}

					if (_productGlowTextureHandle != null) {
						_productGlowTextureHandle.Release();
					}

					_productGlowTextureHandle = handle;
					productImageGlow.mainTexture = _productGlowTextureHandle.asset;
					_isLoadingProductGlowTexture = false;
				});
			}			
		}
	}
	
	private bool IsLoading() {
		return _isLoadingProductForeTexture || _isLoadingProductBackTexture || _isLoadingProductGlowTexture || _isLoadingSashTexture;
	}
	
	/// <summary>
	/// Returns true when there is no camera. Otherwise it returns true if any corner of the front
	/// image has a viewport x strictly between 0 and 1; only the horizontal position is tested.
	/// </summary>
	private bool Visible() {
		if (_uiCamera == null)
		{
			return true;
		}

		var corners = productImageFore.worldCorners;
		for (int i = 0; i < corners.Length; i++)
		{
			var viewportPosition = _uiCamera.WorldToViewportPoint(corners[i]);
			if (viewportPosition.x > 0.0f && viewportPosition.x < 1.0f)
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Called by the confirmation popup's buy action; it passes the current offer to the purchase
	/// controller.
	/// </summary>
	public void OnConfirmationClicked() {
		_purchaseItemController.PurchaseOffer(_offer);
	}

	/// <summary>
	/// Checks run in order: a reached purchase limit or an expired offer returns silently. For
	/// non-IAP offers, each cost is checked against the profile, and the first shortfall records
	/// tracking, queues an insufficient-currency popup and stops. IAP offers skip the funds check,
	/// keep an empty cost list and take their price text from the purchase manager.
	/// </summary>
	public void OnPurchaseClicked() {
		RalveRen appInstance = RalveRen.Instance;
		Profile profile = appInstance.GetProfile();
		LocalizationManager loc = appInstance.GetLocalizationManager();

		int numPurchased = RalveRen.Instance.GetProfile().ProfileData.NumOffersPurchased(_offer.id);
		if (_offer.isPurchaseLimited && numPurchased >= _offer.purchaseLimit) {
			return;		// Limit reached, cannot purchase
		}
		
		if (_offer.expires && EndTime <= ServerTime.Now) {
			return;		// Offer is expired, cannot purchase
		}
		
		List<Currency> costs = new List<Currency>();
		if (!_offer.IsIAP()) {
			costs = _offer.cost.AsList();
			
			// Make sure there's enough currency
			for (int i = 0; i < costs.Count; i++) {
				Currency cost = costs[i];
				if (!profile.HasEnoughCurrency(cost.Type, cost.Value)) {
					appInstance.GetTrackingManager().InsufficientCurrency(costs, TrackingManager.st1Economy, TrackingManager.st2Store);
					
					Helpers.QueueBasicPopup(loc.T("tf_insufficient_currency_title", new string[] { "0", loc.T("tf_currency_" + cost.Type) }),
						loc.T("tf_insufficient_currency_body", new string[] { "0", cost.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture),
							"1", loc.T("tf_currency_" + cost.Type) }),
						null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer);
					
					return;
				}
			}
		}
		
		string buttonText = loc.T("store_buy");
		string secondaryButtonText = loc.T("tf_cancel");
		
		string popupTitle = loc.T("store_confirmation_title");
		string popupBody = loc.T("store_confirmation_desc");
		
		string priceString = null;
		
		if (_offer.IsIAP()) {
			
			PurchaseManager purchaseManager = appInstance.GetPurchaseManager();
			// priceString stays null when no store product matches the offer's IAP package id.
			PurchaseItem item = purchaseManager.GetProducts().Find(x => { return (x.identifier == _offer.iapPackageId); });
			
			if (item != null) {	// Should always be true
				priceString = item.localizedPrice;
			}
		}
		
		// The confirm action closes the popup before forwarding the purchase; the secondary button
		// only closes it.
		GenericPurchaseController.ShowPopup(popupTitle, popupBody, _product.id, costs,
			popup => {
				popup.Close();
				OnConfirmationClicked();
			},
			buttonText, PopupManager.ClosePopup,
			secondaryButtonText, priceString);
	}
	
	/// <summary>
	/// For IAP offers, a store product matching the package id gives the localized price. Failing
	/// that, the offer's own cost list is used; if there is no cost either, in-app product data is
	/// requested and the same two choices are tried again in the callback. Non-IAP offers show
	/// their cost next to any bad-offer costs.
	/// </summary>
	private void UpdateCurrencyButton() {
		List<Currency> productBadCosts = null;
		
		if (_badOffer != null) {
			productBadCosts = _badOffer.cost.AsList();
		}
		
		if (_offer.IsIAP()) {
			
			PurchaseManager purchaseManager = RalveRen.Instance.GetPurchaseManager();
			PurchaseItem product = purchaseManager.GetProducts().Find(x => { return (x.identifier == _offer.iapPackageId); });
			
			if (product != null) {
				payButton.UpdatePremiumCurrency(product, RalveRen.Instance.GetLocalizationManager().T("store_buy"));
			}
			else if (_offer != null && _offer.cost != null) {
				payButton.UpdateCurrency(_offer.cost.AsList(), RalveRen.Instance.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy,
				                            _offer.iapPackageId, -1, true, null, false);
			} else {
				RalveRen.Instance.GetStoreManager().RequestInAppProductData(false,
					() => {
						product = purchaseManager.GetProducts().Find(x => { return (x.identifier == _offer.iapPackageId); });
			
						if (product != null) {
							payButton.UpdatePremiumCurrency(product, RalveRen.Instance.GetLocalizationManager().T("store_buy"));
						}
						else if (_offer != null && _offer.cost != null) {
							payButton.UpdateCurrency(_offer.cost.AsList(), RalveRen.Instance.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy,
							                            _offer.iapPackageId, -1, true, null, false);
						}
					});
			}
		}
		else if (_offer.cost != null) {
			payButton.UpdateCurrency(_offer.cost.AsList(), RalveRen.Instance.GetLocalizationManager().T("store_buy"), TrackingManager.st1Economy,
			                            _offer.id, -1, false, productBadCosts, true);
		}
	}

}
