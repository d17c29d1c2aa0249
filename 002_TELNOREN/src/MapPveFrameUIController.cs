/*
 * Drives the frame around the PvE campaign map. It shows a top bar while enabled. On each refresh
 * it styles the frame for the normal or hard version of the current map, builds or reuses a
 * chapter icon for each campaign map, and fades the chapter list in. Chapter clicks and the normal
 * and hard buttons slide the frame out and queue ViewMapEventName with the campaign and target map
 * IDs. An UnlockNextChapter event plays an unlock effect on a chapter icon, and OnExit detaches
 * that listener and ends the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapPveFrameUIController : MapFrameUIController
{
    /////////////////////////////////////////////////////////////////

    public static readonly string UIKey = "map.frame.pve";

    /////////////////////////////////////////////////////////////////

    public UIButton normalButton;
    public UIButton hardButton;

    /// <summary>
    /// True when the current map ID equals its campaign map's NormalMapID; any other map is treated
    /// as hard. It is set in RefreshMapFrame and read by clicks and unlock checks.
    /// </summary>
    private bool IsNormalMap = false;

    [SerializeField]
    private GameObject ChapterIcon;

    [SerializeField]
    private UIGrid ChapterGrid;

    [SerializeField]
    private UIPanel ChapterPanel;

    [SerializeField]
    private UISprite ScrollListBG;

    [SerializeField]
    private UISprite ScrollListBottomBG;

    [SerializeField]
    private UILabel ChapterName;

    [SerializeField]
    private BadgeBehaviour Badge;

    /// <summary>
    /// Set by the unlock effect callback so that OnExit can end the effect.
    /// </summary>
    private VFXBase _vfxUnlocked;

    /// <summary>
    /// Sprite names used to switch the frame between normal and hard styling.
    /// </summary>
    private static string spriteHardButtonSelected = "button_heroic_selected";
    private static string spriteNormalScrollListBG = "effect2_battlemap_001";
    private static string spriteNormalScrollListBottomBG = "effect_battlemap_001";
    private static string spriteHardScrollListBG = "effect2_red_battlemap_001";
    private static string spriteHardScrollListBottomBG = "effect_red_battlemap_001";

    /////////////////////////////////////////////////////////////////

    public static void Show(bool zoom, CampaignPrototype campaign, string mapId, string nodeId = null,  MapPanelPvEUIController.DifficultyLevel difficultyLevel = MapPanelPvEUIController.DifficultyLevel.Easy)
    {
        // Does nothing when the map terminal room is already active. Otherwise it passes the
        // campaign, map, node and difficulty to that room as MapFrameUIControllerParams.
        var watchtowerState = BaseRoomUIController.GetWatchtowerState();
        if (watchtowerState.GetActiveRoomName() == MapTerminalWatchtowerRoom.RoomName)
        {
            return;
        }

        var param = new MapFrameUIControllerParams();
        param.campaign = campaign;
        param.mapId = mapId;
        param.nodeId = nodeId;
        param.difficulty = difficultyLevel;

        RoomUIController.Show(MapTerminalWatchtowerRoom.RoomName, param);
    }

    public void OnDragStart()
    {
        // The chapter name fades out over 0.18 s while dragging and fades back in when the drag
        // finishes.
        TweenAlpha.Begin(ChapterName.gameObject, 0.18f, 0f);
    }

    public void OnDragFinished()
    {
        TweenAlpha.Begin(ChapterName.gameObject, 0.18f, 1f);
    }

    protected override void OnEnter(int direction, object param)
    {
        base.OnEnter(direction, param);

        // The chapter panel starts invisible, and RefreshMapFrame fades it to full alpha.
        ChapterPanel.alpha = 0;

        if (_app != null)
        {
            // The listener is added only when _app is set, and OnExit detaches it under the same
            // check.
            _app.GetEventManager().AddListener(this, MapManager.UnlockNextChapter);
        }
    }

    private void OnEnable()
    {
        RalveRen app = RalveRen.Instance;
        if (app != null)
        {
            LocalizationManager localization = app.GetLocalizationManager();

            // The top bar lives while the component is enabled and is removed in OnDisable. Its
            // object name gets a suffix to tell it apart.
            _topBar = UITopBarHub.Show(new UITopBarHub.UITopBarParams
            {
                name = localization.T("tf_campaign_header"),
                includeNativeShare = true,
                currencies = new List<string>
                {
                    Currency.AutoResolveTicket,
                    Currency.Tempus,
                    Currency.HeroPoints,
                    Currency.Energy,
                }
            });

            _topBar.gameObject.name += " (PvE Map)";
        }
    }

    private void OnDisable()
    {
        if (_topBar != null)
        {
            _topBar.Remove();
            _topBar = null;
        }
    }

    public override void RefreshMapFrame(MapFrameUIControllerParams param)
    {
        base.RefreshMapFrame(param);

        // With no params, only the difficulty buttons are hidden.
        if (_param != null)
        {
            CampaignManager campaignManager = _app.GetCampaignManager();
            // A missing campaign is looked up from the map ID and stored back into the params.
            if (_param.campaign == null)
                _param.campaign = campaignManager.GetPrototypeForMap(_param.mapId);

            int curIdx = campaignManager.GetCampaignMapIndex(_param.campaign, _param.mapId);
            var campaignMap = _param.campaign.Maps[curIdx];

            IsNormalMap = (campaignMap.NormalMapID == _param.mapId);
            if (IsNormalMap)
            {
                hardButton.SetSpriteName(UIAnimationUtils.SpriteName_ButtonNormal);
                normalButton.SetSpriteName(UIAnimationUtils.SpriteName_ButtonSelected);
                ScrollListBG.spriteName = spriteNormalScrollListBG;
                ScrollListBottomBG.spriteName = spriteNormalScrollListBottomBG;
            }
            else
            {
                hardButton.SetSpriteName(spriteHardButtonSelected);
                normalButton.SetSpriteName(UIAnimationUtils.SpriteName_ButtonNormal);
                ScrollListBG.spriteName = spriteHardScrollListBG;
                ScrollListBottomBG.spriteName = spriteHardScrollListBottomBG;
            }

            // Fill in the map chapters
            if (_param.campaign.Type == CampaignType.Normal)
            {
                // Chapter icons are built only for CampaignType.Normal campaigns, one per entry in
                // Maps. They are named by index, so later refreshes reuse them.
                for (int i = 0; i < _param.campaign.Maps.Length; ++i)
                {
                    UIWidget iconWidget = CreateChapter(i);
                    Transform selector = iconWidget.transform.FindChild("Selector");
                    UIButton chapterButton = iconWidget.GetComponentInChildren<UIButton>();
                    UISprite lockSprite = iconWidget.transform.FindChild("Lock").GetComponent<UISprite>();
                    UILabel ChapterNum = iconWidget.GetComponentInChildren<UILabel>(true);

                    // Set the selector
                    if (curIdx == i)
                    {
                        // The current chapter is shown with its selector and scaled to 1.3; all
                        // other chapters are reset to scale 1.
                        selector.gameObject.SetActive(true);
                        chapterButton.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
                        ChapterNum.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);

                        // Set the chapter name for this map (really only because all the langs base off of chapter name for the name of the chapter not from
                        // the maps name
                        MapPrototype currentMap = _app.GetProtoDB().GetPrototype<MapPrototype>(_param.mapId);
                        ChapterName.text = _app.GetLocalizationManager().T(currentMap.Name);
                    }
                    else
                    {
                        selector.gameObject.SetActive(false);
                        chapterButton.transform.localScale = new Vector3(1f, 1f, 1f);
                        ChapterNum.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                        
                    // Set the chapter number and lock icon
                    if (_app.GetCampaignManager().IsCampaignMapUnlocked(_param.campaign, i, IsNormalMap))
                    {
                        lockSprite.gameObject.SetActive(false);
                        ChapterNum.gameObject.SetActive(true);
                    }
                    else
                    {
                        // A locked chapter shows the lock, hides its number and loses its click
                        // handlers. CreateChapter adds a fresh handler on every refresh, so the
                        // chapter becomes clickable again once a later refresh finds it unlocked.
                        lockSprite.gameObject.SetActive(true);
                        chapterButton.onClick.Clear();
                        ChapterNum.gameObject.SetActive(false);
                    }

                    if (IsNormalMap)
                    {
                        // Icon, selector and lock sprites follow the normal or hard styling of the
                        // current map.
                        selector.GetComponent<UISprite>().spriteName = "normalmissiontarget_battlemap_001";
                        chapterButton.SetSpriteName("normalmission_battlemap_001");
                        lockSprite.spriteName = "icon_library_lock";
                    }
                    else
                    {
                        selector.GetComponent<UISprite>().spriteName = "hardmissiontarget_battlemap_001";
                        chapterButton.SetSpriteName("hardmission_battlemap_001");
                        lockSprite.spriteName = "lock_hard_001";
                    }
                }
            }

            // Fades the chapter panel and name in over 0.4 s after OnEnter or DisplayDifficultyMap
            // has set them to 0.
            TweenAlpha.Begin(ChapterPanel.gameObject, 0.4f, 1.0f);
            TweenAlpha.Begin(ChapterName.gameObject, 0.4f, 1.0f, 0f);

            // The normal and hard buttons are shown only for CampaignType.Normal campaigns.
            SetDifficultyVisible(_param.campaign.Type == CampaignType.Normal);

            if (Badge != null)
            {
                // Badge is optional; when present, it is set up with the campaign and the current
                // map.
                Badge.Setup(new CampaignHardModeBadgeContext
                {
                    campaignProto = _param.campaign,
                    mapID = _param.mapId
                });
            }
        }
        else
        {
            SetDifficultyVisible (false);
        }
    }

    /////////////////////////////////////////////////////////////////

    private void ClickHandler(int i)
    {
        // Clicks during a UI transition are ignored.
        if ((RalveRen.Instance == null) || RalveRen.Instance.GetUIManager().IsTransitioning)
        {
            return;
        }

        // Picks the clicked chapter's map in the current difficulty. An empty ID, or the map
        // already shown, does nothing.
        string mapId = (IsNormalMap) ? _param.campaign.Maps[i].NormalMapID : _param.campaign.Maps[i].HardMapID;

        if (!string.IsNullOrEmpty(mapId) &&
            (_param.mapId != mapId))
        {
            SlideOut(-1f);
            // The payload is the campaign ProtoID followed by the target map ID.
            _app.GetEventManager().QueueEvent(new ObjectEvent(MapManager.ViewMapEventName, new string[] { _param.campaign.ProtoID, mapId }));
        }
    }

    private UIWidget CreateChapter(int index)
    {
        // Icons are found by the name Chapter_<index>. For index 0 the name is Chapter_0 and the
        // label reads 1.
        string name = "Chapter_" + index;
        Transform t = ChapterGrid.transform.FindChild(name);

        if (t == null)
        {
            // A new icon is cloned from ChapterIcon under the grid at zero local position and unit
            // scale, and the grid is repositioned after each one is added.
            GameObject go = GameObject.Instantiate(ChapterIcon);
            go.name = name;
            go.transform.SetParent(ChapterGrid.gameObject.transform);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.SetActive(true);

            UIWidget widget = go.GetComponent<UIWidget>();

            UILabel title = go.GetComponentInChildren<UILabel>();
            title.text = (index + 1).ToString();

            UIButton button = go.GetComponentInChildren<UIButton>();
            Helpers.AddDragable(button.gameObject);
            int indexButton = index;
            button.onClick.Add(new EventDelegate(() =>
                    {
                        ClickHandler(indexButton);
                    }));

            ChapterGrid.Reposition();

            return widget;
        }
        else
        {
            UIButton button = t.GetComponentInChildren<UIButton>();
            // A reused icon has its old handlers cleared first, so each refresh leaves one click
            // handler instead of stacking them.
            button.onClick.Clear();
            int indexButton = index;
            button.onClick.Add(new EventDelegate(() =>
                    {
                        ClickHandler(indexButton);
                    }));
        }

        return t.GetComponent<UIWidget>();
    }   

    /// <summary>
    /// Either button may be unassigned, so each is toggled only if present.
    /// </summary>
    private void SetDifficultyVisible(bool isVisible)
    {
        if (normalButton != null)
            normalButton.gameObject.SetActive(isVisible);

        if (hardButton != null)
            hardButton.gameObject.SetActive(isVisible);
    }

    /// ---------------------------
    /// Difficulty Map Selection
    /// ---------------------------

    public void OnHardClicked()
    {
        DisplayDifficultyMap(false);
    }

    public void OnNormalClicked()
    {
        DisplayDifficultyMap(true);
    }

    /// <summary>
    /// Switches to the normal or hard map of the current chapter. For hard, the chapter index is
    /// clamped to the last available hard map: current index 5 with hard maps available up to index
    /// 2 opens hard index 2.
    /// </summary>
    private void DisplayDifficultyMap(bool isNormalMap)
    {
        CampaignManager campaignManager = _app.GetCampaignManager();

        int mapType = isNormalMap ? (int)CampaignMapType.Normal : (int)CampaignMapType.Hard;
        int lastAvail = campaignManager.GetLastAvailableCampaignMapIndex(_param.campaign, mapType);
        int curIdx = campaignManager.GetCampaignMapIndex(_param.campaign, _param.mapId);

        if (mapType == (int)CampaignMapType.Hard)
        {
            curIdx = Mathf.Min(curIdx, lastAvail);
        }

        // A negative index, whether from the lookup or the clamp, shows a popup instead of
        // switching.
        if (curIdx >= 0)
        {
            string mapId = _param.campaign.Maps[curIdx].GetMapID(mapType);

            if (!string.IsNullOrEmpty(mapId) &&
                (_param.mapId != mapId))
            {
                SlideOut(-1f);

                // The map change is queued only in the fade-out's finish callback, and only if the
                // panel alpha is exactly 0 at that point.
                TweenAlpha tween = TweenAlpha.Begin(ChapterPanel.gameObject, 0.4f, 0.0f);
                TweenAlpha.Begin(ChapterName.gameObject, 0.4f, 0.0f);

                tween.SetOnFinished(delegate ()
                    {
                        if (ChapterPanel.alpha == 0.0f)
                        {
                            _app.GetEventManager().QueueEvent(new ObjectEvent(MapManager.ViewMapEventName, new string[] { _param.campaign.ProtoID, mapId }));
                        }
                    });
            }
        }
        else
        {
            LocalizationManager lm = _app.GetLocalizationManager();
            // The popup's only action closes it.
            Helpers.QueueConfirmPopup(lm.T("tf_mappve_finishnormalmode_title"),
                                      lm.T("tf_mappve_finishnormalmode_body"),
                                      (_popup) =>
                                          {
                                              _popup.Close();
                                          },
                                      lm.T("tf_continue"));
        }
    }

    protected override void OnExit(int direction)
    {
        if (_app != null)
        {
            _app.GetEventManager().DetachListener(this, MapManager.UnlockNextChapter);

            //Leave vfx node behind
            if (_vfxUnlocked != null)
            {
                // With fadeOutWhenDead cleared, the effect is ended without a fade.
                _vfxUnlocked.fadeOutWhenDead = false;
                _vfxUnlocked.EndEffect();
            }
        }

        // The base exit runs after the listener and effect are cleaned up.
        base.OnExit(direction);
    }

    public override bool HandleEvent(IEvent e)
    {
        if(e.GetName() == MapManager.UnlockNextChapter)
        {
            // Finds the first chapter whose next chapter is still locked and animates that one:
            // with chapters 0 to 2 unlocked and 3 locked, chapter 2 plays the effect. The unlock
            // check uses the current difficulty.
            for( int i = 0; i < _param.campaign.Maps.Length; i++ )
            {
                CampaignManager campaignManager = _app.GetCampaignManager();
                if( !campaignManager.IsCampaignMapUnlocked( _param.campaign, (i+1), IsNormalMap ) )
                {
                    TriggerUnlockedAnimation( i );
                    break;
                }
            }
        }

        // The event is still passed to the base handler, whose result is returned.
        return base.HandleEvent(e);
    }

    /// <summary>
    /// Shows the lock over the chapter number, plays a sound and requests the Character_Node_Unlock
    /// effect. The effect callback attaches the effect to the icon and starts a coroutine that
    /// reveals the number again.
    /// </summary>
    private void TriggerUnlockedAnimation(int index)
    {
        string name = "Chapter_" + index;
        Transform child = ChapterGrid.transform.FindChild(name);
        // If there is no icon with that name, for example in a campaign type without chapter
        // icons, no animation plays.
        if(child == null)
        {
            return;
        }
        UISprite lockSprite = child.FindChild("Lock").GetComponent<UISprite>();
        UILabel ChapterNum = child.GetComponentInChildren<UILabel>(true);
        ChapterNum.gameObject.SetActive(false);

        lockSprite.gameObject.SetActive(true);

        RalveRen.Instance.GetUISoundManager().PlaySound("Vaporize");
        // The effect is created asynchronously. If the icon was destroyed in the meantime, the new
        // effect object is destroyed and nothing else happens.
        RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>("Character_Node_Unlock",delegate(VFXBase v, object param)
        {
            if( child == null )
            {
                GameObject.Destroy( v.gameObject );
                return;
            }
            _vfxUnlocked = v;
            Helpers.MoveVFXToUI(_vfxUnlocked);
            _vfxUnlocked.SetAttactmentPoints( null, null );
            _vfxUnlocked.StartEffect( Vector3.zero, Vector3.zero );
            _vfxUnlocked.transform.parent = child.transform;
            _vfxUnlocked.transform.position = child.transform.position;
            // The effect loops and is sorted in front of the lock sprite. OnExit ends it.
            _vfxUnlocked.isLooping = true;

            UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();
            sorter.position = UIParticleSorter.Position.InFront;
            sorter.targetToSortOn = lockSprite;

            StartCoroutine( GoToHeroProfile( child ) );
        }, null);
    }

    /// <summary>
    /// After 1.5 s, hides the lock and shows the chapter number again, finishing the unlock
    /// animation.
    /// </summary>
    private IEnumerator GoToHeroProfile(Transform child)
    {
        yield return TimeCache.WaitForSeconds(1.500f);
        UISprite lockSprite = child.FindChild("Lock").GetComponent<UISprite>();
        UILabel ChapterNum = child.GetComponentInChildren<UILabel>(true);
        lockSprite.gameObject.SetActive(false);
        ChapterNum.gameObject.SetActive(true);
    }
}
