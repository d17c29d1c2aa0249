/*
 * Drives the reward-reveal screen shown after a gacha purchase. On entry it looks up the offer,
 * loads the offer's loot tables for decorative floaters, hides the top bar, pay, back and skip
 * buttons, subscribes to room and profile events, and starts the ShowFromRewards coroutine. That
 * coroutine waits for the gacha controller's transaction and for RoomEnterComplete (portalOpen),
 * then builds one card per reward and flies each out of the vortex center on a staggered
 * TweenQueue. When the last card lands, or when the skip button rebuilds every card at once,
 * TweenInUI restores input and brings the buttons and top bar back. Meanwhile ShowVortexFloaters
 * spawns faded loot icons that fly out and back while Update spins their grid.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class GachaMomentUIHub : BaseRoomUIController, IEventListener 
{
	public CurrencyButton payButton;
	public UIButton skipButton;
	/// <summary>
	/// Position curve for a floater's outward leg in tweenFloater; curveIn below is used for the
	/// return leg.
	/// </summary>
	public AnimationCurve curveOut;
	public AnimationCurve curveIn;
	/// <summary>
	/// Captured in OnEnter; TweenInUI drops the back button 100 units and tweens it back up to this
	/// spot.
	/// </summary>
	private Vector3 backButtonDefaultPos;
	
	public static readonly string UIKey = "gachaMoment";

	/// <summary>
	/// Cards at an index at or above this give the scroll view a leftward nudge when they land, and
	/// more children than this pins the content pivot to Left.
	/// </summary>
	public int maxRewardsOnDisplay = 5;
	/// <summary>
	/// Momentum given to RewardScrollList when an off-screen card lands; on 4:3 screens OnEnter
	/// adds iPadOffset, so -0.045 becomes -0.035.
	/// </summary>
	public float scrollFactor = -0.045f;
	public float iPadOffset = 0.01f;	//applied to scrollFactor on iPads

	/// <summary>
	/// ShowVortexFloaters only waits while numFloaters exceeds this, so at a count of exactly 10 it
	/// still spawns one more, allowing 11 at once.
	/// </summary>
	public int maxFloaters = 10;
	private float floaterRadius = 200f;
	/// <summary>
	/// Length of a full out-and-back floater trip; each leg gets half, so 1 second.
	/// </summary>
	private float floaterPeriod = 2f;
	private float floaterRotateSpeed = 90f;
	/// <summary>
	/// Pause after the portal opens before the first card appears, used only on the first reveal.
	/// </summary>
	private float firstTimeEnterWaitTime = 0.7f;

	/// <summary>
	/// Low alpha keeps floater icons faint behind the real reward cards.
	/// </summary>
	private Color iconTint = new Color(0.9f, 0.9f, 0.9f, 0.2f);

	private float tweenInUITime = 0.5f;

	/// <summary>
	/// Holds the first UISprite of each built reward card; ClearCards empties it alongside the
	/// grid.
	/// </summary>
	private List<UIWidget> cards = new List<UIWidget>();	//in the scrollview
	
	public GameObject backButton;

	/// <summary>
	/// Opens this screen under UIKey; OnEnter reads productID from these params to find the offer.
	/// </summary>
	public static void Show(List<Reward> rewards, string productID)
	{
		RalveRen.Instance.GetUIManager().Show(UIKey, new GachaMomentParams(null)
		{
			productID = productID,
			purchaseItem = false,
			Rewards = rewards,			
		});
	}
	
	override protected void OnEnter(int direction, object param=null)
	{
		_app = RalveRen.Instance;
		_storeManager = _app.GetStoreManagerV2();
		// The enter param must be a GachaMomentParams; any other value leaves _data null and the
		// productID read below fails.
		_data = param as GachaMomentParams;
		_offer = _storeManager.GetOffer(_data.productID);
		
		// getMasterLootTable receives the pack's loot tables; floaters can only spawn once that
		// list has entries.
		_storeManager.GetPackLookIn(_offer, getMasterLootTable);
		
		UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams();
		// The top bar starts with no currencies; ShowFromRewards rebuilds them from the rewards
		// and the offer's cost.
		topBarParams.currencies = new List<string>();
		
		// Bring on top bar
		_topbarHub = UITopBarHub.Show(topBarParams);
		_topbarHub.gameObject.name += " (Gacha Moment)";
		
		SetRoom(GachaMomentRoom.RoomName);
		
		// Prices are filled in now even though the pay button stays hidden until TweenInUI decides
		// to show it.
		UpdateCurrencyButton();
		payButton.gameObject.SetActive(false);
		
		// Must be read before TweenInUI offsets the button, or the tween would target the shifted
		// position.
		backButtonDefaultPos = backButton.transform.localPosition;
		
		backButton.SetActive(false);
		_topbarHub.gameObject.SetActive(false);
		skipButton.gameObject.SetActive(false);
		
		EventManager emanager = _app.GetEventManager();
		// RoomEnterComplete opens the portal in HandleEvent; the two profile events refresh the
		// pay button's price.
		emanager.AddListener(this, GachaMomentRoom.RoomEnterComplete);
		emanager.AddListener(this, Profile.CurrencyChangedEventName);
		emanager.AddListener(this, Profile.ProfileLoadedEventName);

		if (AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3)
		{
			scrollFactor += iPadOffset;
		}

		// Each playSnapEffect adds its queue coroutine here so SkipButtonPressed can stop cards
		// mid-flight.
		tweenCRList = new List<IEnumerator>();
		// Started by name so PurchaseButtonPressed and the coroutine itself can stop it by name.
		StartCoroutine("ShowFromRewards");
	}

	override protected void OnExit(int direction)
	{
		//close the gacha controller
		if(_app != null)
		{
			var gachaController = _app.GetGachaPurchaseController();
			// Tells the purchase controller its gacha UI is closing.
			gachaController.CloseGachaUI();
		}
		
		EventManager emanager = _app.GetEventManager();
		emanager.DetachListener(this, GachaMomentRoom.RoomEnterComplete);
		emanager.DetachListener(this, Profile.CurrencyChangedEventName);
		emanager.DetachListener(this, Profile.ProfileLoadedEventName);
		
		// Stops new floaters from spawning; floaters already in flight finish their tweens.
		StopCoroutine("ShowVortexFloaters");

		ClearCards();
		
		if(_topbarHub != null)
		{
			_topbarHub.Remove();
			_topbarHub = null;
		}

		base.OnExit(direction);
	}
	
	/// <summary>
	/// The JSON is an array of loot tables, each an array of reward entries, flattened into one
	/// list: [[a,b],[c]] gives [a,b,c]. A reward listed in two tables appears twice and is twice as
	/// likely to be drawn as a floater. Each call replaces the previous list.
	/// </summary>
	public void getMasterLootTable(Json.Value json)
	{
		masterLootTable = new List<Reward>();
		json.ForeachArray((lootTableNum, lootTable) => {
			lootTable.ForeachArray((i, val) => {
				Reward r = RewardFactory.CreateFromJson(val);
				masterLootTable.Add(r);
			});
		});
	}
	
	public override void OnBackClicked()
	{
		// Leaves by going back one screen with a fade through black.
		_app.GetUIManager().GoBackBy(1, UITransitionManager.FadeOutInViaBlack);
	}
	
	/// <summary>
	/// For IAP offers, the store product whose identifier matches iapPackageId sets the price;
	/// without one the offer's cost list is used instead. Non-IAP offers use the cost list and the
	/// offer id. With no cost and no product, the button keeps its previous state.
	/// </summary>
	private void UpdateCurrencyButton()
	{
		StoreManagerV2.StoreOffer offer = _offer;
		
		LocalizationManager loc = _app.GetLocalizationManager();
		
		if (offer.IsIAP())
		{
			// Update the purchase button
			
			PurchaseManager purchase = _app.GetPurchaseManager();
			PurchaseItem item = purchase.GetProducts().Find(x => x.identifier == offer.iapPackageId);
			
			if (item != null)
			{
				payButton.UpdatePremiumCurrency(item, loc.T("store_buy_again"));
			}
			else if (offer != null && offer.cost != null)
			{
				payButton.UpdateCurrency(
					offer.cost.AsList(),
					loc.T("store_buy_again"),
					TrackingManager.st1Economy,
					offer.iapPackageId,
					-1,
					true);
			}
		}
		else if (offer.cost != null)
		{
			payButton.UpdateCurrency(
				offer.cost.AsList(),
				loc.T("store_buy_again"),
				TrackingManager.st1Economy,
				offer.id);
		}
	}
	
	IEnumerator ShowFromRewards()
	{
		GachaPurchaseController gachaController = _app.GetGachaPurchaseController();
		if(_topbarHub != null)
		{
			_topbarHub.gameObject.SetActive(false);
			// The top bar stays hidden and untappable until TweenInUI re-enables its colliders.
			DisableBoxColliders(_topbarHub.gameObject);
		}

		// Wait for the transaction to be complete (server is processing).
		// We do this because we don't know what fields are going to be returned
		// into the Rewards property.
		while(gachaController.waitingOnTransaction)
		{
			yield return null;
		}
		
		Rewards = gachaController.Rewards;

		// Wait for the portal to open to show rewards so that the cards can rotate with the grid
		while (!portalOpen)
		{
			yield return null;
		}

		// The first reveal pauses so the portal can be seen spinning; later runs show the skip
		// button instead, and only once the store FTUE is done.
		if(waitBeforeReveal)
		{
			//wait a little so players can see the portal start spinning before revealing rewards
			yield return TimeCache.WaitForSeconds(firstTimeEnterWaitTime);
		}
		else if (_app.GetFTUEManager().IsStoreFTUEComplete())
		{
			setAlpha(skipButton.gameObject, 0f);
			skipButton.gameObject.SetActive(true);	
			TweenAlpha.Begin(skipButton.gameObject, tweenInUITime, 1f);
		}
		waitBeforeReveal = false;	//don't wait if players call this method several times.

		payButton.gameObject.SetActive(false);
		backButton.SetActive(false);
		_topbarHub.gameObject.SetActive(false);
		
		SearchingForData searchingFor = _app.GetFindDataManager().CurrentProtoIdSearchingFor;
		int findFragIndex = -1;
		// Built as a closure so the banner appears only when the matching card lands; if several
		// rewards match, the last one wins.
		Action ShowFindBanner = null;
		
		List<String> newTopBarCurrencies = new List<String>();
		
		if(Rewards != null && rewardsGrid != null && RewardScrollList != null)
		{
			// Clean/rebuild.
			Rewards.Sort(Reward.Compare);
			
			// For each reward, create an appropriate UI element and print it to the grid and show it.
			for(int i = 0; i < Rewards.Count; i++)
			{
				Reward r = Rewards[i];
				ItemRewardIconHub fragment = Helpers.CreateItemUIElementForReward(_app, r, rewardsGrid, rewardsGrid, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, true);

				if (fragment != null)
				{
					cards.Add(fragment.GetComponentInChildren<UISprite>());
				}

				//this looks at all rewards and compares itself to what it found you
				if(searchingFor != null && string.Compare(searchingFor.ProtoId, r.ID) == 0 && searchingFor.Rank == r.Rank)
				{
					ItemRewardIconHub findFrag = fragment;
					Reward findReward = r;
					ShowFindBanner = () => {
						AddSearchingForBanner(findFrag, findReward, searchingFor.Amount);
					};
					findFragIndex = i;
				}

				//adding stuff for top bar
				if(r.Type == "Currency" && newTopBarCurrencies.Count < UITopBarHub.CurrencyNumSoftMax)
				{
					newTopBarCurrencies.Add(CostManager.GetCurrencyFromCurrencyProto(r.ID));
				}
			}

			// World point where every card background starts its flight.
			Vector3 center = vortexCenter.transform.position; //center of the scrollview/grid
			RewardScrollList.ResetPosition();	//move it back if it's not.
			rewardsGrid.Reposition();

			//have to deal with iPads having a little momentum when it shouldn't have any
			if(RewardScrollList.shouldMoveHorizontally  && rewardsGrid.GetChildList().Count > maxRewardsOnDisplay)
			{
				RewardScrollList.contentPivot = UIWidget.Pivot.Left;
			}

			RewardScrollList.ResetPosition();	//move it back if it's not.

			//snap/clunk the cards to show them
			for (int i = 0; i < rewardsGrid.GetChildList().Count; i++)
			{
				if(findFragIndex != -1 && findFragIndex == i)
				{
					// Only the card at findFragIndex receives the banner callback.
					playSnapEffect(rewardsGrid.GetChild(i), center, i * 0.75f + 0.1f, 
					               i >= maxRewardsOnDisplay , 
					               i == rewardsGrid.GetChildList().Count - 1,
					               ShowFindBanner);
				}
				else
				{
					playSnapEffect(rewardsGrid.GetChild(i), center, i * 0.75f + 0.1f, 
					               i >= maxRewardsOnDisplay , 
					               i == rewardsGrid.GetChildList().Count - 1);
				}
			}
			
			rewardsGrid.Reposition();
		}

		//add to top bar if needed
		if(_topbarHub != null)
		{
			// Adds the offer's cost currencies not already listed, so the player sees what a
			// repeat purchase uses; rewards of Gold with a cost in Gems give [Gold, Gems].
			if( _offer != null && _offer.cost != null )
			{
				List<Currency> cost = _offer.cost.AsList();
				for (int j = 0; j < cost.Count; j++)
				{
					if( !newTopBarCurrencies.Contains( cost[j].Type ) )
						newTopBarCurrencies.Add( cost[j].Type );
				}
			}
			
			UITopBarHub.UITopBarParams topBarParams = new UITopBarHub.UITopBarParams();
			topBarParams.currencies = newTopBarCurrencies;
			
			_topbarHub.RebuildCurrencies(_app, topBarParams);
		}
		
		// With no cards no last animation will run TweenInUI, so it is called here instead.
		if(rewardsGrid.GetChildList().Count == 0)
		{
			TweenInUI();
		}
		
		StopCoroutine("ShowFromRewards");
		yield return null;
	}
	
	//called by the skip button
	public void SkipButtonPressed()
	{
		//stop snapping cards
		for(int i = 0; i < tweenCRList.Count; i++)
		{
			StopCoroutine(tweenCRList[i]);
		}

		if(Rewards != null && rewardsGrid != null && RewardScrollList != null)
		{
			//clear out existing cards
			ClearCards();

			SearchingForData searchingFor = _app.GetFindDataManager().CurrentProtoIdSearchingFor;
			
			// For each reward, create an appropriate UI element and print it to the grid and show it.
			Rewards.Sort(Reward.Compare);
			for(int i = 0; i < Rewards.Count; i++)
			{
				Reward r = Rewards[i];
				ItemRewardIconHub fragment = Helpers.CreateItemUIElementForReward(_app, r, rewardsGrid, rewardsGrid, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, true);
				
				if (fragment != null)
				{
					cards.Add(fragment.GetComponentInChildren<UISprite>());
				}

				// No landing animation here, so each matching reward gets its banner right away.
				if(searchingFor != null && string.Compare(searchingFor.ProtoId, r.ID) == 0 && searchingFor.Rank == r.Rank)
				{
					AddSearchingForBanner(fragment, r, searchingFor.Amount);
				}
			}

			rewardsGrid.Reposition();
			RewardScrollList.ResetPosition();	//move it back if it's not.
			// No card is animating, so the UI comes in at once.
			TweenInUI();
		}
	}
			
	//move the reward into view, scale down so it looks like it snaps into place
	private void playSnapEffect(Transform card, Vector3 center, float waitTime,  bool scrollLeft, bool lastAnimation, Action ShowFindBanner = null)
	{
		// The count label stays hidden while the card flies in; it is returned so the final step
		// can show it again.
		UILabel countLabel = DisableCountLabel(card.gameObject);
		ItemRewardIconHub rewardHub = card.gameObject.GetComponent<ItemRewardIconHub>();

		// Landed cards stay untappable until TweenInUI re-enables their colliders.
		DisableBoxColliders(card.gameObject);

		//have only the bg in the card be the item that tweens so the count label doesn't show
		Transform cardSprite = card.Find("Background");
		if(cardSprite != null)
		{
			Vector3 oldPos = cardSprite.localPosition;
			cardSprite.SetParent(vortexCenter.transform);
			NGUITools.MarkParentAsChanged(cardSprite.gameObject);
			cardSprite.position = center;
			cardSprite.localScale = new Vector3(0.01f, 0.01f);
			setAlpha(cardSprite.gameObject, 0f);
			
			// Steps run in order: wait waitTime; appear and grow to 2x in 0.25 s; hold 0.35 s;
			// return to the card and pop to 2.5x in 0.05 s; shrink to 1x while sliding home in
			// 0.15 s; then finish. Each step returns the tween the queue waits on.
			TweenQueue tween = new TweenQueue();
			tween.Add(() => {return TweenWait.Begin(cardSprite.gameObject, waitTime);});
			tween.Add(() => {
				_app.GetUISoundManager().PlaySound("GachaRewardSpawn");
				setAlpha(cardSprite.gameObject, 1f); 
				return TweenScale.Begin(cardSprite.gameObject, 0.25f, new Vector3(2f, 2f));
			});
			tween.Add(() => {return TweenWait.Begin(cardSprite.gameObject, 0.35f);});
			tween.Add(() => {
				// SetParent keeps the world position, so the sprite stays at the center until the
				// position tween below moves it back to oldPos in the card's local space.
				cardSprite.SetParent(card);
				NGUITools.MarkParentAsChanged(cardSprite.gameObject);
				_app.GetUISoundManager().PlaySound("GachaRewardClunk");
				return TweenScale.Begin(cardSprite.gameObject, 0.05f, new Vector3(2.5f, 2.5f));
			}); 

			tween.Add(() => {
				// The scale tween is not returned; the returned position tween has the same 0.15 s
				// length, so both end together.
				TweenScale.Begin(cardSprite.gameObject, 0.15f, Vector3.one);
				if(rewardHub != null)
				{
					rewardHub.TriggerFlashAnimation("VFX_Gacha_Reward_Impact_Flash");
				}
				return TweenPosition.Begin(cardSprite.gameObject, 0.15f, oldPos);});

			tween.Add(() => {
				if(countLabel != null)
				{
					countLabel.gameObject.SetActive(true);
				}
				
				if(scrollLeft)
				{
					// Negative x momentum drifts the content left so cards beyond the visible ones
					// slide into view.
					RewardScrollList.currentMomentum = new Vector3(scrollFactor, 0);
					scrollLeft = false;
				}

				if(ShowFindBanner != null)
				{
					ShowFindBanner();
				}

				if(lastAnimation)
				{
					TweenInUI();
					lastAnimation = false;
				}
				return null;
			});
			
			// Run starts the queue on this behaviour and returns its enumerator for
			// SkipButtonPressed to stop.
			tweenCRList.Add(tween.Run(this));
		}
	}

	private void TweenInUI()
	{
		//make the cards clickable again.
		for (int i = 0; i < rewardsGrid.GetChildList().Count; i++)
		{
			BoxCollider[] containedColliders = rewardsGrid.GetChild(i).GetComponentsInChildren<BoxCollider>();
			foreach(BoxCollider c in containedColliders)
			{
				c.enabled = true;
			}
		}

		if(_topbarHub != null)
		{
			EnableBoxColliders(_topbarHub.gameObject);
		}
		
		ProfileData profileData = _app.GetProfile().ProfileData;
		int numLimitPurchase = profileData.NumOffersPurchased(_offer.id);
		bool isCharacterUnlocked = profileData.HasSeen(FTUESeenFlags.CharacterUnlock);
		// The pay button needs all of these: under the purchase limit, not past endTime, not IAP,
		// any special offer still available, and the character unlock seen. With purchaseLimit 3
		// and 3 purchases, it stays hidden.
		bool isAvailableForPurchase = (!_offer.isPurchaseLimited || numLimitPurchase < _offer.purchaseLimit) && 
									(!_offer.expires || _offer.endTime - ServerTime.Now > 0) && 
									!_offer.IsIAP();
		if(!String.IsNullOrEmpty(_offer.specialOfferId) && !_app.GetStoreManagerV2().IsSpecialOfferAvailable(_offer))
		{
			isAvailableForPurchase = false;
		}

		//purchase button
		if(isAvailableForPurchase && isCharacterUnlocked)
		{
			payButton.gameObject.SetActive(true);
			setAlpha(payButton.gameObject, 0f);
			TweenAlpha.Begin(payButton.gameObject, tweenInUITime, 1f);
		}
		
		//back button
		backButton.SetActive(true);
		skipButton.gameObject.SetActive(false);
		
		//show ftue after back button is shown
		if (_app.GetGlobalConfig().enableFTUE)
		{
			_app.GetFTUEManager().TriggerEvent("FirstGachaPurchaseBackOut");
		}
		// Moves from the current spot, then tweens back to backButtonDefaultPos so the button
		// rises into place.
		backButton.transform.localPosition -= new Vector3(0f, 100f);
		TweenPosition.Begin(backButton, tweenInUITime, backButtonDefaultPos);
		
		// Tween in top bar
		_topbarHub.gameObject.SetActive(true);
		_topbarHub.tweenInFromTop(tweenInUITime);
	}

	protected void Update()
	{
		// Spins the floater grid at floaterRotateSpeed degrees per second so floaters orbit the
		// vortex.
		rotateByDegree(floaterGrid.transform, Time.deltaTime * floaterRotateSpeed);
	}

	//Just like RewardPopupHub. Adding this here only because it has the ItemRewardIconHub in it.
	private bool AddSearchingForBanner(ItemRewardIconHub fragment, Reward r, int amount)
	{
		// Shards count through the owning character's shard total and materials by id and rank;
		// any other type logs an error and returns false without a banner. The banner is a
		// SearchingForGob copy under the card at y 50, showing current over desired via
		// "tf_found". It returns true only when a banner was made.
		int CurrentCount = 0;
		int DesiredCount = amount;

		if(r.Type == "Shard")
		{
			string charProtoId = _app.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(r.ID);
			HeroRankUpController RankUp = _app.GetHeroRankUpController();
			CurrentCount = RankUp.GetCurrentShards(charProtoId, _app.GetProfile());		
		}
		else if(r.Type == "Material")
		{
			HeroGearController GearController = _app.GetHeroGearController();
			CurrentCount = GearController.GetMaterialInventoryCount(r.ID, r.Rank, _app.GetProfile());
		}
		else
		{
			LoggingManager.LogError("RewardsPopupHub.AddSearchingForBanner: The reward type " + r.Type  + " is not handled");		
			return false;
		}

		//add a SearchingFor x/y to the bottom of this reward grid
		if(SearchingForGob != null)
		{
			GameObject searchGob = GameObject.Instantiate(SearchingForGob);
			searchGob.transform.SetParent(fragment.transform);
			searchGob.transform.localPosition = new Vector3(0f, 50f, 0f);
			searchGob.transform.localScale = Vector3.one;
			searchGob.SetActive(true);
			UILabel searchLabel = searchGob.GetComponent<UILabel>();
			searchLabel.text = _app.GetLocalizationManager().T("tf_found", new string[]{"num", CurrentCount.ToString(), "de", DesiredCount.ToString()});
			
			return true;
		}
		return false;
	}


	public bool HandleEvent(IEvent e)
	{
		// Starts the floaters, releases ShowFromRewards from its portal wait and requests the
		// first-reveal pause. Every event returns false.
		if (e.GetName().Equals(GachaMomentRoom.RoomEnterComplete))
		{
			StartCoroutine("ShowVortexFloaters");
			portalOpen = true;
			waitBeforeReveal = true;
		}

		if(e.GetName().Equals(Profile.CurrencyChangedEventName) || e.GetName().Equals(Profile.ProfileLoadedEventName))
		{			
			UpdateCurrencyButton();
		}
		
		return false;				
	}

	public void PurchaseButtonPressed()
	{
		// Rechecks the limit, the expiry (a timestamp of zero or less means no expiry) and
		// special-offer availability. On success it clears cards, starts the purchase and restarts
		// ShowFromRewards, which waits on the new transaction.
		int numLimitPurchase = _app.GetProfile().ProfileData.NumOffersPurchased(_offer.id);
		long expireTimestamp = _app.GetStoreManagerV2().GetSpecialOfferExpireTimestamp(_offer, _offer.endTime);
		bool isAvailableForPurchase = (!_offer.isPurchaseLimited || numLimitPurchase < _offer.purchaseLimit) && 
													   	(expireTimestamp <= 0 || expireTimestamp - ServerTime.Now > 0) &&
														!IsSpecialOfferAndUnavailable();

		if(isAvailableForPurchase)
		{
			ClearCards();
			payButton.gameObject.SetActive(false);
			_app.GetGachaPurchaseController().PurchaseOffer(_offer);
			StopCoroutine("ShowFromRewards");
			StartCoroutine("ShowFromRewards");
		}
		else
		{
			DebugUtils.Assert(false, "Error: Item cannot be bought");
		}
	}
	
	public void rotateByDegree(Transform obj, float degrees)
	{
		// Adds degrees around z by rebuilding the rotation from its Euler angles.
		var curEulerAngle = obj.localRotation.eulerAngles;
		var desiredRotation = curEulerAngle + new Vector3(0, 0, degrees);
		obj.localRotation = Quaternion.Euler(desiredRotation);
	}
	
	//have floaters fly in onenter and then not stop until go back		
	IEnumerator ShowVortexFloaters() 
	{
		// Runs only while masterLootTable has entries; if the loot tables have not arrived when
		// the portal opens, it exits at once and no floaters appear.
		while ( masterLootTable != null && masterLootTable.Count > 0)
		{
			while(numFloaters > maxFloaters)
			{
				yield return null;
			}
			
			//Create a float
			Reward rewardFloater = masterLootTable[UnityEngine.Random.Range(0, masterLootTable.Count)];
			
			GameObject card = Helpers.CreateItemUIElementForReward(_app, rewardFloater, floaterGrid, floaterGrid, Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, false).gameObject;
			
			card.transform.localScale = new Vector3(0.3f, 0.3f);
			rotateByDegree(card.transform, UnityEngine.Random.Range(0, 360));
			TintIcons(card, rewardFloater, iconTint);
			// A zero-length tween sets alpha to 0.2 at once.
			TweenAlpha.Begin(card, 0f, 0.2f);

			//hide the count and we'll manually make the item appear to bomb off the screen
			DisableCountLabel(card);
			
			//start the tween
			tweenFloater(card, floaterPeriod / 2, true, UnityEngine.Random.Range(0, 360));
			numFloaters++;

			// The first four floaters come every 0.05 to 0.15 s to fill the vortex quickly; later
			// ones come every 0 to 0.5 s.
			if(numFloaters > 4)
			{
				yield return TimeCache.WaitForSeconds(UnityEngine.Random.Range(0f, 0.5f));
			}
			else
			{
				yield return TimeCache.WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.15f));
			}

		}
		StopCoroutine("ShowVortextFloaters");
	}
	
	//has card come from far away to center of screen, or from center far away
	private void tweenFloater(GameObject g, float time, bool goingOut, float initAngle)
	{
		// The outward leg fades to 0.8, grows to 1x and moves floaterRadius along (sin, cos) of
		// the angle: 90 degrees moves (200, 0). The return leg fades to 0.2, shrinks to 0.3x and
		// moves by the opposite vector back to the start. The alreadyPlayed flag makes each finish
		// callback act once; the return leg destroys the card and lowers numFloaters so the
		// spawner can continue.
		Vector3 relocatePoint = Vector3.zero;

		//have card spawn far away from center in random angle
		float randomAngle = initAngle;
		
		TweenAlpha.Begin(g, time, goingOut ? .8f : .2f);
		TweenScale.Begin(g, time, goingOut ? Vector3.one : new Vector3(.3f, .3f));
		
		// Random relocate point so it appears to come from different direction
		float angleInRadians = randomAngle / 180 * Mathf.PI;
		relocatePoint = new Vector3(Mathf.Sin(angleInRadians), Mathf.Cos(angleInRadians)) * floaterRadius;
		relocatePoint = goingOut ? relocatePoint : -relocatePoint;
		TweenPosition position = TweenPosition.Begin(g, time, g.transform.localPosition + relocatePoint);
		position.animationCurve = (goingOut ? curveOut : curveIn);
		
		bool alreadyPlayed = false;
		position.AddOnFinished(new EventDelegate.Callback(() =>
		{
			if(!alreadyPlayed)
			{
				alreadyPlayed = true;
				if(goingOut)
				{
					tweenFloater(g, time, !goingOut, initAngle);
				}
				else
				{
					DestroyImmediate(g);
					numFloaters--;
				}
			}
		}));
	}
	
	private void TintIcons(GameObject card, Reward reward, Color tint)
	{
		// Currency icons are sprites and other rewards use a SmartUITexture, so each type tints a
		// different component.
		if(reward.Type == "Currency")
		{
			UISprite currencyIcon = card.GetComponentInChildren<UISprite>();
			if (currencyIcon != null)
			{
				currencyIcon.color = tint;
			}
		}
		else
		{
			SmartUITexture currencyIcon = card.GetComponentInChildren<SmartUITexture>();
			if (currencyIcon != null)
			{
				currencyIcon.color = tint;
			}
		}
	}

	public UILabel DisableCountLabel(GameObject card)
	{
		// Hides and returns the first child label named "Count", or returns null if none exists.
		UILabel[] labelsInCard = card.GetComponentsInChildren<UILabel>();
		for(int i = 0; i < labelsInCard.Length; i++)
		{
			if(labelsInCard[i] != null && labelsInCard[i].name == "Count")
			{
				labelsInCard[i].gameObject.SetActive(false);
				return labelsInCard[i];
			}
		}
		return null;
	}

	public void DisableBoxColliders(GameObject card)
	{
		BoxCollider[] cardBoxes = card.GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider c in cardBoxes)
		{
			c.enabled = false;
		}
	}
	
	public void EnableBoxColliders(GameObject card)
	{
		BoxCollider[] cardBoxes = card.GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider c in cardBoxes)
		{
			c.enabled = true;
		}
	}
	
	public void setAlpha(GameObject obj, float alpha)
	{
		// Only components on obj itself change; children keep their alpha.
		UISprite spriteBG = obj.GetComponent<UISprite>();
		if(spriteBG != null)
		{
			spriteBG.alpha = alpha;
		}
		
		SmartUITexture textureBG = obj.GetComponent<SmartUITexture>();
		if(textureBG != null)
		{
			textureBG.alpha = alpha;
		}
	}

	public bool IsSpecialOfferAndUnavailable()
	{
		return !String.IsNullOrEmpty(_offer.specialOfferId) && !_app.GetStoreManagerV2().IsSpecialOfferAvailable(_offer);
	}

	public void ClearCards()
	{
		// Both roots are cleared because flying card backgrounds sit under vortexCenter until they
		// land.
		FrameworkHelpers.ClearChildrenUnderRootObject(vortexCenter.transform);
		FrameworkHelpers.ClearChildrenUnderRootObject(rewardsGrid.transform);
		cards.Clear();
	}
	
	public class GachaMomentParams
	{	
		public string productID = string.Empty;		
		public bool purchaseItem = false;

		public List<Reward> Rewards;

		/// <summary>
		/// A null args, or a missing key, leaves the defaults: empty productID and purchaseItem
		/// false. Rewards is never read from JSON.
		/// </summary>
		public GachaMomentParams(Json.Value args) 
		{
			if(args == null)
			{
				return;
			}
			
			if(!args["productID"].IsNull)
			{
				productID = args["productID"].AsString;
			}

			if(!args["purchaseItem"].IsNull)
			{
				purchaseItem = args["purchaseItem"].AsBoolean;
			}
		}
	}
	
	private StoreManagerV2.StoreOffer _offer;	
	private RalveRen _app;
	private StoreManagerV2 _storeManager;
	public GachaMomentParams _data;
	private List<Reward> Rewards;
	/// <summary>
	/// Null until getMasterLootTable runs; ShowVortexFloaters draws from it.
	/// </summary>
	private List<Reward> masterLootTable;

	private UITopBarHub _topbarHub;
	
	public UIGrid rewardsGrid;
	public GameObject SearchingForGob;
	public GameObject vortexCenter;	//center of the grid of floaters
	public UIGrid floaterGrid;		//grid containing moving icons
	public UIScrollView RewardScrollList;


	/// <summary>
	/// Live floaters; incremented on spawn and decremented when a floater's return leg ends.
	/// </summary>
	private int numFloaters = 0;
	private bool portalOpen = false;
	/// <summary>
	/// Set true by RoomEnterComplete and cleared after the first reveal's pause.
	/// </summary>
	private bool waitBeforeReveal = false;

	private List<IEnumerator> tweenCRList;
}
