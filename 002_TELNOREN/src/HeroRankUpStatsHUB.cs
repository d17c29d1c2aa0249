/*
 * Shows the stats popup after a rank up. The static ShowPopup collects the before and after
 * modifiers and stats for STR, AGI, STA and INT into a HeroRankUpStatsPopupData and queues it
 * under UIKey; when the rank equals the hero rank limit it also opens the legendary popup. Setup
 * casts the data, fills the name, the power labels, one row per stat and the stars, and then
 * queues "RankUpBecomeALegendDone". Teardown invokes the close callback, which is how the caller
 * learns that the popup has gone.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// One stat's modifier and value before and after the rank up, shown as a single row.
/// </summary>
public struct RankUpItem
{
    public float modifierBeforeRU { set; get; }
    public float modifierAfterRU { set; get; }
    public float statsBeforeRU { set; get; }
    public float statsAfterRU { set; get; }
}

public sealed class HeroRankUpStatsPopupData : IPopupData
{
    string _characterprotoID;
    public Action callBackOnClose;
    public Action callBackOnLegendaryPopupClose;
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so AddData may be called only once per RankUpType.
    /// </summary>
    private Dictionary<HeroRankUpController.RankUpType, RankUpItem> _items = new Dictionary<HeroRankUpController.RankUpType, RankUpItem>();

    public HeroRankUpStatsPopupData(string characterProtoID, Action CBOnClose, Action CBOnLegendaryPopupClose)
    {
        _characterprotoID = characterProtoID;
        callBackOnClose = CBOnClose;
        callBackOnLegendaryPopupClose = CBOnLegendaryPopupClose;
    }

    public string HeroName { get; set; }

    public Dictionary<HeroRankUpController.RankUpType, RankUpItem> Items
    {
        get { return _items; }
    }

    public int powerBeforeRU { get; set; }

    public int powerAfterRU { get; set; }

    public string CharacterProtoID
    {
        get
        {
            return _characterprotoID;
        }
    }

    public void AddData(HeroRankUpController.RankUpType type, float modBeforeRU, float modAfterRU, float statsBeforeRU, float statsAfterRU)
    {
        RankUpItem item = new RankUpItem();
        item.modifierBeforeRU = modBeforeRU;
        item.modifierAfterRU = modAfterRU;
        item.statsBeforeRU = statsBeforeRU;
        item.statsAfterRU = statsAfterRU;
        _items.Add(type, item);
    }
}

public class HeroRankUpStatsHUB : PopupBehaviour
{
    public UILabel heroName;
    public HeroRankUpStatsItemHUB statDescTemplate;
    public UITable statTable;
    public UILabel powerBeforeRU;
    public UILabel powerAfterRU;

    public RankUpStarHUB[] stars;

    HeroRankUpStatsPopupData _data;
    Action<bool> _performRankup;
    HeroRankUpController _controller;

    static readonly string UIKey = "hero.profileV2.rankup.stats";

    /// <summary>
    /// All four stats are read for the profile currently being inspected in the hero library.
    /// </summary>
    public static void ShowPopup(string characterProtoID, System.Action CBOnClose, System.Action CBOnLegendaryPopupClose)
    {
        var rankupController = RalveRen.Instance.GetHeroRankUpController();
        var heroLibraryController = RalveRen.Instance.GetHeroLibraryUIController();

        HeroRankUpStatsPopupData data = new HeroRankUpStatsPopupData(characterProtoID, CBOnClose, CBOnLegendaryPopupClose);
        data.AddData(HeroRankUpController.RankUpType.STR, rankupController.GetPreviousRankModifier(characterProtoID, HeroRankUpController.RankUpType.STR, heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentModifier(characterProtoID, HeroRankUpController.RankUpType.STR, heroLibraryController.CurrentProfileInspecting), rankupController.GetPreviousRankStats(characterProtoID, HeroRankUpController.RankUpType.STR, heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentStats(characterProtoID, HeroRankUpController.RankUpType.STR, heroLibraryController.CurrentProfileInspecting));
        data.AddData(HeroRankUpController.RankUpType.AGI, rankupController.GetPreviousRankModifier(characterProtoID, HeroRankUpController.RankUpType.AGI,  heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentModifier(characterProtoID, HeroRankUpController.RankUpType.AGI,  heroLibraryController.CurrentProfileInspecting), rankupController.GetPreviousRankStats(characterProtoID, HeroRankUpController.RankUpType.AGI,  heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentStats(characterProtoID, HeroRankUpController.RankUpType.AGI,  heroLibraryController.CurrentProfileInspecting));
        data.AddData(HeroRankUpController.RankUpType.STA, rankupController.GetPreviousRankModifier(characterProtoID, HeroRankUpController.RankUpType.STA,  heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentModifier(characterProtoID, HeroRankUpController.RankUpType.STA, heroLibraryController.CurrentProfileInspecting), rankupController.GetPreviousRankStats(characterProtoID, HeroRankUpController.RankUpType.STA, heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentStats(characterProtoID, HeroRankUpController.RankUpType.STA, heroLibraryController.CurrentProfileInspecting));
        data.AddData(HeroRankUpController.RankUpType.INT, rankupController.GetPreviousRankModifier(characterProtoID, HeroRankUpController.RankUpType.INT, heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentModifier(characterProtoID, HeroRankUpController.RankUpType.INT, heroLibraryController.CurrentProfileInspecting), rankupController.GetPreviousRankStats(characterProtoID, HeroRankUpController.RankUpType.INT, heroLibraryController.CurrentProfileInspecting), rankupController.GetCurrentStats(characterProtoID, HeroRankUpController.RankUpType.INT, heroLibraryController.CurrentProfileInspecting));
        // The stats popup is queued before the legendary popup is requested.
        RalveRen.Instance.GetPopupManager().QueuePopup(UIKey, data);

        int currentRank = rankupController.GetCurrentRank(data.CharacterProtoID, heroLibraryController.CurrentProfileInspecting);
        int maxHeroRank = rankupController.GetRankHeroLimit();
        // Equality only: the legendary popup appears when the hero lands exactly on the hero rank
        // limit, not at higher ranks.
        if (currentRank == maxHeroRank)
        {
            LegendaryHeroHUB.ShowPopup(data.CharacterProtoID, CBOnLegendaryPopupClose);
        }
    }

    /// <summary>
    /// On a wrong or null data type it only logs an error, and nothing is drawn or queued.
    /// </summary>
    protected override void Setup(IPopupData data, bool permanent)
    {
        base.Setup(data, permanent);
        _data = data as HeroRankUpStatsPopupData;
        if (_data != null)
        {
            SetData();
            // Queued after SetData so that the popup contents are built before the event is sent.
            RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent("RankUpBecomeALegendDone", null));
        }
        else
        {
            Debug.LogError("Invalid data type " + ((data == null) ? "<null>" : data.GetType().ToString()) + " passed to " + GetType().Name);
        }
    }

    protected override void Teardown()
    {
        base.Teardown();
        // Runs after base teardown; HeroRankUpHub uses this callback to lower its
        // rank-up-in-progress flag.
        if (_data.callBackOnClose != null)
        {
            _data.callBackOnClose();
        }
        _controller = null;
    }

    void SetData()
    {
        // quick sanity check
        _controller = RalveRen.Instance.GetHeroRankUpController();

        HeroLibraryUIController heroLibraryUIController = RalveRen.Instance.GetHeroLibraryUIController();
        // Without a controller the popup stays unfilled.
        if (_controller == null)
            return;

        heroName.text = RalveRen.Instance.GetLocalizationManager().T(_controller.GetHeroName(_data.CharacterProtoID, heroLibraryUIController.CurrentProfileInspecting));
        powerBeforeRU.text = _controller.GetPowerBeforeRU(_data.CharacterProtoID, heroLibraryUIController.CurrentProfileInspecting).ToString();
        powerAfterRU.text = _controller.GetPowerAfterRU(_data.CharacterProtoID, heroLibraryUIController.CurrentProfileInspecting).ToString();

        int index = 0;
        // One row per dictionary entry in enumeration order, and the running index is passed to
        // each row's Setup.
        foreach (KeyValuePair<HeroRankUpController.RankUpType, RankUpItem> kvp in _data.Items)
        {
            GameObject newItem = GameObject.Instantiate(statDescTemplate.gameObject);
            newItem.GetComponent<HeroRankUpStatsItemHUB>().Setup(kvp.Key, index, kvp.Value);
            // Passing false keeps the template's local layout under the table.
            newItem.transform.SetParent(statTable.transform, false);
            newItem.gameObject.SetActive(true);
            index++;
        }

        bool isLegend = _controller.IsALegend(_data.CharacterProtoID, heroLibraryUIController.CurrentProfileInspecting);
        // Legends swap the lit sprite on every star before the lit and unlit states are set.
        if (isLegend)
        {
            for (int j = 0; j < stars.Length; ++j)
            {
                stars[j].startOn.spriteName = "stars_heroprofile_001";
            }
        }

        // Starts at 1, so stars[0] is never toggled here. Example: a display rank of 3 lights
        // stars 1 and 2 and turns the rest off.
        for (int j = 1; j < stars.Length; ++j)
        {
            if (j < _controller.GetCurrentDisplayRank(_data.CharacterProtoID, heroLibraryUIController.CurrentProfileInspecting))
            {
                stars[j].startOn.gameObject.SetActive(true);
                stars[j].startOff.gameObject.SetActive(false);
            }
            else
            {
                stars[j].startOn.gameObject.SetActive(false);
                stars[j].startOff.gameObject.SetActive(true);
            }
        }
    }
}
