/*
 * Builds, for a requested item proto ID and rank, an ordered list of places to obtain it: battles,
 * store offers and missions read from the progression find table. FindDataManager looks up the
 * table entry and filters its store offers against current stock. It then feeds each battle, offer
 * and mission into a fresh UserFindDataEntry. That entry adds campaign, map-state and store
 * details to each record, gives it an integer sort key when it is inserted, and sorts by
 * descending key.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Collects the results of one search and also serves as the comparer that orders them; Setup must
/// run before any Add call because it creates the list.
/// </summary>
public class UserFindDataEntry : IComparer<IUserFindData>
{
  private List<IUserFindData> _findData;
  private RalveRen              _app;
  private bool                _isSorted;

  /// <summary>
  /// Sorts on the first read after any Add call, so the list returned here is in key order.
  /// </summary>
  public List<IUserFindData>  FindData   { get { if (!_isSorted) { _isSorted = true; _findData.Sort(this); } return _findData; } }
  public bool                 HasFindData{ get { return (_findData.Count > 0); } }

  public void Setup(RalveRen app) 
  { 
    _app = app;
    _isSorted = false;
    _findData = new List<IUserFindData>();
  }

  /// <summary>
  /// Nulls the list, so any Add call or FindData read after this throws until Setup runs again.
  /// </summary>
  public void Teardown()
  {
    _findData.Clear();
    _findData = null;
    _app = null;
  }

  /// <summary>
  /// Skips the battle when its campaign is not visible or when it is a non-zero mode of a
  /// live-event map; otherwise it records prototypes, completion count, rating and lock state.
  /// </summary>
  public void AddBattleData(FindDataTable.BattleData battle)
  {
    _isSorted = false;

    MapStateManager   stateManager    = _app.GetProfile().MapStateManager;
    CampaignManager   campaignManager = _app.GetCampaignManager();
    ProtoDBManager    protoDBmanager  = _app.GetProtoDB();

    String            battleId = battle.ProtoID;
    String            mapId    = battle.Map;

    CampaignPrototype campaign = protoDBmanager.GetPrototype<CampaignPrototype>(battle.Campaign);

    if (!campaignManager.IsCampaignVisible(campaign))
    {
      return;
    }
    
    // The mode comes from the campaign's map slot for this map ID; mode 0 is passed to the unlock
    // check below and earns the Featured flag in the sort key.
    int  campaignMapIndex = campaignManager.GetCampaignMapIndex(campaign, mapId);
    int  mode             = campaign.Maps[campaignMapIndex].GetModeForMapID(mapId);

    if (campaign.Type == CampaignType.LiveEvent && mode != 0)
    {
      return;  // We don't want to show alternate versions of special event maps
    }
    
    UserFindBattleData battleData = new UserFindBattleData();
    
    battleData.battle             = protoDBmanager.GetPrototype<ScriptedBattlePrototype>(battleId);
    battleData.arena              = protoDBmanager.GetPrototype<ArenaPrototype>(battleData.battle.Arena);
    battleData.mapNode            = battle.Node;
    battleData.map                = protoDBmanager.GetPrototype<MapPrototype>(mapId);
    battleData.campaign           = campaign;
    battleData.mapIndex           = campaignMapIndex;
    battleData.numBattleCompletions = stateManager.GetNumBattlesCompleted(battleId);
    battleData.battleRating       = stateManager.GetBattleRatingForBattle(battleId);
    battleData.mode               = mode;
    battleData.percentage         = battle.Percentage;

    // With the event room unlocked, the map counts as locked when no schedule has it active at the
    // current server time. With the room locked, both flags are false, so the battle sorts as
    // Locked but EventActive.
    if (campaign.Type == CampaignType.LiveEvent)
    {
      if (CampaignPrototype.IsCampaignEventRoomUnlocked(campaign.SubType))
      {
        battleData.isCampaignMapLocked = !campaignManager.ScheduleManager.IsCampaignWithMapActive(campaign, mapId, ServerTime.Now);
        battleData.isNodeAvailable     = stateManager.IsNodeAvailable(battleData.map, battleData.mapNode);
      }
      else
      {
        battleData.isCampaignMapLocked = false;
        battleData.isNodeAvailable     = false;
      }
    }
    else
    {
      battleData.isCampaignMapLocked = !campaignManager.IsCampaignMapUnlocked(battleData.campaign, campaignMapIndex, battleData.mode == 0);
      battleData.isNodeAvailable     = stateManager.IsNodeAvailable(battleData.map, battleData.mapNode);
    }

    // The count, taken before the Add, becomes this entry's insertion index in the low bits of the
    // key.
    battleData.sortKey  = GenerateSortKey(battleData, _findData.Count);

    _findData.Add(battleData);
  }

  /// <summary>
  /// Adds an offer only when the store manager knows the product and, for special offers, only when
  /// that offer is currently available.
  /// </summary>
  public void AddStoreData(FindDataTable.StoreData storeData)
  {
    _isSorted = false;

    StoreManagerV2.StoreOffer product = _app.GetStoreManagerV2().GetProduct(storeData.LoottableID);

    if (product != null)
    {
      int  storeCount = 0;
      bool addedStore = false;

      // these special offers can't be bought right now so don't show them in Find results
      if (!String.IsNullOrEmpty(product.specialOfferId) && !RalveRen.Instance.GetStoreManagerV2().IsSpecialOfferAvailable(product))
      {
        return;
      }

      // count in data how many store items we have currently
      foreach (IUserFindData data in _findData)
      {
        if (data.Type == UserFindDataType.Store)
        {
          storeCount++;
          addedStore = true;
        }
      }

      if (addedStore || storeCount == 0)
      {
        UserFindStoreData storeFindData = UserFindStoreData.Create(product);

        storeFindData.percentage  = storeData.Percentage;
        storeFindData.sortKey     = GenerateSortKey(storeFindData, _findData.Count);

        _findData.Add(storeFindData);
      }
    }
  }

  public void AddMissionData(String missionID)
  {
    _isSorted = false;
  }

  /// <summary>
  /// Combines the category flags from the type-specific generator with (index + bias) masked to
  /// 0xffff. For example, a Mission at index 3 gets (int)Mission | 3, so entries with identical
  /// flags differ only in these low bits.
  /// </summary>
  private int GenerateSortKey(IUserFindData data, int index)
  {
    UserFindDataSort sort = UserFindDataSort.None;
    int bias = 0;

    switch (data.Type)
    {
      case UserFindDataType.Store:
        sort |= GenerateStoreSortKey(data as UserFindStoreData, ref bias);
        break;
      case UserFindDataType.Battle:
        sort |= GenerateBattleSortKey(data as UserFindBattleData, ref bias);
        break;
      case UserFindDataType.Mission: 
        sort |= UserFindDataSort.Mission;
        break;
    }

    int key = (int) sort;
    key |= 0xffff & (index + bias);

    return key;
  }

  private UserFindDataSort GenerateStoreSortKey(UserFindStoreData data, ref int bias)
  {
    UserFindDataSort sort = UserFindDataSort.Store;

    return sort;
  }

  /// <summary>
  /// Sets exactly one of Unlocked or Locked and exactly one of EventInactive or EventActive. It
  /// then adds LimitedTime for live-event campaigns and Featured for mode 0.
  /// </summary>
  private UserFindDataSort GenerateBattleSortKey(UserFindBattleData data, ref int bias)
  {
    UserFindDataSort sort = UserFindDataSort.Battle;

    if (data.isNodeAvailable)
    {
      sort |= UserFindDataSort.Unlocked;
    }
    else
    {
      sort |= UserFindDataSort.Locked;
    }

    if (data.isCampaignMapLocked)
    {
      sort |= UserFindDataSort.EventInactive;
    }
    else
    {
      sort |= UserFindDataSort.EventActive;
    }

    if (data.campaign.Type == CampaignType.LiveEvent)
    {
      sort |= UserFindDataSort.LimitedTime;
    }

    if (data.mode == 0)
    {
      sort |= UserFindDataSort.Featured;
    }

    return sort;
  }

  /// <summary>
  /// Marks the list sorted, so a later FindData read skips sorting until the next Add.
  /// </summary>
  public void SortData()
  {
    _isSorted = true;
    _findData.Sort(this);
  }

  /// <summary>
  /// Returns keyY minus keyX, which orders the list by descending key: with keys 5 and 9,
  /// Compare(x=5, y=9) gives 4, so the 9 entry comes first.
  /// </summary>
  public int Compare(IUserFindData x, IUserFindData y)
  {
    int keyX = x.SortKey;
    int keyY = y.SortKey;
    int sort = keyY - keyX;

    return sort;
  }
}

/// <summary>
/// Holds the request last passed to Find: proto ID, wanted amount and rank.
/// </summary>
public class SearchingForData
{
  public string ProtoId;
  public int Amount;
  public int Rank;
}

public class FindDataManager
{
  private FindDataTable            _dataTable;
  private RalveRen                   _app;

  public SearchingForData CurrentProtoIdSearchingFor { get; private set; }

  public void Setup(RalveRen app)
  {
    _app       = app;
    _dataTable = app.GetProgressionDataManager().FindDataTable;
  }

  public void Teardown()
  {
    _app       = null;
    _dataTable = null;
  }

  public UserFindDataEntry FindMaterial(string materialProtoID, int rank, int findAmount)
  {
    return Find(materialProtoID, rank, findAmount);
  }

  /// <summary>
  /// Shards are always looked up at rank 1.
  /// </summary>
  public UserFindDataEntry FindShard(string shardProtoID, int findAmount)
  {
    return Find(shardProtoID, 1, findAmount);
  }

  /// <summary>
  /// Records the request before the lookup, so it is set even when the table has no entry and this
  /// returns null. Otherwise it adds battles, filtered store offers and missions in that order and
  /// sorts once.
  /// </summary>
  public UserFindDataEntry Find(string protoId, int rank, int findAmount)
  {
    UserFindDataEntry findEntry = null;
    CurrentProtoIdSearchingFor = new SearchingForData() { ProtoId = protoId, Amount = findAmount, Rank = rank };

    FindDataTable.FindDataEntry entry = _dataTable.GetFindDataEntry(protoId, rank);

    if (entry != null)
    {
      findEntry = new UserFindDataEntry();
      findEntry.Setup(_app);

      // Battle 
      entry.BattleDataList.ForEach(findEntry.AddBattleData);

      // Store
      StoreManagerV2 storeManager = _app.GetStoreManagerV2();
      // The loop runs backwards so that RemoveAt does not shift entries that have not been visited
      // yet. The entry is a copy (GetFindDataEntry), so a removal lasts only for this search.
      for (int i = entry.StoreOfferIDs.Count - 1; i >= 0; i--)
      {
        StoreManagerV2.StoreOffer product = storeManager.GetProduct(entry.StoreOfferIDs[i].LoottableID);
        if (product != null)
        {
          if (storeManager.isOfferOutOfStock(product))
          {
            entry.StoreOfferIDs.RemoveAt(i);
            continue;
          }
        }
        // A randomized offer stays only when its reward name equals the searched proto ID.
        if (product != null && product.randomized)
        {
          if (product.Reward.name != protoId)
            entry.StoreOfferIDs.RemoveAt(i);
        }
      }
      entry.StoreOfferIDs.ForEach(findEntry.AddStoreData);

      // Mission
      entry.MissionProtoIDs.ForEach(findEntry.AddMissionData);

      findEntry.SortData ();
    }

    return findEntry;
  }

  /// <summary>
  /// Store-only lookup that drops offers that are out of stock or expired and adds no battles or
  /// missions. It leaves CurrentProtoIdSearchingFor unchanged and returns null when the table has
  /// no entry.
  /// </summary>
  public UserFindDataEntry FindStoreEntry(string protoId, int rank, int findAmount)
  {
    UserFindDataEntry findEntry = null;

    FindDataTable.FindDataEntry entry = _dataTable.GetFindDataEntry(protoId, rank);

    if (entry != null)
    {
      findEntry = new UserFindDataEntry();
      findEntry.Setup(_app);

      // Store
      StoreManagerV2 storeManager = _app.GetStoreManagerV2();
      for (int i = entry.StoreOfferIDs.Count - 1; i >= 0; i--)
      {
        StoreManagerV2.StoreOffer product = storeManager.GetProduct(entry.StoreOfferIDs[i].LoottableID);
        if (product != null)
        {
          if (storeManager.isOfferOutOfStock(product) || storeManager.IsOfferExpired(product))
          {
            entry.StoreOfferIDs.RemoveAt(i);
          }
        }
      }
      entry.StoreOfferIDs.ForEach(findEntry.AddStoreData);

      findEntry.SortData();
    }

    return findEntry;
  }


  public void ClearCurrentProtoIdSearchingFor()
  {
    CurrentProtoIdSearchingFor = null;
  }
}
