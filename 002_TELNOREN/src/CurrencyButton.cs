/*
 * Drives a cost button. UpdateCurrency or UpdatePremiumCurrency fills the price label, the
 * currency icon and an optional sale layout, then greys out and blocks the button when the player
 * profile cannot cover the costs. Awake must run first, because it captures the button's authored
 * click delegates, click sound and cost-label position, which later calls restore or reuse. Each
 * UpdateCurrency call replaces the button's click list with one wrapper that runs ClickHandler.
 * When the costs are affordable, ClickHandler runs the captured delegates; otherwise it plays a
 * refusal sound and may open an insufficient-currency popup that can lead to a store or alliance
 * screen.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

public class CurrencyButton : MonoBehaviour
{
	public UIButton button;
	public UILabel cost;
	public UISprite icon;
	public UISprite background;
	public UILabel oldCost;
	public UILabel newCost;
	public UISprite oldIcon;
	public UISprite newIcon;
	public UIWidget saleContainer;
	public UILabel text;
	public Vector3 noIconCostPosition = Vector3.zero;
	/// <summary>
	/// _originalSound and _originalOnClick are captured in Awake so that each UpdateCurrency can
	/// reset the sound a failed click changed, and ClickHandler can still run the delegates set up
	/// on the button.
	/// </summary>
	private UIButtonSound.Sound _originalSound;
	private List<EventDelegate> _originalOnClick;
	private UIButtonSound _buttonSound;
	private bool _showInvalidClickMessage;
	private bool _currencyPrompt;
	private List<Currency> _costs;
	/// <summary>
	/// When not -1, IsValid compares each cost against this amount instead of the profile balance.
	/// </summary>
	private int _overrideAmountToUse;
	private string _analyticsSt1;
	private string _analyticsSt2;
	/// <summary>
	/// Cost label position as authored, read in Awake and used whenever the icon has a sprite.
	/// </summary>
	private Vector3 _withIconCostPosition;

	/// <summary>
	/// Toggles the components' enabled flags rather than the game object, so the button can be
	/// shown again without rebuilding it.
	/// </summary>
	public void SetVisible(bool visible)
	{
		this.background.enabled = visible;
		if (this.cost != null)
		{
			this.cost.enabled = visible;
		}
		this.icon.enabled = visible;
		this.text.enabled = visible;
		this.button.enabled = visible;
	}

	public void Awake()
	{
		// A UIButtonSound anywhere under this object is reused; one is added to the button's
		// object only when none exists.
		this._buttonSound = base.gameObject.GetComponentInChildren<UIButtonSound>();
		if (!this._buttonSound && this.button != null)
		{
			this._buttonSound = this.button.gameObject.AddComponent<UIButtonSound>();
		}
		if (this.button != null)
		{
			this._originalSound = this._buttonSound.ClickSound;
			// Kept so ClickHandler can run these delegates after UpdateCurrency replaces onClick
			// with its own wrapper.
			this._originalOnClick = this.button.onClick;
		}
		if (this.cost != null)
		{
			this._withIconCostPosition = this.cost.transform.localPosition;
		}
	}

	/// <summary>
	/// Shows a store price string as given, with no currency icon and no affordability check; an
	/// empty price leaves the cost label blank. The icon sprite is cleared before
	/// SetCostLabelPosition, so the label moves to noIconCostPosition.
	/// </summary>
	public void UpdatePremiumCurrency(PurchaseItem item, string displayText)
	{
		if (this.saleContainer != null)
		{
			this.saleContainer.gameObject.SetActive(false);
		}
		if (string.IsNullOrEmpty(item.localizedPrice))
		{
			if (this.cost != null)
			{
				this.cost.text = string.Empty;
			}
		}
		else if (this.cost != null)
		{
			this.cost.alpha = 1f;
			this.cost.text = item.localizedPrice;
		}
		if (this.icon != null)
		{
			this.icon.spriteName = string.Empty;
			this.icon.alpha = 0f;
		}
		this.SetCostLabelPosition();
		if (this.text != null)
		{
			this.text.text = displayText;
		}
	}

	/// <summary>
	/// Stores the costs and analytics fields for ClickHandler. It then renders either the
	/// single-price layout or, when saleContainer exists and oldCurrency has entries, an
	/// old-versus-new sale layout; only the first entry of each list is displayed. Example: a
	/// single cost of value 0 shows the free text when allowFreeText is true, and the number 0 when
	/// it is false.
	/// </summary>
	public void UpdateCurrency(List<Currency> currency, string displayText = null, string analyticsSt1 = null, string analyticsSt2 = null, int overrideAmountToUse = -1, bool showInvalidClickMessage = true, List<Currency> oldCurrency = null, bool currencyPrompt = false, Action currencyCallback = null, bool allowFreeText = true, Action preOnClick = null)
	{
		if (this.button != null && this._buttonSound != null)
		{
			// Restores the sound that a previous refused click may have switched to Decline or
			// Insufficient.
			this._buttonSound.ClickSound = this._originalSound;
			this.button.onClick = new List<EventDelegate>();
			// The click list is rebuilt on every call, so repeated updates do not stack wrappers,
			// and preOnClick runs before the affordability check in ClickHandler.
			this.button.onClick.Add(new EventDelegate(delegate()
			{
				if (preOnClick != null)
				{
					preOnClick();
				}
				this.ClickHandler();
			}));
		}
		this._analyticsSt1 = analyticsSt1;
		this._analyticsSt2 = analyticsSt2;
		this._costs = currency;
		this._currencyPrompt = currencyPrompt;
		this._showInvalidClickMessage = showInvalidClickMessage;
		LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
		// A null list disables the button, while an empty list leaves it enabled with no price,
		// since SetEnableState receives currency != null.
		if (currency == null || currency.Count == 0)
		{
			if (this.cost != null)
			{
				this.cost.text = string.Empty;
			}
			if (this.icon != null)
			{
				this.icon.spriteName = string.Empty;
			}
			this.SetEnableState(currency != null, true);
		}
		else
		{
			Currency firstCurrency = currency[0];
			// The override is stored only when costs exist; an empty or null list keeps the
			// previous value.
			this._overrideAmountToUse = overrideAmountToUse;
			CurrencyPrototype firstProto = CurrencyPrototype.GetCurrency(RalveRen.Instance.GetCharacterAttributeIndex(), RalveRen.Instance.GetProtoDB(), firstCurrency.Type);
			if (this.saleContainer != null && oldCurrency != null && oldCurrency.Count > 0)
			{
				// The plain cost label and icon are hidden by alpha, not disabled, so the sale
				// container's old and new labels stand in for them.
				if (this.icon != null)
				{
					this.icon.alpha = 0f;
				}
				if (this.cost != null)
				{
					this.cost.alpha = 0f;
				}
				this.saleContainer.gameObject.SetActive(true);
				Currency oldFirstCurrency = oldCurrency[0];
				CurrencyPrototype oldProto = CurrencyPrototype.GetCurrency(RalveRen.Instance.GetCharacterAttributeIndex(), RalveRen.Instance.GetProtoDB(), oldFirstCurrency.Type);
				if (this.oldCost != null)
				{
					this.oldCost.text = oldFirstCurrency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
				}
				if (this.oldIcon != null)
				{
					this.oldIcon.spriteName = oldProto.SpriteName;
				}
				Currency newFirstCurrency = currency[0];
				CurrencyPrototype newProto = CurrencyPrototype.GetCurrency(RalveRen.Instance.GetCharacterAttributeIndex(), RalveRen.Instance.GetProtoDB(), newFirstCurrency.Type);
				if (this.newCost != null)
				{
					// Zero costs read as free only when allowFreeText is set; negative values also
					// fall through to the free text.
					if (newFirstCurrency.Value > 0 || !allowFreeText)
					{
						this.newCost.text = newFirstCurrency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
					}
					else
					{
						this.newCost.text = localizationManager.T("tf_cost_free", new string[0]);
					}
				}
				if (this.newIcon != null)
				{
					this.newIcon.spriteName = newProto.SpriteName;
				}
			}
			else
			{
				if (this.saleContainer != null)
				{
					this.saleContainer.gameObject.SetActive(false);
				}
				if (this.cost != null)
				{
					this.cost.alpha = 1f;
					if (firstCurrency.Value > 0 || !allowFreeText)
					{
						this.cost.text = FrameworkUIHelpers.LocalizePrice(localizationManager, firstCurrency.Value);
					}
					else
					{
						this.cost.text = localizationManager.T("tf_cost_free", new string[0]);
					}
				}
				if (this.icon != null)
				{
					this.icon.alpha = 1f;
					this.icon.spriteName = firstProto.SpriteName;
				}
			}
			// With currencyPrompt set, the button stays clickable even when the costs are
			// unaffordable, so ClickHandler can offer the store popup.
			this.SetEnableState(this._currencyPrompt || this.IsValid(), true);
		}
		// Runs after the icon sprite is settled, because the position depends on whether the icon
		// has a sprite name.
		this.SetCostLabelPosition();
		if (this.text != null)
		{
			this.text.text = displayText;
		}
	}

	private void SetCostLabelPosition()
	{
		if (this.cost != null)
		{
			this.cost.transform.localPosition = (this.icon != null && !string.IsNullOrEmpty(this.icon.spriteName)) ? this._withIconCostPosition : this.noIconCostPosition;
		}
	}

	/// <summary>
	/// Returns true for null or empty costs. Otherwise it checks the costs in order and stops at
	/// the first one that fails. When _overrideAmountToUse is set, that comparison replaces the
	/// profile check for every cost, so with an override of 50 a cost of 40 passes regardless of
	/// the balance.
	/// </summary>
	public bool IsValid()
	{
		bool result = true;
		if (this._costs != null && this._costs.Count > 0)
		{
			for (int i = 0; i < this._costs.Count; i++)
			{
				Currency currency = this._costs[i];
				result = RalveRen.Instance.GetProfile().HasEnoughCurrency(currency.Type, (long)currency.Value);
				if (this._overrideAmountToUse != -1)
				{
					result = (this._overrideAmountToUse >= currency.Value);
				}
				if (!result)
				{
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Desaturation marks the disabled look. With disableClick false, isClickEnabled is left as it
	/// was.
	/// </summary>
	public void SetEnableState(bool state, bool disableClick = true)
	{
		if (this.background != null)
		{
			this.background.Desaturated = !state;
		}
		if (this.icon != null)
		{
			this.icon.Desaturated = !state;
		}
		if (this.button != null && disableClick)
		{
			this.button.isClickEnabled = state;
		}
	}

	/// <summary>
	/// Reads the state back from the background's desaturation, falls back to the icon, and reports
	/// enabled when neither exists.
	/// </summary>
	public bool IsEnableState()
	{
		if (this.background != null)
		{
			return !this.background.Desaturated;
		}
		return this.icon == null || !this.icon.Desaturated;
	}

	/// <summary>
	/// Runs the captured delegates only when IsValid passes. Otherwise it looks for the first cost
	/// the profile cannot cover and shows either a generic insufficient message or, with
	/// _currencyPrompt, a popup chosen by currency type. The loop moves past a shortfall only when
	/// neither of these applies.
	/// </summary>
	public void ClickHandler()
	{
		if (this.IsValid())
		{
			for (int i = 0; i < this._originalOnClick.Count; i++)
			{
				this._originalOnClick[i].Execute();
			}
			return;
		}
		if (this.button != null)
		{
			// Clears the button's tweenTarget on a refused click; nothing here restores it.
			this.button.tweenTarget = null;
		}
		for (int j = 0; j < this._costs.Count; j++)
		{
			Currency currency = this._costs[j];
			// This rechecks the profile directly and ignores _overrideAmountToUse, so with an
			// override the loop may find no shortfall and show nothing.
			if (!RalveRen.Instance.GetProfile().HasEnoughCurrency(currency.Type, (long)currency.Value))
			{
				// A non-positive cost plays Decline and a positive shortfall plays Insufficient;
				// the sound stays set until the next UpdateCurrency.
				this._buttonSound.ClickSound = ((currency.Value <= 0) ? UIButtonSound.Sound.Decline : UIButtonSound.Sound.Insufficient);
				// The generic message takes precedence over the store prompt and is skipped for
				// non-positive costs.
				if (this._showInvalidClickMessage && currency.Value > 0)
				{
					RalveRen.Instance.GetTrackingManager().InsufficientCurrency(this._costs, this._analyticsSt1, this._analyticsSt2);
					LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
					string title = localizationManager.T("tf_insufficient_currency_title", new string[]
					{
						"0",
						localizationManager.T("tf_currency_" + currency.Type.ToLower(), new string[0])
					});
					// Localization arguments are given as key, value pairs: placeholders 0 and 1
					// for the amount and the currency name.
					string[] bodyArgs = new string[4];
					bodyArgs[0] = "0";
					bodyArgs[1] = currency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
					bodyArgs[2] = "1";
					bodyArgs[3] = localizationManager.T("tf_currency_" + currency.Type.ToLower(), new string[0]);
					Helpers.QueueBasicPopup(title, localizationManager.T("tf_insufficient_currency_body", bodyArgs), null, null, true, 10, true, null, UILayerEnums.ConfirmationLayer, 0f);
					break;
				}
				if (this._currencyPrompt)
				{
					RalveRen.Instance.GetTrackingManager().InsufficientCurrency(this._costs, this._analyticsSt1, this._analyticsSt2);
					LocalizationManager localizationManager2 = RalveRen.Instance.GetLocalizationManager();
					Action storeCallback = delegate()
					{
						this.OnGotoCurrencyStore(currency.Type);
					};
					string confirmText = localizationManager2.T("tf_store_currency", new string[0]);
					// These currencies go to the energy store using the prototype ID from
					// CostManager instead of the raw type string.
					if (currency.Type == Currency.Energy || currency.Type == Currency.Stamina || currency.Type == Currency.AutoResolveTicket)
					{
						storeCallback = delegate()
						{
							this.OnGotoEnergyStore(CostManager.GetCurrencyProtoFromCurrency(currency.Type));
						};
						confirmText = localizationManager2.T("tf_store_energy", new string[0]);
					}
					if (currency.Type == Currency.Alliance)
					{
						AllianceConfigManager allianceConfigManager = RalveRen.Instance.GetAllianceConfigManager();
						Profile profile = RalveRen.Instance.GetProfile();
						// Below the alliance creation level, the popup only explains the level
						// requirement and offers a continue button, with no route to the alliance
						// screens.
						if (profile.ProfileData.Level < allianceConfigManager.allianceCreationMinimumLevelReq)
						{
							string @value = allianceConfigManager.allianceCreationMinimumLevelReq.ToString();
							GenericConfirmController.ShowPopup(localizationManager2.T("tf_insufficient_currency_alliance_title", new string[]
							{
								"0",
								localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
							}), localizationManager2.T("tf_insufficient_currency_alliance_lowlevel_body", new string[]
							{
								"0",
								currency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture),
								"1",
								localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0]),
								"level",
								@value
							}), new Action<PopupBehaviour>(PopupManager.ClosePopup), localizationManager2.T("tf_continue", new string[0]), null, null, false, UILayerEnums.ConfirmationLayer, false, 10, null);
						}
						else
						{
							GenericConfirmController.ShowPopup(localizationManager2.T("tf_insufficient_currency_alliance_title", new string[]
							{
								"0",
								localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
							}), localizationManager2.T("tf_insufficient_currency_alliance_body", new string[]
							{
								"0",
								currency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture),
								"1",
								localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
							}), delegate(PopupBehaviour popup)
							{
								popup.Close();
								// The alliance lookup result arrives later, in
								// OnAllianceUserCallback.
								string accountId = RalveRen.Instance.GetAlvitiaNet().TransactionEngine.Identity.AccountId;
								RalveRen.Instance.GetAllianceController().GetUserData(accountId, new Action<Value>(this.OnAllianceUserCallback));
							}, localizationManager2.T("tf_insufficient_currency_alliance_button", new string[0]), new Action<PopupBehaviour>(PopupManager.ClosePopup), null, true, UILayerEnums.ConfirmationLayer, true, 10, null);
						}
					}
					else if (currency.Type == Currency.PvP || currency.Type == Currency.AscensionPoints)
					{
						GenericConfirmController.ShowPopup(localizationManager2.T("tf_insufficient_currency_title", new string[]
						{
							"0",
							localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
						}), localizationManager2.T("tf_insufficient_currency_body", new string[]
						{
							"0",
							currency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture),
							"1",
							localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
						}), new Action<PopupBehaviour>(PopupManager.ClosePopup), localizationManager2.T("tf_continue", new string[0]), null, null, false, UILayerEnums.ConfirmationLayer, false, 10, null);
					}
					else
					{
						GenericConfirmController.ShowPopup(localizationManager2.T("tf_insufficient_currency_title", new string[]
						{
							"0",
							localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
						}), localizationManager2.T("tf_insufficient_currency_body", new string[]
						{
							"0",
							currency.Value.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture),
							"1",
							localizationManager2.T("tf_currency_" + currency.Type.ToLower(), new string[0])
						}), delegate(PopupBehaviour popup)
						{
							popup.Close();
							// storeCallback is the currency or energy store action chosen above.
							storeCallback();
						}, confirmText, new Action<PopupBehaviour>(PopupManager.ClosePopup), null, true, UILayerEnums.ConfirmationLayer, true, 10, null);
					}
					break;
				}
			}
		}
		// Reached only on refused clicks, since the valid path returns earlier; it hides any
		// pulsing glow under the button.
		PulsingGlowSprite componentInChildren = base.gameObject.GetComponentInChildren<PulsingGlowSprite>();
		if (componentInChildren)
		{
			componentInChildren.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// On a successful lookup, the cached alliance profile picks between the alliance tab and the
	/// join tab; any failure falls back to the join tab.
	/// </summary>
	public void OnAllianceUserCallback(Value result)
	{
		if (result["success"].AsBoolean)
		{
			AllianceUserData userData = RalveRen.Instance.GetAllianceController().GetAllianceCacheProfile().UserData;
			if (userData.inAlliance)
			{
				AllianceHub.Show(BaseAllianceHUB.AllianceTabType.Alliance);
			}
			else
			{
				NotInAllianceHub.Show(BaseAllianceHUB.AllianceTabType.Join);
			}
		}
		else
		{
			NotInAllianceHub.Show(BaseAllianceHUB.AllianceTabType.Join);
		}
	}

	/// <summary>
	/// Both store helpers open the store focused on a single currency reward of rank 1; they differ
	/// only in where the ID comes from.
	/// </summary>
	public void OnGotoCurrencyStore(string currencyType)
	{
		Reward item = new Reward
		{
			Type = "Currency",
			ID = currencyType,
			Rank = 1
		};
		StoreHub.Show(item);
	}

	public void OnGotoEnergyStore(string energyType)
	{
		Reward item = new Reward
		{
			Type = "Currency",
			ID = energyType,
			Rank = 1
		};
		StoreHub.Show(item);
	}
}
