/*
 * Turns game actions into analytics events. Most public methods pick an event name, three subtype
 * strings, an integer value and the player level. They start a JSON payload from DefaultExtraData
 * and pass everything to Track. Track always sends a counter event; when the payload holds a
 * non-empty wbaData object, it also stamps identity fields onto that object and sends it as a
 * second event. Setup must run before any tracking, since it caches the managers, profile,
 * prototype database and device identity that payloads read. Several methods send one event per
 * cost currency, per reward or per PvP side.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using Json;
using Xenon;
using UnityEngine;

/// <summary>
/// Each instance keeps the references cached by Setup. A tracking call on an instance that was
/// never set up, or that has been torn down, reaches a null analytics manager inside Track. The
/// string constants below are the only static state.
/// </summary>
public class TrackingManager
{
	/// <summary>
	/// Values for Track's first subtype slot. Battle methods put st1Pve or st1Pvp in the third slot
	/// depending on whether the battle is PvP. st1Tutorial replaces st1Battle or "GM" as the first
	/// subtype when the current battle is a fake one.
	/// </summary>
	public static readonly string st1Battle = "battle";
	public static readonly string st1Pvp = "pvp";
	public static readonly string st1Pve = "pve";
	public static readonly string st1SeenFlag = "seenflag_set";
	public static readonly string st1Event = "event";
	public static readonly string st1Economy = "economy";
    public static readonly string st1Tutorial = "tutorial";
	public static readonly string st1Navigation = "navigation";

	/// <summary>
	/// Values for the second and third subtype slots. st2Default is simply the empty string.
	/// </summary>
	public static readonly string st2Default = string.Empty;
    public static readonly string st2Store = "store";
	public static readonly string st2Fusion = "fusion_rank_up";
	public static readonly string st2Talentree = "talent_tree";

	public static readonly string st3CardRoom = "card_room";
    public static readonly string st2Card = "card";
	public static readonly string st3Drop = "drop";
    public static readonly string st1General = "general";
    public static readonly string st2GameCenter = "gamecenter";

	/// <summary>
	/// Event-name values. TrackSocialAuth sends nGoogle_play as its event name and also as the
	/// social_id in its wbaData.
	/// </summary>
	public static readonly string nEditor = "editor";
	public static readonly string nGoogle_play = "google_play";
    
    /// <summary>
    /// First subtype shared by the alliance add, remove and disband events at the end of the class.
    /// </summary>
    public static readonly string st1Alliance = "alliance";
    
    /// <summary>
    /// TrackPurchase writes method.ToString() into the payload's sub3. The member names themselves,
    /// such as item_purchase, therefore become report values, and renaming a member changes the
    /// data sent.
    /// </summary>
    public enum SpendMethod
    {
        store,
        talent_tree,
        character_upgrade,
        item_upgrade,
        item_purchase,
        revive
    };

    /// <summary>
    /// Application root set by Setup. DefaultExtraData checks it for null, but most other methods
    /// call through it directly.
    /// </summary>
    private RalveRen _app;
    private ProtoDBManager protoDB = null;
    private AnalyticsManager _analyticsManager;
    private UserAcquisitionManager _userAcquisitionManager;
    private CampaignManager _campaignManager;
    private Profile profile = null;
    /// <summary>
    /// Identity UUID read once from the transaction engine in Setup. It is copied into every
    /// DefaultExtraData payload as uuid and from there into wbaData by Track.
    /// </summary>
    private string uuid;
    /// <summary>
    /// Computed once in Setup and reported as isJacked. Track copies it to is_jacked, or sends
    /// false when the payload lacks it.
    /// </summary>
    private bool _isDeviceJacked;
    /// <summary>
    /// Parameters of the open superteam screen, set and cleared by SuperteamUIControllerActive and
    /// SuperteamUIControllerDeActive. InsufficientCurrency reads them to tie a currency shortfall
    /// to a battle.
    /// </summary>
    private SuperteamUI2Controller.SuperteamScreenParams activeParams = null;
    /// <summary>
    /// Both version strings start empty, so payloads carry empty platform_id and transaction_id
    /// until SetPlatformVersion and SetTransactionVersion run.
    /// </summary>
    private string _platformId = string.Empty;
    private string _transactionId = string.Empty;

    private string logOut => string.Empty;
		
	/// <summary>
	/// Caches the app's services. Every Track call needs _analyticsManager, and most payloads need
	/// profile and uuid, so this must precede any tracking. The transaction engine identity is read
	/// here, so the network layer must already be available when Setup is called.
	/// </summary>
	public void Setup(RalveRen app)
	{
		_app = app;
		_analyticsManager = app.GetAnalyticsManager();
        _userAcquisitionManager = app.GetUserAcquisitionManager();
        _campaignManager = app.GetCampaignManager();
        protoDB = app.GetProtoDB();
        profile = app.GetProfile();
		_isDeviceJacked = JackedUtilities.isDeviceJacked(null);
		uuid = app.GetAlvitiaNet().TransactionEngine.Identity.UUID;

		// Loads the fingerprint text asset and hands its text to the AvroWrapper instance. If
		// Resources.Load finds no asset it returns null and reading .text throws. The catch only
		// logs the message, so Setup still completes with all services cached.
		TextAsset wbaFingerprintFile = null;
		try
		{
			wbaFingerprintFile = (TextAsset)Resources.Load(Files.talraTecFingerprintFile, typeof(TextAsset));

			selvavia.AvroWrapper.instance.ParseFingerprintFile(wbaFingerprintFile.text);
		}
		catch (Exception ex)
		{
			LoggingManager.Log(ex.Message);
		}
		finally
		{
			// Unloads the asset whether or not parsing threw, so the text asset does not stay
			// loaded after Setup.
			if (wbaFingerprintFile != null)
			{
				Resources.UnloadAsset(wbaFingerprintFile);
				wbaFingerprintFile = null;
			}
		}
	}

	/// <summary>
	/// Stored and written into each later DefaultExtraData payload as transaction_id. Payloads
	/// built before this call carry the previous value.
	/// </summary>
	public void SetTransactionVersion(string transactionVersion)
	{
		_transactionId = transactionVersion;
	}

	/// <summary>
	/// Stored and written into payloads as platform_id, which Track also copies into wbaData.
	/// </summary>
	public void SetPlatformVersion(string platformVersion)
	{
		_platformId = platformVersion;
	}

	/// <summary>
	/// Drops references to the services, prototype database and profile. uuid, the device flag and
	/// the version strings are kept. After this, Track reaches a null analytics manager, so no
	/// tracking call should follow until Setup runs again.
	/// </summary>
	public void Teardown()
	{
        profile = null;
		_analyticsManager = null;
		_userAcquisitionManager = null;
        _campaignManager = null;
        protoDB = null;
		_app = null;
	}

    /// <summary>
    /// Builds a flat string map: one entry per currency reported by ForeachCurrency, keyed by its
    /// name, plus level, IsWBIDLoggedIn and MajorUpdate. Dictionary.Add throws on a repeated key,
    /// so a currency named like one of the three fixed keys would abort the update before anything
    /// is sent.
    /// </summary>
    public void UpdateUserProperties(ProfileData profileData)
    {
        Dictionary<string, string> attributes = new Dictionary<string, string>();

        profileData.ForeachCurrency((string key, long value) => attributes.Add(key, value.ToString()));
        attributes.Add("level", profileData.Level.ToString());
        attributes.Add("IsWBIDLoggedIn", profileData.IsWBIDLoggedIn.ToString());
        attributes.Add("MajorUpdate", profileData.MajorUpdate.ToString());

        _analyticsManager.UpdateUserProperties(attributes);
    }

	/// <summary>
	/// Every event goes through here. The payload is serialized first and sent as a counter event
	/// with name, value, subtypes and level. Then, if data holds a wbaData object with at least one
	/// member, identity fields are filled into that object and it is sent through
	/// TrackEventCounter2. Serialization happens before those fields are added, so the counter
	/// event's JSON does not contain them.
	/// </summary>
	protected void Track(string n, string st1, string st2, string st3, int v, byte l, Json.Value data)
	{
        _analyticsManager.TrackEventCounter(n, v, st1, st2, st3, string.Empty, string.Empty, Json.Writer.Write(data), l);

        Json.Value wbaData = Factory.CreateObject();
        wbaData = data["wbaData"];

        // This enrichment reads profile.ID without a null check, so any event carrying wbaData
        // needs the profile cached by Setup.
        if (wbaData.Size > 0)
        {
            if (String.IsNullOrEmpty(profile.ID))
            {
                wbaData["profile_id"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["profile_id"] = Factory.CreateString(profile.ID);
            }

            // The device identifier is read twice. A null or empty one is sent as an empty string.
            if (String.IsNullOrEmpty(TELNORENUtilities.DeviceIdentifier()))
            {
                wbaData["device_id"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["device_id"] = Factory.CreateString(TELNORENUtilities.DeviceIdentifier());
            }

            // The camelCase keys written by DefaultExtraData are copied into snake_case keys here.
            // A payload not built from DefaultExtraData, such as GlobalTrack's default empty
            // object, gets empty strings instead, or false for is_jacked.
            if (data["uuid"].IsEmpty)
            {
                wbaData["uuid"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["uuid"] = data["uuid"];
            }

            if (data["platform_id"].IsEmpty)
            {
                wbaData["platform_id"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["platform_id"] = data["platform_id"];
            }

            if (data["isJacked"].IsEmpty)
            {
                wbaData["is_jacked"] = Factory.CreateBoolean(false);
            }
            else
            {
                wbaData["is_jacked"] = data["isJacked"];
            }

            if (data["buildVersion"].IsEmpty)
            {
                wbaData["build_version"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["build_version"] = data["buildVersion"];
            }

            if (data["socialId"].IsEmpty)
            {
                wbaData["social_id"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["social_id"] = data["socialId"];
            }

            // platform_type is fixed to android whatever device the code runs on.
            string platformType = "android";
            wbaData["platform_type"] = Factory.CreateString(platformType);

            _analyticsManager.TrackEventCounter2(wbaData);
        }
	}
		
	/// <summary>
	/// Generic entry for events with no dedicated method; v, subtypes and level default to 0 and
	/// empty. A null data becomes an empty object without any DefaultExtraData fields. Only the
	/// PhaseGameInit name gets a wbaData object, sent as applaunch. Other names take Track's second
	/// send path only if the caller's data already holds wbaData.
	/// </summary>
	public void GlobalTrack(string n, int v = 0, string st1 = "", string st2 = "", string st3 = "", Json.Value data = null, byte l = 0)
	{
		if (data == null)
		{
			data = Json.Factory.CreateObject();
		}

	    Json.Value wbaData = Json.Factory.CreateObject();

		if (n == "PhaseGameInit")
		{
			wbaData["event_name"] = Json.Factory.CreateString("applaunch");
            data["wbaData"] = wbaData;
		}

		Track(n, st1, st2, st3, v, l, data);
	}

	/// <summary>
	/// Passes revenue straight to the analytics manager. No payload, level or wbaData is added.
	/// </summary>
	public void TrackRevenue(string productIdentifier, string currency, double price, string receipt = "", string appleTransactionId = "", Dictionary<string, string> optionalParams = null)
	{
		_analyticsManager.TrackRevenue(productIdentifier, currency, price, receipt, appleTransactionId, optionalParams);
	}

	/// <summary>
	/// Returns 0 when there is no profile or no profile data. The byte cast keeps only the low
	/// eight bits, so a level of 300 would report as 44. Most events carry this value as their
	/// level.
	/// </summary>
	private byte GetPlayerLevel()
	{
		byte l = 0;

		if (profile != null)
		{
			if (profile.ProfileData != null)
			{
				l = (byte)profile.ProfileData.Level;
			}
		}

		return l;
	}

    /// <summary>
    /// Follows profile, outpost manager, current battle instance and its ID, then looks the
    /// instance up by that ID. Any missing step returns null. Uses _app.GetProfile() rather than
    /// the cached profile field.
    /// </summary>
    public BattleInstance GetBattleInstance()
    {
        OutpostManager outpostManager = _app.GetProfile().OutpostManager;
        if (outpostManager != null)
        {
            if (outpostManager.CurrentBattleInstance != null)
            {
                string battleInstanceId = outpostManager.CurrentBattleInstance.ID;
                if (String.IsNullOrEmpty(battleInstanceId) == false)
                {
                    BattleInstance battleInstance = outpostManager.GetBattleInstanceById(battleInstanceId);
                    if (battleInstance != null)
                    {
                        return battleInstance;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Flat result of GetBattleInfo. All fields start as empty strings, so an unmatched battle
    /// yields empty strings rather than nulls in the payload.
    /// </summary>
    public class BattleInfo
    {
        public string MapName = string.Empty;
        public string MapProtoId = string.Empty;
        public string NodeName = string.Empty;
        public string BattleName = string.Empty;
        public string Difficulty = string.Empty;
    }
    /// <summary>
    /// Searches every map ID from the character attribute index for a node whose battle list holds
    /// protoID. Slot 0 means normal, slot 1 hard, slot 2 hell. For Battles = [a, b, c] and protoID
    /// b, the result is hard, with that node's map and names. When nothing matches, every field
    /// stays empty.
    /// </summary>
    private BattleInfo GetBattleInfo(string protoID)
    {
        // Get all maps ids
        Value mapIds = _app.GetCharacterAttributeIndex().GetAllMapIDs();

        BattleInfo battleInfo = new BattleInfo();

        mapIds.ForeachArray((int i, Value v) =>
            {
                // Lookup all the battles to the map
                string mapProtoID = v.AsString;
                if (String.IsNullOrEmpty(mapProtoID) == false)
                {
                    MapPrototype mapProto = protoDB.GetPrototype<MapPrototype>(mapProtoID);
                    if (mapProto != null)
                    {
                        // Figure out if the battle is in here
                        foreach (KeyValuePair<string, MapNode> mapNodeKVP in mapProto.Nodes)
                        {
                            MapNode mapNode = mapNodeKVP.Value;

                            // Figure out if this is a normal battle
                            if (mapNode.Battles.Length >= 1 && mapNode.Battles[0] == protoID)
                            {
                                battleInfo.Difficulty = "normal";
                            }
                            // Figure out if this is a hard battle
                            else if (mapNode.Battles.Length >= 2 && mapNode.Battles[1] == protoID)
                            {
                                battleInfo.Difficulty = "hard";
                            }
                            // Figure out if this is a hell battle
                            else if (mapNode.Battles.Length >= 3 && mapNode.Battles[2] == protoID)
                            {
                                battleInfo.Difficulty = "hell";
                            }

                            // We found the battle
                            if (String.IsNullOrEmpty(battleInfo.Difficulty) == false)
                            {
                                battleInfo.MapName = mapProto.Name;
                                battleInfo.MapProtoId = mapProto.ProtoID;
                                battleInfo.NodeName = mapNode.Name;
                                battleInfo.BattleName = protoID;

                                break;
                            }
                        }
                    }
                }
            }
        );

        return battleInfo;
    }

    /// <summary>
    /// Builds the base payload most events start from: identity fields; build and alliance data if
    /// the app is set; a wallet of twelve balances if a profile is set; and, when a battle is
    /// current, its difficulty and attacking team. Values are read at call time, so balances are
    /// those at the moment the event is built.
    /// </summary>
    private Json.Value DefaultExtraData()
    {
        // Uses Unity's Social API. An unauthenticated local user gives an empty socialId.
        string socialId = Social.localUser.authenticated ? Social.localUser.id : string.Empty;
        Json.Value data = Factory.CreateObject();
        data["uuid"] = Factory.CreateString(uuid);
        data["platform_id"] = Factory.CreateString(_platformId);
        data["isJacked"] = Factory.CreateBoolean(_isDeviceJacked);
        data["socialId"] = Factory.CreateString(socialId);
        data["transaction_id"] = Factory.CreateString(_transactionId);

        if (_app != null)
        {
            data["buildVersion"] = Factory.CreateString(_app.GetBuildNumber());

            if (_app.GetAllianceController() != null)
            {
                AllianceCacheProfile acp = _app.GetAllianceController().GetAllianceCacheProfile();
                // alliance_membership is written only for alliance members. For non-members the
                // key is absent rather than empty.
                if (acp.IsInAlliance)
                {
                    data["alliance_membership"] = Factory.CreateString(acp.AllianceID);
                }
            }
        }

        if (profile != null)
        {
            data["profile_id"] = Factory.CreateString(profile.ID);

            // Wallet keys here are the names read back by every wbaData builder, such as
            // wallet_antimatter from Antimatter. Renaming one here drops that field from those
            // events. Speedforce holds the auto-resolve ticket balance and Trophies the victory
            // points balance.
            Json.Value wallet = Factory.CreateObject();
            wallet["Antimatter"] = Factory.CreateLong(profile.GetCurrency(Currency.Antimatter));
            wallet["Tempus"] = Factory.CreateLong(profile.GetCurrency(Currency.Tempus));
            wallet["HeroPoints"] = Factory.CreateLong(profile.GetCurrency(Currency.HeroPoints));
            wallet["Triumph"] = Factory.CreateLong(profile.GetCurrency(Currency.Triumph));
            wallet["Energy"] = Factory.CreateLong(profile.GetCurrency(Currency.Energy));
            wallet["Stamina"] = Factory.CreateLong(profile.GetCurrency(Currency.Stamina));
            wallet["PvP"] = Factory.CreateLong(profile.GetCurrency(Currency.PvP));
            wallet["Ascension"] = Factory.CreateLong(profile.GetCurrency(Currency.AscensionPoints));
            wallet["Speedforce"] = Factory.CreateLong(profile.GetCurrency(Currency.AutoResolveTicket));
            wallet["Trophies"] = Factory.CreateLong(profile.GetCurrency(Currency.VictoryPoints));
            wallet["Alliance"] = Factory.CreateLong(profile.GetCurrency(Currency.Alliance));
            wallet["PowerCharge"] = Factory.CreateLong(profile.GetCurrency(Currency.PowerCharge));

            data["wallet"] = wallet;
        }

        // Battle fields are added only while the outpost manager has a current battle. Outside
        // battles the payload ends here.
        BattleInstance battleInstance = GetBattleInstance();
        if (battleInstance == null)
        {
            return data;
        }

        SuperteamInstance superteam = battleInstance.AttackerSuperteam;
        BattleInfo battleInfo = GetBattleInfo(battleInstance.ScriptedBattle);
        // Difficulty is written twice, as difficulty and st4. It is empty when GetBattleInfo finds
        // no node listing the scripted battle.
        data["difficulty"] = Factory.CreateString(battleInfo.Difficulty);
        data["st4"] = Factory.CreateString(battleInfo.Difficulty);

        if (profile != null)
        {
            CharacterManager characterManager = profile.CharacterManager;
            // Writes character_i, character_i_rank and character_i_level for every hero slot, an
            // empty one included, which gets an empty name and zeros. For heroes in slots 0 and 2
            // only, slot 1 reports empty, 0, 0. The name here is the prototype's name, not its
            // ProtoID.
            for (int i = 0; i < superteam.Heroes.Count; ++i)
            {
                string protoId = String.Empty;
                int rank = 0;
                int level = 0;
                if (!String.IsNullOrEmpty(superteam.Heroes[i]) && characterManager != null)
                {
                    CharacterInstance character = characterManager.GetCharacterById(superteam.Heroes[i]);
                    if (character != null)
                    {
                        protoId = character.GetPrototype().name;
                        rank = character.Rank;
                        level = character.Level;
                    }
                }
                data["character_" + i] = Factory.CreateString(protoId);
                data["character_" + i + "_rank"] = Factory.CreateInt(rank);
                data["character_" + i + "_level"] = Factory.CreateInt(level);
            }
        }

        return data;
    }

    /// <summary>
    /// Tracks a purchase from the older store (StoreManager) by the same rules, through a store offer
    /// carrying the fields the tracking reads: id, store package, featured flag and costs.
    /// </summary>
    public void TrackPurchase(List<Reward> rewards, StoreManager.StoreProductOffer offer, SpendMethod method, string methodDescription)
    {
        // Builds the JSON that StoreOffer.Init reads. When the old offer has a null cost, no costs
        // entry is written at all.
        Json.Builder data = new Json.Builder();
        data["id"] = offer.id;
        data["IAPPackageId"] = offer.iapPackageId;
        data["IsFeatured"] = offer.featured;
        if (offer.cost != null)
        {
            foreach (Currency c in offer.cost.AsList())
            {
                data["costs"][c.Type] = c.Value;
            }
        }
        StoreManagerV2.StoreOffer storeOffer = new StoreManagerV2.StoreOffer();
        storeOffer.Init(data);
        TrackPurchase(rewards, storeOffer, method, methodDescription);
    }

    /// <summary>
    /// Splits on offer.IsIAP(). Currency offers send one sink event per cost currency, named after
    /// the offer ID. IAP offers send one IAP event plus a purchase report to the user-acquisition
    /// manager. The initial n, st1, st2 and st3 only reach that user-acquisition report; the Track
    /// calls pass their own values.
    /// </summary>
    public void TrackPurchase(List<Reward> rewards, StoreManagerV2.StoreOffer offer, SpendMethod method, string methodDescription)
	{
        string n = "currency_spent";
        string st1 = st1Economy;
        string st2 = st2Store;
        string st3 = offer.id;
		int v = 0;
		byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["catalog_id"] = Factory.CreateString(offer.catalogId);

        if (offer.IsIAP() == false)
        {
            // One event per currency in the cost. An offer costing 100 of a soft currency and 20
            // Tempus sends two events: v 100 with currency_type soft, then v 20 with hard. The
            // same data object is reused, so each pass overwrites currency_type, sub3, sub4 and
            // wbaData before sending.
            List<Currency> currencyCost = offer.cost.AsList();
            foreach(Currency cost in currencyCost)
            {
                n = offer.id;
                v = cost.Value;
                string currencyType = "Sink";
                var purchaseLocation = string.Empty;
                var currencyTypeString = GetCurrencyTypeString(cost);
                var sub3 = method.ToString();
                var sub4 = methodDescription;

                data["currency_type"] = Factory.CreateString(currencyTypeString);
                data["is_featured_pack"] = Factory.CreateBoolean(offer.featured);
                data["sub3"] = Factory.CreateString(sub3);
                data["sub4"] = Factory.CreateString(sub4);

                Json.Value wbaDD = Factory.CreateObject();
                wbaDD["event_name"] = Factory.CreateString("sink");
                wbaDD["purchase_target"] = Factory.CreateString(n);
                wbaDD["currency_change"] = Factory.CreateInt((int)v);
                wbaDD["currency_type"] = Factory.CreateString(currencyTypeString);
                wbaDD["purchase_location"] = Factory.CreateString(purchaseLocation);
                wbaDD["player_level"] = Factory.CreateInt((int)l);
                // Wallet values are copied from the payload's wallet object, which
                // DefaultExtraData adds only when a profile is set.
                wbaDD["wallet_antimatter"] = data["wallet"]["Antimatter"];
                wbaDD["wallet_tempus"] = data["wallet"]["Tempus"];
                wbaDD["wallet_heropoints"] = data["wallet"]["HeroPoints"];
                wbaDD["wallet_triumph"] = data["wallet"]["Triumph"];
                wbaDD["wallet_speedforce"] = data["wallet"]["Speedforce"];
                wbaDD["wallet_ascension"] = data["wallet"]["Ascension"];
                wbaDD["wallet_energy"] = data["wallet"]["Energy"];
                wbaDD["wallet_stamina"] = data["wallet"]["Stamina"];
                wbaDD["wallet_pvp"] = data["wallet"]["PvP"];
                wbaDD["wallet_alliance"] = data["wallet"]["Alliance"];
                wbaDD["wallet_powercharge"] = data["wallet"]["PowerCharge"];

                data["wbaData"] = wbaDD;

                // Track's subtypes here are Sink, an empty purchase location and the currency
                // kind.
                Track(n, currencyType, purchaseLocation, currencyTypeString, v, l, data);
            }
        }
        else
        {
            // An IAP whose package the purchase manager does not know is not tracked at all, not
            // even by the user-acquisition manager.
            PurchaseItem productItem = _app.GetPurchaseManager().GetProduct(offer.iapPackageId);

            if (productItem == null)
            {
                return;
            }

            n = "IAP_" + offer.id;

            string eventName = "IAP";
            string n2 = "valid";
            string sub2 = productItem.currencyLocale;
            data["iap_package_id"] = Factory.CreateString(offer.iapPackageId);
            data["catalog_id"] = Factory.CreateString(offer.catalogId);
            data["item_price"] = Factory.CreateFloat(productItem.price);
            data["item_localized_price"] = Factory.CreateString(productItem.localizedPrice);
            data["item_price_currency"] = Factory.CreateString(productItem.currencyLocale);

            // The price goes out in hundredths. Convert.ToInt32 rounds to the nearest integer, so
            // 4.99 becomes 499. This is both the event value and iap_value.
            v = System.Convert.ToInt32(productItem.price * 100);

            Json.Value wbaDD = Factory.CreateObject();
            wbaDD["event_name"] = Factory.CreateString("iap");
            wbaDD["iap_name"] = Factory.CreateString(n);
            wbaDD["iap_value"] = Factory.CreateInt((int)v);
            wbaDD["player_level"] = Factory.CreateInt((int)l);
            wbaDD["wallet_antimatter"] = data["wallet"]["Antimatter"];
            wbaDD["wallet_tempus"] = data["wallet"]["Tempus"];
            wbaDD["wallet_heropoints"] = data["wallet"]["HeroPoints"];
            wbaDD["wallet_triumph"] = data["wallet"]["Triumph"];
            wbaDD["wallet_energy"] = data["wallet"]["Energy"];
            wbaDD["wallet_speedforce"] = data["wallet"]["Speedforce"];
            wbaDD["wallet_ascension"] = data["wallet"]["Ascension"];
            wbaDD["wallet_stamina"] = data["wallet"]["Stamina"];
            wbaDD["wallet_pvp"] = data["wallet"]["PvP"];
            wbaDD["wallet_alliance"] = data["wallet"]["Alliance"];
            wbaDD["wallet_powercharge"] = data["wallet"]["PowerCharge"];
            // username is read through _app and the profile, so this branch needs both set.
            wbaDD["username"] = Factory.CreateString(_app.GetProfile().ProfileData.Name);

            data["wbaData"] = wbaDD;

            // Track's subtypes are IAP, valid and the store's currency locale.
            Track(n, eventName, n2, sub2, v, l, data);

            // The user-acquisition report uses the iap_complete name with economy, store and the
            // offer ID as subtypes. It receives a flattened copy of the payload: nested objects
            // such as wbaData are skipped, and wallet balances are lifted to the top level.
            n = "iap_complete";
            Dictionary<string, object> dict = KontagentDataToAdjustData(n, st1, st2, st3, data);
            _userAcquisitionManager.TrackPurchase(productItem.price, productItem.currencyLocale, dict);
        }
	}

    /// <summary>
    /// Reports the failure to the user-acquisition manager first, then sends an iap_invalid event.
    /// Unlike TrackPurchase, a package unknown to the purchase manager still sends the event, just
    /// without price fields and with v 0.
    /// </summary>
    public void TrackInvalidPurchase(StoreManagerV2.StoreOffer offer)
    {
        _userAcquisitionManager.TrackInvalidPurchase(offer.iapPackageId);

        PurchaseItem productItem = _app.GetPurchaseManager().GetProduct(offer.iapPackageId);

        string n = "iap_invalid";
        string st1 = st1Economy;
        string st2 = st2Store;
        string st3 = offer.iapPackageId;
        int v = 0;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["iap_package_id"] = Factory.CreateString(offer.iapPackageId);
        data["catalog_id"] = Factory.CreateString(offer.catalogId);
        if (productItem != null)
        {
            data["item_price"] = Factory.CreateFloat(productItem.price);
            data["item_price_currency"] = Factory.CreateString(productItem.currencyLocale);

            v = System.Convert.ToInt32(productItem.price * 100);
        }
        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Same shape as TrackInvalidPurchase under the name iap_in_progress, but without a
    /// user-acquisition report. v is the price in hundredths, or 0 when the product is unknown.
    /// </summary>
    public void TrackInProgressPurchase(StoreManagerV2.StoreOffer offer)
    {
        PurchaseItem productItem = _app.GetPurchaseManager().GetProduct(offer.iapPackageId);

        string n = "iap_in_progress";
        string st1 = st1Economy;
        string st2 = st2Store;
        string st3 = offer.iapPackageId;
        int v = 0;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["iap_package_id"] = Factory.CreateString(offer.iapPackageId);
        data["catalog_id"] = Factory.CreateString(offer.catalogId);
        if (productItem != null)
        {
            data["item_price"] = Factory.CreateFloat(productItem.price);
            data["item_price_currency"] = Factory.CreateString(productItem.currencyLocale);

            v = System.Convert.ToInt32(productItem.price * 100);
        }
        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Same as TrackInProgressPurchase, named iap_receipt_verification.
    /// </summary>
    public void TrackPendingReceiptVerification(StoreManagerV2.StoreOffer offer)
    {
        PurchaseItem productItem = _app.GetPurchaseManager().GetProduct(offer.iapPackageId);

        string n = "iap_receipt_verification";
        string st1 = st1Economy;
        string st2 = st2Store;
        string st3 = offer.iapPackageId;
        int v = 0;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["iap_package_id"] = Factory.CreateString(offer.iapPackageId);
        data["catalog_id"] = Factory.CreateString(offer.catalogId);
        if (productItem != null)
        {
            data["item_price"] = Factory.CreateFloat(productItem.price);
            data["item_price_currency"] = Factory.CreateString(productItem.currencyLocale);

            v = System.Convert.ToInt32(productItem.price * 100);
        }
        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// The message, its action and its type fill the three subtype slots, and the expiration time
    /// is sent as the event value.
    /// </summary>
    public void TrackEventMessage(string message, string messageAction, string type, int expirationTime)
    {
        string n = "event_message";
        string st1 = message;
        string st2 = messageAction;
        string st3 = type;
        byte l = GetPlayerLevel();
        int v = expirationTime;

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Embeds five fields of the mission prototype as MissionPrototype. The lookup result is
    /// dereferenced directly, so an unknown ProtoID throws before anything is sent. wbaData carries
    /// quest_start as mission_status.
    /// </summary>
    public void TrackMissionStart(MissionInstance mission)
    {
        string n = "quest_start";
        string st1 = st1Economy;
        string st2 = mission.ProtoID;
        string st3 =  string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        var missionPrototype = protoDB.GetPrototype<MissionPrototype>(mission.ProtoID);
        Json.Builder missionPrototypeValue = new Json.Builder();
        missionPrototypeValue["Name"] = (Json.Builder)missionPrototype.Name;
        missionPrototypeValue["CompletedBattleID"] = (Json.Builder)missionPrototype.CompletedBattleID;
        missionPrototypeValue["IncompleteBattleID"] = (Json.Builder)missionPrototype.IncompleteBattleID;
        missionPrototypeValue["CompletedMissionCount"] = (Json.Builder)missionPrototype.CompletedMissionCount;
        missionPrototypeValue["CompletedMissionProtoID"] = (Json.Builder)missionPrototype.CompletedMissionProtoID;

        data["MissionPrototype"] = (Json.Value)missionPrototypeValue;

        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("mission");
        wbaData["mission_status"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["mission_name"] = Factory.CreateString(st2);

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// Same shape as TrackMissionStart, plus seconds_remaining computed against the app's prototype
    /// database at call time.
    /// </summary>
    public void TrackMissionCompleted(MissionInstance mission)
    {
        string n = "quest_completed";
        string st1 = st1Economy;
        string st2 = mission.ProtoID;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
		data["seconds_remaining"] = Factory.CreateLong(mission.GetSecondsRemaining(_app.GetProtoDB()));

        var missionPrototype = protoDB.GetPrototype<MissionPrototype>(mission.ProtoID);
        Json.Builder missionPrototypeValue = new Json.Builder();
        missionPrototypeValue["Name"] = (Json.Builder)missionPrototype.Name;
        missionPrototypeValue["CompletedBattleID"] = (Json.Builder)missionPrototype.CompletedBattleID;
        missionPrototypeValue["IncompleteBattleID"] = (Json.Builder)missionPrototype.IncompleteBattleID;
        missionPrototypeValue["CompletedMissionCount"] = (Json.Builder)missionPrototype.CompletedMissionCount;
        missionPrototypeValue["CompletedMissionProtoID"] = (Json.Builder)missionPrototype.CompletedMissionProtoID;
            
        data["MissionPrototype"] = (Json.Value)missionPrototypeValue;

        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("mission");
        wbaData["mission_status"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["mission_name"] = Factory.CreateString(st2);

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// Takes a bare prototype ID rather than an instance, so there is no seconds_remaining for this
    /// event.
    /// </summary>
    public void TrackMissionFailed(string protoId)
    {
        string n = "quest_failed";
        string st1 = st1Economy;
        string st2 = protoId;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        var missionPrototype = protoDB.GetPrototype<MissionPrototype>(protoId);
        Json.Builder missionPrototypeValue = new Json.Builder();
        missionPrototypeValue["Name"] = (Json.Builder)missionPrototype.Name;
        missionPrototypeValue["CompletedBattleID"] = (Json.Builder)missionPrototype.CompletedBattleID;
        missionPrototypeValue["IncompleteBattleID"] = (Json.Builder)missionPrototype.IncompleteBattleID;
        missionPrototypeValue["CompletedMissionCount"] = (Json.Builder)missionPrototype.CompletedMissionCount;
        missionPrototypeValue["CompletedMissionProtoID"] = (Json.Builder)missionPrototype.CompletedMissionProtoID;

        data["MissionPrototype"] = (Json.Value)missionPrototypeValue;

        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("mission");
        wbaData["mission_status"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["mission_name"] = Factory.CreateString(st2);

        data["wbaData"] = wbaData;
        
        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// Uses subtypes GM, mission and the proto ID, unlike the quest events. It adds no wbaData, so
    /// only the counter event is produced.
    /// </summary>
    public void TrackMissionCompletedRewardsCollected(MissionInstance mission)
    {
        Json.Value data = DefaultExtraData();
		data["seconds_remaining"] = Factory.CreateLong(mission.GetSecondsRemaining(_app.GetProtoDB()));

		var missionPrototype = protoDB.GetPrototype<MissionPrototype>(mission.ProtoID);
		Json.Builder missionPrototypeValue = new Json.Builder();
		missionPrototypeValue["Name"] = (Json.Builder)missionPrototype.Name;
		missionPrototypeValue["CompletedBattleID"] = (Json.Builder)missionPrototype.CompletedBattleID;
		missionPrototypeValue["IncompleteBattleID"] = (Json.Builder)missionPrototype.IncompleteBattleID;
		missionPrototypeValue["CompletedMissionCount"] = (Json.Builder)missionPrototype.CompletedMissionCount;
		missionPrototypeValue["CompletedMissionProtoID"] = (Json.Builder)missionPrototype.CompletedMissionProtoID;

		data["MissionPrototype"] = (Json.Value)missionPrototypeValue;

		string n = "mission_complete";
		int v = 0;
		byte l = GetPlayerLevel();
		string st1 = "GM";
		string st2 = "mission";
		string st3 = mission.ProtoID;
		Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Seconds remaining come from the alliance mission controller via the RalveRen singleton, not
    /// from _app. wbaData has no mission_status, unlike the single-player mission events.
    /// </summary>
    public void TrackAllianceMissionGoalCompletedRewardsCollected(AllianceMissionInfo info)
    {
        string n = "alliance_mission_complete";
        string st1 = st1Economy;
		string st2 = info.Id;
		string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["seconds_remaining"] = Factory.CreateLong(RalveRen.Instance.GetAllianceMissionController().GetMissionTimeLeft());

        Json.Builder missionValue = new Json.Builder();
        missionValue["Name"] = (Json.Builder)info.Name;
        AllianceMissionGoalInfo goalInfo = info.IndividualGoal;
        if (goalInfo != null)
        {
            missionValue["GoalIndex"] = (Json.Builder)goalInfo.Index;
            missionValue["ProgressCount"] = (Json.Builder)goalInfo.ProgressCount;
            missionValue["TargetCount"] = (Json.Builder)goalInfo.TargetCount;
        }

		Json.Value wbaData = Json.Factory.CreateObject();
		wbaData["event_name"] = Factory.CreateString("mission");
		wbaData["player_level"] = Factory.CreateInt((int)l);
		wbaData["mission_name"] = Factory.CreateString(st2);

        data["wbaData"] = wbaData;

        var v = 0;
		Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Sends the rating as the event value. Source and location also go into sub3 and sub4, with a
    /// null location becoming empty.
    /// </summary>
    public void TrackCombatRating(string source, int value, string location = null)
    {
        string n = "combat_rating";
        int v = value;
        byte l = GetPlayerLevel();
        string st1 = "GM";
        string st2 = source;
        string st3 = String.IsNullOrEmpty(location) ? string.Empty : location;

        Json.Value data = DefaultExtraData();
        data["sub3"] = Factory.CreateString(st2);
        data["sub4"] = Factory.CreateString(st3);

        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// The event name is auto_complete_start or auto_complete_revert according to the new state,
    /// and combatSpeed is sent as the value. The third subtype reads pve or pvp. The battle
    /// prototype must exist, since ReplacementBattleId is read from it unchecked.
    /// </summary>
    public void ToggleAutoComplete(bool autoCompleteActive, int combatSpeed, BattleInstance battleInstance)
    {
        ScriptedBattlePrototype battle = protoDB.GetPrototype<ScriptedBattlePrototype>(battleInstance.ScriptedBattle);

        string n = "auto_complete_start";
        string st1 = st1Battle;
        string st2 = battle.ReplacementBattleId;
        string st3 = st1Pve;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        if (battleInstance.IsPVP)
        {
            st3 = st1Pvp;
        }

        if (!autoCompleteActive)
        {
            n = "auto_complete_revert";
        }

        Track(n, st1, st2, st3, combatSpeed, l, data);
    }

    /// <summary>
    /// Same shape as ToggleAutoComplete for the speed toggle: battle_haste_start or
    /// battle_haste_revert, always with value 0.
    /// </summary>
    public void ToggleBattleSpeed(bool battleSpeedAccelerated, BattleInstance battleInstance)
    {
        ScriptedBattlePrototype battle = protoDB.GetPrototype<ScriptedBattlePrototype>(battleInstance.ScriptedBattle);

        string n = "battle_haste_start";
        string st1 = st1Battle;
        string st2 = battle.ReplacementBattleId;
        string st3 = st1Pve;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        if (battleInstance.IsPVP)
        {
            st3 = st1Pvp;
        }

        if (!battleSpeedAccelerated)
        {
            n = "battle_haste_revert";
        }
		
        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// Passes optional subtypes through unchanged, so omitted ones reach the analytics manager as
    /// null rather than empty.
    /// </summary>
    public void TrackKTEvent(string eventName, string st1, string st2 = null, string st3 = null)
    {
        Track(eventName, st1, st2, st3, 0, GetPlayerLevel(), DefaultExtraData());
    }
	
	/// <summary>
	/// The item count goes as the value. There is no wbaData, so only the counter event is sent.
	/// </summary>
	public void AddItem(string proto, string source, int v)
	{
        string n = "item_acquired";
        string st1 = st1Economy;
		string st2 = proto;
		string st3 = source;
		byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
		
		Track(n, st1, st2, st3, v, l, data);
	}

	/// <summary>
	/// Picks an event name from the currency: PvP gives third_currency_acquired, Tempus
	/// hard_currency_acquired, ascension points ascension_currency_acquired and auto-resolve
	/// tickets speedforce_currency_acquired. Victory points give trophy_gained or trophy_lost by
	/// sign, and anything else soft_currency_acquired. Each is matched by currency ID or proto ID,
	/// except victory points, matched by ID only.
	/// </summary>
	public void AddCurrency(string rewardId, string st2, string st3, Json.Value extraData, int v)
	{
        // Ignore energy and stamina as we no longer want to track them
        if (rewardId == Currency.EnergyProto || rewardId == Currency.StaminaProto)
        {
            return;
        }

        string n = "currency_acquired";
        string st1 = "INV";
		if ((rewardId == Currency.PvP) || (rewardId == Currency.PvPProto))
		{
			n = "third_currency_acquired";
		}
		else if ((rewardId == Currency.Tempus) || (rewardId == Currency.TempusProto))
		{
			n = "hard_currency_acquired";
		}
		else if ((rewardId == Currency.AscensionPoints) || (rewardId == Currency.AscensionPointsProto))
		{
			n = "ascension_currency_acquired";
		}
		else if ((rewardId == Currency.AutoResolveTicket) || (rewardId == Currency.AutoResolveTicketProto))
		{
			n = "speedforce_currency_acquired";
		}
		else if (rewardId == Currency.VictoryPoints)
		{
			// Zero counts as gained. A v of -15 sends trophy_lost, with currency_change -15 in
			// wbaData.
			if (v >= 0)
			{
				n = "trophy_gained";
			}
			else
			{
				n = "trophy_lost";
			}
		}
		else
		{
			n = "soft_currency_acquired";
		}

		string locationType = string.Empty;
		string location = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["id"] = Factory.CreateString(rewardId);
        data["type"] = Factory.CreateString("Currency");
        
        // Null or empty location arguments become empty strings, which are used both as Track
        // subtypes and as wbaData's earned location fields.
        if(!String.IsNullOrEmpty(st2))
        {
            locationType = st2;
        }
        
        if(!String.IsNullOrEmpty(st3))
        {
            location = st3;
        }
        
        // The caller's extra data is nested under extra only when it is a real value. A JSON null
        // counts as absent.
        if (extraData != null && !extraData.IsNull)
		{
			data["extra"] = extraData;
		}
		
        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("inv");
        wbaData["currency_type"] = Factory.CreateString(rewardId);
        wbaData["earned_location"] = Factory.CreateString(location);
        wbaData["earned_location_type"] = Factory.CreateString(locationType);
        wbaData["earned_target"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["currency_change"] = Factory.CreateInt(v);
        wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
        wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
        wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
        wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
        wbaData["wallet_energy"] = data["wallet"]["Energy"];
        wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
        wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
        wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
        wbaData["wallet_pvp"] = data["wallet"]["PvP"];
        wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
        wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

        data["wbaData"] = wbaData;

        Track(n, st1, locationType, location, v, l, data);
	}
	
	/// <summary>
	/// Tracks shard gains. st3 is fixed to shard, and source and location go into sub3 and sub4 and
	/// into wbaData's earned fields. total_shards is the inventory count at call time; TryGetValue
	/// leaves 0 when the proto has no entry.
	/// </summary>
	public void AddHero(string proto, string source, int value, string location = null)
	{
        string n = "character_acquired";
		int v = value;
		byte l = GetPlayerLevel();
        string st1 = "INV";
        string st2 = string.Empty;
        string st3 = "shard";
		string sub3 = source;
		string sub4 = (!string.IsNullOrEmpty(location)) ? location : string.Empty;

        Json.Value data = DefaultExtraData();

		data["sub3"] = Factory.CreateString(sub3);
		data["sub4"] = Factory.CreateString(sub4);
		data["shard_id"] = Factory.CreateString(proto);
		
		int total_shards = 0;
		profile.InventoryManager.ShardInventoryData.Items.TryGetValue(proto, out total_shards);
		data["total_shards"] = Factory.CreateInt(total_shards);

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("inv");
        wbaData["currency_type"] = Factory.CreateString(proto);
        wbaData["earned_location"] = Factory.CreateString(sub4);
        wbaData["earned_location_type"] = Factory.CreateString(sub3);
        wbaData["earned_target"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["currency_change"] = Factory.CreateInt(v);
        wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
        wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
        wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
        wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
        wbaData["wallet_energy"] = data["wallet"]["Energy"];
        wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
        wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
        wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
        wbaData["wallet_pvp"] = data["wallet"]["PvP"];
        wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
        wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, v, l, data);
	}

    /// <summary>
    /// Same shape as AddHero for XP items, reading the count from the XP item inventory. A missing
    /// entry reports 0.
    /// </summary>
    public void AddXPItem(string proto, string source, int value, string location = null)
	{
        string n = "xp_item_acquired";
		int v = value;
		byte l = GetPlayerLevel();
        string st1 = "INV";
        string st2 = string.Empty;
        string st3 = "xp_item";
		string sub3 = source;
		string sub4 = (!string.IsNullOrEmpty(location)) ? location : string.Empty;
		        
		Json.Value data = DefaultExtraData();
		
		data["sub3"] = Factory.CreateString(sub3);
		data["sub4"] = Factory.CreateString(sub4);
		data["item_id"] = Factory.CreateString(proto);
		
		int total_xp_items = 0;
		profile.InventoryManager.XPItems.Items.TryGetValue(proto, out total_xp_items);
		data["total_xp_items"] = Factory.CreateInt(total_xp_items);

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("inv");
        wbaData["currency_type"] = Factory.CreateString(proto);
        wbaData["earned_location"] = Factory.CreateString(sub4);
        wbaData["earned_location_type"] = Factory.CreateString(sub3);
        wbaData["earned_target"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["currency_change"] = Factory.CreateInt(v);
        wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
        wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
        wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
        wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
        wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
        wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
        wbaData["wallet_energy"] = data["wallet"]["Energy"];
        wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
        wbaData["wallet_pvp"] = data["wallet"]["PvP"];
        wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
        wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, v, l, data);
	}
	
    /// <summary>
    /// Same shape for gear materials. The count is looked up for the given rank, which defaults to
    /// 0, and the rank is also sent in the payload.
    /// </summary>
    public void AddMaterial(string proto, string source, int value, int rank = 0, string location = null)
	{
        string n = "material_acquired";
		int v = value;
		byte l = GetPlayerLevel();
        string st1 = "INV";
        string st2 = string.Empty;
        string st3 = "material";
        string sub3 = source;
        string sub4 = (!string.IsNullOrEmpty(location)) ? location : string.Empty;
		
		Json.Value data = DefaultExtraData();
		
		data["sub3"] = Factory.CreateString(sub3);
		data["sub4"] = Factory.CreateString(sub4);
		data["material_id"] = Factory.CreateString(proto);
		data["rank"] = Factory.CreateInt(rank);
		
		int total_materials = profile.InventoryManager.GearMaterials.GetItemCountForRank(proto, rank);
		data["total_materials"] = Factory.CreateInt(total_materials);

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("inv");
        wbaData["currency_type"] = Factory.CreateString(proto);
        wbaData["earned_location"] = Factory.CreateString(sub4);
        wbaData["earned_location_type"] = Factory.CreateString(sub3);
        wbaData["earned_target"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["currency_change"] = Factory.CreateInt(v);
        wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
        wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
        wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
        wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
        wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
        wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
        wbaData["wallet_energy"] = data["wallet"]["Energy"];
        wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
        wbaData["wallet_pvp"] = data["wallet"]["PvP"];
        wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
        wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, v, l, data);
	}
	
	public void AddPlayerXP()
	{
	}

    /// <summary>
    /// Expects RefreshCount, BattleFought and BattleInstanceID in the input. v stays 0 for both the
    /// counter event and currency_change. Track's subtypes are battle_cooldown and the battle
    /// instance ID.
    /// </summary>
    public void TrackHeroicBattleRefresh(Json.Value battleRefreshData)
    {
        string n = "hard_currency_spent";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "Sink";

        int sub1 = battleRefreshData["RefreshCount"].AsInt;
        int sub2 = battleRefreshData["BattleFought"].AsInt;
        string sub3 = "battle_cooldown";
        string sub4 = battleRefreshData["BattleInstanceID"].AsString;

        Json.Value data = DefaultExtraData();
        data["sub1"] = Factory.CreateInt(sub1);
        data["sub2"] = Factory.CreateInt(sub2);
        data["sub3"] = Factory.CreateString(sub3);
        data["sub4"] = Factory.CreateString(sub4);

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("sink");
        wbaData["purchase_target"] = Factory.CreateString(n);
        wbaData["currency_change"] = Factory.CreateInt(v);
        wbaData["currency_type"] = Factory.CreateString(string.Empty);
        wbaData["purchase_location"] = Factory.CreateString(string.Empty);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
        wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
        wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
        wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
        wbaData["wallet_energy"] = data["wallet"]["Energy"];
        wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
        wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
        wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
        wbaData["wallet_pvp"] = data["wallet"]["PvP"];
        wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
        wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

        data["wbaData"] = wbaData;

        Track(n, st1, sub3, sub4, v, l, data);
    }
    
    /// <summary>
    /// First sends one acquisition event per reward through AddCurrency, AddMaterial, AddHero or
    /// AddXPItem, then one speedforce_spent sink event. The cost is the first entry of the
    /// auto-resolve cost list, so that list must be non-empty whenever a scripted battle ID is
    /// present. With no ID, v stays 0 and sub4 empty.
    /// </summary>
    public void TrackAutoResolve(BattleResultData results)
    {
        string n = "speedforce_spent";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "Sink";

        string sub1 = string.Empty;
        string sub2 = "speedforce";
        string sub3 = results.ScriptedBattleID;
        string sub4 = string.Empty;

        if (!String.IsNullOrEmpty(results.ScriptedBattleID))
        {
           ScriptedBattlePrototype scriptedBattlePrototype = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(results.ScriptedBattleID);

           List<Currency> cost = Helpers.GetBattleAutoResolveCost(scriptedBattlePrototype, null);
           sub4 = scriptedBattlePrototype.ReplacementBattleId;
           v = cost[0].Value;
        }

        int campaignCountNum;
        CampaignPrototype scriptedBattleCampaign;
        string scriptedBattleCampaignID;
 
        // Campaign lookup goes through the RalveRen singleton. The campaign type sets the location
        // type passed to each reward event; with no campaign it stays empty.
        Helpers.GetCampaignForScriptedBattle(RalveRen.Instance.GetProtoDB(),RalveRen.Instance.GetCampaignManager(), results.ScriptedBattleID, out scriptedBattleCampaign, out campaignCountNum, out scriptedBattleCampaignID);

		string enteredLocationType = string.Empty;
		if (scriptedBattleCampaign != null)
		{
			switch (scriptedBattleCampaign.Type)
			{
				case (CampaignType.Normal):
					enteredLocationType = st1Pve;
					break;
				case (CampaignType.PvP):
					enteredLocationType = st1Pvp;
					break;
				case (CampaignType.LiveEvent):
					enteredLocationType = "live_event";
					break;
				case (CampaignType.SurvivalMode):
					enteredLocationType = "survival_mode";
					break;
				default:
					enteredLocationType = "unknown_combat_type";
					break;
			}
		}

        // Reward types other than Currency, Material, Shard and XPItem are skipped. Each reward
        // uses the replacement battle ID as its location.
        for (int i = 0; i < results.Rewards.Count; ++i)
        {
            Reward reward = results.Rewards[i];
            if (reward.Type == "Currency")
            {
                AddCurrency(reward.ID, enteredLocationType, sub4, null, Convert.ToInt32(reward.Amount));
            }
            else if (reward.Type == "Material")
            {
                AddMaterial(reward.ID, enteredLocationType, (int)reward.Amount, reward.Rank, sub4);
            }
            else if (reward.Type == "Shard")
            {
                AddHero(reward.ID, enteredLocationType, (int)reward.Amount, sub4);
            }
            else if (reward.Type == "XPItem")
            {
                AddXPItem(reward.ID, enteredLocationType, (int)reward.Amount, sub4);
            }
        }

        Json.Value data = DefaultExtraData();
        data["sub1"] = Factory.CreateString(sub1);
        data["sub2"] = Factory.CreateString(sub2);
        data["sub3"] = Factory.CreateString(sub3);

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("sink");
        wbaData["purchase_target"] = Factory.CreateString(n);
        wbaData["currency_change"] = Factory.CreateInt(v);
        wbaData["currency_type"] = Factory.CreateString(string.Empty);
        wbaData["purchase_location"] = Factory.CreateString(sub3);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
        wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
        wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
        wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
        wbaData["wallet_energy"] = data["wallet"]["Energy"];
        wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
        wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
        wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
        wbaData["wallet_pvp"] = data["wallet"]["PvP"];
        wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
        wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

        data["wbaData"] = wbaData;

        // Track's subtypes are the empty sub1 and speedforce, while the scripted battle ID goes to
        // the payload's sub3 and to purchase_location.
        Track(n, st1, sub1, sub2, v, l, data);
    }

    /// <summary>
    /// Reads three fields from the bonus data. The two timestamps are sent as text in sub3 and
    /// sub4. The monthly collection count is sub1 in the payload and, as text, the second subtype.
    /// </summary>
    public void TrackLoginBonus(Json.Value loginBonusData)
    {
        int sub1 = 0;
        
		sub1 = loginBonusData["TimesCollectedThisMonth"].AsInt;
        
		long sub2time = 0;
        long sub3time = 0;

        sub2time = loginBonusData["LastTimeCollected"].AsLong;
        sub3time = loginBonusData["LastTimeUpdated"].AsLong;

        string n = "login_bonus_acquired";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "INV";
        int sub1int = sub1;
        String sub2 = "login_bonus";
        String sub3 = sub2time.ToString();
        String sub4 = sub3time.ToString();

        Json.Value data = DefaultExtraData();
        data["sub1"] = Factory.CreateInt(sub1int);
        data["sub2"] = Factory.CreateString(sub2);
        data["sub3"] = Factory.CreateString(sub3);
        data["sub4"] = Factory.CreateString(sub4);

        Track(n, st1, sub1.ToString(), sub2, v, l, data);
    }

    /// <summary>
    /// Delegates straight to the user-acquisition manager. No analytics event is sent here or in
    /// TrackFTUEStart.
    /// </summary>
    public void TrackFTUEComplete()
    {
        _userAcquisitionManager.TrackTutorialComplete();
    }

    public void TrackFTUEStart()
    {
        _userAcquisitionManager.TrackTutorialStart();
    }

    /// <summary>
    /// A null or empty flag is reported as Unknown, both in the second subtype and in ftue_step.
    /// </summary>
    public void TrackSeenFlag(string flag)
    {
        string n = "FTUE_step_complete";
        string st1 = "FTUE";
        string st2 = string.IsNullOrEmpty(flag) ? "Unknown" : flag;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("ftue");
        wbaData["ftue_step"] = Factory.CreateString(st2);
        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, 0, l, data);
    }

	/// <summary>
	/// Free space in megabytes goes into the payload, not the event value, which stays 0.
	/// </summary>
	public void TrackInsufficientDiskSpace(long freeSpaceInMB)
	{
		string n = "insufficient_disk_space";
		string st1 = "start";
		string st2 = string.Empty;
		string st3 = string.Empty;
		byte level = GetPlayerLevel();
		int v = 0;
		
		Json.Value data = DefaultExtraData();
		data["available_disk_space"] = Factory.CreateLong(freeSpaceInMB);
		
		Track(n, st1, st2, st3, v, level, data);
	}

    /// <summary>
    /// Takes no arguments: the subtypes are fixed strings and the four quest fields are sent empty.
    /// </summary>
    public void TrackQuestStart()
    {
        string n = "quest_start";
        string st1 = "GamePlay";
        string st2 = "quest";
        string st3 = "map/store section/character upgrade/";
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["mapID_battle_ID"] = Factory.CreateString(string.Empty);
        data["quest_item"] = Factory.CreateString(string.Empty);
        data["quest_action"] = Factory.CreateString(string.Empty);
        data["quest_value"] = Factory.CreateString(string.Empty);

        Track(n, st1, st2, st3, 0, l, data);
    }

	/// <summary>
	/// Only the event name and the base payload; all three subtypes are empty.
	/// </summary>
	public void TrackReturnToWatchtower()
	{
		string n = "return_to_watchtower";
		string st1 = string.Empty;
		string st2 = string.Empty;
		string st3 = string.Empty;
		byte level = GetPlayerLevel();
		int v = 0;
		
		Json.Value data = DefaultExtraData();
		
		Track(n, st1, st2, st3, v, level, data);
	}

	/// <summary>
	/// The clicked tab becomes the event name itself, so each tab yields a differently named event.
	/// wbaData's event_name is menu, the lower-cased first subtype. profile_id is read back from
	/// the payload, which has it only when a profile is set.
	/// </summary>
	public void TrackUINavigationEntered(string navigationLocation, string tabClicked)
	{
        string category = tabClicked;
		string n = category;
        int v = 0;
        string st1 = "Menu";
        string st2 = string.Empty;
        string st3 = navigationLocation;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString(st1.ToLower());
        wbaData["profile_id"] = Factory.CreateString(data["profile_id"].AsString);
        wbaData["menu_type"] = Factory.CreateString(navigationLocation);
        wbaData["menu_subtype"] = Factory.CreateString(category);
        // idfa is the same device identifier that Track also writes as device_id.
        wbaData["idfa"] = Factory.CreateString(TELNORENUtilities.DeviceIdentifier());
        wbaData["username"] = Factory.CreateString(_app.GetProfile().ProfileData.Name);

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, v, l, data);
	}

	/// <summary>
	/// Item type and name fill the subtypes. hc, sc, tc and the two energy fields are sent as empty
	/// strings.
	/// </summary>
	public void TrackItemPreviewed(string itemType, string itemName)
	{
		string n = "item_previewed";
		string st1 = "economy";
		string st2 = itemType;
		string st3 = itemName;
		byte l = GetPlayerLevel();
		int v = 0;
		
		Json.Value data = DefaultExtraData();
		data["hc"] = Factory.CreateString(string.Empty);
		data["sc"] = Factory.CreateString(string.Empty);
		data["tc"] = Factory.CreateString(string.Empty);
		data["energy"] = Factory.CreateString(string.Empty);
		data["energy2"] = Factory.CreateString(string.Empty);
		
		Track(n, st1, st2, st3, v, l, data);
	}

    /// <summary>
    /// Reads the current battle through the RalveRen singleton's outpost manager. With no current
    /// battle the ID stays null, and the looked-up instance and its prototype are dereferenced
    /// unchecked, so this must be called while a battle is current.
    /// </summary>
    public void TrackStatusEffectInfoClicked(string characterProtoId, int numStatusEffects)
    {
        OutpostManager outpostManager = RalveRen.Instance.GetProfile().OutpostManager;
        string battleInstanceId = null;
        if (outpostManager.CurrentBattleInstance != null)
        {
            battleInstanceId = outpostManager.CurrentBattleInstance.ID;
        }

        BattleInstance battleInstance = outpostManager.GetBattleInstanceById(battleInstanceId);
        ScriptedBattlePrototype mission = protoDB.GetPrototype<ScriptedBattlePrototype>(battleInstance.ScriptedBattle);

        string n = "statuseffect_info_clicked";
        string st1 = "Gameplay";
        string st2 = mission.ReplacementBattleId;
        string st3 = characterProtoId;
        int v = numStatusEffects;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// The SKU is the second subtype, and v is passed through as given.
    /// </summary>
    public void IAP(string sku, int v)
    {
        string n = "iap_purchase";
        string st1 = st1Economy;
        string st2 = sku;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Sends one character_rank_up event per cost currency, each with that currency's kind as the
    /// third subtype and its amount as the value. An empty cost list sends nothing. Rank, level and
    /// remaining shards are read at call time.
    /// </summary>
    public void CharacterRankUp(CharacterInstance character, List<Currency> costs, int remainingShards)
	{
		string n = "character_rank_up";
		int v = 0;
		byte l = GetPlayerLevel();
        string st1 = "Sink";
		string st2 = string.Empty;
        string st3 = string.Empty;
		string sub3 = character.ProtoID;
		int sub4 = character.Rank;

		Json.Value data = DefaultExtraData();
		data["character_id"] = Factory.CreateString(character.ID);
		data["character_level_up"] = Factory.CreateInt(character.Level);
		data["sub3"] = Factory.CreateString(sub3);
		data["sub4"] = Factory.CreateInt(sub4);
		data["character_shards_remaining"] = Factory.CreateInt(remainingShards);
		
		foreach(Currency c in costs)
		{
            st3 = GetCurrencyTypeString(c);
            v = c.Value;

            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString("characterimprove");
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["character_name"] = Factory.CreateString(sub3);
            wbaData["improve_type"] = Factory.CreateString(n);
            wbaData["character_rank"] = Factory.CreateInt(character.Rank);
            wbaData["shards_remaining"] = Factory.CreateInt(remainingShards);
            wbaData["character_level_up"] = Factory.CreateInt(character.Level);
            wbaData["currency_spent"] = Factory.CreateInt(v);

            data["wbaData"] = wbaData;

            Track(n, st1, st2, st3, v, l, data);
        }
	}

    /// <summary>
    /// Uses an empty payload and level 0 instead of DefaultExtraData and GetPlayerLevel, so no
    /// identity or wallet fields are attached. The delay is the event value.
    /// </summary>
    public void TrackSocialAuthDelay(int delay)
    {
        string n = "social_auth_time_delay";
        string st1 = string.Empty;
        string st2 = string.Empty;
        string st3 = string.Empty;
        byte l = 0;
		
		Json.Value data = Factory.CreateObject();

		Track(n, st1, st2, st3, delay, l, data);
    }
	
	/// <summary>
	/// Same per-currency loop as CharacterRankUp. Here wbaData's character_rank is sent as a string
	/// and shards_remaining is always 0.
	/// </summary>
	public void CharacterLevelUp(CharacterInstance character, List<Currency> costs)
	{
		string n = "character_level_up";
		int v = 0;
		byte l = GetPlayerLevel();
        string st1 = "Sink";
		string st2 = string.Empty;
        string st3 = string.Empty;
		string sub3 = character.ProtoID;
		int sub4 = character.Level;
		
		Json.Value data = DefaultExtraData();
		data["character_id"] = Factory.CreateString(character.ID);
		data["character_level_up"] = Factory.CreateInt(character.Level);
		data["sub3"] = Factory.CreateString(sub3);
		data["sub4"] = Factory.CreateInt(sub4);
		data["character_rank"] = Factory.CreateInt(character.Rank);
		
		foreach(Currency c in costs)
		{
            st3 = GetCurrencyTypeString(c);
            v = c.Value;

            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString("characterimprove");
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["character_name"] = Factory.CreateString(sub3);
            wbaData["improve_type"] = Factory.CreateString(n);
            wbaData["character_rank"] = Factory.CreateString(character.Rank.ToString());
            wbaData["shards_remaining"] = Factory.CreateInt(0);
            wbaData["character_level"] = Factory.CreateInt(character.Level);
            wbaData["currency_spent"] = Factory.CreateInt(v);

            data["wbaData"] = wbaData;

            Track(n, st1, st2, st3, v, l, data);
        }
    }

    /// <summary>
    /// gear_level is the piece's level read at call time and gear_next_level that plus one: a piece
    /// read at level 3 reports 3 and 4. wbaData's event_name is the event name without underscores,
    /// gearlevelup. One event is sent per cost currency.
    /// </summary>
    public void GearLevelUp(CharacterInstance character, string gearProtoId, List<Currency> costs)
    {
        string n = "gear_level_up";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "Sink";
        string st2 = string.Empty;
        string st3 = string.Empty;

        string sub3 = character.ProtoID;
        int sub4 = character.Level;
        int oldGearLevel = character.GetPieceOfGearLevel(gearProtoId);
        var newGearLevel = oldGearLevel + 1;

        Json.Value data = DefaultExtraData();
        data["character_id"] = Factory.CreateString(character.ID);
        data["character_level_up"] = Factory.CreateInt(character.Level);
        data["sub3"] = Factory.CreateString(sub3);
        data["sub4"] = Factory.CreateInt(sub4);
        data["gear_upgraded"] = Factory.CreateString(gearProtoId);
        data["gear_level"] = Factory.CreateInt(oldGearLevel);
        data["gear_next_level"] = Factory.CreateInt(newGearLevel);

        foreach (Currency c in costs)
        {
            st3 = GetCurrencyTypeString(c);
            v = c.Value;

            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString(n.Replace("_", string.Empty).ToLower());
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["ranked_to"] = Factory.CreateInt(newGearLevel);
            wbaData["character_name"] = Factory.CreateString(sub3);
            wbaData["character_level"] = Factory.CreateInt(character.Level);
            wbaData["currency_spent"] = Factory.CreateInt(v);
            wbaData["currency_type"] = Factory.CreateString(st3);
            wbaData["gear_name"] = Factory.CreateString(gearProtoId);
            wbaData["gear_upgraded"] = Factory.CreateString(gearProtoId);
            wbaData["gear_level"] = Factory.CreateInt(oldGearLevel);
            wbaData["gear_next_level"] = Factory.CreateInt(newGearLevel);

            data["wbaData"] = wbaData;

            Track(n, st1, st2, st3, v, l, data);
        }
    }

    /// <summary>
    /// Same pattern for the character's gear rank: gear_rank is character.GearLevel and
    /// next_gear_rank one more. The payload also lists the character's gear pieces as an array.
    /// event_name becomes gearrankup.
    /// </summary>
    public void GearRankUp(CharacterInstance character, List<Currency> costs)
    {
        string n = "gear_rank_up";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "Sink";
        string st2 = string.Empty;
        string st3 = string.Empty;

        string sub3 = character.ProtoID;
        int sub4 = character.Level;
        int gearRank = character.GearLevel;
        var newGearRank = character.GearLevel + 1;
        var gear = new List<Json.Value>();
        foreach(var piece in character.Gear)
        {
            gear.Add(Factory.CreateString(piece));
        }

        Json.Value data = DefaultExtraData();
        data["character_id"] = Factory.CreateString(character.ID);
        data["character_level_up"] = Factory.CreateInt(character.Level);
        data["sub3"] = Factory.CreateString(sub3);
        data["sub4"] = Factory.CreateInt(sub4);
        data["gear_rank"] = Factory.CreateInt(gearRank);
        data["next_gear_rank"] = Factory.CreateInt(newGearRank);
        data["gear"] = Factory.CreateArray(gear);

        foreach (Currency c in costs)
        {
            st3 = GetCurrencyTypeString(c);
            v = c.Value;

            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString(n.Replace("_", string.Empty).ToLower());
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["character_name"] = Factory.CreateString(sub3);
            wbaData["character_level"] = Factory.CreateInt(character.Level);
            wbaData["currency_spent"] = Factory.CreateInt(v);
            wbaData["currency_type"] = Factory.CreateString(st3);
            wbaData["gear_rank"] = Factory.CreateInt(gearRank);
            wbaData["next_gear_rank"] = Factory.CreateInt(newGearRank);

            data["wbaData"] = wbaData;

            Track(n, st1, st2, st3, v, l, data);
        }
    }

    /// <summary>
    /// Finds the skill in MoveUpgrades, taking the ascension level for legendary upgrades and the
    /// common level otherwise. With no matching entry both stay 0; if several entries match, the
    /// last one wins. No wbaData is built, so only counter events are sent, one per cost currency.
    /// </summary>
    public void SkillLevelUp(CharacterInstance character, string skillId, bool isLegendary, List<Currency> costs)
    {
        string n = "skill_level_up";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "Sink";
        string st2 = string.Empty;
        string st3 = string.Empty;

        string sub3 = character.ProtoID;
        int sub4 = character.Level;
        int normalLevelBeforeUpgrade = 0;
        int legendaryLevelBeforeUpgrade = 0;

        for (int i = 0; i < character.MoveUpgrades.Count; ++i)
        {
            CharacterInstance.MoveUpgradeInfo moveInfo = character.MoveUpgrades[i];
            if (moveInfo.MoveId == skillId)
            {
                normalLevelBeforeUpgrade = moveInfo.CommonLevel;
                legendaryLevelBeforeUpgrade = moveInfo.AscensionLevel;
            }
        }

        int oldSkillLevel = isLegendary ? legendaryLevelBeforeUpgrade : normalLevelBeforeUpgrade;
        int newSkillLevel = oldSkillLevel + 1;

        Json.Value data = DefaultExtraData();
        data["character_id"] = Factory.CreateString(character.ID);
        data["character_level_up"] = Factory.CreateInt(character.Level);
        data["sub3"] = Factory.CreateString(sub3);
        data["sub4"] = Factory.CreateInt(sub4);
        data["skill_upgraded"] = Factory.CreateString(skillId);
        data["upgrade_type"] = isLegendary ? Factory.CreateString("Legendary") : Factory.CreateString("Normal");
        data["skill_level"] = Factory.CreateInt(oldSkillLevel);
        data["skill_next_level"] = Factory.CreateInt(newSkillLevel);

        foreach (Currency c in costs)
        {
            st3 = GetCurrencyTypeString(c);
            v = c.Value;

            Track(n, st1, st2, st3, v, l, data);
        }
    }

    /// <summary>
    /// Maps Tempus to hard_currency_spent, PvP to third_currency_spent and every other type to
    /// soft_currency_spent.
    /// </summary>
    private string GetCurrencyTypeSpentString(Currency currency)
    {
        string n = "soft_currency_spent";
        if(currency.Type == Currency.Tempus)
        {
            n = "hard_currency_spent";
        }
        else if(currency.Type == Currency.PvP)
        {
            n = "third_currency_spent";
        }

        return n;
    }

    /// <summary>
    /// Classifies a currency for reports: Energy is energy, Tempus hard, PvP third, and every other
    /// type, Stamina included, soft.
    /// </summary>
    private string GetCurrencyTypeString(Currency currency)
    {
        string n = "soft";
        if (currency.Type == Currency.Energy)
        {
            n = "energy";
        }
        else if (currency.Type == Currency.Tempus)
        {
            n = "hard";
        }
        else if (currency.Type == Currency.PvP)
        {
            n = "third";
        }

        return n;
    }

    /// <summary>
    /// The point cost is the value, and the character proto and ability IDs fill the subtypes.
    /// </summary>
    public void TrackTalentPoint(CharacterInstance character, string abilityId, int cost)
	{
		string n = "skill_point_spent";
		string st1 = st1Economy;
		string st2 = character.ProtoID;
		string st3 = abilityId;
		int v = cost;
		byte l = GetPlayerLevel();
		
		Json.Value data = DefaultExtraData();
		data["character_rank"] = Factory.CreateInt(character.Rank);
		data["character_level"] = Factory.CreateInt(character.Level);
		data["character_proto"] = Factory.CreateString(character.ProtoID);
		
		Track(n, st1, st2, st3, v, l, data);
	}

    /// <summary>
    /// Expects characterId, teamIndex, teamPosition and teamName in the input. The character must
    /// exist in the profile, since its ProtoID is read without a check. wbaData copies several
    /// values from data, so both carry the same index, uid, rank and level.
    /// </summary>
    public void AssignSuperteam(Value _v)
    {
        string characterId = _v["characterId"].AsString;
        int teamIndex =  _v["teamIndex"].AsInt;
        int teamPosition = _v["teamPosition"].AsInt;
        string teamName = _v["teamName"].AsString;

        CharacterInstance charactertInstance = profile.CharacterManager.GetCharacterById(characterId);

        string n = "character_assign_superteam";
        string st1 = st1Economy;
        string st2 = charactertInstance.ProtoID;
        string st3 = string.Empty;

        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["superteam_name"] = Factory.CreateString(teamName);
        data["superteam_index"] = Factory.CreateInt(teamIndex);
        data["superteam_slot"] = Factory.CreateInt(teamPosition);
        data["character_uid"] = Factory.CreateString(characterId);
        data["character_rank"] = Factory.CreateInt(charactertInstance.Rank);
        data["character_level"] = Factory.CreateInt(charactertInstance.Level);

        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("superteam");
        wbaData["trigger_type"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["superteam_name"] = Factory.CreateString(teamName);
        wbaData["superteam_index"] = data["superteam_index"];
        wbaData["superteam_slot"] = Factory.CreateInt(teamPosition);
        wbaData["character_uid"] = data["character_uid"];
        wbaData["character_rank"] = data["character_rank"];
        wbaData["character_level"] = data["character_level"];

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// teamPosition and teamName are optional. A failure reading either is logged, and the values
    /// fall back to 0 and empty; if teamPosition fails, teamName is not read at all. characterId
    /// and teamIndex are read outside the try, so their failures propagate.
    /// </summary>
    public void RemoveSuperteam(Value _v)
    {
        string characterId = _v["characterId"].AsString;
        int teamIndex = _v["teamIndex"].AsInt;

		int teamPosition = 0;
		var teamName = string.Empty;
        try
        {
            teamPosition = _v["teamPosition"].AsInt;
            teamName = _v["teamName"].AsString; 
        }
        catch(Exception _e)
        {
            LoggingManager.Log(_e.Message);
        }

        CharacterManager characterManager = profile.CharacterManager;
        CharacterInstance charactertInstance = characterManager.GetCharacterById(characterId);

        string n = "character_remove_superteam";
        string st1 = st1Economy;
        string st2 = charactertInstance.ProtoID;
        string st3 = string.Empty;

        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["superteam_index"] = Factory.CreateInt(teamIndex);
        data["character_uid"] = Factory.CreateString(characterId);

        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("superteam");
        wbaData["trigger_type"] = Factory.CreateString(n);
        wbaData["player_level"] = Factory.CreateInt((int)l);
        wbaData["superteam_name"] = Factory.CreateString(teamName);
        wbaData["superteam_index"] = data["superteam_index"];
        wbaData["superteam_slot"] = Factory.CreateInt(teamPosition);
        wbaData["character_uid"] = data["character_uid"];
        wbaData["character_rank"] = Factory.CreateInt(charactertInstance.Rank);
        wbaData["character_level"] = Factory.CreateInt(charactertInstance.Level);
        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// Until SuperteamUIControllerDeActive clears it, every InsufficientCurrency call uses these
    /// parameters to attach battle details.
    /// </summary>
    public void SuperteamUIControllerActive(SuperteamUI2Controller.SuperteamScreenParams param)
    {
        activeParams = param;
    }

    public void SuperteamUIControllerDeActive()
    {
        activeParams = null;
    }

    /// <summary>
    /// Maps the battle's campaign type to a spend target: live_event, pve, pvp, survival_mode, or
    /// empty when the type is unlisted or no campaign is found. Live events also pass the campaign
    /// subtype. Each battle cost is then reported through CurrencySpent, with the scripted battle
    /// ID as the event name.
    /// </summary>
    public void CurrencySpentForBattle(BattleInstance battleInstance)
    {
        ScriptedBattlePrototype scriptedBattlePrototype = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleInstance.ScriptedBattle);

        CampaignPrototype scriptedBattleCampaign;
        int campaignCountNum;
        string scriptedBattleCampaignID;
        string st4 = string.Empty;
        string battleTypeSpendTarget = string.Empty;
        bool foundCampaign = Helpers.GetCampaignForScriptedBattle(protoDB, _campaignManager, battleInstance.ScriptedBattle, out scriptedBattleCampaign, out campaignCountNum, out scriptedBattleCampaignID);

        if (foundCampaign)
        {
            switch (scriptedBattleCampaign.Type)
            {
                case (CampaignType.LiveEvent):
                    battleTypeSpendTarget = "live_event";
                    st4 = scriptedBattleCampaign.SubType.ToString();
                    break;
                case (CampaignType.Normal):
                    battleTypeSpendTarget = "pve";
                    break;
                case (CampaignType.PvP):
                    battleTypeSpendTarget = "pvp";
                    break;
                case (CampaignType.SurvivalMode):
                    battleTypeSpendTarget = "survival_mode";
                    break;
                default:
                    break;
            }
        }

        List<Currency> cost = Helpers.GetBattleCost(scriptedBattlePrototype, battleInstance);

        CurrencySpent(cost, battleInstance.ScriptedBattle, battleTypeSpendTarget, st4);
    }

    /// <summary>
    /// Sends one sink event per currency under the caller's name n, with sub1 as the second subtype
    /// and the currency kind as the third. sub3 goes into the payload. purchase_location and sub4
    /// are always empty here. An empty list sends nothing.
    /// </summary>
    public void CurrencySpent(List<Currency> currencies, string n, string sub1, string sub3)
    {
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "Sink";
        string currencyType = string.Empty;
        string purchaseLocation = string.Empty;

        Json.Value data = DefaultExtraData();
        data["sub3"] = Factory.CreateString(sub3);
        data["sub4"] = Factory.CreateString(purchaseLocation);

        foreach (Currency currency in currencies)
        {
            v = currency.Value;
            currencyType = GetCurrencyTypeString(currency);

            Value wbaData = Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString("sink");
            wbaData["purchase_target"] = Factory.CreateString(n);
            wbaData["currency_change"] = Factory.CreateInt(v);
            wbaData["currency_type"] = Factory.CreateString(currencyType);
            wbaData["purchase_location"] = Factory.CreateString(string.Empty);
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["wallet_antimatter"] = data["wallet"]["Antimatter"];
            wbaData["wallet_tempus"] = data["wallet"]["Tempus"];
            wbaData["wallet_heropoints"] = data["wallet"]["HeroPoints"];
            wbaData["wallet_triumph"] = data["wallet"]["Triumph"];
            wbaData["wallet_energy"] = data["wallet"]["Energy"];
            wbaData["wallet_speedforce"] = data["wallet"]["Speedforce"];
            wbaData["wallet_ascension"] = data["wallet"]["Ascension"];
            wbaData["wallet_stamina"] = data["wallet"]["Stamina"];
            wbaData["wallet_pvp"] = data["wallet"]["PvP"];
            wbaData["wallet_alliance"] = data["wallet"]["Alliance"];
            wbaData["wallet_powercharge"] = data["wallet"]["PowerCharge"];

            data["wbaData"] = wbaData;

            Track(n, st1, sub1, currencyType, v, l, data);
        }
    }
		
	/// <summary>
	/// Sends one event per missing currency, named by its kind: insufficient_third_currency,
	/// insufficient_hard_currency, insufficient_energy for energy or stamina, otherwise
	/// insufficient_soft_currency. An empty first-subtype argument falls back to
	/// insufficient_currency. The currency amount is the value.
	/// </summary>
	public void InsufficientCurrency(List<Currency> currency,  string analyticsSt1, string analyticsSt2)
	{
		string n = "insufficient_currency";
		string st1 = analyticsSt1;
        if (String.IsNullOrEmpty(st1)) st1 = "insufficient_currency";
		string st2 = analyticsSt2;
		string st3 = string.Empty;
		int v = 0;
		byte l = GetPlayerLevel();
		
		Json.Value data = DefaultExtraData();

        // While a battle superteam screen is active, the second subtype is replaced. It becomes
        // the PvP matchmaking band when a PvP battle instance ID is set, otherwise the scripted
        // battle's replacement ID.
        if (activeParams != null && activeParams.isBattle == true)
        {
            data["scripted_battle_id"] = Factory.CreateString(activeParams.scriptedBattleID);

            if (String.IsNullOrEmpty(activeParams.pvpBattleInstanceID) == false)
            {
                // The PvP battle instance is looked up and dereferenced, so its ID must still
                // resolve in the outpost manager.
                BattleInstance battleInstance = _app.GetProfile().OutpostManager.GetBattleInstanceById(activeParams.pvpBattleInstanceID);
                st2 = battleInstance.MatchmakingBand;

                data["is_pvp"] = Factory.CreateBoolean(true);
                data["pvp_battle_instance_id"] = Factory.CreateString(activeParams.pvpBattleInstanceID);
            }
            else
            {
                ScriptedBattlePrototype scriptedBattlePrototype = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(activeParams.scriptedBattleID);
                st2 = scriptedBattlePrototype.ReplacementBattleId;

                data["is_pvp"] = Factory.CreateBoolean(false);
            }
        }

		foreach(Currency c in currency)
		{
			if(c.Type == Currency.PvP)
			{
                n = "insufficient_third_currency";
			}
            else if(c.Type == Currency.Tempus)
            {
                n = "insufficient_hard_currency";
            }
            else if (c.Type == Currency.Energy || c.Type == Currency.Stamina)
			{
                n = "insufficient_energy";
                st1 = st1Battle;
			}
			else
			{
                n = "insufficient_soft_currency";
			}

            v = c.Value;

            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString("insufficient_currency");
            wbaData["currency_type"] = Factory.CreateString(n);
            wbaData["attempted_spend_target"] = Factory.CreateString(st2);
            wbaData["player_level"] = Factory.CreateInt(l);
            wbaData["attempted_spend_amt"] = Factory.CreateInt(v);

            data["wbaData"] = wbaData;

            Track(n, st1, st2, st3, v, l, data);
        }
	}

    /// <summary>
    /// The dead combatant's proto ID is the second subtype. killed_by is omitted when there is no
    /// killer. A fake current battle reports under st1Tutorial.
    /// </summary>
    public void CombatantDeath(CombatantInstance p, CombatantInstance k, string abilityProtoID)
	{
		string n = "character_killed";
		string st1 = st1Battle;
        BattleInstance battle = GetBattleInstance();
        if (battle != null && battle.IsFakeBattle)
            st1 = st1Tutorial;
		string st2 = p.ProtoId;
		string st3 = string.Empty;
		byte level = GetPlayerLevel();

		Json.Value data = DefaultExtraData();
		if(k != null) data["killed_by"] = Factory.CreateString(k.ProtoId);
		data["skill_reponsible_for_kill"] = Factory.CreateString(abilityProtoID);

		Track(n, st1, st2, st3, 0, level, data);
	}

    /// <summary>
    /// pvp_harvest and pvp_abandon share this shape, taking the second subtype straight from the
    /// caller.
    /// </summary>
    public void PvpHarvest(string st2)
    {
        string n = "pvp_harvest";
        string st1 = st1Battle;
        string st3 = string.Empty;
        byte level = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, 0, level, data);
    }

    public void PvpAbandon(string st2)
    {
        string n = "pvp_abandon";
        string st1 = st1Battle;
        string st3 = string.Empty;
        byte level = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, 0, level, data);
    }

    /// <summary>
    /// item_equipped and item_removed share this shape: item name and character ID as subtypes,
    /// value 0.
    /// </summary>
    public void ItemEquipped(string itemName, string characterId)
    {
        string st1 = "economy";
        string st2 = itemName;
        string st3 = characterId;
        string n = "item_equipped";
        int v = 0;
        byte level = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, v, level, data);
    }

    public void ItemRemoved(string itemName, string characterId)
    {
        string st1 = "economy";
        string st2 = itemName;
        string st3 = characterId;
        string n = "item_removed";
        int v = 0;
        byte level = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, v, level, data);
    }

    /// <summary>
    /// Encodes auto mode and speed: (true, 2) gives AUTO_2x and (false, 1) gives NOAUTO_1x.
    /// </summary>
    public string ConstructPlayModeString(bool combatAuto, int combatSpeed)
    {
        string playMode = (combatAuto ? "AUTO_" : "NOAUTO_") + ((int)combatSpeed).ToString() + "x";

        return playMode;
    }

    /// <summary>
    /// Replays are skipped before any lookup. Otherwise one start event is sent: live_event_start
    /// for live-event campaigns, else mp_start for PvP, else sp_start. The superteam's power is the
    /// value, and the replacement battle ID is the third subtype.
    /// </summary>
    public void StartedBattle(BattleInstance battle, bool combatAuto, int combatSpeed)
    {
        string playMode = ConstructPlayModeString(combatAuto, combatSpeed);

        // Don't track any replay battles
        if (battle.IsReplay)
        {
            Debug.LogWarning("Battle was a replay, not tracked");
            return;
        }

        ScriptedBattlePrototype scriptedBattlePrototype = protoDB.GetPrototype<ScriptedBattlePrototype>(battle.ScriptedBattle);

        SuperteamInstance superteam = battle.AttackerSuperteam;
        CharacterManager characterManager = profile.CharacterManager;

        CampaignPrototype scriptedBattleCampaign;
        int campaignCountNum;
        string scriptedBattleCampaignID;
        bool isLiveEvent = false;
        bool foundCampaign = Helpers.GetCampaignForScriptedBattle(protoDB, _campaignManager, battle.ScriptedBattle, out scriptedBattleCampaign, out campaignCountNum, out scriptedBattleCampaignID);

        if (foundCampaign)
        {
            isLiveEvent = scriptedBattleCampaign.Type == CampaignType.LiveEvent;
        }

        Json.Value data = DefaultExtraData();
        
        string n = "sp_start";
        // Power is computed from the attacking superteam over the characters owned at call time.
        int v = superteam.GetPower(characterManager.OwnedCharacters);
        byte l = GetPlayerLevel();
        string st1 = "GM";
        string sub1 = "SP";
        string sub2 = scriptedBattlePrototype.ReplacementBattleId;
        string sub3 = playMode;

        List<Value> battleCharacterProtoIds = new List<Value>();
        // Overwrites the character slots that DefaultExtraData may already have written, this time
        // with ProtoID rather than the prototype's name. Only occupied slots whose character is
        // found are written. characters lists the hero instance IDs, not proto IDs.
        for (int i = 0; i < superteam.Heroes.Count; ++i)
        {
            if (!String.IsNullOrEmpty(superteam.Heroes[i]))
            {
                CharacterInstance character = characterManager.GetCharacterById(superteam.Heroes[i]);
                if (character != null)
                {
                    battleCharacterProtoIds.Add(Factory.CreateString(superteam.Heroes[i]));

                    string characterIndex = "character_" + i;
                    string characterIndexRank = "character_" + i + "_rank";
                    string characterIndexLevel = "character_" + i + "_level";

                    data[characterIndex] = Factory.CreateString(character.ProtoID);
                    data[characterIndexRank] = Factory.CreateInt(character.Rank);
                    data[characterIndexLevel] = Factory.CreateInt(character.Level);
                }
            }
        }

        data["battle_id"] = Factory.CreateString(battle.ID);
        data["arena"] = Factory.CreateString(scriptedBattlePrototype.Arena);
        data["room"] = Factory.CreateString(scriptedBattlePrototype.Room);
        data["characters"] = Factory.CreateArray(battleCharacterProtoIds);
        data["sub3"] = Factory.CreateString(sub3);

        // Live events are checked first, so a live-event battle that is also PvP is reported as a
        // live event without defender fields.
        if (isLiveEvent)
        {
            n = "live_event_start";
            sub1 = "live_event";
        }
        else if (battle.IsPVP)
        {
            n = "mp_start";
            sub1 = "MP";

            data["defender_userid"] = Factory.CreateString(battle.DefenderUserID);
            data["defender_username"] = Factory.CreateString(battle.DefenderUserName);

            // Defender level, trophies and the revenge flag are added only when the PvP controller
            // has a match entry for this battle ID.
            PvpUIController pvpc = _app.GetPvpUIController();
            if (pvpc != null)
            {
                IPvpMatchEntry matchEntry = null;
                if (pvpc.GetMatchEntry(battle.ID, out matchEntry))
                {
                    data["defender_level"] = Factory.CreateInt(matchEntry.GetOpponentLevel());
                    data["defender_trophies"] = Factory.CreateInt(matchEntry.GetOpponentTrophies());
                    data["is_revengematch"] = Factory.CreateBoolean(pvpc.IsRevengeBattle(battle.ID));
                }
            }
        }

        if (battle.IsFakeBattle)
            st1 = st1Tutorial;

        if (String.IsNullOrEmpty(n) == false)
        {
            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString("battle");
            wbaData["battle_type"] = Factory.CreateString(sub1);
            wbaData["battle_result"] = Factory.CreateString(n);
            wbaData["battle_description"] = Factory.CreateString(sub2);
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["superteam_powerscore"] = Factory.CreateInt(v);
            // Only slots 0 to 3 are copied into wbaData. Missing ones are filled with an empty
            // name and zero rank and level.
            if (data["difficulty"].IsNull)
            {
                wbaData["difficulty"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["difficulty"] = data["difficulty"];
            }
            wbaData["auto_speed"] = Factory.CreateString(sub3);
            wbaData["character_0"] = data["character_0"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_0"];
            wbaData["character_1"] = data["character_1"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_1"];
            wbaData["character_2"] = data["character_2"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_2"];
            wbaData["character_3"] = data["character_3"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_3"];
            wbaData["character_0_rank"] = data["character_0_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_0_rank"];
            wbaData["character_1_rank"] = data["character_1_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_1_rank"];
            wbaData["character_2_rank"] = data["character_2_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_2_rank"];
            wbaData["character_3_rank"] = data["character_3_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_3_rank"];
            wbaData["character_0_level"] = data["character_0_level"].IsEmpty ? Factory.CreateInt(0) : data["character_0_level"];
            wbaData["character_1_level"] = data["character_1_level"].IsEmpty ? Factory.CreateInt(0) : data["character_1_level"];
            wbaData["character_2_level"] = data["character_2_level"].IsEmpty ? Factory.CreateInt(0) : data["character_2_level"];
            wbaData["character_3_level"] = data["character_3_level"].IsEmpty ? Factory.CreateInt(0) : data["character_3_level"];
            wbaData["username"] = Factory.CreateString(_app.GetProfile().ProfileData.Name);

            data["wbaData"] = wbaData;

            Track(n, st1, sub1, sub2, v, l, data);
        }
    }

    /// <summary>
    /// Flattens an event for the user-acquisition manager: the four event strings and the player
    /// level, then every top-level scalar of extraData as a string, then each scalar in the wallet
    /// object. Objects and arrays are skipped. Dictionary.Add throws on a repeated key, so the
    /// payload must not repeat any of these keys.
    /// </summary>
    Dictionary<string, object> KontagentDataToAdjustData(string n, string st1, string st2, string st3, Value extraData)
    {
        Dictionary<string, object> additionalDataDict = new Dictionary<string, object>();

        additionalDataDict.Add("n", n);
        additionalDataDict.Add("st1", st1);
        additionalDataDict.Add("st2", st2);
        additionalDataDict.Add("st3", st3);
        additionalDataDict.Add("playerLevel", GetPlayerLevel().ToString());

        extraData.ForeachObject((string k, Value v) =>
        {
            if ((!v.IsObject) && (!v.IsArray))
                additionalDataDict.Add(k, v.AsString);
        });
        
		if (extraData["wallet"].IsObject)
		{
			extraData["wallet"].ForeachObject((string k, Value v) =>
			{
				if ((!v.IsObject) && (!v.IsArray))
					additionalDataDict.Add(k, v.AsString);
			});
		}

        return additionalDataDict;
    }

    /// <summary>
    /// Replays are skipped. The outcome comes from two counts returned by GetNumAliveCharacters,
    /// one for the defenders' statuses and one for the attackers'.
    /// </summary>
    public void FinishedBattle(BattleResultData battleResults, BattleInstance battle, bool combatAuto, int combatSpeed)
    {
        string playMode = ConstructPlayModeString(combatAuto, combatSpeed);

        // Don't track any replay battles
        if(battle.IsReplay)
        {
            Debug.LogWarning("Battle was a replay, not tracked");
            return;
        }

        ScriptedBattlePrototype scriptedBattlePrototype = protoDB.GetPrototype<ScriptedBattlePrototype>(battle.ScriptedBattle);

        SuperteamInstance superteam = battle.AttackerSuperteam;
        CharacterManager characterManager = profile.CharacterManager;

        CampaignPrototype scriptedBattleCampaign;
        int campaignCountNum;
        string scriptedBattleCampaignID;
        bool isLiveEvent = false;
        bool foundCampaign = Helpers.GetCampaignForScriptedBattle(protoDB, _campaignManager, battle.ScriptedBattle, out scriptedBattleCampaign, out campaignCountNum, out scriptedBattleCampaignID);
        if (foundCampaign)
        {
            isLiveEvent = scriptedBattleCampaign.Type == CampaignType.LiveEvent;
        }

        Json.Value data = DefaultExtraData();
        // Whatever their names say, these variables hold what GetNumAliveCharacters returns: the
        // first for the defender side, the second for the attacker side.
        int numDefendingEnemiesDead = battleResults.GetNumAliveCharacters(battleResults.DefenderCharacterStatus);
        int numDefendingCharactersDead = battleResults.GetNumAliveCharacters(battleResults.AttackerCharacterStatus);
        // n starts empty; each branch below sets it.
        string n = string.Empty;
        int v = superteam.GetPower(characterManager.OwnedCharacters);
        byte l = GetPlayerLevel();
        string st1 = "GM";
        string sub1 = "SP";
        string sub2 = scriptedBattlePrototype.ReplacementBattleId;
        string sub3 = playMode;

        List<Value> battleCharacterProtoIds = new List<Value>();
        for(int i = 0; i < superteam.Heroes.Count; ++i)
        {
            if(!String.IsNullOrEmpty(superteam.Heroes[i]))
            {
                CharacterInstance character = characterManager.GetCharacterById(superteam.Heroes[i]);
                if (character != null)
                {
                    battleCharacterProtoIds.Add(Json.Factory.CreateString(superteam.Heroes[i]));

                    string characterIndex = "character_" + i;
                    string characterIndexRank = "character_" + i + "_rank";
                    string characterIndexLevel = "character_" + i + "_level";

                    data[characterIndex] = Factory.CreateString(character.ProtoID);
                    data[characterIndexRank] = Factory.CreateInt(character.Rank);
                    data[characterIndexLevel] = Factory.CreateInt(character.Level);
                }
            }
        }
		
		data["battle_id"] = Factory.CreateString(battle.ID);
		data["arena"] = Factory.CreateString(scriptedBattlePrototype.Arena);
		data["room"] = Factory.CreateString(scriptedBattlePrototype.Room);
		data["characters"] = Factory.CreateArray(battleCharacterProtoIds);
		data["sub3"] = Factory.CreateString(sub3);
		
        // The same outcome rule applies to live events, PvP and single player. Both counts above
        // zero gives quit; only the defender count above zero gives failure; otherwise success.
        // Counts 2 and 1 give quit, 2 and 0 give failure, 0 and 3 give success.
        if (isLiveEvent)
        {
            sub1 = "live_event";
            if (numDefendingEnemiesDead > 0 && numDefendingCharactersDead > 0)
            {
                n = "live_event_quit";
            }
            else if (numDefendingEnemiesDead > 0)
            {
                n = "live_event_failure";
            }
            else
            {
                n = "live_event_success";
            }
        }
        else if (battle.IsPVP)
        {
            sub1 = "MP";
            if (numDefendingEnemiesDead > 0 && numDefendingCharactersDead > 0)
            {
                n = "mp_quit";
            }
            else if (numDefendingEnemiesDead > 0)
            {
                n = "mp_failure";
            }
            else
            {
                n = "mp_success";
            }

			data["defender_userid"] = Factory.CreateString(battle.DefenderUserID);
			data["defender_username"] = Factory.CreateString(battle.DefenderUserName);
        }
        else if (numDefendingEnemiesDead > 0 && numDefendingCharactersDead > 0)
        {
            n = "sp_quit";
        }
        else if (numDefendingEnemiesDead > 0)
        {
            n = "sp_failure";
        }
        else
        {
            n = "sp_success";
        }

        if (battle.IsFakeBattle)
            st1 = st1Tutorial;

        if (String.IsNullOrEmpty(n) == false)
        {
            // A PvP win is also sent to the user-acquisition manager as an app event, with 1.0 as
            // its numeric argument and the flattened payload.
            if( n == "mp_success")
            {
                var dict = KontagentDataToAdjustData(n, st1, sub1, sub2, data);
                _userAcquisitionManager.TrackAppEvent("YOUR_ADJUST_EVENT_TOKEN", 1.0f, dict);
            }
			
            Json.Value wbaData = Json.Factory.CreateObject();
            wbaData["event_name"] = Factory.CreateString("battle");
            wbaData["battle_type"] = Factory.CreateString(sub1);
            wbaData["battle_result"] = Factory.CreateString(n);
            wbaData["battle_description"] = Factory.CreateString(sub2);
            wbaData["player_level"] = Factory.CreateInt((int)l);
            wbaData["superteam_powerscore"] = Factory.CreateInt(v);
            if (data["difficulty"].IsNull)
            {
                wbaData["difficulty"] = Factory.CreateString(String.Empty);
            }
            else
            {
                wbaData["difficulty"] = data["difficulty"];
            }
            wbaData["auto_speed"] = Factory.CreateString(sub3);
            wbaData["character_0"] = data["character_0"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_0"];
            wbaData["character_1"] = data["character_1"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_1"];
            wbaData["character_2"] = data["character_2"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_2"];
            wbaData["character_3"] = data["character_3"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_3"];
            wbaData["character_0_rank"] = data["character_0_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_0_rank"];
            wbaData["character_1_rank"] = data["character_1_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_1_rank"];
            wbaData["character_2_rank"] = data["character_2_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_2_rank"];
            wbaData["character_3_rank"] = data["character_3_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_3_rank"];
            wbaData["character_0_level"] = data["character_0_level"].IsEmpty ? Factory.CreateInt(0) : data["character_0_level"];
            wbaData["character_1_level"] = data["character_1_level"].IsEmpty ? Factory.CreateInt(0) : data["character_1_level"];
            wbaData["character_2_level"] = data["character_2_level"].IsEmpty ? Factory.CreateInt(0) : data["character_2_level"];
            wbaData["character_3_level"] = data["character_3_level"].IsEmpty ? Factory.CreateInt(0) : data["character_3_level"];

            data["wbaData"] = wbaData;

            Track(n, st1, sub1, sub2, v, l, data);
        }

        // PvP results are sent a second time from the defender's side. An attacker success becomes
        // mp_defense_failure; a failure or quit becomes mp_defense_success. The payload and
        // subtypes are the same.
        if (n.Contains("mp_"))
        {
            if (n == "mp_success")
            {
                n = "mp_defense_failure";
            }
            else if (n == "mp_failure" || n == "mp_quit")
            {
                n = "mp_defense_success";
            }
			
			Json.Value wbaData = Json.Factory.CreateObject();
			wbaData["event_name"] = Factory.CreateString("battle");
			wbaData["battle_type"] = Factory.CreateString(sub1);
			wbaData["battle_result"] = Factory.CreateString(n);
			wbaData["battle_description"] = Factory.CreateString(sub2);
			wbaData["player_level"] = Factory.CreateInt((int)l);
			wbaData["superteam_powerscore"] = Factory.CreateInt(v);
			if (data["difficulty"].IsNull)
			{
				wbaData["difficulty"] = Factory.CreateString(String.Empty);
			}
			else
			{
				wbaData["difficulty"] = data["difficulty"];
			}
			wbaData["auto_speed"] = Factory.CreateString(sub3);
			wbaData["character_0"] = data["character_0"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_0"];
			wbaData["character_1"] = data["character_1"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_1"];
			wbaData["character_2"] = data["character_2"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_2"];
			wbaData["character_3"] = data["character_3"].IsEmpty ? Factory.CreateString(String.Empty) : data["character_3"];
			wbaData["character_0_rank"] = data["character_0_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_0_rank"];
			wbaData["character_1_rank"] = data["character_1_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_1_rank"];
			wbaData["character_2_rank"] = data["character_2_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_2_rank"];
			wbaData["character_3_rank"] = data["character_3_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_3_rank"];
			wbaData["character_0_level"] = data["character_0_level"].IsEmpty ? Factory.CreateInt(0) : data["character_0_level"];
			wbaData["character_1_level"] = data["character_1_level"].IsEmpty ? Factory.CreateInt(0) : data["character_1_level"];
			wbaData["character_2_level"] = data["character_2_level"].IsEmpty ? Factory.CreateInt(0) : data["character_2_level"];
			wbaData["character_3_level"] = data["character_3_level"].IsEmpty ? Factory.CreateInt(0) : data["character_3_level"];
			
			data["wbaData"] = wbaData;

			Track(n, st1, sub1, sub2, v, l, data);
		}
	}

    /// <summary>
    /// Abandoning takes precedence, then Conquered picks victory or defeat. The value is the number
    /// of nodes cleared. Alongside the team slots, the payload summarises the whole roster: count
    /// and power of all, alive and dead owned heroes, and the sum of the four highest powers.
    /// </summary>
    public void TrackSurvivalBattle(BattleResultData battleResults, bool abandoned)
    {
        string n = string.Empty;
        string st1 = "GM";
        string st2 = "survival";

        ScriptedBattlePrototype scriptedBattlePrototype = _app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(battleResults.ScriptedBattleID);
        string st3 = scriptedBattlePrototype.ReplacementBattleId;

        byte level = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        if (abandoned)
        {
            n = "survival_abandoned";
        }
        else if (battleResults.Conquered)
        {
            n = "survival_victory";
        }
        else
        {
            n = "survival_defeat";
        }

        CharacterManager characterManager = profile.CharacterManager;
        SurvivalModeManager survivalManager = _app.GetSurvivalModeManager();
        var allCharacters = characterManager.OwnedCharacters;
        int totalHeroes = allCharacters.Count;
        int totalPower = 0;
        int aliveHeroes = 0;
        int alivePower = 0;
        int top4Power = 0;

        List<int> sortedPows = new List<int>();
        for (int i = 0; i < allCharacters.Count; ++i)
        {
            var character = allCharacters[i];
            int pow = character.GetPower();
            totalPower += pow;
            sortedPows.Add(pow);
            var status = survivalManager.PlayerData.TryGetCharacterStatus(character.ID);
            // A hero with no survival status counts as alive, as does one with health above zero.
            if (status == null || status.Health > 0)
            {
                ++aliveHeroes;
                alivePower += pow;
            }
        }

        // Sorting ascending and then reversing gives descending power. Summing up to the first
        // four handles rosters smaller than four: powers 500, 300, 200, 100 and 50 give 1100, and
        // a roster of 300 and 100 gives 400.
        sortedPows.Sort();
        sortedPows.Reverse();
        for (int i = 0; i < 4; ++i)
        {
            if (sortedPows.Count > i)
                top4Power += sortedPows[i];
        }

        int nodesCleared = survivalManager.NumNodesCleared;
        // Team slots come from the locally modified survival team, up to four. Each slot with a
        // found character gets name, rank, level, power and an alive flag.
        for (int i = 0; i < 4; ++i)
        {
            CharacterInstance character = null;
            if (survivalManager.PlayerData.LocallyModifiedTeam.Count > i)
            {
                string charId = survivalManager.PlayerData.LocallyModifiedTeam[i];
                character = CharacterManager.GetCharacterById(charId, allCharacters);
                if (character != null)
                {
                    string characterIndex = "character_" + i;
                    string characterIndexRank = "character_" + i + "_rank";
                    string characterIndexLevel = "character_" + i + "_level";
                    string characterIndexPowerscore = "character_" + i + "_powerscore";
                    string characterIndexAlive = "character_" + i + "_alive";

                    data[characterIndex] = Factory.CreateString(character.ProtoID);
                    data[characterIndexRank] = Factory.CreateInt(character.Rank);
                    data[characterIndexLevel] = Factory.CreateInt(character.Level);
                    data[characterIndexPowerscore] = Factory.CreateInt(character.GetPower());
                    var alive = true;
                    var status = survivalManager.PlayerData.TryGetCharacterStatus(character.ID);
                    // In the slot data, alive is false only when a status exists with health below
                    // zero.
                    if (status != null && status.Health < 0)
                        alive = false;
                    data[characterIndexAlive] = Factory.CreateBoolean(alive);
                }
            }
        }

        data["nodesCleared"] = Factory.CreateInt(survivalManager.NumNodesCleared);
        data["arena"] = Factory.CreateString(scriptedBattlePrototype.Arena);
        data["room"] = Factory.CreateString(scriptedBattlePrototype.Room);

        data["TotalHeroesCount"] = Factory.CreateInt(totalHeroes);
        data["TotalHeroesPower"] = Factory.CreateInt(totalPower);
        data["Top4HeroesPower"] = Factory.CreateInt(top4Power);
        data["AliveHeroesCount"] = Factory.CreateInt(aliveHeroes);
        data["AliveHeroesPower"] = Factory.CreateInt(alivePower);
        // Dead figures are differences of the roster and alive totals: 10 heroes with 7 alive
        // gives 3 dead.
        data["DeadHeroesCount"] = Factory.CreateInt(totalHeroes - aliveHeroes);
        data["DeadHeroesPower"] = Factory.CreateInt(totalPower - alivePower);

        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("battle");
        wbaData["battle_type"] = Factory.CreateString(st2);
        wbaData["battle_result"] = Factory.CreateString(n);
        wbaData["battle_description"] = Factory.CreateString(st3);
        wbaData["player_level"] = Factory.CreateInt((int)level);
        wbaData["nodes_cleared"] = Factory.CreateInt(nodesCleared);
        wbaData["character_0"] = data["character_0"].IsEmpty ? Factory.CreateString(string.Empty) : data["character_0"];
        wbaData["character_1"] = data["character_1"].IsEmpty ? Factory.CreateString(string.Empty) : data["character_1"];
        wbaData["character_2"] = data["character_2"].IsEmpty ? Factory.CreateString(string.Empty) : data["character_2"];
        wbaData["character_3"] = data["character_3"].IsEmpty ? Factory.CreateString(string.Empty) : data["character_3"];
        wbaData["character_0_rank"] = data["character_0_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_0_rank"];
        wbaData["character_1_rank"] = data["character_1_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_1_rank"];
        wbaData["character_2_rank"] = data["character_2_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_2_rank"];
        wbaData["character_3_rank"] = data["character_3_rank"].IsEmpty ? Factory.CreateInt(0) : data["character_3_rank"];
        wbaData["character_0_level"] = data["character_0_level"].IsEmpty ? Factory.CreateInt(0) : data["character_0_level"];
        wbaData["character_1_level"] = data["character_1_level"].IsEmpty ? Factory.CreateInt(0) : data["character_1_level"];
        wbaData["character_2_level"] = data["character_2_level"].IsEmpty ? Factory.CreateInt(0) : data["character_2_level"];
        wbaData["character_3_level"] = data["character_3_level"].IsEmpty ? Factory.CreateInt(0) : data["character_3_level"];
        wbaData["character_0_powerscore"] = data["character_0_powerscore"].IsEmpty ? Factory.CreateInt(0) : data["character_0_powerscore"];
        wbaData["character_1_powerscore"] = data["character_1_powerscore"].IsEmpty ? Factory.CreateInt(0) : data["character_1_powerscore"];
        wbaData["character_2_powerscore"] = data["character_2_powerscore"].IsEmpty ? Factory.CreateInt(0) : data["character_2_powerscore"];
        wbaData["character_3_powerscore"] = data["character_3_powerscore"].IsEmpty ? Factory.CreateInt(0) : data["character_3_powerscore"];
        wbaData["character_0_alive"] = data["character_0_alive"].IsEmpty ? Factory.CreateBoolean(false) : data["character_0_alive"];
        wbaData["character_1_alive"] = data["character_1_alive"].IsEmpty ? Factory.CreateBoolean(false) : data["character_1_alive"];
        wbaData["character_2_alive"] = data["character_2_alive"].IsEmpty ? Factory.CreateBoolean(false) : data["character_2_alive"];
        wbaData["character_3_alive"] = data["character_3_alive"].IsEmpty ? Factory.CreateBoolean(false) : data["character_3_alive"];

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, nodesCleared, level, data);
    }

    /// <summary>
    /// The event name is the nGoogle_play constant, also sent as social_id. social_type is empty
    /// and the first subtype is st1General.
    /// </summary>
    public void TrackSocialAuth()
    {
        string n = nGoogle_play;
        string st2 = string.Empty;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();
		
		Json.Value data = DefaultExtraData();
        Json.Value wbaData = Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("socialauth");
        wbaData["social_id"] = Factory.CreateString(n);
        wbaData["social_type"] = Factory.CreateString(st2);
        data["wbaData"] = wbaData;

        Track(n, st1General, st2, st3, 0, l, data);
    }

    /// <summary>
    /// The experiment value goes into the payload as EV-RateMe and into wbaData. Button, category
    /// and specifics fill the subtypes.
    /// </summary>
    public void TrackRateMe(string buttonName, string generalCategory, string categorySpecifics, string experiment)
    {
        string n = "rate_me_prompted";
        string st1 = buttonName;
        string st2 = generalCategory;
        string st3 = categorySpecifics;
        byte l = GetPlayerLevel();
        int v = 0;

        Json.Value data = DefaultExtraData();
        data["EV-RateMe"] = Factory.CreateString(experiment);

        Json.Value wbaData = Json.Factory.CreateObject();
        wbaData["event_name"] = Factory.CreateString("expt");
        wbaData["experiment_name"] = Factory.CreateString(n);
        wbaData["experiment_value"] = Factory.CreateString(experiment);

        data["wbaData"] = wbaData;

        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// The value is the first refresh cost, so the list must have at least one entry. Its currency
    /// type is not reported.
    /// </summary>
    public void TrackRefreshPvp(List<Currency> refresh)
    {
        string n = "pvp_refresh";
        int v = refresh[0].Value;
        byte l = GetPlayerLevel();
        string st1 = "Sink";
        string st2 = string.Empty;
        string st3 = "pvp_refresh";

        Json.Value data = DefaultExtraData();
        data["sub1"] = Factory.CreateString(st2);
        data["sub2"] = Factory.CreateString(st3);

        Track(n, st1, st2, st3, v, l, data);
    }

    /// <summary>
    /// Sends one acquisition event per reward through the Add methods, with pvp as the location
    /// type. It then sends one leaderboard_reward_received event whose third subtype is the message
    /// date as text. The summary payload is built before the reward events are sent.
    /// </summary>
    public void TrackPvpReward(InboxMessage data)
    {
        Json.Value extraData = DefaultExtraData();
        string n = "leaderboard_reward_received";
        int v = 0;
        byte l = GetPlayerLevel();
        string st1 = "INV";
        string st2 = "Date";
        string st3 = data.Date.ToString();
        string sub1 = st1Pvp;

        for (int i = 0; i < data.Rewards.Count; ++i)
        {
            Reward reward = data.Rewards[i];

            if (reward.Type == "Currency")
            {
                AddCurrency(reward.ID, sub1, string.Empty, null, Convert.ToInt32(reward.Amount));
            }
            else if (reward.Type == "Material")
            {
                AddMaterial(reward.ID, sub1, (int)reward.Amount, reward.Rank);
            }
            else if (reward.Type == "Shard")
            {
                AddHero(reward.ID, sub1, (int)reward.Amount);
            }
            else if (reward.Type == "XPItem")
            {
                AddXPItem(reward.ID, sub1, (int)reward.Amount);
            }
        }

        Track(n, st1, st2, st3, v, l, extraData);
    }

    /// <summary>
    /// A null or empty cost list counts as a free spin. A paid spin reports only the first cost:
    /// its currency type as the second subtype and its amount as text in the third.
    /// </summary>
    public void TrackDailySpin(List<Currency> costs)
    {
        string n = "daily_spin_collect";
        bool isFree = costs == null || costs.Count == 0;
        string st1 = isFree ? "FreeSpin" : "PaidSpin";
        string st2 = string.Empty;
        string st3 = string.Empty;

        if (!isFree)
        {
            st2 = costs[0].Type;
            st3 = costs[0].Value.ToString();
        }

        byte l = GetPlayerLevel();
		
		Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// The room name is the first subtype, and the other two are empty.
    /// </summary>
    public void TrackWatchtowerRoomUnlock(string roomName)
    {
        string n = "watchtower_room_unlock";
        string st1 = roomName;
        string st2 = string.Empty;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, 0, l, data);
    }

    public void TrackNativeShare(string name)
    {
        string n = "native_share";
        string st1 = "Social";
        string st2 = name;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// The event name is the previous menu's name, so each menu produces a differently named event.
    /// The menu action goes into the payload.
    /// </summary>
    public void TrackInspectProfile(string inspectName, string id, string previousMenuName, string menuAction)
    {
        string n = previousMenuName;
        string st1 = "Menu";
        string st2 = id;
        string st3 = inspectName;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();
        data["action"] = Factory.CreateString(menuAction);

        Track(n, st1, st2, st3, 0, l, data);
    }

    /// <summary>
    /// memberCount is sent as the value. The alliance ID and the added user's ID fill the subtypes.
    /// </summary>
    public void TrackAddAllianceMember(AllianceCacheProfile allianceCacheProfile, string userIdAdded, int memberCount)
    {
        string n = "alliance_add";
        string st1 = st1Alliance;
        string st2 = allianceCacheProfile.AllianceID;
        string st3 = userIdAdded;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, memberCount, l, data);
    }

    public void TrackDeleteAllianceMember(AllianceCacheProfile allianceCacheProfile, string userIdDeleted, int memberCount)
    {
        string n = "alliance_remove";
        string st1 = st1Alliance;
        string st2 = allianceCacheProfile.AllianceID;
        string st3 = userIdDeleted;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, memberCount, l, data);
    }

    /// <summary>
    /// Disbanding sends the alliance ID as the second subtype, with value 0.
    /// </summary>
    public void TrackDisbandAlliance(AllianceCacheProfile allianceCacheProfile)
    {
        string n = "alliance_disband";
        string st1 = st1Alliance;
        string st2 = allianceCacheProfile.AllianceID;
        string st3 = string.Empty;
        byte l = GetPlayerLevel();

        Json.Value data = DefaultExtraData();

        Track(n, st1, st2, st3, 0, l, data);
    }
}
