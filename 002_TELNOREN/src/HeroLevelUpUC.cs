using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// controls the hero level up rules and the xp item shopping cart
/// </summary>
public class HeroLevelUpUC : IEventListener
{

	#region Constructor and Destructor
	public HeroLevelUpUC()
	{
	}
	#endregion

	#region Public Variables - Accessors
	/// <summary>
	/// Gets the inventory map.
	/// </summary>
	/// <value>The inventory map.</value>
	public Dictionary<string, XpItemData> InventoryXpItem { get; private set;}

	/// <summary>
	/// Sums the XP every carted stack gives this character, damage-type bonus included; an empty
	/// cart gives 0.
	/// </summary>
	public long AppliedXP (string characterProtoId){
		long appliedXP = 0;
		foreach ( KeyValuePair<string,XpItemData> kvp in InventoryXpItem ) {
			if ( kvp.Value.ShoppingCartCount >0 ) {
				appliedXP = appliedXP+GetAmountXPFromItem(characterProtoId,kvp.Key)*kvp.Value.ShoppingCartCount;
			}
		}
		return appliedXP;
	}

	/// <summary>
	/// Only one item is flagged at a time; an ID matching no key clears every flag.
	/// </summary>
	public void SetSelected (string xpItemProtoId){
		foreach ( KeyValuePair<string,XpItemData> kvp in InventoryXpItem ) {
			kvp.Value.IsSelected = xpItemProtoId == kvp.Key;
		}

		_eventManager.TriggerEvent (new ObjectEvent("UpdateShoppingCart",xpItemProtoId));
	}
	#endregion


	#region Public methods
	/// <summary>
	/// Setup the controller with its event manager and data sources.
	/// </summary>
	/// <param name="eventManager">Event manager.</param>
	/// <param name="dataIndex">Data index.</param>
	/// <param name="protoDB">Prototype database.</param>
	/// <param name="profile">Profile.</param>
	/// <param name="progressionData">Progression data.</param>
	public void Setup( EventManager eventManager,CharacterAttributeIndex dataIndex, ProtoDBManager protoDB, Profile profile, ProgressionDataManager progressionData )
	{
		_profile = profile;
		_eventManager = eventManager;
		_progressionData = progressionData;
		_protoDB = protoDB;
		InventoryXpItem = new Dictionary<string, XpItemData>();

		_eventManager.AddListener( this, "InventoryChanged" );
	}

	/// <summary>
	/// Syncs the cart with the profile inventory: stacks that vanished drop to zero, shrunken
	/// stacks clamp the cart count, new stacks join with an empty cart.
	/// </summary>
	private void UpdateXpItemDictionnary(){
		Dictionary<string,int> xpItemProfile = _profile.InventoryManager.XPItems.Items;

		// Entries are never removed here, so a stack used up stays in the map with TotalCount 0.
		foreach( string key in InventoryXpItem.Keys){

			if (!xpItemProfile.ContainsKey(key)){
				InventoryXpItem[key].TotalCount = 0;
				InventoryXpItem[key].ShoppingCartCount = 0;
				_eventManager.TriggerEvent (new ObjectEvent("UpdateShoppingCart", key));
			}
		}
		foreach( KeyValuePair<string,int> kvp in xpItemProfile ) {
		
			if (InventoryXpItem.ContainsKey(kvp.Key)){
				InventoryXpItem[kvp.Key].TotalCount = kvp.Value;
				// A cart count above what is owned would charge and apply items the player no
				// longer has.
				if(InventoryXpItem[kvp.Key].TotalCount < InventoryXpItem[kvp.Key].ShoppingCartCount){
					InventoryXpItem[kvp.Key].ShoppingCartCount = InventoryXpItem[kvp.Key].TotalCount;
					_eventManager.TriggerEvent (new ObjectEvent("UpdateShoppingCart", kvp.Key));
				}
			}
			else{
				// ShoppingCartCount starts at 0 for newly seen items.
				InventoryXpItem.Add(kvp.Key, new XpItemData { TotalCount = kvp.Value, ProtoId = kvp.Key,  ShoppingCartCount = 0});
			}
		}
		_eventManager.TriggerEvent (new ObjectEvent("GeneralUpdate", null));
	}


	public bool HandleEvent (IEvent evt)
	{
		if (evt.GetName () == "InventoryChanged") {
			UpdateXpItemDictionnary ();
		}
		// Returning false leaves the event open to other listeners.
		return false;
	}

	/// <summary>
	/// Teardowns this instance.
	/// </summary>
	public void Teardown()
	{
		InventoryXpItem.Clear();
		if (RalveRen.Instance != null) {
			RalveRen.Instance.GetEventManager().DetachListener(this, "InventoryChanged");
		}
	}

	public int GetCurrentCharacterLevel (string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		return characterInstance.Level;
	}

	/// <summary>
	/// Walks the level table with the carted XP, starting from the XP already earned toward the
	/// current level, and stops at the cap even when XP is left over.
	/// </summary>
	public int GetPotentialCharacterLevel(string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		int level = characterInstance.Level;
		int maxLevel = characterInstance.GetMaxLevel(_progressionData, _profile); 
		long applyXP = AppliedXP(characterProtoId);
		long toPassLevel = characterInstance.GetXPToPassLevel (_progressionData, level);
		// The first step only needs what remains of the current level, e.g. 100 to pass minus 40
		// held leaves 60.
		toPassLevel -= characterInstance.XP;

		while (applyXP >= toPassLevel) {
			if(level >= maxLevel ){
				break;
			}
			level ++;
			applyXP -=toPassLevel;
			toPassLevel = characterInstance.GetXPToPassLevel (_progressionData, level);

		}
		return level;
	}
	public BattleManager.DamageType GetDamageType( string characterProtoId){

		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		return characterInstance.GetDamageType();
	}

	/// <summary>
	/// XP still needed after the cart is applied to reach the cap; 0 when the cart already reaches
	/// it.
	/// </summary>
	public long XPToMaxLevel( string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		int level = characterInstance.Level;
		int potentialLevel =GetPotentialCharacterLevel (characterProtoId);
		int maxlevel = characterInstance.GetMaxLevel(_progressionData, _profile); 
		long currentXP = characterInstance.XP + AppliedXP(characterProtoId);
		// Once the cart crosses a level, progress resets, so the leftover inside the new level is
		// used instead of the raw sum.
		if (level != potentialLevel) {
			currentXP = GetPotentialXP (characterProtoId);
		}
		long t = 0;
		if (potentialLevel < maxlevel) {
			for (int i = potentialLevel; i < maxlevel; i++) {
				t = t + characterInstance.GetXPToPassLevel (_progressionData, i);
			}
			t -= currentXP;
		}
		return t;
	}

	/// <summary>
	/// XP needed to reach the cap ignoring the cart, e.g. levels costing 100 and 200 with 40 held
	/// gives 260.
	/// </summary>
	public long RawXPToMaxLevel (string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		int level = characterInstance.Level;
		int maxlevel = characterInstance.GetMaxLevel(_progressionData, _profile); 
		long currentXP = characterInstance.XP;
		long t = 0;
		for (int i = level; i < maxlevel; i ++) {
			t = t + characterInstance.GetXPToPassLevel (_progressionData, i);
		}
			t = t - currentXP;

		return t;
	}

	public long CurrentCharacterXP (string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		return characterInstance.XP + AppliedXP (characterProtoId);
	}

	/// <summary>
	/// XP held inside the level reached after applying the cart; it resets to 0 on every level
	/// passed and is 0 at the cap.
	/// </summary>
	public long GetPotentialXP (string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		int level = characterInstance.Level;
		int maxLevel = characterInstance.GetMaxLevel(_progressionData, _profile); 
		long applyXP = AppliedXP(characterProtoId);
		long toPassLevel = characterInstance.GetXPToPassLevel (_progressionData, level);
		toPassLevel -= characterInstance.XP;
		long potentialXP = characterInstance.XP;
		while (applyXP >= toPassLevel) {
			if(level >= maxLevel ){
				break;
			}
			level++;
			potentialXP = 0;
			applyXP -=toPassLevel;
			toPassLevel = characterInstance.GetXPToPassLevel (_progressionData, level);
		}
		potentialXP += applyXP; 
		if (level == maxLevel) {
			potentialXP = 0;
		}
		return potentialXP;
	}
	public long MaxXpForLevel(string characterProtoId, int level ){
		CharacterInstance characterInstance = GetCharacterInstance (characterProtoId);
		return characterInstance.GetXPToPassLevel (_progressionData, level);
	}


	/// <summary>
	/// This public entry fires the same cart and inventory-panel events as the private method.
	/// </summary>
	public void UpdateXpItemShoppingCartCount (string characterProtoId, string xpItemProtoId, int quantityToApply){
		updateXpItemShoppingCartCount( characterProtoId,  xpItemProtoId,  quantityToApply);
	}
	/// <summary>
	/// Updates the xp item shopping cart count.
	/// </summary>
	/// <param name="characterProtoId">Character proto identifier.</param>
	/// <param name="xpItemProtoId">Xp item proto identifier.</param>
	/// <param name="quantityToApply">Quantity to apply.</param>
	private void updateXpItemShoppingCartCount (string characterProtoId, string xpItemProtoId, int quantityToApply){
		// An unchanged count returns early so no events fire.
		if (InventoryXpItem[xpItemProtoId].ShoppingCartCount == quantityToApply) {
			return;
		}
		int oldCount = InventoryXpItem [xpItemProtoId].ShoppingCartCount;
		InventoryXpItem [xpItemProtoId].ShoppingCartCount = quantityToApply;

		// Added/Removed events fire only on the zero boundary; Added/Removed-to-panel fire only
		// when the count reaches or leaves the full stack.
		if (oldCount == 0) {_eventManager.TriggerEvent (new ObjectEvent("AddedToShoppingCart", xpItemProtoId));}
		else {
			if (quantityToApply == 0) {_eventManager.TriggerEvent (new ObjectEvent("RemovedToShoppingCart", xpItemProtoId));}
		}

		if (quantityToApply == InventoryXpItem [xpItemProtoId].TotalCount) {_eventManager.TriggerEvent (new ObjectEvent("RemovedToInventoryPanel", xpItemProtoId));}

		else{
			if (oldCount == InventoryXpItem [xpItemProtoId].TotalCount) {	_eventManager.TriggerEvent (new ObjectEvent("AddedToInventoryPanel", xpItemProtoId));
			}
		}
		_eventManager.TriggerEvent (new ObjectEvent("UpdateShoppingCart", xpItemProtoId));
	}

	public void ResetShoppingCart(string characterProtoId){
		foreach( KeyValuePair<string,XpItemData> kvp in InventoryXpItem) {
			updateXpItemShoppingCartCount(characterProtoId, kvp.Key, 0);
			}
	}

	public class LevelUpData{
		public int prevLevel;
		public int currentLevel;
		public long prevXpAmount;
		public long currentXpAmount;
	}
	/// <summary>
	/// Level and XP are captured before the request so the LevelUpApplyXP event can report both
	/// before and after values.
	/// </summary>
	public void ApplyXPToCharacter (string characterProtoId)
	{
		CharacterInstance character = GetCharacterInstance(characterProtoId);
		int oldCharacterLevel = character.Level;
		LevelUpData levelUpData = new LevelUpData () {
			prevLevel = character.Level,
			prevXpAmount = character.XP,				
		};

		var successHandler = new System.Action<Json.Value> ( 
			result => { 
				//apply to profile
				character = GetCharacterInstance(characterProtoId);
				bool hasLevelUp = character.Level > oldCharacterLevel;
				ResetShoppingCart(characterProtoId);
				levelUpData.currentLevel = character.Level;
				levelUpData.currentXpAmount = character.XP;
				ResetShoppingCart(characterProtoId);
				_eventManager.TriggerEvent(new ObjectEvent("LevelUpApplyXP",levelUpData));
				//handle hero level up
				if (hasLevelUp) {
					_eventManager.TriggerEvent(new ObjectEvent("LevelUp",null));
				}
			}
		);

		var errorHandler = new System.Action<string>( 
			errorMessage => { 
				_eventManager.TriggerEvent(new ObjectEvent("LevelUpTransactionFailed", errorMessage));
			}
		);

		// An empty cart skips the server call and runs the success path at once, so listeners
		// still get LevelUpApplyXP.
		if ( !IsShoppingCartEmpty()) {
			Currency currency = GetCurrencyForShoppingCart (characterProtoId);
			List<Currency> currencies = new List<Currency> () { currency };
			_profile.PerformApplyXPItemsToHero (character.ID, InventoryXpItem, currencies, successHandler, errorHandler);
		} else {
			successHandler (null);
		}
	}


	public bool IsShoppingCartEmpty ()
	{
		foreach( KeyValuePair<string,XpItemData> kvp in InventoryXpItem) {
			if ( kvp.Value.ShoppingCartCount > 0 ) {
				return false;
			}
		}

		return true;
	}


	/// <summary>
	/// Gets the shopping cart price.
	/// </summary>
	/// <returns>The shopping cart price.</returns>
	/// <param name="characterProtoId">Character proto identifier.</param>
	private int GetShoppingCartPrice (string characterProtoId){
		int SCQuantity = 0;
		long remainingXP = RawXPToMaxLevel (characterProtoId);
		CharacterPrototype characterProto = _protoDB.GetPrototype<CharacterPrototype>(characterProtoId);

		var itemList = new List<KeyValuePair<string, XpItemData>>();
		foreach( KeyValuePair<string,XpItemData> kvp in InventoryXpItem) {
			itemList.Add(kvp);
		}

		itemList.Sort((a,b)=>{
			// XP items that apply DamageTypeBonus take priority.
			// Verify if item a is of the same damage type as the character.
			XPItemPrototype aItemProto = GetXPItemPrototype(a.Key);
			XPItemPrototype bItemProto = GetXPItemPrototype(b.Key);

			if ((aItemProto.DamageType == characterProto.damageType) &&
				(bItemProto.DamageType != characterProto.damageType)) {
				return -1;
			}
			else if ((aItemProto.DamageType != characterProto.damageType) &&
				(bItemProto.DamageType == characterProto.damageType)) {
				return 1;
			}

			// Sort by descending XP value.
			return Math.Sign(bItemProto.XPValue - aItemProto.XPValue);
		});

		// Go through each stack of XP items that is in the shopping cart to compute the total cost.
		foreach( KeyValuePair<string,XpItemData> kvp in itemList) {
			string xpItemProtoId = kvp.Key;
			int xpItemQuantity = kvp.Value.ShoppingCartCount;

			XPItemPrototype xpItemProto = GetXPItemPrototype(xpItemProtoId);

			// Compute the price one XP item at a time.
			for (int i = 0; i < xpItemQuantity; i++) {
				if (remainingXP <= 0) {
					break;
				}

				long amountXpItemXP = GetAmountXPFromItem(characterProto.damageType, xpItemProto);

				// Only count the portion of the XP that will not be wasted
				long usefulXP = Math.Min(amountXpItemXP, remainingXP);
				// Charge the base XP share of the useful amount, so a full item costs its base XP.
				long chargedXP = amountXpItemXP > 0 ? usefulXP * xpItemProto.XPValue / amountXpItemXP : 0;

				// Compute the SC price of the XP amount of *that specific XP item*.
				int itemSCCost = Helpers.RoundToInt(chargedXP * xpItemProto.XPSCRatio);
				SCQuantity += itemSCCost;

				remainingXP -= usefulXP;
			}

			if (remainingXP <= 0) {
				break;
			}
		}

		return SCQuantity;
	}

	/// <summary>
	/// The cart is paid in HeroPoints only.
	/// </summary>
	public bool CanAffordShoppingCart (string characterProtoId){
		int shoppingCartQuantity = GetShoppingCartPrice (characterProtoId);
		List<Currency> currencies = new List<Currency> ();
		currencies.Add(new Currency(Currency.HeroPoints, shoppingCartQuantity));
		return _profile.CanAfford (currencies);
	}

	public Currency GetCurrencyForShoppingCart(string characterProtoId){
		return new Currency (Currency.HeroPoints, GetShoppingCartPrice (characterProtoId));
	}

	/// <summary>
	/// Item XP for this hero, including the damage-type bonus when the types match.
	/// </summary>
	public long GetAmountXPFromItem(string characterProtoId, string xpItemProtoId){
		CharacterPrototype characterProto = _protoDB.GetPrototype<CharacterPrototype>(characterProtoId);
		XPItemPrototype xpItemProto = GetXPItemPrototype(xpItemProtoId);
		return GetAmountXPFromItem(characterProto.damageType, xpItemProto);
	}

	private int GetPriceForXpItem( string xpItemProtoId,int itemCount)
	{
		XPItemPrototype xpItemData = GetXPItemPrototype (xpItemProtoId);
		return GetPriceForXpItem (xpItemData, itemCount);
	}
	private int GetPriceForXpItem( XPItemPrototype xpItemData,int itemCount)
	{
		// The price of the whole count is rounded once, unlike the per-item rounding used for the
		// cart.
		return Helpers.RoundToInt (xpItemData.XPValue * itemCount * xpItemData.XPSCRatio);
	}

	/// <summary>
	/// Autoselects the XP items from inventory for a given character.
	/// </summary>
	/// <param name="characterProtoId">The character prototype ID.</param>
	public Dictionary<string, int> AutoSelect(string characterProtoId)
	{
		ResetShoppingCart(characterProtoId);

		Dictionary<string, int> applyList = GenerateApplyAllXPItemsList(characterProtoId);
		foreach (string key in applyList.Keys)
		{
			UpdateXpItemShoppingCartCount(characterProtoId, key, applyList[key]);
		}

		return applyList;
	}

	/// <summary>
	/// Determines whether this instance has enough xP to cover the current level up.
	/// </summary>
	/// <returns><c>true</c> if this instance has enough xP to cover the current level up; otherwise, <c>false</c>.</returns>
	/// <param name="characterProtoId">Character proto identifier.</param>
	public bool HasEnoughXPToCoverLevelUp( string characterProtoId ){
		// Uses the level the cart would reach, so it checks whether owned items cover the next
		// level from there.
		long xpToNextLevel = MaxXpForLevel(characterProtoId,GetPotentialCharacterLevel(characterProtoId));

		// if we are at max level, no need to do more
		if (xpToNextLevel == 0) { return true; }

		// get the character damage type 
		CharacterPrototype characterProto = _protoDB.GetPrototype<CharacterPrototype>(characterProtoId);

		long totalXpToPass = 0;
		// if we are not at max level, increment the total potential available xp from what we have in inventory
		foreach (KeyValuePair<string,XpItemData> kvp in InventoryXpItem) {
			XPItemPrototype xpData = GetXPItemPrototype(kvp.Key);
			// Counts all owned items, not only carted ones, and stops as soon as the sum is
			// reached.
			totalXpToPass += kvp.Value.TotalCount * GetAmountXPFromItem(characterProto.damageType, xpData);
			if( totalXpToPass >= xpToNextLevel )
			{
				return true;
			}
		}
		return false;
	}

	

	/// <summary>
	/// Gets the quantity.
	/// </summary>
	/// <returns>The quantity.</returns>
	/// <param name="xpItemProtoId">Xp item proto identifier.</param>
	private int GetQuantity(   string xpItemProtoId  )
	{
		return _profile.InventoryManager.XPItems.GetItemStackCount (xpItemProtoId);
	}

	/// <summary>
	/// Gets the quantity applied.
	/// </summary>
	/// <returns>The quantity applied.</returns>
	/// <param name="xpItemProtoId">Xp item proto identifier.</param>
	private int GetQuantityApplied(   string xpItemProtoId  )
	{
		var applied = 0;
		if( InventoryXpItem.ContainsKey( xpItemProtoId ) )
		{
			applied = InventoryXpItem[ xpItemProtoId ].ShoppingCartCount;
		}		
		
		return applied;
	}
	/// <summary>
	/// GetQuantityToMaxLevel
	/// </summary>
	/// <param name="characterProtoId">The character unique prototype ID.</param>
	/// <param name="xpItemProtoId">The XP item unique prototype ID.</param>
	public int GetQuantityToMaxLevel(string characterProtoId, string xpItemProtoId)
	{
		long xpToMax = XPToMaxLevel(characterProtoId);
		long xpItemForSorting = GetAmountXPFromItem(characterProtoId, xpItemProtoId);
		int applied = GetQuantityApplied(xpItemProtoId);
		// Adds this item's carted XP back so the result is a total count rather than an extra
		// amount.
		xpToMax += applied * xpItemForSorting;
		if (xpToMax <= 0)
		{
			return 0;
		}

		int itemQuantity = GetQuantity(xpItemProtoId);
		for (int i = 0; i < itemQuantity; i++)
		{
			xpToMax -= xpItemForSorting;
			if (xpToMax <= 0)
			{
				return i + 1;
			}
		}
		return itemQuantity;
	}

	public XPItemPrototype GetXPItemPrototype(string xpItemProtoId)
	{
		return _protoDB.GetPrototype<XPItemPrototype>(xpItemProtoId);
	}
	#endregion

#region Private Variables
	private Profile _profile;
	private EventManager _eventManager;
	private ProgressionDataManager _progressionData;
	private ProtoDBManager _protoDB;

	#endregion



	/// <summary>
	/// Gets the character instance.
	/// </summary>
	/// <returns>The character instance.</returns>
	CharacterInstance GetCharacterInstance( string characterProtoID ){
		return _profile.CharacterManager.GetCharacterByProtoId( characterProtoID );
	}

	public bool IsMaxLevel( string characterProtoId ){
		CharacterInstance characterInstance = GetCharacterInstance( characterProtoId );
		int maxLevel = characterInstance.GetMaxLevel( _progressionData, _profile );
		return characterInstance.Level == maxLevel;
	}

	public int GetMaxLevel (string characterProtoId){
		CharacterInstance characterInstance = GetCharacterInstance( characterProtoId );
		return characterInstance.GetMaxLevel( _progressionData, _profile );
	}

	/// <summary>
	/// Generates the apply all xp items list.
	/// </summary>
	/// <returns>The apply all xp items list.</returns>
	/// <param name="characterProtoId">Character proto identifier.</param>
	private Dictionary<string,int> GenerateApplyAllXPItemsList( string characterProtoId ){
		CharacterInstance characterInstance = GetCharacterInstance( characterProtoId );
		long applyXP = XPToMaxLevel(characterProtoId); // this is xp remaining to apply

		// create a sorted list of xp items from profile that will be used to validate if we have enough xp items to cover the need to level up
		Dictionary<string,int> inventoryXpItems = _profile.InventoryManager.XPItems.Items;
		List<XPItemPrototype> sortedXPItemList = new List<XPItemPrototype>(  );

		// when sorting, the rule is as follow
		//  if the xp item has more xp applied to the hero than other xp item, it will have a positive sorting 
		BattleManager.DamageType characterDamageType = characterInstance.GetDamageType();

		long tempXPValueAtIndexSelf = 0;
		long tempXPValueAtIndexOther = 0;
		


		foreach( KeyValuePair<string,int> kvp in inventoryXpItems ) {
			int itemQuantity = kvp.Value; 
			if( itemQuantity > 0)
			{
				XPItemPrototype xpItemData = GetXPItemPrototype(kvp.Key);
				
				sortedXPItemList.Add( xpItemData );
			}
		}

		// The comparer writes to shared locals, so those values are only valid inside one
		// comparison.
		sortedXPItemList.Sort((x,y)=>{
			// check if the item gives the most xp regardin the xp bonus for the class
			tempXPValueAtIndexSelf = GetAmountXPFromItem(characterDamageType, x);
			tempXPValueAtIndexOther = GetAmountXPFromItem(characterDamageType, y);
			if (x.DamageType == y.DamageType) {
				return tempXPValueAtIndexSelf.CompareTo(tempXPValueAtIndexOther) * -1;
			}
			else {
				if (x.DamageType == characterDamageType) { return -1;}
				else {
					if (y.DamageType == characterDamageType){ return 1;}
					else {
						if (x.DamageType == BattleManager.DamageType.DamageTypeD){ return -1;}
						else {
							if (y.DamageType == BattleManager.DamageType.DamageTypeD){ return 1;}
							else {
								return tempXPValueAtIndexSelf.CompareTo(tempXPValueAtIndexOther) * -1;

							}
						}
					}
				}
			}
		});

		Dictionary<string,int> applyList = new Dictionary<string, int>();


		// iterate over inventory xp item
		// for each xp item return attributable xp 
		// compare int with xp to level , remove xp items 
		// and keep a list of xp items to recommend 
		long remainingXPNeeded = applyXP;

		long oldXPValueAtIndex;

		for( int index = 0; index < sortedXPItemList.Count; index++  ) {
			XPItemPrototype xpItemData = sortedXPItemList[index];
			// CALCULATE THE OLD AMOUNT AT THIS INDEX
			oldXPValueAtIndex = GetAmountXPFromItem(characterDamageType, xpItemData);

			// skip if we already have enough
			if (remainingXPNeeded <=0) continue;
			

			// get the min number of xpItem we need to cover this xp amount
			long estimateNumberbNeeded = System.Math.Max(1, Mathf.CeilToInt((float)remainingXPNeeded/((float)oldXPValueAtIndex)));

			// clamp this value with how many we actually have 
			int applyCount =  Mathf.Min( (int)estimateNumberbNeeded, inventoryXpItems[ xpItemData.ProtoID ] );
			long actuallyApply = oldXPValueAtIndex*applyCount;

			remainingXPNeeded -= actuallyApply;
			applyList[ xpItemData.ProtoID ] = applyCount;

			
		}


		return applyList;
	}

	private long GetAmountXPFromItem(BattleManager.DamageType characterDamageType, XPItemPrototype xpItemProto){
		long xpRatio = xpItemProto.XPValue;
		if (characterDamageType == xpItemProto.DamageType) {
			// The bonus is a fraction of base XP, e.g. 100 XP with a 0.5 bonus gives 150.
			xpRatio += Helpers.RoundToInt(xpItemProto.XPValue * xpItemProto.DamageTypeBonus);
		}
		return xpRatio;
	}


	public bool IsWastingHalfXpItem(string characterProtoId, string xpItemProtoId)
	{
		long gapToLevelUp = GetAmountXPFromItem(characterProtoId, xpItemProtoId);
		long remainingXp = XPToMaxLevel(characterProtoId);
		// True when the remaining need is under half of one item's XP.
		return (remainingXp < (gapToLevelUp / 2f));
	}
}
