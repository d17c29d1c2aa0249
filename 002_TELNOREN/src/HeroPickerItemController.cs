/*
 * Drives one hero tile in a picker: it fills the portrait, frames, stars, power, shard progress
 * and unlock buttons from a CharacterInstance, a SimpleCharacterInstance, or a prototype resolved
 * through the profile. Each public Setup records the owner and prototype ID, registers for the
 * click-ability event and fetches the rank-up and library controllers, then calls an UpdateInfo
 * overload; the controllers must be set first because the full UpdateInfo queries them. Tapping
 * unlock queues an event that turns off clicks on every listening tile and asks the rank-up
 * controller to unlock; its callback plays the unlock effect, refreshes the tile, and after a
 * delay re-enables clicks, fires the completion event and calls onClickAction. Teardown, also run
 * from OnDestroy, detaches the listener and releases the texture handle, the badge and both
 * effects.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Implements IEventListener so the event manager can deliver the click-ability event to
/// HandleEvent.
/// </summary>
public class HeroPickerItemController : MonoBehaviour, IEventListener
{
    // immutable data
    public class HeroPickerOnClickData
    {
        /// <summary>
        /// Copied from characterID, so it is null when the tile's character is not unlocked or the
        /// tile was set up from a SimpleCharacterInstance.
        /// </summary>
        public string	CharacterID;
        /// <summary>
        /// True when the click comes at the end of the unlock sequence, or when the tile was ready
        /// to unlock at the moment it was clicked.
        /// </summary>
        public bool		JustUnlocked;
    }

    // constants
    public static readonly string HeroPickerSetClickAbilityEventName = "SetHeroPickerClickable";
    /// <summary>
    /// Triggered with null data once an unlock sequence finishes, right after clicks are
    /// re-enabled.
    /// </summary>
    public static readonly string CharacterUnlockCompleteEvent = "CharacterUnlockComplete";
    /// <summary>
    /// Health ratios below 0.25 get the low meter sprite in ShowHealthBars; for example 0.2 gives
    /// the low sprite.
    /// </summary>
    private static readonly float RedPercentage = 0.25f;
    /// <summary>
    /// Ratios from 0.25 up to but not including 0.5 get the medium sprite; 0.5 and above get the
    /// high sprite.
    /// </summary>
    private static readonly float YellowPercentage = 0.5f;

    // public types
    public enum HeroPickerArrowType
    {
        Up,
        Down,
        UpAndDown,
        /// <summary>
        /// None matches no branch in setModifierArrow, so the arrow sprite name is left as it was.
        /// </summary>
        None
    }

    /// <summary>
    /// Invoked by OnIconClicked and at the end of the unlock sequence; whoever owns the tile
    /// assigns it.
    /// </summary>
    public delegate void OnClick(HeroPickerOnClickData data);

    // public properties
    public UIWidget 					outerFrame;
    /// <summary>
    /// UpdateInfo sets topBorder only inside the bottomBorder check, so a tile that assigns
    /// bottomBorder must also assign topBorder.
    /// </summary>
    public UISprite						bottomBorder				= null;
    public UISprite						topBorder					= null;
    /// <summary>
    /// Shown when shard info is hidden (not inventory-based, or RemoveShardBar) and hidden while
    /// shard counts or the max-rank label are displayed.
    /// </summary>
    public UISprite 					blackBorder					= null;
    public UISprite						bg							= null;
    public SmartUITexture				characterPortrait;
    public OnClick						onClickAction				= null;
    public UIDragScrollView				drag						= null;
    public UISprite						dragBorder					= null;
    public UILabel						powerLabel					= null; //Only used on HeroPopupTable
    public UISprite 					damageTypeSprite 			= null;
    public GameObject					maxLevelBanner 				= null;
    /// <summary>
    /// The whole shard section of UpdateInfo runs only when this label is assigned; its text is
    /// current over maximum, for example "12/50".
    /// </summary>
    public UILabel						shardQuantity				= null;
    public UILabel						maxLabel					= null;
    public BadgeBehaviour				badge						= null;
    public UISprite						lockLabel					= null;
    public UIButton						tapToUnlockButton			= null;
    public UIButton						findShardsButton			= null;
    public UILabel						tapToUnlockLabel			= null;
    public UISprite						shardsIcon					= null;
    /// <summary>
    /// Its value is current divided by maximum shards, so 12 of 50 gives 0.24; its foreground
    /// sprite switches between the normal and legendary bar.
    /// </summary>
    public UIProgressBar				shardsProgress				= null;

    //Equipment Picker specific
    public UILabel                      levelLabel                  = null;
    public UILabel                      pwrLabel                    = null;
    public UISprite                     pwrSprite                   = null;


    public UISprite						modifierSprite				= null; // Used for up and down arrows on buff ability picker
    public UISprite						redBorder					= null; // Used on buff ability picker

    /// <summary>
    /// The first GetDisplayRank entries get the filled sprite and the rest the empty one; with five
    /// stars and rank 3, indices 0 to 2 are filled. All are hidden for a locked character.
    /// </summary>
    public UISprite[]					stars;

    /// <summary>
    /// Holds the instance ID only while the character counts as unlocked, otherwise null; the
    /// SimpleCharacterInstance path always sets it to null.
    /// </summary>
    [HideInInspector]
    public string						characterID;
    /// <summary>
    /// Parent and position for both unlock effects; when null, neither effect is created.
    /// </summary>
    public GameObject					vfxCenter					= null;

    public UIProgressBar				hpBar						= null;

    public UIProgressBar				shieldBar					= null;

    public float						textureFadeTime				= 0.3f;

    public LongTouchTooltipInitiator	tooltip						= null;

    public string						normalBottomFrameSprite 	= string.Empty;
    public string						legendaryBottomFrameSprite 	= string.Empty;
    public string						normalTopFrameSprite 		= string.Empty;
    public string						legendaryTopFrameSprite 	= string.Empty;

    public string						normalPowerSprite 			= string.Empty;
    public string						legendaryPowerSprite 		= string.Empty;
    public string						normalProgressBarSprite 	= string.Empty;
    public string						legendaryProgressBarSprite 	= string.Empty;

    public string						emptyStarSprite 			= string.Empty;
    public string						filledNormalStarSprite		= string.Empty;
    public string						filledLegendaryStarSprite	= string.Empty;

    /// <summary>
    /// Chosen by aspect ratio: the 4by3 name when AspectRatio reports 4:3, otherwise
    /// readyToUnlockVFX; the empty-name check looks only at readyToUnlockVFX.
    /// </summary>
    public string						readyToUnlockVFX 			= string.Empty;
    public string						readyToUnlockVFX4by3 		= string.Empty;

    public string						unlockVFX 					= string.Empty;

    // private properties
    private AssetHandle<Texture2D>		_textureHandle				= null;
    /// <summary>
    /// Set from the view entry's portrait name on every refresh and pushed to
    /// characterPortrait.textureName.
    /// </summary>
    private string						_portrait;
    /// <summary>
    /// True only when the character is locked but the rank-up controller reports it can be
    /// unlocked; also sent as JustUnlocked on a normal click.
    /// </summary>
    private bool						_readyToUnlock				= false;
    /// <summary>
    /// Shared across tiles through the click-ability event: false from a tap-to-unlock until the
    /// unlock sequence finishes.
    /// </summary>
    private bool						_allowClick					= true;

    /// <summary>
    /// Only checked for non-null, together with dragDrop, to decide whether a UIPanel is added to
    /// the tile.
    /// </summary>
    private GameObject					_owner						= null;
    private HeroRankUpController		_rankUpController			= null;
    private HeroLibraryUIController		_heroLibraryController 		= null;
    private string						_characterPrototypeID		= null;
    /// <summary>
    /// Both effect references are kept so Teardown can end them; each is set only inside its
    /// creation callback.
    /// </summary>
    private VFXBase						_vfxReadyToUnlock			= null;
    private VFXBase						_vfxUnlocked				= null;

    public bool IsReadyToUnlock()
    {
        return _readyToUnlock;
    }

    public string GetCharacterPrototypeID ()
    {
        return _characterPrototypeID;
    }

    /// <summary>
    /// SimpleCharacterInstance path: the tile always shows the owned look, gets no badge setup, and
    /// the controllers fetched here are used only by the button handlers.
    /// </summary>
    public void Setup(GameObject owner, CharacterInstance.SimpleCharacterInstance c, bool dragDrop = false)
    {
		ListenToEvents();

        _owner                  = owner;
        // Kept because the button handlers and later refreshes look the character up again by
        // prototype ID.
        _characterPrototypeID   = c.ProtoId;

        _rankUpController       = RalveRen.Instance.GetHeroRankUpController();
        _heroLibraryController  = RalveRen.Instance.GetHeroLibraryUIController();

        UpdateInfo(c, dragDrop);
    }

    /// <summary>
    /// Full instance path: with basedOnYourInventory false the tile shows the owned look regardless
    /// of ownership and hides the shard counts.
    /// </summary>
    public void Setup(GameObject owner, CharacterInstance c, bool dragDrop = false, bool showMaxLevelBanner = false, bool basedOnYourInventory = true)
    {
		ListenToEvents();

        _owner                  = owner;
        _characterPrototypeID   = c.ProtoID;

        _rankUpController       = RalveRen.Instance.GetHeroRankUpController();
        _heroLibraryController  = RalveRen.Instance.GetHeroLibraryUIController();

        UpdateInfo(c, dragDrop, showMaxLevelBanner, true, basedOnYourInventory);

        // The badge is keyed by the instance ID, not the prototype ID.
        SetupBadge(c.ID);
    }

    /// <summary>
    /// Resolves the player's instance by prototype unless forceDisplayHeroProto is set; the result
    /// only feeds the badge, because the private overload re-reads the instance by prototype ID in
    /// UpdateInfo.
    /// </summary>
    public void Setup(GameObject owner, CharacterPrototype charProto, bool dragDrop = false, bool showMaxLevelBanner = false, bool forceDisplayHeroProto = false)
    {
        CharacterInstance charInstance = null;

        if (!forceDisplayHeroProto)
        {
            charInstance = RalveRen.Instance.GetProfile().CharacterManager.GetCharacterByProtoId(charProto.ProtoID);
        }

        Setup(owner, charProto, charInstance, dragDrop, showMaxLevelBanner);
    }

    /// <summary>
    /// charInstance is used only for the badge ID; when it is null the badge ID comes from a fresh
    /// profile lookup by prototype.
    /// </summary>
    private void Setup(GameObject owner, CharacterPrototype charProto, CharacterInstance charInstance, bool dragDrop = false, bool showMaxLevelBanner = false)
    {
		ListenToEvents();

        _owner                  = owner;
        _characterPrototypeID   = charProto.ProtoID;

        _rankUpController       = RalveRen.Instance.GetHeroRankUpController();
        _heroLibraryController  = RalveRen.Instance.GetHeroLibraryUIController();

        // Passes true for readyToUnlockAnim and basedOnYourInventory, so the displayed state
        // always comes from the profile lookup inside UpdateInfo.
        UpdateInfo(dragDrop, showMaxLevelBanner, true, true);

        SetupBadge(charInstance != null ? charInstance.ID : RalveRen.Instance.GetProfile().CharacterManager.GetCharacterByProtoId(charProto.ProtoID).ID);
    }

    /// <summary>
    /// Does nothing without a badge; otherwise it binds the badge to the character when
    /// Helpers.ShowHeroProfileBadges allows it, and disables it when not.
    /// </summary>
    private void SetupBadge(string characterId)
    {
        if (badge != null)
        {
            if (Helpers.ShowHeroProfileBadges())
            {
                badge.Setup(new CharacterBadgeContext{ characterId = characterId });
            }
            else
            {
                badge.SetEnabled(false);
            }
        }
    }

	private void ListenToEvents()
	{
		RalveRen.Instance.GetEventManager().AddListener(this, HeroPickerSetClickAbilityEventName);
	}

	/// <summary>
	/// Skips detaching when RalveRen.Instance is null, so a Teardown from OnDestroy does not throw
	/// in that case.
	/// </summary>
	private void DetatchEvents()
	{
		if (RalveRen.Instance != null)
		{
			RalveRen.Instance.GetEventManager().DetachListener(this, HeroPickerSetClickAbilityEventName);
		}
	}

    /// <summary>
    /// Only the click-ability event changes state, and its data must be a bool for the cast to
    /// work; every event gets false back.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        if(evt.GetName().Equals(HeroPickerSetClickAbilityEventName))
        {
            _allowClick = (bool) evt.GetData();
        }

        return false;
    }

    /// <summary>
    /// Re-reads the instance from the profile by prototype ID, so a refresh picks up changes such
    /// as a just-finished unlock.
    /// </summary>
    private void UpdateInfo(bool dragDrop = false, bool showMaxLevelBanner = false, bool readyToUnlockAnim = true, bool basedOnYourInventory = true)
    {
		CharacterInstance c = RalveRen.Instance.GetProfile().CharacterManager.GetCharacterByProtoId(_characterPrototypeID);

        UpdateInfo(c, dragDrop, showMaxLevelBanner, readyToUnlockAnim, basedOnYourInventory);
    }

    private void UpdateInfo(CharacterInstance charInstance, bool dragDrop = false, bool showMaxLevelBanner = false, bool readyToUnlockAnim = true, bool basedOnYourInventory = true)
    {
        //If we don't yet own the character, we display a special icon
        if (gameObject == null)
        {
            // Unity's null check is also true for a destroyed object, so a refresh on a tile that
            // is gone stops here.
            return;
        }

        CharacterPrototype charProto = RalveRen.Instance.GetProtoDB().GetPrototype<CharacterPrototype>(_characterPrototypeID);

        // Example: charInstance null with basedOnYourInventory true counts as locked; the same
        // with basedOnYourInventory false counts as unlocked.
        bool characterUnlocked = (charInstance != null && charInstance.IsUnlocked()) || !basedOnYourInventory;

        if (characterUnlocked)
        {
            characterID = charInstance.ID;
        }
        else
        {
            characterID = null;
        }

        // Only a locked character can be ready to unlock, and eligibility is checked against the
        // profile currently being inspected in the library.
        _readyToUnlock = !characterUnlocked && _rankUpController.CanUnlockCharacter(_characterPrototypeID, _heroLibraryController.CurrentProfileInspecting);

        //Hack for character perspective window.
        if (levelLabel != null)
        {
            // Cleared first so a locked tile shows no level or power left over from an earlier
            // update.
            levelLabel.text = string.Empty;
        }

        if (pwrLabel != null)
        {
            pwrLabel.text = string.Empty;
        }

        if (characterUnlocked)
        {
            characterPortrait.color = Color.white;
            characterPortrait.Desaturated = false;

            // Re-enabled for owned characters because the locked branches below turn the tile
            // collider off in favour of their own buttons.
            BoxCollider bc = gameObject.GetComponent<BoxCollider>();

            if (bc != null)
            {
                bc.enabled = true;
            }

            if (levelLabel != null)
            {
                // The localized format receives the level through the named parameter "level".
                levelLabel.text = RalveRen.Instance.GetLocalizationManager().T("tf_hero_level_format", new[] { "level", charInstance.Level.ToString() });
            }

            if (pwrLabel != null)
            {
                pwrLabel.text = RalveRen.Instance.GetLocalizationManager().T("tf_hero_power_format",  new[] { "pwr", charInstance.GetPower().ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) });
            }
        }
        else if (_readyToUnlock)
        {
            characterPortrait.Desaturated = true;
            characterPortrait.color = RalveRen.Instance.GetColorManager().GetColorByName("Unowned").MainColor;

            if (tapToUnlockButton != null)
            {
                // A BoxCollider must be on the tile whenever tapToUnlockButton is assigned, since
                // it is disabled here without a null check; this lets taps go to the unlock
                // button.
                BoxCollider bc  = gameObject.GetComponent<BoxCollider>();
                bc.enabled      = false;

                tapToUnlockButton.gameObject.SetActive(true);
            }

            // TriggerUnlockedAnimation refreshes with false here, so that refresh never starts
            // another looping ready-to-unlock effect.
            if (readyToUnlockAnim)
            {
                TriggerReadyToUnlockAnimation();
            }
        }
        else
        {
            if (findShardsButton != null)
            {
                // As in the ready branch, the tile collider is turned off so taps go to the
                // find-shards button, which requires a BoxCollider on the tile.
                BoxCollider bc = gameObject.GetComponent<BoxCollider>();
                bc.enabled = false;

                findShardsButton.gameObject.SetActive(true);
            }

            if (lockLabel != null)
            {
                lockLabel.gameObject.SetActive(true);
            }

            characterPortrait.Desaturated = true;
            characterPortrait.color = RalveRen.Instance.GetColorManager().GetColorByName("Unowned").MainColor;
        }

        // update frames
        if (bottomBorder != null)
        {
            // Legendary characters get the legendary frame pair; the same legendary flag picks the
            // shard bar, power background and filled star sprites below.
            bottomBorder.spriteName = charInstance.ViewEntry.Legendary ? legendaryBottomFrameSprite : normalBottomFrameSprite;
            topBorder.spriteName = charInstance.ViewEntry.Legendary ? legendaryTopFrameSprite : normalTopFrameSprite;
        }

        // update shards bar
        if (shardsProgress != null)
        {
            UISprite foregroundBar 	= shardsProgress.foregroundWidget.GetComponent<UISprite>();
            foregroundBar.spriteName= charInstance.ViewEntry.Legendary ? legendaryProgressBarSprite : normalProgressBarSprite;
        }

        // update pwr bg
        if (pwrSprite != null)
        {
            pwrSprite.spriteName = charInstance.ViewEntry.Legendary ? legendaryPowerSprite : normalPowerSprite;
        }

        GlobalConfigManager globalConfig = RalveRen.Instance.GetGlobalConfig();

        _portrait = charInstance.ViewEntry.Portrait;
        characterPortrait.textureName = _portrait;

        // update stars
        string emptyStar    = emptyStarSprite;
        string filledSprite = charInstance.ViewEntry.Legendary ? filledLegendaryStarSprite : filledNormalStarSprite;
        // The display rank decides how many stars are filled in the loop below.
        int currentRank     = charInstance.GetDisplayRank(globalConfig);

        for (int i = 0; i < stars.Length; i++)
        {
            if (characterUnlocked)
            {
                stars[i].enabled        = true;
                stars[i].spriteName     = i < currentRank ? filledSprite : emptyStar;
            }
            else
            {
                stars[i].enabled = false;
            }
        }


        LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

        if (powerLabel != null)
        {
            if (characterUnlocked)
            {
                powerLabel.text = charInstance.GetPower().ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
            }
            else
            {
                // Locked characters show a localized placeholder instead of a power number.
                powerLabel.text = loc.T("tf_hero_picker_mystery_stat");
            }
        }

        if (damageTypeSprite != null)
        {
            // Maps the prototype's damage type to a sprite name through the
            // UIAnimationUtils.DamageTypeToSprite lookup.
            damageTypeSprite.spriteName = UIAnimationUtils.DamageTypeToSprite[charProto.damageType];
        }

        if (dragBorder != null)
        {
            dragBorder.enabled = false;
        }

        if (maxLevelBanner != null)
        {
            ProgressionDataManager progressionManager = RalveRen.Instance.GetProgressionDataManager();
            Profile profile = RalveRen.Instance.GetProfile();
            // The banner needs all three: the caller asked for it, the character counts as
            // unlocked, and XP is at least the rank's maximum; for example XP 1000 against a
            // maximum of 1000 shows it.
            maxLevelBanner.SetActive(showMaxLevelBanner && characterUnlocked && (charInstance.XP >= charInstance.GetMaxXPForRank(progressionManager, profile)));
        }

        if (_owner != null && dragDrop)
        {
            // GetComponentInChildren also checks the tile itself, so a UIPanel is added only when
            // neither the tile nor any child already has one.
            UIPanel _existingPanelComponent = gameObject.GetComponentInChildren<UIPanel>();

            if (_existingPanelComponent == null)
            {
                gameObject.AddComponent<UIPanel>();
            }
        }

        // Shards quantity
        if (shardQuantity != null)
        {
            // A non-inventory tile hides icon, bar and count and shows the black border; the bar
            // is hidden only inside the shardsIcon check, and blackBorder must be assigned here.
            if (!basedOnYourInventory)
            {
                if (shardsIcon != null)
                {
                    shardsIcon.gameObject.SetActive(false);

                    if (shardsProgress != null)
                    {
                        shardsProgress.gameObject.SetActive(false);
                    }
                }

                shardQuantity.gameObject.SetActive(false);

                blackBorder.gameObject.SetActive(true);
            }
            else if (characterUnlocked && _rankUpController.IsMaxRankedUp(_characterPrototypeID, _heroLibraryController.CurrentProfileInspecting))
            {
                if (shardsIcon != null)
                {
                    shardsIcon.gameObject.SetActive(false);

                    if (shardsProgress != null)
                    {
                        shardsProgress.gameObject.SetActive(false);
                    }
                }

                if (shardQuantity != null)
                {
                    shardQuantity.gameObject.SetActive(false);
                }

                if(maxLabel != null)
                {
                    maxLabel.gameObject.SetActive(true);
                    maxLabel.text = loc.T("tf_max_rank_yearbook");
                }

                if (blackBorder != null)
                {
                    blackBorder.gameObject.SetActive(false);
                }
            }
            else
            {
                // Both counts are taken for the profile being inspected, the same one used for
                // unlock eligibility.
                var maximumShards = _rankUpController.GetMaximumShards(_characterPrototypeID, _heroLibraryController.CurrentProfileInspecting);
                var currentShards = _rankUpController.GetCurrentShards(_characterPrototypeID, _heroLibraryController.CurrentProfileInspecting);

                shardQuantity.text = currentShards.ToString() + "/" + maximumShards.ToString();

                if (shardsProgress != null)
                {
                    // Cast to float before dividing so the ratio is fractional; 12 and 50 give
                    // 0.24 rather than 0.
                    shardsProgress.value = (float) currentShards / (float) maximumShards;
                }

                blackBorder.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Simple-instance refresh: always owned look, never ready to unlock, no shard, banner or
    /// power-label handling.
    /// </summary>
    private void UpdateInfo(CharacterInstance.SimpleCharacterInstance charInstance, bool dragDrop = false)
    {
        CharacterPrototype charProto = RalveRen.Instance.GetProtoDB().GetPrototype<CharacterPrototype>(_characterPrototypeID);

        characterID = null;
        _readyToUnlock = false;

        //Hack for character perspective window.
        if (levelLabel != null)
        {
            levelLabel.text = string.Empty;
        }

        if (pwrLabel != null)
        {
            pwrLabel.text = string.Empty;
        }

        characterPortrait.color = Color.white;
        characterPortrait.Desaturated = false;

        BoxCollider bc = gameObject.GetComponent<BoxCollider>();

        if (bc != null)
        {
            bc.enabled = true;
        }

        // update frames
        if (bottomBorder != null)
        {
            bottomBorder.spriteName = charInstance.ViewEntry.Legendary ? legendaryBottomFrameSprite : normalBottomFrameSprite;
            topBorder.spriteName = charInstance.ViewEntry.Legendary ? legendaryTopFrameSprite : normalTopFrameSprite;
        }

        // update pwr bg
        if (pwrSprite != null)
        {
            pwrSprite.spriteName = charInstance.ViewEntry.Legendary ? legendaryPowerSprite : normalPowerSprite;
        }

        GlobalConfigManager globalConfig = RalveRen.Instance.GetGlobalConfig();

        _portrait = charInstance.ViewEntry.Portrait;
        characterPortrait.textureName = _portrait;


        // update stars
        string emptyStar    = emptyStarSprite;
        string filledSprite = charInstance.ViewEntry.Legendary ? filledLegendaryStarSprite : filledNormalStarSprite;
        int currentRank     = charInstance.GetDisplayRank(globalConfig);

        // Every star is shown here, since this path never treats the character as locked.
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].enabled        = true;
            stars[i].spriteName     = i < currentRank ? filledSprite : emptyStar;
        }

        if (damageTypeSprite != null)
        {
            damageTypeSprite.spriteName = UIAnimationUtils.DamageTypeToSprite[charProto.damageType];
        }

        if (dragBorder != null)
        {
            dragBorder.enabled = false;
        }

        if (_owner != null && dragDrop)
        {
            UIPanel _existingPanelComponent = gameObject.GetComponentInChildren<UIPanel>();

            if (_existingPanelComponent == null)
            {
                gameObject.AddComponent<UIPanel>();
            }
        }
    }
    
    /// <summary>
    /// Ends both effects without their fade-out and releases the held texture handle, nulling it so
    /// a second Teardown from OnDestroy does not release it again.
    /// </summary>
    public void Teardown()
    {
		DetatchEvents();

        if (_textureHandle != null)
        {
            _textureHandle.Release();
            _textureHandle = null;
        }

        if (badge != null)
        {
            badge.Teardown();
        }

        if (_vfxReadyToUnlock != null)
        {
            _vfxReadyToUnlock.fadeOutWhenDead = false;
            _vfxReadyToUnlock.EndEffect();
        }

        if (_vfxUnlocked != null)
        {
            _vfxUnlocked.fadeOutWhenDead = false;
            _vfxUnlocked.EndEffect();
        }
    }

    /// <summary>
    /// Ignored while the click-ability event has turned clicks off; a locked tile sends a null
    /// CharacterID.
    /// </summary>
    public void OnIconClicked()
    {
        if (onClickAction != null && _allowClick)
        {
            onClickAction(new HeroPickerOnClickData {CharacterID = characterID, JustUnlocked = _readyToUnlock});
        }

    }

    public void OnTapToUnlockClicked()
    {
        // Disables every tile's clicks until the unlock sequence finishes. They are re-enabled
        // in GoToHeroProfile.
        RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(HeroPickerSetClickAbilityEventName, false));

        // Hidden at once so the unlock cannot be started a second time from this tile.
        tapToUnlockButton.gameObject.SetActive(false);

        // UnlockCallBack is handed over as the completion callback and starts the unlock effect.
        _rankUpController.PerformCharacterUnlock(_characterPrototypeID, UnlockCallBack);
    }

    public void OnFindShardsClicked()
    {
        // The find hub is opened for the character's shard prototype with the maximum shard count
        // as the amount.
        ShardPrototype findShardProto   = _rankUpController.GetShardPrototype(_characterPrototypeID, _heroLibraryController.CurrentProfileInspecting);
        int findAmount                  = _rankUpController.GetMaximumShards(_characterPrototypeID, _heroLibraryController.CurrentProfileInspecting);

        FindFrameHub.Show(new FindFrameHubParam()
        {
            findType     = "Shard",
            findId       = findShardProto.ProtoID,
            findAmount   = findAmount,
            findCharId  = _characterPrototypeID,
        });
    }

    //------------------------------------------------------------
    // Animations
    private void TriggerReadyToUnlockAnimation()
    {
        // Without an anchor or an effect name the tile shows no ready-to-unlock effect.
        if (vfxCenter == null || string.IsNullOrEmpty(readyToUnlockVFX))
        {
            return;
        }

        RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>((AspectRatio.GetAspectRatio() == AspectRatio.Ratio.r_4_3 ? readyToUnlockVFX4by3 : readyToUnlockVFX) , (VFXBase v, object param) =>
        {
            // If vfxCenter is gone by the time the callback runs, the effect is neither stored nor
            // attached.
            if (vfxCenter == null)
            {
                return;
            }

            _vfxReadyToUnlock = v;
            Helpers.MoveVFXToUI(_vfxReadyToUnlock);

            _vfxReadyToUnlock.SetAttactmentPoints(null, null);
            _vfxReadyToUnlock.StartEffect(Vector3.zero, Vector3.zero);
            // Parented to vfxCenter and moved to its position so the looping effect follows the
            // tile.
            _vfxReadyToUnlock.transform.parent      = vfxCenter.transform;
            _vfxReadyToUnlock.transform.position    = vfxCenter.transform.position;
            _vfxReadyToUnlock.isLooping             = true;

            // Keeps the particles sorted in front of bottomBorder on every update rather than
            // once.
            UIParticleSorter particleSorter         = v.gameObject.AddComponent<UIParticleSorter>();
            particleSorter.targetToSortOn           = bottomBorder;
            particleSorter.position                 = UIParticleSorter.Position.InFront;
            particleSorter.continuous               = true;
        },  null);
    }

    private void TriggerUnlockedAnimation()
    {
        if (vfxCenter == null || string.IsNullOrEmpty(unlockVFX))
        {
            return;
        }

        //Play UI Sound
        RalveRen.Instance.GetUISoundManager().PlaySound("Vaporize");

        // The creation callback stores the effect, refreshes the tile and starts the delayed
        // sequence, so nothing after this call should rely on them having run.
        RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(unlockVFX, (VFXBase v, object param) =>
        {
            if (vfxCenter == null)
            {
                return;
            }

            _vfxUnlocked = v;
            Helpers.MoveVFXToUI(_vfxUnlocked);

            _vfxUnlocked.SetAttactmentPoints(null, null);
            _vfxUnlocked.StartEffect(Vector3.zero, Vector3.zero);
            _vfxUnlocked.transform.parent   = vfxCenter.transform;
            _vfxUnlocked.transform.position = vfxCenter.transform.position;
            _vfxUnlocked.isLooping          = true;

            UIParticleSorter particleSorter = v.gameObject.AddComponent<UIParticleSorter>();
            particleSorter.targetToSortOn   = bottomBorder;
            particleSorter.position         = UIParticleSorter.Position.InFront;
            particleSorter.continuous       = true;

            // Re-reads the now-unlocked instance so the tile switches to its owned look, with
            // readyToUnlockAnim false.
            UpdateInfo(false, false, false);

            // Kind of silly but if there's some hesitation we have a chance to click twice and go to profile twice
            StartCoroutine(GoToHeroProfile());
        }, null);
    }

    /// <summary>
    /// Waits 1.5 seconds, pops one InputBlocker level, then either plays the prototype's reveal
    /// cutscene and finishes in its callback or finishes at once.
    /// </summary>
    private IEnumerator GoToHeroProfile()
    {
        yield return TimeCache.WaitForSeconds(1.5f);

        InputBlocker.PopBlock();

        RalveRen app = RalveRen.Instance;

        if (app != null)
        {
            CharacterPrototype proto = app.GetProtoDB().GetPrototype<CharacterPrototype>(_characterPrototypeID);

            // With a reveal cutscene, clicks are re-enabled, the completion event fires, and the
            // click action runs only after the cutscene ends. Without one, the same happens at
            // once below.
            if(!string.IsNullOrEmpty(proto.characterRevealCutscene))
            {   
                app.GetCutsceneManager().PlayCutscene(proto.characterRevealCutscene, () =>
                {
                    // TriggerEvent is used rather than QueueEvent, so clicks are back on every
                    // listening tile before onClickAction runs.
                    RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(HeroPickerSetClickAbilityEventName, true));
                    RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(CharacterUnlockCompleteEvent, null));
                
                    if (onClickAction != null)
                    {
                        onClickAction(new HeroPickerOnClickData {CharacterID = characterID, JustUnlocked = true});
                    }
                }, true, false, UISystem.TendrilFlag.Transitory);

                // Ends the coroutine so the immediate path below does not run a second time.
                yield break;
            }
        }

        // Without RalveRen.Instance the events are skipped but onClickAction still runs.
        if (app != null)
        {
            app.GetEventManager().TriggerEvent(new ObjectEvent(HeroPickerSetClickAbilityEventName, true));
            app.GetEventManager().TriggerEvent(new ObjectEvent(CharacterUnlockCompleteEvent, null));
        }

        if (onClickAction != null)
        {
            onClickAction(new HeroPickerOnClickData {CharacterID = characterID, JustUnlocked = true});
        }
    }

    protected void OnDestroy()
    {
        // Runs even after an explicit Teardown.
        Teardown();
    }

    public void UnlockCallBack()
    {
        TriggerUnlockedAnimation();
    }

    /// <summary>
    /// Requires shardsProgress, shardQuantity and blackBorder all to be assigned, since none is
    /// null-checked.
    /// </summary>
    public void RemoveShardBar()
    {
        shardsProgress.gameObject.SetActive(false);

        shardQuantity.gameObject.SetActive(false);

        blackBorder.gameObject.SetActive(true);
    }

    /// <summary>
    /// Every referenced widget except pwrSprite must be assigned, since only pwrSprite is
    /// null-checked.
    /// </summary>
    public void SetDesaturated(bool state)
    {
        characterPortrait.Desaturated   = state;
        bottomBorder.Desaturated        = state;
        topBorder.Desaturated           = state;

        foreach (UISprite star in stars)
        {
            star.Desaturated = state;
        }

        damageTypeSprite.Desaturated    = state;

        if (pwrSprite != null)
        {
            pwrSprite.Desaturated           = state;
        }
    }

    public void setModifierArrow(bool state, HeroPickerArrowType arrowType)
    {
        if(modifierSprite != null)
        {
            modifierSprite.gameObject.SetActive(state);

            if (arrowType == HeroPickerArrowType.Up)
            {
                modifierSprite.spriteName = "icon_positive_versus";
            }
            else if (arrowType == HeroPickerArrowType.Down)
            {
                    modifierSprite.spriteName = "icon_negative_versus";
            }
            else if (arrowType == HeroPickerArrowType.UpAndDown)
            {
                modifierSprite.spriteName = "icon_positivenegative_versus";
            }
        }
    }

    /// <summary>
    /// Shows the stop icon and the red border, each only when assigned.
    /// </summary>
    public void addRedWarning()
    {
        if (modifierSprite != null)
        {
            modifierSprite.gameObject.SetActive(true);

            modifierSprite.spriteName = "icon_stop_versus";
        }

        if (redBorder != null)
        {
            redBorder.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Example: healthRatio 0.3 is not below 0.25 but is below 0.5, so the bar gets the medium
    /// sprite; the shield bar takes its ratio with no sprite change.
    /// </summary>
    public void ShowHealthBars(float healthRatio, float shieldRatio)
    {
        if (hpBar != null)
        {
            hpBar.gameObject.SetActive(true);
            hpBar.value = healthRatio;

            UISprite colorSprite = hpBar.foregroundWidget.GetComponent<UISprite>();

            if (colorSprite != null)
            {
                if (healthRatio < RedPercentage)
                {
                    colorSprite.spriteName = "survival_meter_low";
                }
                else if (healthRatio < YellowPercentage)
                {
                    colorSprite.spriteName = "survival_meter_med";
                }
                else
                {
                    colorSprite.spriteName = "survival_meter_high";
                }
            }
        }

        if (shieldBar != null)
        {
            shieldBar.gameObject.SetActive(true);
            shieldBar.value = shieldRatio;
        }


    }

    public void SetupHealthTooltip()
    {
        if (tooltip != null)
        {
            // Built once; the delegate returns this same object on every tooltip request.
            TooltipData data = new TooltipData { characterProtoId = _characterPrototypeID, toolTipPrefabName = HealthTooltipHub.UIKey};
            tooltip.tooltipDataDelegate = () => { return data; };
        }
    }

}
