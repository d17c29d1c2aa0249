/*
 * Drives the rank-up section of a hero profile: the rank stars, the shard and currency counters,
 * and which of the buy, find, rank-up and become-a-legend buttons are visible. Setup stores the
 * app and the character, subscribes to three events and calls UpdateInfo, which picks the hero or
 * legendary layout; Teardown detaches the same three listeners. Every controller query passes the
 * character proto ID together with the library controller's CurrentProfileInspecting. A rank-up
 * click calls PerformRankUp and raises rankUpInProgress; the resulting "RankUpUpdated" event plays
 * effects and, after a delay, opens the stats popup, whose close callback lowers the flag again. A
 * successful store purchase redraws the section.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Setup must run before any other member, because _app, the controllers and the proto ID are only
/// assigned there.
/// </summary>
public class HeroRankUpHub : UIElement, IEventListener
{
    public UILabel shardCountLabel;
    public UILabel currencyCountLabel;
    public UISprite currencyIcon;
    public UILabel rankDesciption;
    public UIWidget shardsIconPlaceholder;
    public UIGrid heroStarsGrid;
    public UIGrid legendaryStarsGrid;
    /// <summary>
    /// Hero-rank stars in rank order: star i is lit when i is below the current rank.
    /// </summary>
    public RankUpStarHUB[] stars;
    /// <summary>
    /// Stars for ranks beyond the hero rank limit: star i is lit when i is below the current rank
    /// minus that limit.
    /// </summary>
    public RankUpStarHUB[] legendaryStars;
    public UIButton buyButton;
    public UIButton findButton;
    public UIButton becomeALegendButton;
    public CurrencyButton rankUpButton;
    /// <summary>
    /// Prefabs picked per star index by LaunchHeroVFX; the length of this array also gates the
    /// legendary effects in LaunchStarsVFX.
    /// </summary>
    public GameObject[] vfxPrefab;
    public GameObject[] legendaryVfxPrefab;
    public GameObject vfxGlowPrefab;
    public BadgeBehaviour rankUpBadge;
    public Transform reducedStarsPlaceHolder;
    public Transform descPlaceHolder;
    public UISprite backGround;
    /// <summary>
    /// Background sprites, indexed by _indexHeroBackGroundSprite (0) and
    /// _indexLegendBackGroundSprite (1), so the legend case needs at least two entries.
    /// </summary>
    public string[] spriteName;
    public UISprite fancyThingOnFrame;
    public UISprite texturePopup;
    public UILabel textPopup;

    public UISprite legendaryTexturePopup;
    public SmartUITexture legendaryImgPopup;
    public UILabel legendaryTextPopup;

    public UISprite infosButton;

    public UIPanel overlayScrim;

    private AssetHandle<Texture2D> _textureHandle;

    private HeroRankUpController _rankupController;
    private HeroLibraryUIController _heroLibraryController;
    private static string starSpriteName = "stars_full_heroprofile_001";
    private string _characterProtoID;
    private RalveRen _app;
    /// <summary>
    /// Set by OnBecomeALegendClicked; together with IsReadyToAscend it makes UpdateInfo show the
    /// legendary layout before the hero is a legend.
    /// </summary>
    private bool _becomedALegendClicked;
    /// <summary>
    /// Scale of the hero star grid as captured in Setup; DisplayLegendaryStars shrinks from this
    /// value, so repeated redraws give the same size instead of shrinking further.
    /// </summary>
    private Vector3 _initialScale;
    private int _indexHeroBackGroundSprite;
    private int _indexLegendBackGroundSprite = 1;
    /// <summary>
    /// Combined with the proto ID by GetPlayerPrefKey, giving one stored flag per character.
    /// </summary>
    private static readonly string playerPrefPrefix = "BECOME_A_LEGEND_CLICKED_FOR_";

    /// <summary>
    /// The enum values are used directly as label font sizes.
    /// </summary>
    enum DescriptionTextSize
    {
        SMALL = 25,
        LARGE = 32
    }

    public void Setup(RalveRen app, CharacterInstance characterInstance)
    {
        _app = app;
        _characterProtoID = characterInstance.ProtoID;
        _rankupController = _app.GetHeroRankUpController();
        _heroLibraryController = _app.GetHeroLibraryUIController();

        // clear state so we get a better show rank up animation when player first visits legendary profile post rank up
        PlayerPrefs.DeleteKey(GetPlayerPrefKey());
        // Persists the deletion at once instead of waiting for the next automatic save.
        PlayerPrefs.Save();

       // Must be read before any legendary redraw changes the grid's scale.
       _initialScale = heroStarsGrid.gameObject.transform.localScale;

        // These three subscriptions must match the three DetachListener calls in Teardown.
        _app.GetEventManager().AddListener(this, "RankUpUpdated");
        _app.GetEventManager().AddListener(this, StoreManagerV2.StorePurchasedSuccessful);
        _app.GetEventManager().AddListener(this, "BecomedALegend");

        // The badge is optional; when profile badges are turned off it is disabled rather than set
        // up.
        if (rankUpBadge != null)
        {
            if (Helpers.ShowHeroProfileBadges())
            {
                rankUpBadge.Setup(new CharacterBadgeContext { characterId = characterInstance.ID });
            }
            else
            {
                rankUpBadge.SetEnabled(false);
            }
        }

        UpdateInfo();
        // The background is only updated here when the hero is already a legend, so a non-legend
        // hero keeps the sprite and size the prefab was built with.
        if (_rankupController.IsALegend(characterInstance))
        {
            UpdateLegendaryBackGround();
        }
    }
    /// <summary>
    /// Opens the legendary popup once the hero can ascend; otherwise queues a generic information
    /// popup on the confirmation layer.
    /// </summary>
    public void InformationButtonClicked()
    {
        bool isReadyToUnlock = _rankupController.IsReadyToAscend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        if (isReadyToUnlock)
        {
            LegendaryHeroHUB.ShowPopup(_characterProtoID, null);
        }
        else
        {
            LocalizationManager loc = _app.GetLocalizationManager();
            Helpers.QueueBasicPopup(
                  loc.T("tf_frag_info_title")
                , loc.T("tf_frag_info_desc")
                , loc.T("tf_continue")
                , null
                , true
                , 10
                , true
                , null
                , UILayerEnums.ConfirmationLayer
            );
        }
    }


    /// <summary>
    /// Undoes Setup: tears down the badge, removes the three listeners and releases the texture
    /// handle if one is held.
    /// </summary>
    public void Teardown()
    {
        if (rankUpBadge != null)
        {
            rankUpBadge.Teardown();
        }
        _app.GetEventManager().DetachListener(this, "RankUpUpdated");
        _app.GetEventManager().DetachListener(this, StoreManagerV2.StorePurchasedSuccessful);
        _app.GetEventManager().DetachListener(this, "BecomedALegend");

        if (_textureHandle != null)
        {
            _textureHandle.Release();
            _textureHandle = null;
        }
    }

    /// <summary>
    /// Chooses the layout: legendary if the hero is already a legend, or if it is ready to ascend
    /// and the player has pressed become-a-legend; in every other case the hero layout.
    /// </summary>
    private void UpdateInfo()
    {
        if (_rankupController.IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
        {
            DisplayLegendaryUI();
        }
        else if (_rankupController.IsReadyToAscend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting) && _becomedALegendClicked)
        {
            DisplayLegendaryUI();
        }         
        else
        {
            DisplayHeroUI();
        }

        // Nothing in this class turns the info button back on, so once the hero is at max rank it
        // stays hidden.
        if (_rankupController.IsMaxRankedUp(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
        {
            infosButton.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Index 1 of spriteName for a legend and index 0 otherwise; only the legend case resizes the
    /// background to 379 by 285, so other cases keep their current dimensions.
    /// </summary>
    public void UpdateLegendaryBackGround()
    {
        var isLegend = _app.GetHeroRankUpController().IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        int indexSprite = isLegend ? _indexLegendBackGroundSprite : _indexHeroBackGroundSprite;
        backGround.spriteName = spriteName[indexSprite];
        if (isLegend)
        {
            backGround.SetDimensions(379, 285);
        }
        bool flagFancyThing = isLegend ? true : false;
        fancyThingOnFrame.gameObject.SetActive(flagFancyThing);
    }

    /// <summary>
    /// Helper method to display the shards icon and count
    /// </summary>
    private void DisplayShardSection(LocalizationManager loc, bool visible)
    {
        // Hiding returns early without touching the label text or the icon.
        if (!visible)
        {
            shardCountLabel.gameObject.SetActive(false);
            shardsIconPlaceholder.gameObject.SetActive(false);
            return;
        }
        else
        {
            shardCountLabel.gameObject.SetActive(true);
            shardsIconPlaceholder.gameObject.SetActive(true);

            var currentShards = _rankupController.GetCurrentShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
            var maxShards = _rankupController.GetMaximumShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

            // Shows the shard progress as current over maximum, each abbreviated by the helper.
            shardCountLabel.text = Helpers.GetNumberWithAbbreviation(currentShards).ToString() + " / " + Helpers.GetNumberWithAbbreviation(maxShards).ToString();

            var shardSpriteName = _rankupController.GetIconShard(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

            // The icon is rebuilt only when the controller reports a shard sprite name; the old
            // icon is destroyed immediately so that a single icon remains under the placeholder.
            if (!string.IsNullOrEmpty(shardSpriteName))
            {
                ItemRewardIconHub icon = shardsIconPlaceholder.GetComponentInChildren<ItemRewardIconHub>();
                if (icon != null)
                {
                    MonoBehaviour.DestroyImmediate(icon.gameObject);
                }

                ShardPrototype prototype = _rankupController.GetShardPrototype(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
                Helpers.CreateShardItemUIElement(_app, shardsIconPlaceholder, prototype, 0, Helpers.ElementFragmentSize._52);
            }
        }
    }

    /// <summary>
    /// Helper method to display the currency icon and count
    /// </summary>
    private void DisplayCurrencySection(LocalizationManager loc, bool visible)
    {
        // Hiding returns early without touching the icon sprite or the label text.
        if (!visible)
        {
            currencyCountLabel.gameObject.SetActive(false);
            currencyIcon.gameObject.SetActive(false);
            return;
        }
        else
        {
            currencyCountLabel.gameObject.SetActive(true);
            currencyIcon.gameObject.SetActive(true);

            currencyIcon.spriteName = _rankupController.GetCurrencySpriteName(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

            long currencyCost = _rankupController.GetCurrencyCost(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
            // The right-hand number is the Value of the rank cost currency, the same Currency that
            // is handed to the rank-up button.
            long protoCost = _rankupController.GetRankCost(_characterProtoID, _heroLibraryController.CurrentProfileInspecting).Value;

            currencyCountLabel.text = Helpers.GetNumberWithAbbreviation(currencyCost) + " / " + Helpers.GetNumberWithAbbreviation(protoCost);
        }
    }

    /// <summary>
    /// Shows the hero grid and hides the legendary grid, then lights the stars below the current
    /// rank. Example: rank 3 with five stars lights stars 0 to 2 and shows the off sprite for 3 and
    /// 4.
    /// </summary>
    private void DisplayHeroStars()
    {
        heroStarsGrid.gameObject.SetActive(true);
        legendaryStarsGrid.gameObject.SetActive(false);

        int heroRank = _rankupController.GetCurrentRank(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        for (int i = 0; i < stars.Length; i++)
        {
            if (i < heroRank)
            {
                stars[i].startOn.gameObject.SetActive(true);

                // Lit stars are forced to the full-star sprite each time they are redrawn.
                stars[i].startOn.spriteName = starSpriteName;
                stars[i].startOff.gameObject.SetActive(false);
            }
            else
            {
                stars[i].startOn.gameObject.SetActive(false);

                stars[i].startOff.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// DisplayHeroStars hides the legendary grid, so it has to be called first and the legendary
    /// grid switched back on afterwards.
    /// </summary>
    private void DisplayLegendaryStars()
    {
        DisplayHeroStars();
        legendaryStarsGrid.gameObject.SetActive(true);

        var reducedScaleFactor = new Vector3(-0.5f, -0.5f);
        heroStarsGrid.gameObject.transform.position = reducedStarsPlaceHolder.transform.position;
        // The z component of the offset is 0, so an initial scale of (1, 1, 1) becomes (0.5, 0.5,
        // 1).
        heroStarsGrid.gameObject.transform.localScale = _initialScale + reducedScaleFactor;

        int maxHeroRank = _rankupController.GetRankHeroLimit();
        int heroLegendRank = _rankupController.GetCurrentRank(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        for (int i = 0; i < legendaryStars.Length; i++)
        {
            // Example: a hero rank limit of 5 and a current rank of 7 give 2, so legendary stars 0
            // and 1 are lit.
            if (i < (heroLegendRank-maxHeroRank))
            {
                legendaryStars[i].startOn.gameObject.SetActive(true);
                legendaryStars[i].startOff.gameObject.SetActive(false);
            }
            else
            {
                legendaryStars[i].startOn.gameObject.SetActive(false);
                legendaryStars[i].startOff.gameObject.SetActive(true);
            }
        }
    }


    /// <summary>
    /// Hero layout: if the hero can ascend, only the become-a-legend button is shown; otherwise the
    /// counters are shown with either the rank-up button (enough shards) or the buy and find
    /// buttons.
    /// </summary>
    private void DisplayHeroUI()
    {
        LocalizationManager loc = _app.GetLocalizationManager();
        if (_rankupController.IsReadyToAscend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
        {
            //End of the game. You're a legend
            rankDesciption.fontSize = (int)DescriptionTextSize.LARGE;
            rankDesciption.text = loc.T("tf_max_rank");
            buyButton.gameObject.SetActive(false);
            findButton.gameObject.SetActive(false);
        
            rankUpButton.gameObject.SetActive(false);
            becomeALegendButton.gameObject.SetActive(true);
            DisplayShardSection(loc, false);
            DisplayCurrencySection(loc, false);
        }
        else
        {
            //We still need shards to get to the next level
            rankDesciption.fontSize = (int)DescriptionTextSize.SMALL;
            // The description is moved to the placeholder only on this branch, so that it sits
            // next to the visible counters.
            rankDesciption.transform.position = descPlaceHolder.transform.position;
            DisplayShardSection(loc, true);
            DisplayCurrencySection(loc, true);

            //Do we have enough shards to get to the next level ? If so, we can do a rank up !
            if (_rankupController.GetCurrentShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting) >= _rankupController.GetMaximumShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
            {
                //Displaying the rank up button
                buyButton.gameObject.SetActive(false);
                findButton.gameObject.SetActive(false);
            
                rankUpButton.gameObject.SetActive(true);
            
                rankDesciption.text = loc.T("tf_shards_description");
            }
            else
            {
                //Displaying the Buy and Find shards buttons
                buyButton.gameObject.SetActive(true);
                findButton.gameObject.SetActive(true);
                rankUpButton.gameObject.SetActive(false);

                rankDesciption.text = loc.T("tf_shards_description_collect");
            }
            //Update rank up button 
            List<Currency> missingCurrencies  = new List<Currency>();
            // The cost is pushed to the rank-up button even when the button is hidden, so it is
            // already current when it appears.
            missingCurrencies.Add(_rankupController.GetRankCost(_characterProtoID, _heroLibraryController.CurrentProfileInspecting));
            rankUpButton.UpdateCurrency(
                   missingCurrencies
                 , loc.T("tf_rank_rank_up")
             );
        }

        DisplayHeroStars();
    }

    /// <summary>
    /// Legendary layout: the same structure as DisplayHeroUI, except that the end state is the
    /// controller's max rank rather than readiness to ascend, the become-a-legend button is always
    /// hidden, and the stars are drawn with DisplayLegendaryStars.
    /// </summary>
    private void DisplayLegendaryUI()
    {
        LocalizationManager loc = _app.GetLocalizationManager();
        becomeALegendButton.gameObject.SetActive(false);

        if (_rankupController.IsMaxRankedUp(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
        {
            //End of the game. You're a legend
            rankDesciption.fontSize = (int)DescriptionTextSize.LARGE;
            rankDesciption.text = loc.T("tf_max_rank");
            buyButton.gameObject.SetActive(false);
            findButton.gameObject.SetActive(false);
            rankUpButton.gameObject.SetActive(false);
            DisplayShardSection(loc, false);
            DisplayCurrencySection(loc, false);
        }
        else
        {
            //We still need shards to get to the next level
            rankDesciption.fontSize = (int)DescriptionTextSize.SMALL;
            rankDesciption.transform.position = descPlaceHolder.transform.position;
            DisplayShardSection(loc, true);
            DisplayCurrencySection(loc, true);

            //Do we have enough shards to get to the next level ? If so, we can do a rank up !
            if (_rankupController.GetCurrentShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting) >= _rankupController.GetMaximumShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
            {
                //Displaying the rank up button
                buyButton.gameObject.SetActive(false);
                findButton.gameObject.SetActive(false);

                rankUpButton.gameObject.SetActive(true);

                rankDesciption.text = loc.T("tf_shards_description");
            }
            else
            {
                //Displaying the Buy and Find shards buttons
                buyButton.gameObject.SetActive(true);
                findButton.gameObject.SetActive(true);
                rankUpButton.gameObject.SetActive(false);

                rankDesciption.text = loc.T("tf_shards_description_collect");
            }
            //Update rank up button 
            List<Currency> missingCurrencies = new List<Currency>();
            missingCurrencies.Add(_rankupController.GetRankCost(_characterProtoID, _heroLibraryController.CurrentProfileInspecting));

           rankUpButton.UpdateCurrency(
                missingCurrencies
                 , loc.T("tf_rank_rank_up")
                 
            );
        }
        DisplayLegendaryStars();
    }

    /// <summary>
    /// Callback when Buy button has been clicked.
    /// </summary>
    public void OnBuyShards()
    {
        // Clears any pending find search before the store opens for this hero's shard.
        if (_app != null)
        {
            _app.GetFindDataManager().ClearCurrentProtoIdSearchingFor();
        }

        // The store is opened on a reward of type "Shard" that carries the prototype ID of this
        // hero's shard.
        Reward reward = new Reward();
        reward.Type = "Shard";
        ShardPrototype prototype = _rankupController.GetShardPrototype(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        reward.ID = prototype.ProtoID;        

        StoreHub.Show(reward);
    }

    /// <summary>
    /// Callback when Find button has been clicked.
    /// </summary>
    public void OnFindShards()
    {
        // The find request asks for the full maximum shard amount, not the shortfall.
        ShardPrototype prototype = _rankupController.GetShardPrototype(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);
        var maximumShards = _rankupController.GetMaximumShards(_characterProtoID, _heroLibraryController.CurrentProfileInspecting);

        FindFrameHub.Show(new FindFrameHubParam
        {
            findType = "Shard",
            findId = prototype.ProtoID,
            findAmount = maximumShards,
            findCharId = _characterProtoID,
        });
    }

    /// <summary>
    /// Callback when Rank Up button has been clicked.
    /// </summary>
    public void OnRankUpClicked()
    {
        // The flag blocks a second PerformRankUp until the popup callbacks or
        // OnBecomedALegendCallBack clear it.
        if (!rankUpInProgress)
        {
            rankUpInProgress = true;
            _rankupController.PerformRankUp(_characterProtoID);
        }
    }

    /// <summary>
    /// Passed to the "RankUpBecomeALegend" event in HandleEvent; it announces the new legend, opens
    /// the stats popup after 4 seconds without close callbacks, plays the star effects and clears
    /// the in-progress flag.
    /// </summary>
    public void OnBecomedALegendCallBack()
    {
        _app.GetEventManager().QueueEvent(new ObjectEvent("BecomedALegend", _characterProtoID));
        _app.CoroutineRunner.StartCoroutine(ShowPopup(4f));
        LaunchStarsVFX();
        rankUpInProgress = false;
    }

    private string GetPlayerPrefKey()
    {
        // Example: proto ID "X" gives "BECOME_A_LEGEND_CLICKED_FOR_X".
        return playerPrefPrefix + _characterProtoID;
    }

    #region Rank Up VFX

    /// <summary>
    /// Stores the flag, which Setup deletes again the next time the section is set up, and switches
    /// the layout to legendary.
    /// </summary>
    public void OnBecomeALegendClicked()
    {
        PlayerPrefs.SetString(GetPlayerPrefKey(), "TRUE");
        PlayerPrefs.Save();
        _becomedALegendClicked = true;
        ShowReadyToBecomeALegendAnim();
    }

    public void ShowReadyToBecomeALegendAnim()
    {
        float tweenTime = 1f;
        // Shrinks the hero star grid to half size over one second while moving it to the
        // reduced-stars placeholder.
        TweenScale.Begin(heroStarsGrid.gameObject, tweenTime, new Vector3(0.5f, 0.5f, 0));
        var tweenMove = TweenPosition.Begin(heroStarsGrid.gameObject, 1, reducedStarsPlaceHolder.transform.localPosition);
        tweenMove.method = UITweener.Method.SmoothStep;
        // With _becomedALegendClicked now set, a hero that is ready to ascend gets the legendary
        // layout.
        UpdateInfo();
    }

    /// <summary>
    /// True from a rank-up click until the follow-up popup or the legend callback ends the
    /// sequence.
    /// </summary>
    bool rankUpInProgress = false;

    /// <summary>
    /// Always returns false, for every event this listener receives.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {        
        switch (evt.GetName())
        {
            case "RankUpUpdated":
                // The rank-up sound is played here, as soon as the event arrives.
                _app.GetUISoundManager().PlaySound(UIButtonSound.Sound.RankUp.ToString()); //play this seperately to update badges above Upgrade/Unlock text
                // A hero that has just become a legend is handed to the "RankUpBecomeALegend"
                // event together with OnBecomedALegendCallBack, which takes over the effects and
                // the popup.
                if (_rankupController.IsJustALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
                {
                    HeroSpawnLegendaryData legendaryData = new HeroSpawnLegendaryData(_characterProtoID, OnBecomedALegendCallBack);
                    _app.GetEventManager().QueueEvent(new ObjectEvent("RankUpBecomeALegend", legendaryData));
                }
                else
                {
                    LaunchStarsVFX();
                    LaunchCharacterVFX();

                    float timeToShowPopup = 1.8f;
                    // Both branches clear rankUpInProgress only when the stats popup closes,
                    // because HeroRankUpStatsHUB calls its close callback from Teardown; the
                    // almost-a-legend branch also adds the glow on the last hero star first.
                    if (_rankupController.IsAlmostALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
                    {
                        Action myAction = () =>
                        {
                            LaunchGlowStarVFX();
                            rankUpInProgress = false;
                        };
                        _app.CoroutineRunner.StartCoroutine(ShowPopup(timeToShowPopup, myAction));
                    }
                    else
                    {                        
                        Action myAction = () =>
                        {
                            rankUpInProgress = false;
                        };
                        _app.CoroutineRunner.StartCoroutine(ShowPopup(timeToShowPopup, myAction));
                    }
                }
                break;
        }

        // Checked outside the switch; a successful purchase redraws the counters and buttons.
        if(evt.GetName() == StoreManagerV2.StorePurchasedSuccessful)
        {
            UpdateInfo();
        }
        return false;
    }

    /// <summary>
    /// The scrim is shown for the length of the delay and hidden once the stats popup has been
    /// queued; the coroutine runs on the app's runner rather than on this component.
    /// </summary>
    private IEnumerator ShowPopup(float timeToShowPopup,Action callbackHeroStats = null, System.Action callLegendaryPopup = null)
    {
        overlayScrim.gameObject.SetActive(true);
        yield return TimeCache.WaitForSeconds(timeToShowPopup);
        HeroRankUpStatsHUB.ShowPopup(_characterProtoID, callbackHeroStats, callLegendaryPopup);
        overlayScrim.gameObject.SetActive(false);
    }


    /// <summary>
    /// The prefab count always comes from vfxPrefab, and with no prefabs neither the hero nor the
    /// legendary star effect is played.
    /// </summary>
    private void LaunchStarsVFX()
    {
        int animationsCount = vfxPrefab.Length;
        if (animationsCount == 0)
        {
            LoggingManager.Log("No VFX prefab specified for ranking up");
            return;
        }

        if (_rankupController.IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
        {
            LaunchLegendaryHeroVFX(animationsCount);
        }
        else
        {
            LaunchHeroVFX(animationsCount);
        }
    }


    private void LaunchCharacterVFX()
    {
        // The active room is only used when it is a HeroesWatchtowerRoom; otherwise no character
        // effect plays.
        var state = _app.GetGameStateManager().GetCurrentState() as WatchtowerState;
        var room = state.GetActiveRoom() as HeroesWatchtowerRoom;

        if (room != null)
        {
            if (_rankupController.IsALegend(_characterProtoID, _heroLibraryController.CurrentProfileInspecting))
            {
                room.PlayFX("VFX_Hero_Heroic_Legendary_Flash");
            }
            else
            {
                room.PlayFX("Character_Rank_Up");
            }
        }
    }

    private void LaunchGlowStarVFX()
    {
        string prefabName = vfxGlowPrefab.gameObject.name;

        var maxHeroRank = _rankupController.GetRankHeroLimit();
        // The glow is spawned only when the number of hero stars equals the rank limit; with a
        // limit of 5 it attaches to stars[4].
        if (stars.Length == maxHeroRank)
        {
            _app.GetVFXManager().CreateEffect<VFXBase>(prefabName, OnStarVFXLoaded, stars[maxHeroRank - 1]);
        }
    }

    /// <summary>
    /// Spawns one effect on the newest lit star, at index rank minus 1; a rank of 0 or a rank above
    /// the star count spawns nothing.
    /// </summary>
    private void LaunchHeroVFX(int animationsCount)
    {
        int heroCurrentRank = _rankupController.GetCharacterInstance(_characterProtoID, _heroLibraryController.CurrentProfileInspecting).GetRank();
        string prefabName = string.Empty;
        for (int beforeHeroRank = 0; beforeHeroRank < stars.Length; ++beforeHeroRank)
        {
            if (beforeHeroRank != heroCurrentRank - 1)
            {
                continue;
            }
           
            // One prefab serves every star; otherwise the star index picks the prefab, clamped to
            // the last one. Example: rank 4 with three prefabs gives index 3, which is past the
            // end, so vfxPrefab[2] is used.
            if (animationsCount == 1)
            {
                prefabName = vfxPrefab[0].gameObject.name;
            }
            else if (beforeHeroRank < animationsCount)
            {
                prefabName = vfxPrefab[beforeHeroRank].gameObject.name;
            }
            else
            {
                prefabName = vfxPrefab[animationsCount-1].gameObject.name;
            }

            _app.GetVFXManager().CreateEffect<VFXBase>(prefabName, OnStarVFXLoaded, stars[beforeHeroRank]);
        }
    }

    private void LaunchLegendaryHeroVFX(int animationsCount)
    {
        int heroCurrentRank = _rankupController.GetCharacterInstance(_characterProtoID, _heroLibraryController.CurrentProfileInspecting).GetRank();
        int maxHeroRank = _rankupController.GetRankHeroLimit();
        // Ranks are counted from the hero limit. Example: limit 5 and rank 7 give 2, so the effect
        // goes on legendaryStars[1].
        heroCurrentRank = heroCurrentRank - maxHeroRank;
        string prefabName = string.Empty;
        for (int beforeHeroRank = 0; beforeHeroRank < legendaryStars.Length; ++beforeHeroRank)
        {
            if (beforeHeroRank != heroCurrentRank - 1)
            {
                continue;
            }

            if (animationsCount == 1)
            {
                prefabName = legendaryVfxPrefab[0].gameObject.name;
            }
            else if (beforeHeroRank < animationsCount)
            {
                prefabName = legendaryVfxPrefab[beforeHeroRank].gameObject.name;
            }
            else
            {
                prefabName = legendaryVfxPrefab[animationsCount - 1].gameObject.name;
            }

            _app.GetVFXManager().CreateEffect<VFXBase>(prefabName, OnStarVFXLoaded, legendaryStars[beforeHeroRank]);
        }
    }

    /// <summary>
    /// The param is the star passed as the third argument of CreateEffect; the effect is moved to
    /// the UI, parented under that star, set to not loop and sorted in front, and then the section
    /// is redrawn.
    /// </summary>
    private void OnStarVFXLoaded(VFXBase v, object param)
    {
        RankUpStarHUB r = (RankUpStarHUB)param;
        if (r != null)
        {
            Helpers.MoveVFXToUI(v);
            v.SetAttactmentPoints(null, null);
            v.StartEffect(Vector3.zero, Vector3.zero);
            v.transform.parent = r.gameObject.transform;
            v.transform.localPosition = r.gameObject.transform.position;
            v.isLooping = false;
            UIParticleSorter s = v.gameObject.AddComponent<UIParticleSorter>();
            s.position = UIParticleSorter.Position.InFront;
            UpdateInfo();
        }
    }


    #endregion
}
