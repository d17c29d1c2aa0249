using System;
using UnityEngine;

public class FindStoreElementHub : MonoBehaviour, IFindElement
{
	public UITexture storeTextureFore;
	public UITexture storeTextureBack;
	public UITexture storeTextureGlow;
	public UIWidgetContainer itemRewardContainer;

	private AssetHandle<Texture2D> _storeTextureForeHandle;
	private AssetHandle<Texture2D> _storeTextureBackHandle;
	private AssetHandle<Texture2D> _storeTextureGlowHandle;
	private UserFindStoreData _storeData;
	private long _lengthOfRollOver;
	private long _prevTimeRemaining;
	private LocalizationManager _loc;
	private FindElementHub _elementHub;



	public IUserFindData FindData
	{
		get { return _storeData; }
	}



	/// <summary>
	/// The textures start fully transparent and fade in as their async loads finish; a randomized
	/// offer shows a reward icon in their place.
	/// </summary>
	public void Setup(FindElementHub elementHub, UserFindStoreData storeData)
	{
		// Grab param elements
		_elementHub = elementHub;
		elementHub.ClearNotification();
		RalveRen app = RalveRen.Instance;
		_storeData = storeData;
		_loc = app.GetLocalizationManager();

		// Title
		string toggleNameKey = _storeData.offer.randomized ? "tf_find_title_randomizedoffer" : _storeData.offer.title;
		elementHub.SetTitle(_loc.T(toggleNameKey));

		// Description
		string toggleTextKey = _storeData.offer.randomized ? "tf_find_desc_randomizedoffer" : _storeData.offer.description;
		elementHub.SetDescription(_loc.T(toggleTextKey));

		// change assets
		if (storeTextureFore != null)
		{
			storeTextureFore.alpha = 0.0f;
		}
		if (storeTextureBack != null)
		{
			storeTextureBack.alpha = 0.0f;
		}
		if (storeTextureGlow != null)
		{
			storeTextureGlow.alpha = 0.0f;
		}


		// Calculate Time Remaining
		_lengthOfRollOver = 3600 * app.GetGlobalConfig().StoreSocialTabRollOver; // hours to seconds

		// Possibly put an item into the box
		itemRewardContainer.gameObject.SetActive(_storeData.offer.randomized);
		if (_storeData.offer.randomized)
		{
			Reward reward = new Reward();
			reward.Amount = _storeData.offer.Reward.amount;
			reward.ID = _storeData.offer.Reward.name;
			reward.Rank = _storeData.offer.Reward.rank;
			reward.Type = _storeData.offer.Reward.type;
			Helpers.CreateItemUIElementForReward(
				RalveRen.Instance, 
				reward,
				itemRewardContainer,
				itemRewardContainer,
				Helpers.ElementFragmentSize._95,
				false,
				true, // override teh container
				ItemRewardIconHub.DecoratorDisplayMask.COUNT_AND_LEVEL,
				false);
		}
		else
		{
			// Get our various sprites (not bothering to throw a spinner - no one will ever see it...)
			if (!string.IsNullOrEmpty(_storeData.offer.spriteName))
			{
				app.GetAssetManager().LoadAssetAsync<Texture2D>(_storeData.offer.spriteName, OnStoreTextureForeLoaded, null, false, false);
			}
			if (!string.IsNullOrEmpty(_storeData.offer.spriteBackground))
			{
				app.GetAssetManager().LoadAssetAsync<Texture2D>(_storeData.offer.spriteBackground, OnStoreTextureBackLoaded, null, false, false);
			}
			if (!string.IsNullOrEmpty(_storeData.offer.spriteGlow))
			{
				app.GetAssetManager().LoadAssetAsync<Texture2D>(_storeData.offer.spriteGlow, OnStoreTextureGlowLoaded, null, false, false);
			}
		}
		return;
	}



	// Resets everything to nothing
	public void Teardown()
	{
		if (_storeTextureForeHandle != null)
		{
			_storeTextureForeHandle.Release();
			_storeTextureForeHandle = null;
		}
		if (_storeTextureBackHandle != null)
		{
			_storeTextureBackHandle.Release();
			_storeTextureBackHandle = null;
		}
		if (_storeTextureGlowHandle != null)
		{
			_storeTextureGlowHandle.Release();
			_storeTextureGlowHandle = null;
		}
	}



	// Search proper store offer to show, including shortcutting in the case of special offers
	// That aren't in starter. The shortcut is necesssary because we don't know what if any store
	// tab the special offer is present in.
	public bool OnElementClick()
	{
		if (String.IsNullOrEmpty(_storeData.offer.specialOfferId))
		{
			StoreHub.Show(_storeData.offer.id);
		}
		else
		{
			SpecialOfferUIController.Show(10, null);
		}
		return true;
	}



	// Callback for when the asset manager has the to-be-loaded texture ready for us
	private void OnStoreTextureForeLoaded(AssetHandle<Texture2D> handle, object param)
	{
		if (handle != null && handle.asset != null && storeTextureFore != null && storeTextureFore.gameObject != null)
		{
			_storeTextureForeHandle = handle.Clone();
			if (_storeTextureForeHandle != null && _storeTextureForeHandle.asset != null)
			{
				storeTextureFore.mainTexture = _storeTextureForeHandle.asset;
				TweenAlpha.Begin(storeTextureFore.gameObject, 0.1f, 1.0f);
				if (storeTextureFore.mainTexture != null && storeTextureFore.mainTexture.height != 0)
				{
					storeTextureFore.aspectRatio = (float)storeTextureFore.mainTexture.width / (float)storeTextureFore.mainTexture.height;
					// Adding one to the height makes the widget resize to the new aspect ratio.
					storeTextureFore.SetDimensions(storeTextureFore.width, storeTextureFore.height + 1); // force a resize since the texture may have finished after the aspect is calc'd
				}
			}
			handle.Release();
		}
		return;
	}



	// Callback for when the asset manager has the to-be-loaded texture ready for us
	private void OnStoreTextureBackLoaded(AssetHandle<Texture2D> handle, object param)
	{
		if (handle != null && handle.asset != null && storeTextureBack != null && storeTextureBack.gameObject != null)
		{
			_storeTextureBackHandle = handle.Clone();
			if (_storeTextureBackHandle != null && _storeTextureBackHandle.asset != null)
			{
				storeTextureBack.mainTexture = _storeTextureBackHandle.asset;
				TweenAlpha.Begin(storeTextureBack.gameObject, 0.1f, 1.0f);
				if (storeTextureBack.mainTexture != null && storeTextureBack.mainTexture.height != 0)
				{
					storeTextureBack.aspectRatio = (float)storeTextureBack.mainTexture.width / (float)storeTextureBack.mainTexture.height;
					storeTextureBack.SetDimensions(storeTextureBack.width, storeTextureBack.height + 1); // force a resize since the texture may have finished after the aspect is calc'd
				}
			}
			handle.Release();
		}
		return;
	}



	// Callback for when the asset manager has the to-be-loaded texture ready for us
	private void OnStoreTextureGlowLoaded(AssetHandle<Texture2D> handle, object param)
	{
		if (handle != null && handle.asset != null && storeTextureGlow != null && storeTextureGlow.gameObject != null)
		{
			_storeTextureGlowHandle = handle.Clone();
			if (_storeTextureGlowHandle != null && _storeTextureGlowHandle.asset != null)
			{
				storeTextureGlow.mainTexture = _storeTextureGlowHandle.asset;
				if (storeTextureGlow.mainTexture != null && storeTextureGlow.mainTexture.height != 0)
				{
					storeTextureGlow.aspectRatio = (float)storeTextureGlow.mainTexture.width / (float)storeTextureGlow.mainTexture.height;
					storeTextureGlow.SetDimensions(storeTextureGlow.width, storeTextureGlow.height + 1); // force a resize since the texture may have finished after the aspect is calc'd
				}
			}
			handle.Release();
		}
		return;
	}



	/// <summary>
	/// Rollovers fall on whole multiples of the rollover length in server time. Example: length
	/// 28800 and time 30000 give a next rollover at 57600, with 27600 seconds left.
	/// </summary>
	private void Update()
	{		
		RalveRen app = RalveRen.Instance;
		if (app != null
		    && _storeData != null
		    && _storeData.offer.randomized)
		{
			long timeRemaining = 0;
			long timeNow = app.GetNetworkManager().CurrentServerTimeUtc;
			long timePerpetual = timeNow / _lengthOfRollOver;
			timeRemaining = (timePerpetual + 1) * _lengthOfRollOver - timeNow;
			if (_loc != null && timeRemaining > 0)
			{
				// The label is only redrawn when the remaining whole second changes.
				if (_prevTimeRemaining != timeRemaining)
				{
					_prevTimeRemaining = timeRemaining;
					_elementHub.SetNotificationTimeRemaining(_loc, timeRemaining);
				}
			}
			else
			{
				// Expired
				_elementHub.ClearNotification();
			}
		}
		return;
	}
}
