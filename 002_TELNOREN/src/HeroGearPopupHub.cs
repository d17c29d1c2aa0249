using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroGearPopupHub : UIElement
{
	/// <summary>
	/// Key that Show puts in the URL to select this popup.
	/// </summary>
	public static readonly string UIKey = "hero.profileV2.gear";

	/// <summary>
	/// Sprite set behind a material the player has too few of; UpdateView writes the same literal
	/// at that spot.
	/// </summary>
	private const string MagnifyingGlassIcon = "icon_find_heroprofile_001";

	[SerializeField]
	private UITexture IconPlacement;

	[SerializeField]
	private UIWidget[] Stats;

	[SerializeField]
	private UIWidget[] MaterialsWidget;

	[SerializeField]
	private CurrencyButton CraftButton;

	[SerializeField]
	private UILabel GearName;

	[SerializeField]
	private UILabel NextGearRankNeeded;

	[SerializeField]
	private GameObject FxGearCraftedPosition;

	[SerializeField]
	private UILabel MaxLevel;

	/// <summary>
	/// Set by UpdateView and cleared in OnExit; the craft callbacks go through it.
	/// </summary>
	private HeroGearController uiController;

	private string _characterProtoID;

	private string _gearProtoID;

	private RalveRen _app;

	private HeroLibraryUIController _heroLibraryUIController;

	/// <summary>
	/// The URL parameters characterProtoID and gearProtoID are the keys that OnEnter reads back
	/// from its Json.Value param.
	/// </summary>
	public static void Show(string characterProtoId, string gearProtoId)
	{
		RalveRen.Instance.GetURLHandler().HandleURL(string.Format("ui://show?uikey={0}&uirollback=safe&uiflags=Overlay&uilayer={1}&characterProtoID={2}&gearProtoID={3}", new object[]
		{
			HeroGearPopupHub.UIKey,
			UILayerEnums.DefaultPopoverLayer,
			characterProtoId,
			gearProtoId
		}));
	}

	protected override void OnEnter(int direction, object param)
	{
		// If the param is not a Json.Value, the error is logged and nothing is populated,
		// including _app.
		Json.Value jsonValue = param as Json.Value;
		if (jsonValue == null)
		{
			LoggingManager.LogError("HeroGearHub: OnEnter param is not a json object");
			return;
		}
		this._characterProtoID = jsonValue["characterProtoID"].AsString;
		this._gearProtoID = jsonValue["gearProtoID"].AsString;
		this._app = RalveRen.Instance;
		this._heroLibraryUIController = this._app.GetHeroLibraryUIController();
		this.UpdateView();
		ProfileData profileData = this._app.GetProfile().ProfileData;
		FTUEManager fTUEManager = this._app.GetFTUEManager();
		// The "GearCraft" tutorial event fires only until the profile has the Gear seen flag.
		if (!profileData.HasSeen(FTUESeenFlags.Gear))
		{
			fTUEManager.TriggerEvent("GearCraft", null);
		}
	}

	protected override void OnExit(int direction)
	{
		this.uiController = null;
		// The "ReturnBattle" FTUE event fires on every exit while FTUE is enabled in the global
		// config.
		if (this._app.GetGlobalConfig().enableFTUE)
		{
			this._app.GetFTUEManager().TriggerEvent("ReturnBattle", null);
		}
	}

	private void UpdateView()
	{
		LocalizationManager localizationManager = this._app.GetLocalizationManager();
		this.uiController = this._app.GetHeroGearController();
		bool isMaxLevel = this.uiController.IsMaxLevel(this._characterProtoID, this._gearProtoID, this._app.GetProfile());
		// At max level no crafting cost is queried: the craft button is hidden and the MaxLevel
		// label is shown instead.
		if (isMaxLevel)
		{
			this.CraftButton.gameObject.SetActive(false);
			this.MaxLevel.gameObject.SetActive(true);
		}
		else
		{
			Currency item = this.uiController.GetGearCraftingCost(this._characterProtoID, this._gearProtoID, this._app.GetProfile());
			List<Currency> currencyItems = new List<Currency>
			{
				item
			};
			// The handler reads the IDs stored in fields by OnEnter and starts the level-up
			// request.
			this.CraftButton.GetComponent<UIButton>().onClick.Add(new EventDelegate(delegate()
			{
				this.OnLevelUpGearPieceClick(this._characterProtoID, this._gearProtoID);
			}));
			// The button shows the single crafting cost under the localized "tf_craft" text, and
			// the delegate passed here closes this popup.
			this.CraftButton.UpdateCurrency(currencyItems, localizationManager.T("tf_craft", new string[0]), string.Empty, string.Empty, -1, false, null, true, delegate
			{
				this.OnClose();
			}, true, null);
			// The button is enabled only when GearHaveAllMaterial reports that every recipe
			// material is owned.
			this.CraftButton.SetEnableState(this.uiController.GearHaveAllMaterial(this._characterProtoID, this._gearProtoID, this._app.GetProfile()), true);
			this.MaxLevel.gameObject.SetActive(false);
		}
		this.GearName.text = localizationManager.T(this.uiController.GetGearName(this._gearProtoID), new string[0]);
		// Materials are read for HeroLibraryUIController.CurrentProfileInspecting, while the other
		// queries use the app's own profile.
		List<HeroGearController.GearMaterial> gearRecipeMaterials = this.uiController.GetGearRecipeMaterials(this._characterProtoID, this._gearProtoID, this._heroLibraryUIController.CurrentProfileInspecting);
		// Widgets past the recipe length are hidden. For example, with 4 widgets and 2 materials,
		// widgets 2 and 3 are deactivated.
		for (int i = 0; i < this.MaterialsWidget.Length; i++)
		{
			if (i >= gearRecipeMaterials.Count)
			{
				this.MaterialsWidget[i].gameObject.SetActive(false);
			}
			else
			{
				this.MaterialsWidget[i].alpha = 1f;
				this.MaterialsWidget[i].gameObject.SetActive(true);
				HeroGearController.GearMaterial gearMat = gearRecipeMaterials[i];
				MaterialPrototype prototype = this._app.GetProtoDB().GetPrototype<MaterialPrototype>(gearMat.GetMaterialProtoId());
				UITexture materialTexture = this.MaterialsWidget[i].GetComponentInChildren<UITexture>();
				if (materialTexture != null)
				{
					// Builds the material icon at size _95 with the material's rank for this
					// character, inside the widget's UITexture.
					ItemRewardIconHub itemRewardIconHub = Helpers.CreateMaterialItemUIElement(this._app, materialTexture, prototype, 0L, gearMat.GetRank(this._characterProtoID), Helpers.ElementFragmentSize._95, false, null, ItemRewardIconHub.DecoratorDisplayMask.ALL);
					UIButton iconButton = itemRewardIconHub.gameObject.AddMissingComponent<UIButton>();
					// The click list is cleared before adding, so the icon ends with only this
					// material's handler even if it was set up before.
					iconButton.onClick.Clear();
					// gearMat is declared inside the loop, so each icon's delegate captures its
					// own material.
					iconButton.onClick.Add(new EventDelegate(delegate()
					{
						this.OnMatClicked(gearMat);
					}));
				}
				UILabel matCountLabel = this.MaterialsWidget[i].transform.FindChild("MatCount").GetComponent<UILabel>();
				if (matCountLabel != null)
				{
					// With enough owned the text reads "owned/needed" with no background sprite.
					// Otherwise the owned count is wrapped in NGUI red color markup and the
					// magnifying-glass sprite is shown. For example, 3 of 5 gives
					// "[FF0000]3[-]/5".
					if (gearMat.GetOwnedCount(this._characterProtoID) >= gearMat.GetNeededCount())
					{
						matCountLabel.text = string.Format("{0}/{1}", gearMat.GetOwnedCount(this._characterProtoID), gearMat.GetNeededCount());
						this.MaterialsWidget[i].GetComponent<UISprite>().spriteName = string.Empty;
					}
					else
					{
						matCountLabel.text = string.Format("{0}{1}{2}/{3}", new object[]
						{
							"[FF0000]",
							gearMat.GetOwnedCount(this._characterProtoID),
							"[-]",
							gearMat.GetNeededCount()
						});
						this.MaterialsWidget[i].GetComponent<UISprite>().spriteName = "icon_find_heroprofile_001";
					}
				}
			}
		}
		// The next-rank hint is visible only once the gear is crafted and not yet at max level.
		this.NextGearRankNeeded.gameObject.SetActive(this.uiController.IsGearCrafted(this._characterProtoID, this._gearProtoID, this._app.GetProfile()) && !isMaxLevel);
		int currentGearSlotLevel = this.uiController.GetCurrentGearSlotLevel(this._characterProtoID, this._gearProtoID, this._app.GetProfile());
		GearPrototype gearPrototype = this._app.GetProtoDB().GetPrototype<GearPrototype>(this._gearProtoID);
		// The large icon shows the gear at the current slot level at size _200.
		Helpers.CreateGearItemUIElement(this._app, this.IconPlacement, gearPrototype, this._characterProtoID, 0L, currentGearSlotLevel, Helpers.ElementFragmentSize._200, false, null, ItemRewardIconHub.DecoratorDisplayMask.ALL);
		List<HeroStat> gearStatsKey = this.uiController.GetGearStatsKey(this._characterProtoID, this._gearProtoID, this._app.GetProfile());
		// Sorting gives the stat rows a fixed order by HeroStat's default comparison.
		gearStatsKey.Sort();
		int count = gearStatsKey.Count;
		// Rows beyond the stat count are hidden with alpha 0 and stay active.
		for (int k = 0; k < this.Stats.Length; k++)
		{
			if (k < count)
			{
				this.Stats[k].alpha = 1f;
				Transform statTransform = this.Stats[k].transform.FindChild("Stat0");
				Transform statLevelTransform = this.Stats[k].transform.FindChild("StatLevel0");
				if (statTransform != null)
				{
					UILabel statLabel = statTransform.GetComponent<UILabel>();
					if (statLabel != null)
					{
						StatPrototype prototypeFromHeroStat = CombatUtils.GetPrototypeFromHeroStat(gearStatsKey[k]);
						statLabel.text = localizationManager.T(prototypeFromHeroStat.Abbreviation, new string[0]);
					}
				}
				if (statLevelTransform != null)
				{
					UILabel statLevelLabel = statLevelTransform.GetComponent<UILabel>();
					if (statLevelLabel != null)
					{
						float nextGearStat = this.uiController.GetNextGearStat(this._characterProtoID, this._gearProtoID, gearStatsKey[k], this._app.GetProfile());
						float currentGearStat = this.uiController.GetCurrentGearStat(this._characterProtoID, this._gearProtoID, gearStatsKey[k], this._app.GetProfile());
						float statGain = nextGearStat - currentGearStat;
						// When crafting changes nothing, or the gear is already crafted, only the
						// current value is shown.
						if (statGain == 0f || this.uiController.IsGearCrafted(this._characterProtoID, this._gearProtoID, this._app.GetProfile()))
						{
							statLevelLabel.text = currentGearStat.ToString(LocalizationManager.currentCulture);
						}
						else
						{
							// The gain's format depends on whether the next value is whole. A next
							// value of 12 uses StandardNumberFormat, and 12.5 uses
							// TwoDecimalNumberFormat.
							string format = (!Mathf.Approximately(Mathf.Floor(nextGearStat), nextGearStat)) ? Files.TwoDecimalNumberFormat : Files.StandardNumberFormat;
							// A positive gain is shown in green with a "+", and zero or less is
							// shown in red with the number's own sign. For example, current 10 and
							// next 12 gives "10 " followed by a green "(+" and the gain 2.
							statLevelLabel.text = string.Format("{0} {1}({2}{3})", new object[]
							{
								currentGearStat.ToString(LocalizationManager.currentCulture),
								(statGain <= 0f) ? "[FF0000]" : "[00FF00]",
								(statGain <= 0f) ? string.Empty : "+",
								statGain.ToString(format, LocalizationManager.currentCulture)
							});
						}
					}
				}
			}
			else
			{
				this.Stats[k].alpha = 0f;
			}
		}
	}

	/// <summary>
	/// Opens the find frame for this material, passing its rank and needed count for this
	/// character.
	/// </summary>
	private void OnMatClicked(HeroGearController.GearMaterial gearMat)
	{
		FindFrameHub.Show(new FindFrameHubParam
		{
			findType = "Material",
			findId = gearMat.GetMaterialProtoId(),
			findRank = gearMat.GetRank(this._characterProtoID),
			findAmount = gearMat.GetNeededCount(),
			findCharId = this._characterProtoID
		});
	}

	public override void OnBack()
	{
		// Navigates back one UI step through the URL handler; OnClose does the same.
		this._app.GetURLHandler().HandleURL("ui://gobackby?n=1");
	}

	public void OnClose()
	{
		this.OnBack();
	}

	private void OnLevelUpGearPieceClick(string characterProtoId, string gearProtoId)
	{
		// On failure the popup closes first, then a generic confirmation with the fail title and
		// description opens on the confirmation layer.
		Action<string> failCallback = delegate(string errorMesasge)
		{
			LoggingManager.Log("Character gear level up failed!");
			LocalizationManager localizationManager = this._app.GetLocalizationManager();
			this.OnClose();
			GenericConfirmController.ShowPopup(localizationManager.T("tf_gear_failcraft_title", new string[0]), localizationManager.T("tf_gear_failcraft_desc", new string[0]), new Action<PopupBehaviour>(PopupManager.ClosePopup), localizationManager.T("tf_continue", new string[0]), null, null, true, UILayerEnums.ConfirmationLayer, false, 10, null, false, null);
		};
		// On success the gear status and VFX events are raised with the gear ID before the popup
		// closes.
		Action<Json.Value> successCallback = delegate(Json.Value result)
		{
			this._app.GetEventManager().TriggerEvent(new ObjectEvent("GearStatusUpdated", gearProtoId));
			this._app.GetEventManager().TriggerEvent(new ObjectEvent("GearVFXTriggered", gearProtoId));
			this.OnClose();
		};
		this.uiController.LevelUpGearPiece(characterProtoId, gearProtoId, successCallback, failCallback);
	}
}
