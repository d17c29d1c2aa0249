/*
 * Drives the hero's level bar and XP text, previewing the level and XP a pending shopping cart
 * would give and animating the bar when XP is applied. Cart changes refresh the preview and swap
 * the "level up" button for an "apply" button. "LevelUpToggle" from LevelUpPanelVH resets the cart
 * and disables the button while the panel is open. "LevelUpApplyXP" runs the LevelBarTween
 * coroutine; a tween that changed the level then shows a stats popup, whose id is kept so Teardown
 * can cancel it. The apply button's ready VFX is toggled from Update, once per frame after a cart
 * add or remove.
 */
using System.Collections;
using UnityEngine;

public class LevelUpWidgetVH : MonoBehaviour, IEventListener
{
	[SerializeField]
	private UILabel levelLabel;
	[SerializeField]
	private UILabel xpLabel;
	[SerializeField]
	private UILabel levelDeltaLabel;
	[SerializeField]
	private UILabel xpDeltaLabel;

	[SerializeField]
	private UIPanel currentProgressPanel;
	[SerializeField]
	private UIPanel previewProgressPanel;

	[SerializeField]
	private CurrencyButton currencyButton;
	[SerializeField]
	private CurrencyButton actualLevelUpCurrencyButton;

	[SerializeField]
	private UILabel widgetButtonLabel;
	[SerializeField]
	private string levelUpVFX;

	[SerializeField]
	private int progressBarFullSize;

	[SerializeField] private BadgeBehaviour badge;

	[SerializeField] private UISprite backGround;
	[SerializeField] private string[] spriteName;
	/// <summary>
	/// Index into spriteName used for legends; other heroes use _indexHeroBackGroundSprite, which
	/// defaults to zero.
	/// </summary>
	private int _indexLegendBackGroundSprite = 1;

	/// <summary>
	/// Full bar width for the preview bars, read in Setup from the current panel's right anchor
	/// offset.
	/// </summary>
	private float maxProgessSize;

	private EventManager _eventManager;
	private HeroLevelUpUC _heroLevelUpController;
	private LocalizationManager _localizationManager;
	private VFXManager _vfxManager;

	private string _characterProtoId;
	private HeroStatsUC _statController;
	/// <summary>
	/// Id of the stats popup shown after a level change; it is non-null only while that popup may
	/// still be open.
	/// </summary>
	private string popupGuid;

	public void Setup(IProfile profile, LocalizationManager localizationManager, VFXManager vfxManager, EventManager eventManager, 
		HeroLevelUpUC heroLevelUpController, HeroStatsUC statController, string characterProtoId)
	{
		_eventManager = eventManager;
		_profile = profile;
		_heroLevelUpController = heroLevelUpController;

		_characterProtoId = characterProtoId;
		_vfxManager = vfxManager;
		_localizationManager = localizationManager;
		_statController = statController;
		popupGuid = null;
		// Read before UpdateProgressBar rewrites the anchor, so it keeps the scene's full-width
		// value.
		maxProgessSize = currentProgressPanel.rightAnchor.absolute;

		_eventManager.AddListener(this, "LevelUpToggle");
		_eventManager.AddListener(this, "LevelUpApplyXP");
		_eventManager.AddListener(this, "UpdateShoppingCart");
		_eventManager.AddListener(this, "AddedToShoppingCart");
		_eventManager.AddListener(this, "RemovedToShoppingCart");
		_eventManager.AddListener(this, "LevelUp");

		UpdateProgressBar();

		// Also resets the cart, so the widget starts with no pending XP.
		SetWidgetState(false);
		
		if (badge != null)
		{
			if (Helpers.ShowHeroProfileBadges())
			{
				badge.Setup(new CharacterBadgeContext { characterId = profile.CharacterManager
					.GetCharacterByProtoId(characterProtoId).ID });    
			}
			else
			{
				badge.SetEnabled(false);
			}
		}

		if (RalveRen.Instance.GetHeroRankUpController().IsALegend(characterProtoId, _profile))
		{
			UpdateLegendaryBackGround();
		}
	}

	public void Teardown()
	{
		_eventManager.DetachListener(this, "LevelUpToggle");
		_eventManager.DetachListener(this, "LevelUpApplyXP");
		_eventManager.DetachListener(this, "UpdateShoppingCart");
		_eventManager.DetachListener(this, "AddedToShoppingCart");
		_eventManager.DetachListener(this, "RemovedToShoppingCart");
		_eventManager.DetachListener(this, "LevelUp");
		
		if (badge != null)
		{
			badge.Teardown();
		}

		if (popupGuid != null)
		{
			RalveRen.Instance.GetPopupManager().CancelPopup(popupGuid);
		}
	}

	/// <summary>
	/// Asks the panel to open, or to apply the cart, through "LevelUpButton"; at max level only an
	/// info popup appears.
	/// </summary>
	public void OnButtonPress()
	{
		if (_heroLevelUpController.IsMaxLevel(_characterProtoId))
		{
			GenericConfirmController.ShowPopup(_localizationManager.T("tf_herolevel_maxlevel"), _localizationManager.T("tf_herolevel_maxlevel_desc"),
				delegate(PopupBehaviour _popup) { PopupManager.ClosePopup(_popup); }, 
				_localizationManager.T("tf_continue"), null);
		}
		else
		{
			_eventManager.QueueEvent(new ObjectEvent("LevelUpButton", true));
		}
	}

	/// <summary>
	/// Both opening and closing clear the cart. While the panel is open, the level-up button is
	/// disabled and greyed out.
	/// </summary>
	private void SetWidgetState(bool panelOpen)
	{
		_heroLevelUpController.ResetShoppingCart(_characterProtoId);
		UpdateCurrencyButton();
		currencyButton.SetEnableState(!panelOpen, true);
		currencyButton.GetComponent<UISprite>().Desaturated = panelOpen;
	}

	private int _indexHeroBackGroundSprite;
	private IProfile _profile;

	public void UpdateLegendaryBackGround()
	{
		HeroRankUpController heroRankUpUc = RalveRen.Instance.GetHeroRankUpController();
		bool isLegend = heroRankUpUc.IsALegend(_characterProtoId, _profile);
		int index = (isLegend) ? _indexLegendBackGroundSprite : _indexHeroBackGroundSprite;

		backGround.spriteName = spriteName[index];
	}

	/// <summary>
	/// Both buttons receive the cart's currency. When the cart cost is above zero, the "apply"
	/// button replaces the "level up" one. At max level only the plain button shows, labelled as
	/// max level.
	/// </summary>
	private void UpdateCurrencyButton()
	{
		var currencies = new System.Collections.Generic.List<Currency>
		{
			_heroLevelUpController.GetCurrencyForShoppingCart(_characterProtoId)
		};
		if (_heroLevelUpController.IsMaxLevel(_characterProtoId))
		{
			currencyButton.UpdateCurrency(currencies,
				_localizationManager.T("tf_herolevel_maxlevel"), string.Empty, string.Empty, -1, true, null, false);
			actualLevelUpCurrencyButton.UpdateCurrency(currencies,
				_localizationManager.T("tf_herolevel_maxlevel"), string.Empty, string.Empty, -1, true, null, true);
			currencyButton.gameObject.SetActive(true);
			actualLevelUpCurrencyButton.gameObject.SetActive(false);
		}
		else
		{
			bool hasShoppingCart = false;
			if (currencies.Count > 0)
			{
				Currency c = currencies[0];
				if (c.Value > 0)
				{
					hasShoppingCart = true;
				}
			}
			currencyButton.gameObject.SetActive(!hasShoppingCart);
			actualLevelUpCurrencyButton.gameObject.SetActive(hasShoppingCart);
			currencyButton.UpdateCurrency(currencies,
				_localizationManager.T("tf_herolevel_levelup_button"), string.Empty, string.Empty, -1, false, null, true);
			actualLevelUpCurrencyButton.UpdateCurrency(currencies,
				_localizationManager.T("tf_apply"), string.Empty, string.Empty, -1, false, null, true);
		}
	}

	/// <summary>
	/// Shows the max-level banner instead of numbers when the hero is at max level or the cart
	/// would bring it there.
	/// </summary>
	private void SetXPLabel(long current, long max)
	{
		if (_heroLevelUpController.IsMaxLevel(_characterProtoId))
		{
			xpLabel.text = _localizationManager.T("tf_fusion_max_level_banner");
			return;
		}

		int potentialCharacterLevel = _heroLevelUpController.GetPotentialCharacterLevel(_characterProtoId);
		int levelMax = _heroLevelUpController.GetMaxLevel(_characterProtoId);
		if (potentialCharacterLevel == levelMax)
		{
			xpLabel.text = _localizationManager.T("tf_fusion_max_level_banner");
		}
		else
		{
			xpLabel.text = current + "/" + max;
		}
	}

	/// <summary>
	/// Fills the labels and both bars from the controller's current values and its potential values
	/// with the cart applied. Example: currentXp 50 of 200 with maxProgessSize 300 gives a 75-unit
	/// bar, and potential 150 of 200 gives 225.
	/// </summary>
	private void UpdateProgressBar()
	{
		long potentialXpGain = _heroLevelUpController.AppliedXP(_characterProtoId);
		int currentLevel = _heroLevelUpController.GetCurrentCharacterLevel(_characterProtoId);
		int potentialLevel = _heroLevelUpController.GetPotentialCharacterLevel(_characterProtoId);
		long maxCurrentLevelXp = _heroLevelUpController.MaxXpForLevel(_characterProtoId, currentLevel);
		long maxPotentialLevelXp = _heroLevelUpController.MaxXpForLevel(_characterProtoId, potentialLevel);
		long currentXp = _heroLevelUpController.CurrentCharacterXP(_characterProtoId);
		long potentialXp = _heroLevelUpController.GetPotentialXP(_characterProtoId);

		levelLabel.text = _localizationManager.T("tf_herolevel_levelbar", new[] { "value", potentialLevel.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) });
		SetXPLabel(potentialXp, maxPotentialLevelXp);

		float prog1 = (float)currentXp / (float)maxCurrentLevelXp;
		float prog2 = (float)potentialXp / (float)maxPotentialLevelXp;

		// The current-level bar hides once the cart crosses into another level, leaving only the
		// preview bar, which is measured against that new level.
		currentProgressPanel.gameObject.SetActive(currentLevel == potentialLevel);
		currentProgressPanel.rightAnchor.absolute = (int)(maxProgessSize * prog1);
		previewProgressPanel.rightAnchor.absolute = (int)(maxProgessSize * prog2);
		currentProgressPanel.UpdateAnchors();
		previewProgressPanel.UpdateAnchors();

		// The green deltas show only when the cart adds XP or a level.
		xpDeltaLabel.gameObject.SetActive(potentialXpGain != 0L);
		xpDeltaLabel.text = "[00FF00]+ " + potentialXpGain;

		levelDeltaLabel.gameObject.SetActive(currentLevel != potentialLevel);
		levelDeltaLabel.text = "[00FF00]+ " + (potentialLevel - currentLevel);
	}

	private void StartAnimation(HeroLevelUpUC.LevelUpData data)
	{
		LevelUpData levelTween = new LevelUpData
		{
			startLevel = data.prevLevel,
			endLevel = data.currentLevel,
			prevXP = data.prevXpAmount,
			newXp = data.currentXpAmount,
			progressPanel = this.currentProgressPanel
		};

		StartCoroutine(LevelBarTween(levelTween));
	}

	public bool HandleEvent(IEvent evt)
	{
		switch (evt.GetName())
		{
			case "LevelUpToggle":
				if (!RalveRen.Instance.IsRestarting)
				{
					this.SetWidgetState((bool)evt.GetData());
				}
				break;
			case "LevelUpApplyXP":
				if (previewProgressPanel != null)
				{
					// The preview bar is zeroed so only the animated current bar is visible.
					previewProgressPanel.rightAnchor.absolute = 0;
					previewProgressPanel.UpdateAnchors();
				}
				StartAnimation((HeroLevelUpUC.LevelUpData)evt.GetData());
				UpdateCurrencyButton();
				break;
			case "UpdateShoppingCart":
				UpdateProgressBar();
				UpdateCurrencyButton();
				// The FTUE step for applying the cart fires once the apply button is visible.
				if (actualLevelUpCurrencyButton.gameObject.activeSelf)
				{
					RalveRen.Instance.GetFTUEManager().TriggerEvent("ApplyLevelUp");
				}
				break;
			case "AddedToShoppingCart":
			case "RemovedToShoppingCart":
				// Only a flag is set; Update runs the check once on the next frame even if several
				// cart events arrive.
				_playFx = true;
				break;
			case "LevelUp":
				RalveRen ralveRen = RalveRen.Instance;
				if (ralveRen != null)
				{
					var watchtowerState = ralveRen.GetGameStateManager().GetCurrentState() as WatchtowerState;
					var activeRoom = watchtowerState.GetActiveRoom() as HeroesWatchtowerRoom;
					// The level-up effect and sound play only when the active room is a
					// HeroesWatchtowerRoom.
					if (activeRoom != null)
					{
						activeRoom.PlayFX("Character_Level_Up");
						ralveRen.GetEventManager().QueueEvent(new ObjectEvent(UISoundManager.PlayUISoundEventName, UIButtonSound.Sound.CharacterLevelUp.ToString()));
					}
				}
				break;
		}
        
		return false;
	}

	bool _playFx;

	private void Update()
	{
		if (_playFx)
		{
			ToggleButtonReadyVFX();
		}
	}

	/// <summary>
	/// Clears the flag. If the cart has a cost and no effect exists yet, it creates the VFX under
	/// the apply button; if the cart is empty, it ends the existing effect. Repeated calls
	/// therefore never stack effects.
	/// </summary>
	private void ToggleButtonReadyVFX()
	{
		var currencies = new System.Collections.Generic.List<Currency>
		{
			_heroLevelUpController.GetCurrencyForShoppingCart(_characterProtoId)
		};
		bool hasShoppingCart = false;
		if (currencies.Count > 0)
		{
			Currency c = currencies[0];
			if (c.Value > 0)
			{
				hasShoppingCart = true;
			}
		}

		_playFx = false;
		//Ensures VFX is only active when XP is in shopping cart. 
		if (hasShoppingCart)
		{
			VFXBase vfx = actualLevelUpCurrencyButton.GetComponentInChildren<VFXBase>();
			if (vfx == null)
			{
				RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>("VFX_UI_Battle_Character_Button_Level_Up",
					delegate(VFXBase v, object param)
					{
						// The button may be destroyed before the effect loads, so the callback
						// checks it again.
						if (actualLevelUpCurrencyButton != null)
						{
							Helpers.MoveVFXToUI(v);
							v.SetAttactmentPoints(null);
							v.StartEffect(Vector3.zero);
							v.transform.parent = actualLevelUpCurrencyButton.transform;
							v.transform.position = actualLevelUpCurrencyButton.transform.position;
							v.transform.localScale = new Vector3(320, 320, 320);
							UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();
							// Sorts the effect behind the button's background, or behind its own
							// widget when it has no background, so the glow sits under the button.
							sorter.targetToSortOn = (actualLevelUpCurrencyButton.background == null)
								? actualLevelUpCurrencyButton.GetComponent<UIWidget>()
								: actualLevelUpCurrencyButton.background;
							sorter.position = UIParticleSorter.Position.Behind;
						}
					}, null);
			}
		}
		else
		{
			VFXBase vfx = actualLevelUpCurrencyButton.GetComponentInChildren<VFXBase>();
			if (vfx != null)
			{
				vfx.EndEffect();
			}
		}
	}

	private void PlayLevelUpVFX()
	{
		// Vector3.one comes back as param in OnLoadedVFX and becomes the effect's local position.
		_vfxManager.CreateEffect<VFXBase>(levelUpVFX, OnLoadedVFX, Vector3.one);
	}

	private void OnLoadedVFX(VFXBase v, object param)
	{
		// Unity objects compare equal to null once destroyed, so effects that load after the
		// widget is gone are dropped.
		if (this == null || transform == null || param == null || v == null || v.gameObject == null)
		{
			return;
		}
		Helpers.MoveVFXToUI(v);
		Vector3 vfxPos = (Vector3)param;
		v.SetAttactmentPoints(null);
		v.StartEffect(Vector3.zero);
		v.transform.parent = transform;
		v.transform.localPosition = vfxPos;
		UIParticleSorter sorter = v.gameObject.AddComponent<UIParticleSorter>();
		sorter.targetToSortOn = GetComponent<UIWidget>();
		sorter.position = UIParticleSorter.Position.InFront;
	}

	private void StartLevelTween(int previousLevel, int newLevel, long prevXP, long newXp)
	{
		LevelUpData levelTween = new LevelUpData
		{
			startLevel = previousLevel,
			endLevel = newLevel,
			prevXP = prevXP,
			newXp = newXp,
			progressPanel = this.currentProgressPanel
		};
		StartCoroutine(LevelBarTween(levelTween));
	}

    /// <summary>
    /// Popup close callback; it clears popupGuid so Teardown won't cancel the popup, then starts
    /// the talent tree FTUE if the profile hasn't seen it.
    /// </summary>
    void onClosedTween()
    {
        if (this == null)
        {
            return;
        }

        RalveRen raltario = RalveRen.Instance;
        if (raltario == null)
        {
            return;
        }

        popupGuid = null;

        IProfile profile = raltario.GetProfile();
        if (profile == null)
        {
            return;
        }

        ProfileData profileData = profile.ProfileData;
        if (profileData == null)
        {
            return;
        }

        FTUEManager ftueManager = raltario.GetFTUEManager();

        bool fTUEseen = profileData.HasSeen(FTUESeenFlags.TalentTree);
        if (!fTUEseen && ftueManager != null)
        {
            ftueManager.TriggerEvent("OpenTalentTree");
        }
    }

	void LevelTween_Internal(LevelUpData levelUpData)
	{
		// A stats popup appears only when the tween crossed a level.
		if (levelUpData.startLevel != levelUpData.endLevel)
		{
			popupGuid = HeroLevelUpStatsHUB.ShowPopup(_statController, _localizationManager, _characterProtoId,
				levelUpData.startLevel, levelUpData.endLevel, onClosedTween, RalveRen.Instance.GetProfile());
		}
		else
		{
			popupGuid = null;
		}
	}

	/// <summary>
	/// Animates the bar to the end of the start level, then straight to the end level, skipping any
	/// levels between. Example: level 3 at 40/100 to level 5 at 30 fills 40→100 over 0.6 × (1 −
	/// 0.4) = 0.36 s, plays the VFX, shows the empty bar for two frames, then fills 0→30 at level 5
	/// over 0.6 s.
	/// </summary>
	private IEnumerator LevelBarTween(LevelUpData levelUpData)
	{
		LevelUpData data = levelUpData;
		const float MAX_TIME = 600f / 1000f;
		int currentLevel = data.startLevel;
		long currentxp = data.prevXP;
		levelLabel.text = _localizationManager.T("tf_herolevel_levelbar", new[] { "value", currentLevel.ToString(Files.StandardNumberFormat, 
				LocalizationManager.currentCulture) });
		while (currentLevel <= data.endLevel)
		{
			float currentTime = 0f;
			long maxCurrentXP = _heroLevelUpController.MaxXpForLevel(_characterProtoId, currentLevel);
			long start = currentxp;
			// Only the final level stops at newXp; earlier passes fill to that level's max.
			long end = (currentLevel == data.endLevel) ? data.newXp : maxCurrentXP;
			float prog = (float)currentxp / (float)maxCurrentXP;
			// A fill from empty takes MAX_TIME, and a partly full bar takes proportionally less.
			float time = MAX_TIME * (1f - prog);
			levelLabel.text = _localizationManager.T("tf_herolevel_levelbar", new[] { "value", currentLevel.ToString(Files.StandardNumberFormat, 
				LocalizationManager.currentCulture) });
			do
			{
				currentTime += Time.deltaTime;
				// currentTime / time passes 1 on the last frame, and Lerp clamps it, so the bar
				// lands exactly on end.
				currentxp = (long)Mathf.Lerp(start, end, currentTime / time);
				prog = (float)currentxp / (float)maxCurrentXP;
				data.progressPanel.rightAnchor.absolute = Mathf.RoundToInt(prog * (float)progressBarFullSize);
				xpLabel.text = currentxp + "/" + maxCurrentXP;
				data.progressPanel.UpdateAnchors();
				yield return null;
			}
			while (currentTime <= time);
			if (currentLevel < data.endLevel)
			{
				PlayLevelUpVFX();
				data.progressPanel.rightAnchor.absolute = 0;
				// Two frames pass with the emptied bar before the next level starts.
				yield return null;
				yield return null;
				currentLevel = data.endLevel;
			}
			else
			{
				break;
			}
			currentxp = 0;
		}

		// The final label uses the end level's max, or the max-level banner.
		SetXPLabel(data.newXp, _heroLevelUpController.MaxXpForLevel(_characterProtoId, data.endLevel));
		LevelTween_Internal(levelUpData);
	}

	/// <summary>
	/// Holds one tween's levels, XP values and bar panel; a new one is created for each tween.
	/// </summary>
	private class LevelUpData
	{
		public int startLevel;
		public int endLevel;
		public long prevXP;
		public long newXp;
		public UIPanel progressPanel;
	}
}
