/*
 * Builds the post-battle victory screen and routes the player onward from it. OnEnter sorts the
 * rewards in the RewardsFlowData it receives and creates one icon per reward. It tags any reward
 * that matches the current search target, then calls SetupFromBattle to set the title, the stars,
 * the top bar and which navigation buttons show. That setup stores _mapAvailable,
 * _unlockNewChapter, _nextBattleId, _nextChapterId and _heroicId, which the button handlers read
 * later when they hide the screen and switch to the watchtower state or the versus screen. Between
 * OnEnter and OnExit the screen listens for battle button updates, and OnExit detaches that
 * listener and runs the flow's onClose callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Displays to the user their current fragment loot and options on what to do next.
/// </summary>

public class VictoryScreenHub : RewardsV2UIController, IEventListener
{
    // Static.
    public static readonly string UIKey = "rewards.ui.victory";

    /// <summary>
    /// Parent grid for the reward icons. Every reposition in this class checks it for null first.
    /// </summary>
    public UIGrid currencyGrid;
    public UILabel titleLabel;
    public UILabel locationLabel;
    public BattleButton playAgainButton;
    /// <summary>
    /// Optional: every use of playNextButton checks it for null, while playAgainButton is
    /// dereferenced without a check.
    /// </summary>
    public BattleButton playNextButton;
    public UIButton HeroicButton;
    public UILabel HeroicButtonLabel;
    public UIButton NextChapterButton;
    public UISprite NextChapterButtonSprite;
    public UILabel NextChapterButtonLabel;
    /// <summary>
    /// Shown only by replaceButtonsWithBackToMap, after the other navigation buttons are hidden.
    /// </summary>
    public UISprite BackToCampaignButton;
    public UIWidget starContainer;
    /// <summary>
    /// One widget per star. SetupFromBattle shows the first CombatRating of them and hides the
    /// rest.
    /// </summary>
    public UIWidget[] Stars;
    public UIGrid buttonGrid;
    public UITopBarHub topBar;
    public UIButton homeButton;
    public UIButton backToMap;
    public UIPanel container;

    /// <summary>
    /// Collects the first child UISprite of each reward icon created in OnEnter.
    /// </summary>
    private List<UIWidget> cards = new List<UIWidget>();
    private RewardsFlowData _data;
    /// <summary>
    /// Set by SetupFromBattle only when a campaign map was found, and passed as UnlockNewChapter in
    /// every watchtower transition below.
    /// </summary>
    private bool _unlockNewChapter;
    public UIGrid CardPositionGrid;
    public UIScrollView RewardScrollList;
    public GameObject SearchingForGob;

    /// <summary>
    /// Filled by SetupNextBattleButton and read by OnNextBattle when the next-battle button is
    /// pressed.
    /// </summary>
    string _nextBattleId;
    /// <summary>
    /// Filled by SetupChapterEndButtons; it is empty when no next chapter exists, which turns the
    /// button into a disabled "coming soon" button.
    /// </summary>
    string _nextChapterId;
    string _heroicId;
    /// <summary>
    /// Result of Helpers.GetCampaignForScriptedBattle. When it is false, play-again and play-next
    /// are hidden and the back, home and heroic handlers pass null watchtower parameters.
    /// </summary>
    protected bool _mapAvailable;

    /// <summary>
    /// Latest event data for each battle button, keyed by BattleId, so each battle appears at most
    /// once.
    /// </summary>
    List<BattleButton.BattleButtonEventData> buttonStatusList = new List<BattleButton.BattleButtonEventData>();

    protected override void OnEnter(int direction, object param)
    {
        // param must be a RewardsFlowData, because _data is dereferenced below without a null
        // check.
        _data = param as RewardsFlowData;
        RalveRen app = RalveRen.Instance;
        // Optional component. When it is present, it reveals the whole screen; otherwise each
        // currency icon is revealed on its own further down.
        IUIStates state = GetComponent<IUIStates>();

        if (currencyGrid != null)
        {
            currencyGrid.Reposition();
        }

        RewardScrollList.ResetPosition();

        SearchingForData searching = app.GetFindDataManager().CurrentProtoIdSearchingFor;
        int searchingForCount = 0;

        // Sorting in place also reorders the list the caller passed in, and it fixes the order in
        // which the icons are created.
        _data.rewards.Sort(Reward.Compare);
        for (int i = 0; i < _data.rewards.Count; i++)
        {
            Reward r = _data.rewards[i];
            if (r.Type != "Currency" && r.Type != "XP")
            {
                searchingForCount++;
            }
            // Returns null when no icon can be made for the reward, and such rewards get no card
            // and no banner.
            ItemRewardIconHub fragment = Helpers.CreateItemUIElementForReward(app, r, currencyGrid, CardPositionGrid,
                                                        Helpers.ElementFragmentSize._95, false, true, ItemRewardIconHub.DecoratorDisplayMask.ALL, true);

            if(fragment == null)
                continue;
            cards.Add(fragment.GetComponentInChildren<UISprite>());

            // A reward without an icon has been skipped above, so fragment is set at this point.
            CurrencyAnimationController animationController = fragment.GetComponent<CurrencyAnimationController>();
            // With a state component, the icons only get their hidden flag cleared here; the later
            // state.SetVisible call plays the reveal.
            if (animationController != null && state != null)
            {
                animationController.NoVisibleAnimation = false;
            }

            // Both the proto ID and the rank must match, so a search for rank 3 of an item does
            // not tag a rank 2 reward of the same item.
            if (searching != null && string.Compare(searching.ProtoId, r.ID) == 0 && searching.Rank == r.Rank)
            {
                AddSearchingForBanner(fragment, r, searching.Amount);        
            }
            
        }

        // Layout runs after all icons exist. When the content is wider than the scroll view, both
        // pivots switch to the left and the grid is laid out again, so the row starts at the left
        // edge instead of being centred.
        RewardScrollList.ResetPosition(); 
        if (currencyGrid != null)
        {
            currencyGrid.Reposition();

            if(RewardScrollList.shouldMoveHorizontally)
            {
                currencyGrid.pivot = UIWidget.Pivot.Left;
                RewardScrollList.contentPivot = UIWidget.Pivot.Left;
            }

            currencyGrid.Reposition();
        }

        // Resetting again after the final layout keeps the scroll position in line with the new
        // content bounds.
        RewardScrollList.ResetPosition();

        // Runs after the icons are built; it decides the title, the stars, the buttons and the top
        // bar.
        SetupFromBattle();

        if (state != null)
        {
            // DisplayFTUEArrow runs only once the reveal finishes, so tutorial events and the
            // level-up popup come after the rewards appear.
            state.SetVisible(true, () => { DisplayFTUEArrow(); }, _data.noAnimation);
        }
        else if (currencyGrid != null)
        {
            // Fallback when there is no IUIStates component: each currency icon is cleared and
            // shown by itself, honouring noAnimation.
            CurrencyAnimationController[] animationControllers = currencyGrid.GetComponentsInChildren<CurrencyAnimationController>();
            foreach (CurrencyAnimationController currencyAnimation in animationControllers)
            {
                currencyAnimation.NoVisibleAnimation = false;
                currencyAnimation.SetVisible(true, null, _data.noAnimation);
            }
        }

        FTUEManager manager = app.GetFTUEManager();
        if (!manager.IsFTUEComplete())
        {
            // We don't want any button to be clickable when FTUE hasn't been completed yet
            backToMap.isEnabled = false;
        }

        // Paired with the DetachListener call in OnExit; HandleEvent then tracks button states
        // until the screen exits.
        RalveRen.Instance.GetEventManager().AddListener(this, BattleButton.BattleButtonUpdatedEvent);
    }


    // Displays the "Search for schemata", "Found 1 of 4"
    private bool AddSearchingForBanner(ItemRewardIconHub fragment, Reward r, int amount)
    {
        // Returns true only when a banner object was created and labelled. Only Shard and Material
        // rewards are handled, and any other type logs an error and returns false.
        RalveRen app = RalveRen.Instance;
        int userItemCount = 0;

        int searchingFor = amount;
        if (r.Type == "Shard")
        {
            // A shard reward is counted against the character it belongs to, so its ID is first
            // mapped to that character's proto ID.
            string protoID = app.GetCharacterAttributeIndex().GetCharacterProtoIDByShardID(r.ID);
            HeroRankUpController rankController = app.GetHeroRankUpController();
            userItemCount = rankController.GetCurrentShards(protoID, app.GetProfile());
        }
        else if (r.Type == "Material")
        {
            HeroGearController gearController = app.GetHeroGearController();
            // Materials are counted by both ID and rank, matching the rank check in OnEnter.
            userItemCount = gearController.GetMaterialInventoryCount(r.ID, r.Rank, app.GetProfile());
        }
        else
        {
            LoggingManager.LogError(string.Format("RewarsdV2Controller.AddSearchingForBanner: The reward type {0} is not handled", r.Type));
            return false;
        }

        if (SearchingForGob != null)
        {
            GameObject obj = Instantiate(SearchingForGob);
            obj.transform.SetParent(fragment.transform);
            // SetParent keeps the world transform, so the local position and scale are reset here
            // to place the banner 50 units above the icon's centre at unit scale.
            obj.transform.localPosition = new Vector3(0, 50, 0);
            obj.transform.localScale = Vector3.one;

            obj.SetActive(true);
            UILabel tobj = obj.GetComponent<UILabel>();
            // The parameters are passed as name and value pairs, so owning 2 while searching for 5
            // fills num with 2 and de with 5.
            tobj.text = app.GetLocalizationManager().T("tf_found", new string[] { "num", userItemCount.ToString(), "de", searchingFor.ToString() });
            return true;
        }

        return false;
    }

    private void DisplayFTUEArrow()
    {

        // Called as the SetVisible completion callback, after the reveal animation.
        RalveRen app = RalveRen.Instance;
        FTUEManager fm = app.GetFTUEManager();
        // Tutorial events fire only when the global config enables FTUE. The second event fires
        // only after one specific scripted battle.
        if (app.GetGlobalConfig().enableFTUE)
        {
            // Point to the Squad button.
            fm.TriggerEvent("XPRewardCollected");
            if (_data.battleResults.ScriptedBattleID == "proto_scripted_battle_campaign1_chapter1_normal_story2")
            {
                fm.TriggerEvent("CompletedChapter1Node2");
            }
        }

        if (app.GetProfile().LevelUp)
        {
            // The level-up flag is cleared before the popup is shown, so the popup appears once
            // for each level-up.
            app.GetProfile().LevelUp = false;
            PlayerLevelUpPopupHub.Show();
        }

    }


    private void ShowCurrency(CharacterAttributeIndex index, ProtoDBManager protoDB, Reward r, GameObject currencyContainerRes)
    {
        // Does nothing without a currency grid. Otherwise it creates a container showing the
        // amount, and it attaches the currency prototype only when the lookup finds one.
        if (currencyGrid == null)
            return;
             
        CurrencyContainerController cur = FrameworkUIHelpers.InstantiateUIPrefab<CurrencyContainerController>(currencyContainerRes, currencyGrid);
        cur.SetAmount(r.Amount, true);

        CurrencyPrototype c = CurrencyPrototype.GetCurrency(index, protoDB, r.ID);
        if (c != null)
        {
            cur.SetCurrencyProto(c);
        }

    }


    // This is not a common setup as the goal when combat ends (on victory). Also, the top bar on the Battle view is in a different location from the menu system
    void SetupTopBar(List<string> topBarCurrencies)
    {

        // Enters the top bar with this screen's currency list. Its box colliders are then disabled
        // so none of its controls respond on the victory screen.
        if (topBar != null)
        {
            UITopBarHub.UITopBarParams tbp = new UITopBarHub.UITopBarParams
            {
                currencies = topBarCurrencies,
            };
            topBar.InvokeOnEnter(0, tbp);

            foreach (BoxCollider col in topBar.GetComponentsInChildren<BoxCollider>())
            {
                col.enabled = false;
            }
        }
    }

    void SetupFromBattle()
    {

        // Decides which currencies the top bar lists, which buttons show, the label texts and the
        // star count. It records the campaign state that the button handlers read later.
        RalveRen app = RalveRen.Instance;
        // Tempus is always listed first; PvP adds Stamina, and other battles add each currency
        // type in the battle's cost.
        List<string> topBarCurrencies = new List<string> { "Tempus" };
        ScriptedBattlePrototype scriptedBattle = app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_data.battleResults.ScriptedBattleID);

        bool isPvP = _data.battleResults.IsPVP;

        // A count of 0 means this battle had not been completed before the current win.
        int numBattlesCompleted = app.GetProfile().MapStateManager.GetPreviousNumBattlesCompleted(scriptedBattle.ProtoID);

        // Tracking defaults to the battle event keyed by the battle's proto ID; PvP switches to
        // the PvP event keyed by the matchmaking band.
        string st1EventName = TrackingManager.st1Battle;
        string st1EventKey = scriptedBattle.ProtoID;

        CampaignPrototype campaign;
        int mapIndex;
        string mapID;
        // campaign and mapIndex come back through out parameters; campaign may be null, which is
        // why the checks below test it.
        _mapAvailable = Helpers.GetCampaignForScriptedBattle(app.GetProtoDB(), app.GetCampaignManager(), scriptedBattle.ProtoID, out campaign, out mapIndex, out mapID);

        if (campaign != null && campaign.Maps[mapIndex].MapSetID != null)
        {
            app.GetProfile().OutpostManager.GetMapCoolDownData(campaign.Maps[mapIndex].MapSetID);
        }

        if (_mapAvailable)
        {
            // A newly unlocked chapter also flags the rate-me prompt for chapter completion.
            _unlockNewChapter = app.GetProfile().MapStateManager.IsNewChapterUnlocked(app, campaign, mapIndex, scriptedBattle.ProtoID);
            if (_unlockNewChapter)
            {
                string storyEventId = scriptedBattle.ProtoID;
                RateMeUIHub.flagForShow("showRateMeChapterComplete", "chapterComplete", storyEventId);
            }
        }

        if (isPvP)
        {
            topBarCurrencies.Add("Stamina");

            st1EventName = TrackingManager.st1Pvp;
            st1EventKey = _data.battleResults.MatchmakingBand;

            // PvP matches cannot be replayed or continued from here, so both battle buttons are
            // hidden and the back button is relabelled.
            playAgainButton.gameObject.SetActive(false);
            if (playNextButton != null)
            {
                playNextButton.gameObject.SetActive(false);
            }

            UILabel backToMapLabel = backToMap.gameObject.GetComponentInChildren<UILabel>();
            backToMapLabel.text = "tf_pvp_map";

            string pvpVictoryEventId = scriptedBattle.ProtoID;
            RateMeUIHub.flagForShow("showRateMePvPVictory", "pvpVictory", pvpVictoryEventId);
        }
        else
        {
            List<Currency> costs = Helpers.GetBattleCost(scriptedBattle);
            foreach (Currency cost in costs)
            {
                topBarCurrencies.Add(cost.Type);
            }

            // A first-time conquest of a battle that has a return-to-map cutscene hides
            // play-again. For example, with numBattlesCompleted 0, a non-empty cutscene and
            // Conquered true, the player leaves through the cutscene instead.
            if (numBattlesCompleted == 0 && !String.IsNullOrEmpty(scriptedBattle.ReturnToMapCutscene) && _data.battleResults.Conquered)
            {
                playAgainButton.gameObject.SetActive(false);
            }
            else if (!_mapAvailable)
            {
                // This is a battle directly accessed such as Tutorials, Redmoon Base, etc. Those won't be able to be replayed.
                playAgainButton.gameObject.SetActive(false);
                
                // Just incase the battle asked to play the next battle of a map that doesn't exist
                if (playNextButton != null)
                {
                    playNextButton.gameObject.SetActive(false);
                }
            }
        }

        // Show home button for all levels.
        homeButton.gameObject.SetActive(true);

        // Set title and location labels.
        LocalizationManager loc = app.GetLocalizationManager();
        if (titleLabel != null)
        {
            titleLabel.text = loc.T("tf_victory");
        }

        if (locationLabel != null)
        {
            ArenaPrototype arena = app.GetProtoDB().GetPrototype<ArenaPrototype>(scriptedBattle.Arena);
            locationLabel.text = ArenaPrototype.GetFullArenaName(app.GetLocalizationManager(), arena);
        }

        // Play-again is configured even when it was hidden above, using the battle just fought.
        playAgainButton.SetupButton(_data.battleResults.ScriptedBattleID, loc.T("tf_play_again"), st1EventName, st1EventKey);

        // Next-battle and chapter-end buttons need a campaign map, so they are set up only when
        // one was found.
        if (_mapAvailable)
        {
            SetupNextBattleButton(app, campaign, mapIndex, _data.battleResults.ScriptedBattleID);
            if (app.GetProfile().MapStateManager.IsEndOfChapter(app, campaign, mapIndex, scriptedBattle.ProtoID))
            {
                SetupChapterEndButtons(app, campaign, mapIndex);
            }
        }

        if (!_mapAvailable)
        {
            UILabel backToMapLabel = backToMap.gameObject.GetComponentInChildren<UILabel>();
            backToMapLabel.text = "tf_close";
        }

        // Maps with a daily maximum or a cooldown collapse the buttons to back-to-campaign. This
        // runs after the chapter-end setup, so it overrides the heroic and next-chapter buttons.
        if(campaign != null && campaign.Maps[mapIndex] != null)
        {
            if(campaign.Maps[mapIndex].DailyMaximum != 0 || campaign.Maps[mapIndex].Cooldown != 0)
            {
                replaceButtonsWithBackToMap();
            }
        }
       

        if (starContainer != null)
        {
            starContainer.gameObject.SetActive(!isPvP);
            if (!isPvP && Stars != null)
            {
                for (int i = 0; i < Stars.Length; i++)
                {
                    // A CombatRating of 2 with three star widgets shows stars 0 and 1 and hides
                    // star 2.
                    Stars[i].gameObject.SetActive(i < _data.battleResults.CombatRating);
                }
            }
        }

        // Runs last, once every currency has been added to the list.
        SetupTopBar(topBarCurrencies);
        
    }


    /// <summary>
    /// Finds the map that contains the finished battle and asks for the next battle on it. An empty
    /// or null result hides the button.
    /// </summary>
    private void SetupNextBattleButton(RalveRen app, CampaignPrototype campaign, int mapIndex, string scriptedBattleId)
    {
        if (playNextButton != null)
        {
            ProtoDBManager protoDB = app.GetProtoDB();

            CampaignMap campaignMap = campaign.Maps[mapIndex];
            string mapID = campaignMap.GetMapIDForBattle(scriptedBattleId);
            MapPrototype map = protoDB.GetPrototype<MapPrototype>(mapID);
            _nextBattleId = app.GetProfile().MapStateManager.GetNextBattle(map, scriptedBattleId);

            if (string.IsNullOrEmpty(_nextBattleId))
            {
                playNextButton.gameObject.SetActive(false);
            }
            else
            {
                ScriptedBattlePrototype battle = app.GetProtoDB().GetPrototype<ScriptedBattlePrototype>(_nextBattleId);
                string st1EventName = TrackingManager.st1Battle;
                string st1EventKey = battle.ProtoID;

                LocalizationManager loc = app.GetLocalizationManager();
                playNextButton.SetupButton(_nextBattleId, loc.T("tf_next_battle"), st1EventName, st1EventKey);
            }
        }
    }

    void SetupChapterEndButtons(RalveRen app, CampaignPrototype campaign, int mapIndex)
    {
        // Both IDs come from the map state manager for the current campaign map.
        _nextChapterId = app.GetProfile().MapStateManager.GetNextChapterMapId(campaign, mapIndex);
        _heroicId = app.GetProfile().MapStateManager.GetHeroicMapId(campaign, mapIndex);

        string previousMapKey = app.GetOptionsManager().GetStringSlow(MapManager.PreviousMapKey, null);

        LocalizationManager loc = app.GetLocalizationManager();
        // The heroic button is shown unless the heroic map ID equals the map ID stored under
        // PreviousMapKey.
        if (_heroicId != previousMapKey)
        {
            HeroicButton.gameObject.SetActive(true);
            HeroicButtonLabel.text = loc.T("tf_play_heroic");
        }

        // With no next chapter, the button still shows, but desaturated, not clickable and
        // labelled "coming soon".
        if (_nextChapterId != string.Empty)
        {
            NextChapterButton.gameObject.SetActive(true);
            NextChapterButtonLabel.text = loc.T("tf_play_next_chapter");
        }
        else
        {
            NextChapterButton.gameObject.SetActive(true);
            NextChapterButtonSprite.Desaturated = true;
            NextChapterButton.isClickEnabled = false;
            NextChapterButtonLabel.text = loc.T("tf_coming_soon");
        }

        // Repositioning is needed because the visible set of buttons just changed.
        buttonGrid.Reposition();
    }

    public void OnGoToHeroic()
    {
        // The screen is hidden first, and the next state is then built from the battle manager's
        // stored results.
        Hide();

        BattleManager battleManager = RalveRen.Instance.GetBattleManager();
        BattleResultData battleResults = battleManager.BattleModel.BattleResults;

        MapWatchtowerRoomParams mapParams = new MapWatchtowerRoomParams();
        mapParams.comingBackToMap = ReturningToMapType.FromBattle;
        mapParams.campaignProtoId = battleResults.CampaignId;
        mapParams.mapProtoId = _heroicId;
        mapParams.selectNode = true;

        // Because heroic mode has the same root nodes as the original map, we get the node from the original map
        ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
        MapPrototype heroic = protoDB.GetPrototype<MapPrototype>(RalveRen.Instance.GetOptionsManager().GetStringSlow(MapManager.PreviousMapKey, null));
        // The node comes from the map stored under PreviousMapKey rather than from _heroicId.
        mapParams.mapNodeId = heroic.RootNode;

        WatchtowerStateParams watchtowerParams = null;
        // Without a campaign map the state switch gets null parameters and opens no specific room.
        if (_mapAvailable)
        {
            watchtowerParams = new WatchtowerStateParams
            {
                startingRoomUI = RoomUIController.UIKey,
                startingRoomUIParam = new RoomUIController.RoomUIParam
                {
                    roomName = MapWatchtowerRoom.RoomName,
                    roomParam = mapParams
                },

                UnlockNewChapter = _unlockNewChapter
            };
        }

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerParams);
    }

    public void OnGoToNextChapter()
    {
        Hide();

        BattleManager battleManager = RalveRen.Instance.GetBattleManager();
        BattleResultData battleResults = battleManager.BattleModel.BattleResults;

        MapWatchtowerRoomParams mapParams = new MapWatchtowerRoomParams();
        mapParams.comingBackToMap = ReturningToMapType.FromBattle;
        mapParams.campaignProtoId = battleResults.CampaignId;
        mapParams.mapProtoId = _nextChapterId;
        mapParams.selectNode = true;

        // Because the next chapter has the same root nodes as the original map, we get the node from the original map
        ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
        MapPrototype nextChapter = protoDB.GetPrototype<MapPrototype>(_nextChapterId);
        mapParams.mapNodeId = nextChapter.RootNode;

        EncounterTreatmentManager battleEncounterTreatment = battleManager.BattleModel.EncounterTreatment;
        // The return-to-map cutscene is passed on only after a conquest, and only when the
        // encounter defines one. The same rule appears in OnBack, OnGoHome and OnUpgrade.
        if (battleResults.Conquered && battleEncounterTreatment != null
            && !String.IsNullOrEmpty(battleEncounterTreatment.ReturnToMapCutscene))
        {
            mapParams.cutscene = battleEncounterTreatment.ReturnToMapCutscene;
        }

        WatchtowerStateParams watchtowerParams = null;
        if (_mapAvailable)
        {
            watchtowerParams = new WatchtowerStateParams
            {
                startingRoomUI = RoomUIController.UIKey,
                startingRoomUIParam = new RoomUIController.RoomUIParam
                {
                    roomName = MapWatchtowerRoom.RoomName,
                    roomParam = mapParams
                },

                UnlockNewChapter = _unlockNewChapter
            };
        }

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerParams);
    }

    protected override void OnExit(int direction)
    {

        // Detaching first stops HandleEvent from running while the screen closes.
        RalveRen.Instance.GetEventManager().DetachListener(this, BattleButton.BattleButtonUpdatedEvent);

        if (_data != null)
        {

            // Marking the data as having no animation means a later reopening with the same data
            // skips the reveal animation.
            _data.noAnimation = true;
            // Trigger any subsequent UI.
            if (_data.onClose != null)
            {
                _data.onClose();
            }
            
        }

        base.OnExit(direction);
    }


    public override void OnBack()
    {
        Hide();

        BattleManager battleManager = RalveRen.Instance.GetBattleManager();
        BattleResultData battleResults = battleManager.BattleModel.BattleResults;
        MapWatchtowerRoomParams mapParams = new MapWatchtowerRoomParams();
        // PvP results return to the map with the PvP type, so the map can tell the two origins
        // apart.
        mapParams.comingBackToMap = battleResults.IsPVP ? ReturningToMapType.FromPvPBattle : ReturningToMapType.FromBattle;

        EncounterTreatmentManager battleEncounterTreatment = battleManager.BattleModel.EncounterTreatment;
        if (battleResults.Conquered && battleEncounterTreatment != null && !String.IsNullOrEmpty(battleEncounterTreatment.ReturnToMapCutscene))
        {
            mapParams.cutscene = battleEncounterTreatment.ReturnToMapCutscene;
        }

        WatchtowerStateParams watchtowerParams = null;
        if (_mapAvailable)
        {
            watchtowerParams = new WatchtowerStateParams
            {
                startingRoomUI = RoomUIController.UIKey,
                startingRoomUIParam = new RoomUIController.RoomUIParam
                {
                    roomName = MapWatchtowerRoom.RoomName,
                    roomParam = mapParams
                },

                UnlockNewChapter = _unlockNewChapter
            };
        }

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerParams);
    }


    public override void OnGoHome()
    {
        Hide();

        BattleManager battleManager = RalveRen.Instance.GetBattleManager();
        BattleResultData battleResults = battleManager.BattleModel.BattleResults;
        // Home uses the base room parameters with an empty room name instead of the map room.
        BaseWatchtowerRoomParams homeParams = new BaseWatchtowerRoomParams();

        EncounterTreatmentManager battleEncounterTreatment = battleManager.BattleModel.EncounterTreatment;
        if (battleResults.Conquered && battleEncounterTreatment != null && !String.IsNullOrEmpty(battleEncounterTreatment.ReturnToMapCutscene))
        {
            homeParams.cutscene = battleEncounterTreatment.ReturnToMapCutscene;
        }
        
        WatchtowerStateParams watchtowerParams = null;
        if (_mapAvailable)
        {
            watchtowerParams = new WatchtowerStateParams
            {
                startingRoomUI = RoomUIController.UIKey,
                startingRoomUIParam = new RoomUIController.RoomUIParam
                {
                    roomName = string.Empty,
                    roomParam = homeParams
                },
                UnlockNewChapter = _unlockNewChapter
            };
        }
        

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, watchtowerParams);
    }

    public void OnUpgrade()
    {
        Hide();

        // Opens the hero library. Unlike the other handlers, it always builds room parameters,
        // whether or not a map is available.
        HeroesWatchtowerRoomParams heroesParams = new HeroesWatchtowerRoomParams();

        BattleManager battleManager = RalveRen.Instance.GetBattleManager();
        EncounterTreatmentManager battleEncounterTreatment = battleManager.BattleModel.EncounterTreatment;
        if (battleManager.BattleModel.BattleResults.Conquered && battleEncounterTreatment != null
            && !String.IsNullOrEmpty(battleEncounterTreatment.ReturnToMapCutscene))
        {
            heroesParams.cutscene = battleEncounterTreatment.ReturnToMapCutscene;
        }

        WatchtowerStateParams roomParams = new WatchtowerStateParams
        {
            startingRoomUI = HeroLibraryHub.UIKey,
            startingRoomUIParam = new RoomUIController.RoomUIParam
            {
                roomName = HeroesWatchtowerRoom.RoomName,
                roomParam = heroesParams
            },
            UnlockNewChapter = _unlockNewChapter
        };

        RalveRen.Instance.SwitchToState(WatchtowerState.StateKey, roomParams);
    }


    public void OnNextBattle()
    {
        // Opens the versus screen for _nextBattleId without hiding this screen first.
        VersusUIHub.VersusScreenParams screenParams = new VersusUIHub.VersusScreenParams
        {
            isBattle = true,
            scriptedBattleID = _nextBattleId,
            app = RalveRen.Instance
        };
        VersusUIHub.Show(screenParams);
    }
    public override bool HandleEvent(IEvent evt)
    {
        if (evt.GetName() == BattleButton.BattleButtonUpdatedEvent)
        {
            BattleButton.BattleButtonEventData data = evt.GetData() as BattleButton.BattleButtonEventData;

            // If the element exists, update the element
            if (buttonStatusList.Exists(btn => btn.BattleId == data.BattleId))
            {
                // An existing entry for the same BattleId is replaced, so each battle keeps only
                // its latest state.
                int curButtonIndex = buttonStatusList.FindIndex(btn => btn.BattleId == data.BattleId);
                if (curButtonIndex >= 0)
                {
                    buttonStatusList[curButtonIndex] = data;
                }
            }
                // Else add it to the list
            else
            {
                buttonStatusList.Add(data);
            }

            // If we have more than one battle button in the list with a "NoMorePlays" status, then we need to replace both buttons
            int noMorePlaysButtons = 0;
            for(int i=0; i < buttonStatusList.Count; i++)
            {
                if(buttonStatusList[i].State == BattleButton.BattleButtonUpdateState.NoMorePlays)
                {
                    noMorePlaysButtons++;
                }
            }

            if(noMorePlaysButtons > 1)
            {
                replaceButtonsWithBackToMap();
            }
        }

        // The event is always passed on to the base handler as well.
        return base.HandleEvent(evt);
    }

    /// <summary>
    /// Called from SetupFromBattle for limited maps and from HandleEvent when several buttons are
    /// out of plays. It hides every battle and chapter button, shows the back-to-campaign button
    /// and lays out the grid again.
    /// </summary>
    public void replaceButtonsWithBackToMap()
    {
        // playNextButton is optional, as elsewhere in this class.
        if (playNextButton != null)
            playNextButton.gameObject.SetActive(false);
        playAgainButton.gameObject.SetActive(false);
        HeroicButton.gameObject.SetActive(false);
        NextChapterButton.gameObject.SetActive(false);
        BackToCampaignButton.gameObject.SetActive(true);

        buttonGrid.Reposition();
    }
}
