/*
 * Drives a hero's gear panel: a row of gear slot sprites with status icons, and a footer that
 * shows either the level-up button, the maximum rank, or progress toward the next gear level.
 * Setup registers for four events and draws the panel once, and Teardown detaches the same four.
 * Each redraw goes through UpdateView, which asks HeroGearController about whichever profile the
 * hero library is inspecting. Clicking a slot opens the gear popup. Clicking the level-up button
 * sends the request, and on success a coroutine refreshes each slot in turn with a rank-up flash.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class HeroGearHub : MonoBehaviour, IEventListener
{
    public UIButton GearLevelUp;
    
    /// <summary>
    /// Slot i shows the character's i-th gear entry, as returned by GetGearProtoId for index i.
    /// </summary>
    public UISprite[] Gears;

    public UIWidget LevelsContainer;
    public UILabel PrevGearLevel;
    public UILabel NextGearLevel;
    public UILabel MaxRank;
    public BadgeBehaviour gearUpgradeBadge;
    public UILabel ReadyToUpgrade;

    private string _characterProtoId;
    /// <summary>
    /// When false, slot icons and the level-up button are drawn greyed out and slot icons get no
    /// click handler.
    /// </summary>
    bool _active = true;

    /// <summary>
    /// Sprite names for a slot's status icon: Search when materials are missing, Craft when all are
    /// held.
    /// </summary>
    public string SearchAssetName;
    public string CraftAssetName;

    HeroGearController _uiController;
    HeroLibraryUIController _heroLibraryController;
    RalveRen _app;

    [SerializeField]
    private GameObject FxGearCraftedPosition;

    /// <summary>
    /// Must run before any event arrives, because the handlers use _app, _uiController and
    /// _characterProtoId. The badge is set up only when hero profile badges are enabled; otherwise
    /// it is disabled.
    /// </summary>
    public void Setup(RalveRen app, CharacterInstance c)
    {
        _app = app;
        _uiController = _app.GetHeroGearController();
        _heroLibraryController = _app.GetHeroLibraryUIController();

        _characterProtoId = c.ProtoID;
        
        _app.GetEventManager().AddListener(this, "LevelUpToggle");
        _app.GetEventManager().AddListener(this, "GearStatusUpdated");
        _app.GetEventManager().AddListener(this, "LevelUpApplyXP");
        _app.GetEventManager().AddListener(this, "GearVFXTriggered");

        UpdateView();
        if (gearUpgradeBadge != null)
        {
            if (Helpers.ShowHeroProfileBadges())
            {
                gearUpgradeBadge.Setup(new CharacterBadgeContext { characterId = c.ID });
            }
            else
            {
                gearUpgradeBadge.SetEnabled(false);
            }
        }
    }

    /// <summary>
    /// Tears down the badge and detaches the four event names that Setup registered.
    /// </summary>
    public void Teardown()
    {
        _app.CoroutineRunner.StopCoroutine(AnimationGearRankUp());
        if(gearUpgradeBadge != null)
        {
            gearUpgradeBadge.Teardown();
        }
        _app.GetEventManager().DetachListener(this, "LevelUpToggle");
        _app.GetEventManager().DetachListener(this, "GearStatusUpdated");
        _app.GetEventManager().DetachListener(this, "LevelUpApplyXP");
        _app.GetEventManager().DetachListener(this, "GearVFXTriggered");
    }

    /// <summary>
    /// Always returns false after handling. LevelUpToggle carries a bool and hides the panel while
    /// it is true. GearStatusUpdated plays the level-up sound and redraws the slot named in its
    /// data, or every slot when the data is not a string. LevelUpApplyXP redraws everything.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case "LevelUpToggle":
                SetVisible(!(bool)evt.GetData());
                break;
            case "GearStatusUpdated":
                _app.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.GearLevelUp.ToString()));
                UpdateView(evt.GetData() as string);
                break;
            case "GearVFXTriggered":
                CreateVXF(evt.GetData());
                break;
            case "LevelUpApplyXP":
                UpdateView();
                break;          
        }
        return false;
    }

    /// <summary>
    /// Finds the first slot whose gear id equals the event data and plays the named flash on its
    /// icon. Does nothing when the data is not a non-empty string or a required reference is null.
    /// </summary>
    void CreateVXF(object eventParam, string vfxName = "Character_Gear_Craft")
    {
        string gearProtoId = eventParam as string;
        if (!string.IsNullOrEmpty(vfxName) && !string.IsNullOrEmpty(gearProtoId) && 
         _app != null && _app.GetVFXManager() != null && _uiController != null && Gears != null)
        {
            for (int i = 0; i < Gears.Length; i++)
            {
                string eventGearProtoId = _uiController.GetGearProtoId(_characterProtoId, i, _heroLibraryController.CurrentProfileInspecting);
                if (eventGearProtoId == gearProtoId && Gears[i] != null)
                {
                    ItemRewardIconHub itemHub = Gears[i].GetComponentInChildren<ItemRewardIconHub>();
                    if (itemHub != null)
                    {
                        itemHub.TriggerFlashAnimation(vfxName);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Redraws at once so that greying and click handlers follow the new flag.
    /// </summary>
    public void SetActive(bool active)
    {
        _active = active;
        UpdateView();
    }

    /// <summary>
    /// Fades from the panel's current alpha to fully shown or hidden over 0.14 s, so a toggle
    /// during a fade starts from where the fade has reached.
    /// </summary>
    public void SetVisible(bool enable)
    {
        float startAlpha = GetComponent<UIPanel>().alpha;
        float endAlpha = enable ? 1f : 0f;

        TweenAlpha.Begin(gameObject, 0.14f, endAlpha, startAlpha);
    }
    
    /// <summary>
    /// With no id, every slot is rebuilt. With an id, every slot's status sprite is still
    /// refreshed, but only the matching slot's icon is recreated.
    /// </summary>
    void UpdateView(string gearprotoId = null)
    {
        LocalizationManager localizationManager = _app.GetLocalizationManager();

        bool clickable = false;
        for (int i = 0; i < Gears.Length; i++)
        {
            string gearProtoId = _uiController.GetGearProtoId(_characterProtoId, i, _heroLibraryController.CurrentProfileInspecting);

            // No status icon is shown when the piece is already crafted, the overall level is at
            // maximum, or another player's profile is open.
            if (_uiController.IsGearCrafted(_characterProtoId, gearProtoId, _heroLibraryController.CurrentProfileInspecting)
                || _uiController.IsMaxLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting)
                || !_heroLibraryController.IsMyProfileInspecting())
            {
                Gears[i].spriteName = string.Empty;
            }
            else if (_uiController.GearHaveAllMaterial(_characterProtoId, gearProtoId, _heroLibraryController.CurrentProfileInspecting))
            {
                Gears[i].spriteName = CraftAssetName;
            }
            else
            {
                Gears[i].spriteName = SearchAssetName;
            }

            // Slots other than the requested one keep their existing icon.
            if(!string.IsNullOrEmpty(gearprotoId) && gearProtoId != gearprotoId)
            {
                continue;
            }

            // Old icon objects are removed before a new one is created, so repeated redraws do not
            // stack icons.
            FrameworkHelpers.ClearChildrenUnderRootObject(Gears[i].transform);

            int gearLevel = _uiController.GetCurrentGearSlotLevel(_characterProtoId, gearProtoId, _heroLibraryController.CurrentProfileInspecting);
            GearPrototype gear = _app.GetProtoDB().GetPrototype<GearPrototype>(gearProtoId);

            // The widget callback greys out pieces that are not yet owned. While _active is false
            // every icon is greyed, because isOwned requires it.
            ItemRewardIconHub item = Helpers.CreateGearItemUIElement(_app, Gears[i], gear, _characterProtoId, 0,  gearLevel,  Helpers.ElementFragmentSize._95, false,
                delegate(UIWidget w)
                {
                    SmartUITexture smartUITexture = w as SmartUITexture;
                    bool isGearCrafted = _uiController.IsGearCrafted(_characterProtoId, gearProtoId, _heroLibraryController.CurrentProfileInspecting);
                    bool isMaxLevel = _uiController.IsMaxLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting);
                    bool isOwned = (_active && (isGearCrafted || isMaxLevel || !_heroLibraryController.IsMyProfileInspecting()));
                    smartUITexture.Desaturated = !isOwned;
                    smartUITexture.color = !isOwned ? _app.GetColorManager().GetColorByName("Unowned").MainColor : Color.white;
                }
                , ItemRewardIconHub.DecoratorDisplayMask.ALL);

            // The clickable flag puts the first-time highlight on the first craftable slot only,
            // and only while the gear tutorial flag is unseen.
            if (_heroLibraryController.IsMyProfileInspecting()
                && _uiController.IsGearCraftable(_characterProtoId, gearProtoId, _heroLibraryController.CurrentProfileInspecting))
            {
               ProfileData profileData = _app.GetProfile().ProfileData;
               if (!profileData.HasSeen(FTUESeenFlags.Gear) && !clickable)
               {
                    UIWidget widget = item.gameObject.AddComponent<UIWidget>();
                    widget.width = 100;
                    widget.height = 100;

                    UIHighlight fteHighlight = item.gameObject.AddComponent<UIHighlight>();
                    fteHighlight.highlightName = "GearButton";
                    clickable = true;
               }                
            }
            
            if(_active)
            { 
                UIButton button = NGUITools.AddMissingComponent<UIButton>(item.gameObject);
                // Clearing first stops handlers piling up across redraws. On another player's
                // profile the button is left with no handler.
                button.onClick.Clear();
                if (_heroLibraryController.IsMyProfileInspecting())
                {
                    button.onClick.Add(new EventDelegate(delegate() { OnGearClicked(gearProtoId); }));
                }
                Gears[i].Desaturated = false;
            }
            else
            {
                Gears[i].Desaturated = true;
            }
        }

        // The footer shows one of four states in this order of priority: level-up ready, maximum
        // reached, another player's profile, or progress on one's own profile.
        if (_uiController.CanLevelUpGear(_characterProtoId, _heroLibraryController.CurrentProfileInspecting) && _heroLibraryController.IsMyProfileInspecting())
        {
            GearLevelUp.gameObject.SetActive(true);
            GearLevelUp.GetComponent<UISprite>().Desaturated = !_active;
            GearLevelUp.isClickEnabled = _active;
            GearLevelUp.onClick.Clear();
            GearLevelUp.onClick.Add(new EventDelegate(delegate { OnLevelUpGearClick(_characterProtoId); }));
            // Alpha 0 hides the level labels without deactivating them.
            LevelsContainer.alpha = 0;
            ReadyToUpgrade.text = localizationManager.T("tf_readytoupgrade");
            ReadyToUpgrade.gameObject.SetActive(true);
            MaxRank.gameObject.SetActive(false);
        }
        else if(_uiController.IsMaxLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting))
        {
            int gearLevel = _uiController.GetCurrentGearLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting);
            LevelsContainer.gameObject.SetActive(false);
            MaxRank.gameObject.SetActive(true);
            MaxRank.text = localizationManager.T("tf_gear_maxRank", "level", gearLevel.ToString());
            ReadyToUpgrade.gameObject.SetActive(false);
            GearLevelUp.gameObject.SetActive(false);

        }
        else if(!_heroLibraryController.IsMyProfileInspecting())
        {
            int gearLevel = _uiController.GetCurrentGearLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting);
            LevelsContainer.gameObject.SetActive(false);
            // Level 0 hides the label; level 3, for example, is shown.
            MaxRank.gameObject.SetActive(gearLevel > 0);
            string level = gearLevel > 0 ? gearLevel.ToString() : string.Empty;
            MaxRank.text = localizationManager.T("tf_gearLevel", "level", level);
            ReadyToUpgrade.gameObject.SetActive(false);
            GearLevelUp.gameObject.SetActive(false);
        }
        else
        {
            LevelsContainer.gameObject.SetActive(true);
            MaxRank.gameObject.SetActive(false);
            LevelsContainer.alpha = _active ? 1f : 0.5f;

            int gearLevel = _uiController.GetCurrentGearLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting);

            if (PrevGearLevel != null)
            {
                string level = gearLevel > 0 ? gearLevel.ToString() : string.Empty;
                PrevGearLevel.text = localizationManager.T("tf_gearLevel", "level", level);
            }
            if (NextGearLevel != null)
            {
                // The next level is the current one plus one, so 3 shows as 4.
                NextGearLevel.text = (gearLevel + 1).ToString();
            }

            GearLevelUp.gameObject.SetActive(false);

            int charReqLevel = _uiController.GetCharacterLevelRequiredForNextGear(_characterProtoId, _heroLibraryController.CurrentProfileInspecting);
            int charLevel = _uiController.GetCharacterLevel(_characterProtoId, _heroLibraryController.CurrentProfileInspecting);
            // The required level is shown only when the character is below it, for example
            // required 20 at level 18.
            if (charReqLevel > charLevel && _heroLibraryController.IsMyProfileInspecting())
            {
                ReadyToUpgrade.text = localizationManager.T("tf_gear_requiredlevel", "level", charReqLevel.ToString());
                ReadyToUpgrade.gameObject.SetActive(true);
            }
            else
            {
                ReadyToUpgrade.gameObject.SetActive(false);
            }
        }        
    }

    void OnGearClicked(string gearProtoId)
    {
        HeroGearPopupHub.Show(_characterProtoId, gearProtoId);
    }

    void OnGearLevelUp(string gearProtoId)
    {
    }

    /// <summary>
    /// Fires GearStatusUpdated and a rank-up flash for each slot, with 0.1 s between slots, so four
    /// slots take about 0.4 s. Afterwards it plays a chest effect on the hero if the current state
    /// is a watchtower with a hero room active.
    /// </summary>
    private IEnumerator AnimationGearRankUp()
    {
        for (int i = 0; i < Gears.Length; i++)
        {
            string gearProtoId = _uiController.GetGearProtoId(_characterProtoId, i, _heroLibraryController.CurrentProfileInspecting);
            // When this hub receives the event, HandleEvent plays the level-up sound and redraws
            // only this slot.
            _app.GetEventManager().TriggerEvent(new ObjectEvent("GearStatusUpdated", gearProtoId));
            CreateVXF(gearProtoId, "Character_UI_Gear_Rank_Up");
            yield return TimeCache.WaitForSeconds(0.1f);
        }
        WatchtowerState state = RalveRen.Instance.GetGameStateManager().GetCurrentState() as WatchtowerState;
        HeroesWatchtowerRoom heroRoom = state != null ? state.GetActiveRoom() as HeroesWatchtowerRoom : null;
        if (heroRoom != null)
        {
            heroRoom.PlayFXOnBone("Character_Gear_Rank_Up", "Chest");
        }
    }

    /// <summary>
    /// On success the rank-up animation starts. On failure the error text is ignored and a generic
    /// localized popup is shown.
    /// </summary>
    private void OnLevelUpGearClick(string characterProtoId)
    {
        System.Action<Json.Value> successCallback = delegate (Json.Value result)
        {
            _app.CoroutineRunner.StartCoroutine(AnimationGearRankUp());
        };

        System.Action<string> failureCallback = delegate (string errorMesasge)
        {
            LocalizationManager localizationManager = _app.GetLocalizationManager();
            GenericConfirmController.ShowPopup(
                localizationManager.T("tf_gear_faillevelup_title"),
                localizationManager.T("tf_gear_faillevelup_desc"),
                PopupManager.ClosePopup,
                localizationManager.T("tf_continue"),
                null,
                null,
                true,
                UILayerEnums.ConfirmationLayer,
                false);
        };

        _uiController.LevelUpGear(characterProtoId, successCallback, failureCallback);        
    }
}
