using UnityEngine;

/// <summary>
/// Draws one skill's tile in a hero skill tree and keeps it in step with the tree controller. It
/// listens for tree-wide update and upgrade events and re-reads all of its state from the
/// controller when they arrive. Clicks only broadcast a select event; the highlight changes only
/// through SetSelected.
/// </summary>
public class SkillTreeElementHub : MonoBehaviour, IEventListener {

    /// <summary>
    /// Tweened to OffsetPosition while this tile's skill is selected and back to zero otherwise.
    /// </summary>
    public UIWidget OffsetForAnimation;
    public UISprite Frame;
    /// <summary>
    /// Every entry is shown while the move is locked and hidden once it unlocks.
    /// </summary>
    public UIWidget[] Locked;
    public UISprite LevelUpNumber;
    public UIButton LevelUpButton;
    public UILabel LevelUpLevel;
    public UISprite LegendaryNumber;
    public UIButton LegendaryButton;
    public UIWidget LegendarySection;
    /// <summary>
    /// UpdateSkill shows at most one of these two effects at a time, depending on whether an
    /// upgrade can be afforded.
    /// </summary>
    public GameObject ReadyToUpgradeVFX;
    public GameObject UpgradeAvailableVFX;
    public UILabel SkillName;
    public UILabel SkillLevel;
    public UIButton SkillTextureBg;
    public UISprite SkillBg;
    public UISprite SkillSelected;
    public SmartUITexture SkillTexture;

    // Externally supplied data
    private string _skillId;
    private string _characterProtoId; 
	private HeroSkillTreeController _controller;
	private EventManager _eventMgr;
    /// <summary>
    /// Cached by UpdateSkill and read by SetSelected, so the selected background reflects the state
    /// from the last refresh.
    /// </summary>
    private bool _isSkillAscended;

    // Internal variables
    private LocalizationManager _loc;
    private RalveRen _app;

    // Parameters
    private static string SkillBgNormalName 	    = "container_default_skilltree";
	private static string SkillBgNormalSelectedName = "container_default_select_skilltree";
    private static string SkillBgLegendSelectedName = "container_legendary_select_skilltree";
    private static string SkillBgTextureNormalName  = "button_generic_dark";
    private static string SkillBgTextureLegendName  = "button_legendary_dark";

    /// <summary>
    /// A selected tile slides 18 units along x.
    /// </summary>
    private static Vector3 OffsetPosition = new Vector3(18.0f, 0.0f, 0.0f);

	/// <summary>
	/// Must run before any other method, because every other member uses the references cached
	/// here. Only skill.Id is kept; UpdateSkill fetches the model again from the controller.
	/// </summary>
	public void Setup(RalveRen app, string characterProtoId, MoveModel skill)
	{
		_controller        = app.GetSkillTreeController();
		_eventMgr          = app.GetEventManager();
        _skillId           = skill.Id;
        _characterProtoId  = characterProtoId;
        _loc = app.GetLocalizationManager();
        _app = app;

        _eventMgr.AddListener(this, SkillTreeHub.SkillTreeUpdateElementEvent);
        _eventMgr.AddListener(this, SkillTreeHub.SkillUpgradedEvent);

        // Starts the tile unselected; SetSelected changes this later.
        SkillBg.spriteName = SkillBgNormalName;

        UpdateSkill(skill.Id);

	}

	/// <summary>
	/// Detaches the same two events that Setup subscribed. Afterwards the cleared fields make
	/// UpdateSkill and HandleEvent unusable, so nothing should call them.
	/// </summary>
	public void BeginDestroy()
	{
		_eventMgr.DetachListener(this, SkillTreeHub.SkillTreeUpdateElementEvent);
        _eventMgr.DetachListener(this, SkillTreeHub.SkillUpgradedEvent);
		_controller        = null;
		_eventMgr          = null;
		_skillId           = null;
        _characterProtoId  = null;
        _loc               = null;
    }
    

    private void UpdateSkill(string skillId)
    {
        // Each refresh reads the model fresh, so the tile shows the controller's current data
        // rather than whatever was passed to Setup.
        MoveModel skill        = _controller.GetMoveModel(_characterProtoId, skillId);
        SkillName.text         = _loc.T(skill.Name);
        SkillTexture.textureName = skill.Icon;

		// The false flag checks the regular level track and the true flag checks the legendary
		// track; the two drive separate halves of the tile.
		bool maxLevreached     = _controller.IsMaxLevel(_characterProtoId, skill, false);
		bool abilMaxLevreached = _controller.IsMaxLevel(_characterProtoId, skill, true);  
 
        bool moveLocked = _controller.IsMoveLocked(_characterProtoId, skillId);

        for(int i = 0; i < Locked.Length; ++i)
        {
            Locked[i].gameObject.SetActive(moveLocked);
        }
        // A locked move uses the plain frame and a desaturated icon, and an unlocked one uses the
        // select frame.
        Frame.spriteName      = moveLocked ? "abilityframe_combat" : "abilityframe_combat_select";

        SkillTexture.Desaturated = moveLocked;

        // A locked move shows its rank requirement in place of the level text and hides the
        // legendary half.
        if (moveLocked)
        {
            // Hide bottom half
            LegendarySection.gameObject.SetActive(false);

            // Show required rank in red
            string requiredRank = _controller.GetRankRequiredOnMove(_loc, _characterProtoId, skill.Id);

            SkillLevel.text = "[FF0000]" + requiredRank;
        }
        else
        {
            LegendarySection.gameObject.SetActive(true);
            SkillLevel.text = _loc.T("tf_skilltree_leveltitle_format",
                                        "level", _controller.GetMoveCurrentLevelDisplay(_characterProtoId, skill, false, 1).ToString(),
                                        "maxlevel", _controller.GetMaxLevelDisplay(skill, false).ToString());
        }

        // At max level a number sprite replaces the level-up button, so exactly one of the two is
        // visible.
        LevelUpNumber.gameObject.SetActive(maxLevreached);
        LevelUpButton.gameObject.SetActive(!maxLevreached);

        if (maxLevreached)
        {
            // The sprite name comes from the displayed level; for example, level 5 gives
            // "icon_skilltree_level_5".
            LevelUpNumber.spriteName = "icon_skilltree_level_" + _controller.GetMoveCurrentLevelDisplay(_characterProtoId, skill, false, 1).ToString();
        }
        else
        {
            // The button label says whether the upgrade is locked or available.
            LevelUpLevel.text = _loc.T(moveLocked ? "tf_skilltree_upgrade_locked" : "tf_skilltree_upgrade");
        }

        // Runs unless both tracks are maxed. If a regular upgrade is affordable, ReadyToUpgradeVFX
        // shows. If only a legendary upgrade is affordable, neither effect shows. If neither is
        // affordable, UpgradeAvailableVFX shows.
        if (!abilMaxLevreached || !maxLevreached)
        {
            bool canAffordLevelUpgrade = _controller.CanPerformAndAffordMoveUpgrade(_characterProtoId, skill, false);
            bool canAffordLegendaryUpgrade = _controller.CanPerformAndAffordMoveUpgrade(_characterProtoId, skill, true);

            if (canAffordLevelUpgrade)
            {
                ReadyToUpgradeVFX.SetActive(true);
                UpgradeAvailableVFX.SetActive(false);
            }
            else if (canAffordLegendaryUpgrade)
            {
                ReadyToUpgradeVFX.SetActive(false);
                UpgradeAvailableVFX.SetActive(false);
            }
            else
            {
                ReadyToUpgradeVFX.SetActive(false);
                UpgradeAvailableVFX.SetActive(true);
            }
        }
        else
        {
            ReadyToUpgradeVFX.SetActive(false);
            UpgradeAvailableVFX.SetActive(false);
        }

        // Mirrors the level-up pair: a maxed legendary track shows its number sprite in place of
        // its button.
        LegendaryNumber.gameObject.SetActive(abilMaxLevreached);
        LegendaryButton.gameObject.SetActive(!abilMaxLevreached);

        if (abilMaxLevreached)
        {
            LegendaryNumber.spriteName = "icon_skilltree_level_" + _controller.GetMoveCurrentLevelDisplay(_characterProtoId, skill, true, 0).ToString();
        }

        _isSkillAscended           = _controller.IsSkillAscended(_characterProtoId, skill);
        // Ascended skills get the legendary button background, and the flag is kept for
        // SetSelected.
        SkillTextureBg.SetSpriteName(_isSkillAscended ? SkillBgTextureLegendName : SkillBgTextureNormalName);
    }

    /// <summary>
    /// Names the part of the tile that was clicked or highlighted. It is carried in select-event
    /// data and passed back to SetSelected.
    /// </summary>
    public enum SkillTreeElementSectionSelected
    {
        Icon,
        LevelupButton,
        LegendaryButton
    }


    /// <summary>
    /// Safe to call on every tile with the same skill id: only the tile whose _skillId matches
    /// lights up, and all others reset. The section chooses which single part is highlighted: the
    /// icon ring, the level-up button or the legendary button.
    /// </summary>
    public void SetSelected(string skillId, SkillTreeElementSectionSelected section)
    {
        bool isSkillSelected = _skillId == skillId;
        SkillSelected.gameObject.SetActive(isSkillSelected && section == SkillTreeElementSectionSelected.Icon);

        bool levelUpHighlighted  = isSkillSelected && section == SkillTreeElementSectionSelected.LevelupButton;
        LevelUpButton.SetSpriteName(levelUpHighlighted ? UIAnimationUtils.SpriteName_ButtonHighlight : UIAnimationUtils.SpriteName_ButtonNormal);

        bool legendaryHighlighted  = isSkillSelected && section == SkillTreeElementSectionSelected.LegendaryButton;
        LegendaryButton.SetSpriteName(legendaryHighlighted ? UIAnimationUtils.SpriteName_ButtonHighlight : UIAnimationUtils.SpriteName_ButtonNormal);

        Vector3 offsetPosition = isSkillSelected ? OffsetPosition : Vector3.zero;
        // Tweens over 0.14 seconds, so repeated selections animate instead of snapping.
        TweenPosition.Begin(OffsetForAnimation.gameObject, 0.14f, offsetPosition);

        // Selected and ascended gives the legendary selected background, selected alone gives the
        // normal selected background, and unselected always gives the normal background.
        string bgSpriteName = isSkillSelected ? (_isSkillAscended ? SkillBgLegendSelectedName : SkillBgNormalSelectedName) : SkillBgNormalName;

        SkillBg.spriteName = bgSpriteName;
    }

    #region Observers

    /// <summary>
    /// Changes no visuals itself; it only raises the select event with this skill's id and the
    /// clicked section.
    /// </summary>
    public void OnLevelUpClicked()
    {
        var data              = new SkillTreeHub.SkillTreeSelectElementEventData();
        data.skillId          = _skillId;
        data.section          = SkillTreeElementSectionSelected.LevelupButton;
        _eventMgr.TriggerEvent(new ObjectEvent(SkillTreeHub.SkillTreeSelectElementEvent, data));
    }

    public void OnLegendaryClicked()
    {
        var data              = new SkillTreeHub.SkillTreeSelectElementEventData();
        data.skillId          = _skillId;
        data.section          = SkillTreeElementSectionSelected.LegendaryButton;
        _eventMgr.TriggerEvent(new ObjectEvent(SkillTreeHub.SkillTreeSelectElementEvent, data));
    }

    public void OnIconClicked()
    {

        var data              = new SkillTreeHub.SkillTreeSelectElementEventData();
        data.skillId          = _skillId;
        data.section          = SkillTreeElementSectionSelected.Icon;
        _eventMgr.TriggerEvent(new ObjectEvent(SkillTreeHub.SkillTreeSelectElementEvent, data));
    }

	/// <summary>
	/// Handles the event.
	/// Declared in IEventListener
	/// </summary>
	/// <returns><c>true</c>, if event was handled by us, <c>false</c> otherwise.</returns>
	/// <param name="evt">Evt.</param>
	public bool HandleEvent(IEvent evt )
	{
		// Both event types trigger a full refresh from the controller on every tile that listens.
		string eventName = evt.GetName();

        if (eventName.Equals(SkillTreeHub.SkillTreeUpdateElementEvent))
        {
            UpdateSkill(_skillId);
        }

        if (eventName.Equals(SkillTreeHub.SkillUpgradedEvent))
        {
            UpdateSkill(_skillId);
            // Only the tile whose id matches the upgrade payload plays the effect, while every
            // other tile just refreshes.
            SkillTreeHub.SkillTreeSelectElementEventData data = evt.GetData() as SkillTreeHub.SkillTreeSelectElementEventData;
            if (data.skillId == _skillId)
            {
                CreateVFX();
            }
        }

        return false;
	}

    /// <summary>
    /// Reads the ascended state fresh, so the effect shown matches the skill's state after the
    /// upgrade.
    /// </summary>
    private void CreateVFX()
    {
        MoveModel model = _controller.GetMoveModel(_characterProtoId, _skillId);
        bool isSkillAscended = _controller.IsSkillAscended(_characterProtoId, model);

        // The frame's render queue is needed to sort the particles, so no effect is created until
        // the frame has a draw call.
        if (Frame != null && Frame.drawCall != null)
        {
            // Captured now because the creation callback may run later, and the callback reuses
            // this value.
            var renderQueue = Frame.drawCall.renderQueue;

            _app.GetVFXManager().CreateEffect<VFXBase>(isSkillAscended ? "VFX_UI_Upgrade_Skilltree_Legendary" : "VFX_UI_Upgrade_Skilltree", delegate (VFXBase v, object param)
            {
                // Checked again inside the callback because the tile may have changed by the time
                // the effect is created.
                if (Frame != null && v != null)
                {
                    Helpers.MoveVFXToUI(v);
                    v.SetAttactmentPoints(null, null);
                    v.StartEffect(Vector3.zero, Vector3.zero);
                    // Parenting to the frame makes the effect move with the tile, including during
                    // the selection tween.
                    v.transform.parent = Frame.transform;
                    v.transform.position = Frame.transform.position;

                    // Sorts the particles in front of the frame using the captured render queue,
                    // so they draw above the tile's sprites.
                    UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();
                    sorter.position = UIParticleSorter.Position.InFront;
                    sorter.targetToSortOn = Frame;
                    sorter.ForceParticleSort(renderQueue);
                }
            }, null);
        }


    }

    #endregion
}
