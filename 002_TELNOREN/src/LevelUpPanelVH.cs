/*
 * Shows the hero's XP items in a sortable table, lets the player put them into a level-up shopping
 * cart, and slides the panel in and out of view. A "LevelUpButton" event opens the panel, or, when
 * it is already open, applies the cart through HeroLevelUpUC and closes it. Inventory events
 * rebuild the item rows. Opening and closing both raise "LevelUpToggle", which LevelUpWidgetVH
 * uses to reset its cart and button state. Setup must run before any event arrives, and Teardown
 * detaches the listeners and destroys the rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelUpPanelVH : MonoBehaviour, IEventListener
{
	[SerializeField]
	private UIScrollView xpScrollView;
	[SerializeField]
	private UITable xpItemTable;

	/// <summary>
	/// XpItemHub components of the current table rows; null after ClearXPItems until the next
	/// rebuild.
	/// </summary>
	private List<XpItemHub> _xpItems;
	/// <summary>
	/// Damage type whose XP items CustomSort puts first; it starts as the hero's own type and the
	/// SortFor methods change it.
	/// </summary>
	private BattleManager.DamageType _sortingDamageType;

	private EventManager _eventManager;
	private HeroLevelUpUC _heroLevelUpController;
	private LocalizationManager _localizationManager;
	private ProtoDBManager _protoDB;

	private string _characterProtoId;

	/// <summary>
	/// Local positions the panel tweens between; Setup also places the panel at ClosePosition.
	/// </summary>
	[SerializeField] private UnityEngine.Vector3 OpenPosition = new UnityEngine.Vector3(-414f, -141f, 0.0f);
	[SerializeField] private UnityEngine.Vector3 ClosePosition = new UnityEngine.Vector3(500f, -141f, 0.0f);
	[SerializeField]
	private UILabel autoSelectLabel;

	[SerializeField]
	private UILabel characterName;
	[SerializeField]
	private UILabel characterSubname;
	[SerializeField]
	private UISprite classSprite;
	[SerializeField]
	private UILabel noXPLabel;

	/// <summary>
	/// True after AutoSelect has filled the cart, so the next AutoSelect press clears it instead; a
	/// "RemovedToShoppingCart" event sets it back to false.
	/// </summary>
	private bool _clearAutoSelect;


	public void Setup(CharacterInstance c, ProtoDBManager protoDB, LocalizationManager localizationManager, 
		EventManager eventManager, HeroLevelUpUC heroLevelUpController, HeroStatsUC statController)
	{
		_protoDB = protoDB;
		_localizationManager = localizationManager;
		_eventManager = eventManager;
		_heroLevelUpController = heroLevelUpController;
		_characterProtoId = c.ProtoID;

		// Starts hidden; the first "LevelUpButton" event opens it through SetScreenState.
		gameObject.SetActive(false);

		autoSelectLabel.text = localizationManager.T("tf_herolevel_autoselect_button");

		_eventManager.AddListener(this, "LevelUpButton");
		_eventManager.AddListener(this, "RemovedToShoppingCart");
		_eventManager.AddListener(this, "AddedToInventoryPanel");
		_eventManager.AddListener(this, "RemovedToInventoryPanel");

		_sortingDamageType = _heroLevelUpController.GetDamageType(_characterProtoId);

		// Reposition orders the rows with CustomSort and then calls OnTableReposition, so every
		// re-sort also snaps the scroll view back to its start.
		xpItemTable.onCustomSort = CustomSort;
		xpItemTable.onReposition = OnTableReposition;

		transform.localPosition = ClosePosition;

		characterName.text = localizationManager.T(statController.GetHeroName(c));
		characterSubname.text = localizationManager.T(statController.GetHeroSubName(c));

		classSprite.spriteName = UIAnimationUtils.DamageTypeToSprite[c.GetDamageType()];
	}

	/// <summary>
	/// Destroys the old rows and creates one per inventory XP item with a remaining count above
	/// zero. Each row updates its label through OnXPFragmentChanged and calls OnXpItemClick when
	/// tapped.
	/// </summary>
	private void RebuildXPDisplay()
	{
		ClearXPItems();
		_xpItems = new List<XpItemHub>();
		
		bool hasXp = false;
		bool findFTUEelement = false;
		bool found = false;

		foreach (var xpPair in _heroLevelUpController.InventoryXpItem)
		{
			if (xpPair.Value.GetRemainingCount() == 0)
			{
				continue;
			}
			hasXp = true;
			XPItemPrototype xpItemPrototype = _protoDB.GetPrototype<XPItemPrototype>(xpPair.Key);

			ItemRewardIconHub fragHub = Helpers.CreateXPItemUIElement(
				RalveRen.Instance, xpItemTable, xpItemPrototype, 
				xpPair.Value.GetRemainingCount(),
				Helpers.ElementFragmentSize._95, true);

			XpItemHub xpItem = fragHub.gameObject.GetComponent<XpItemHub>();
			xpItem.Setup(_eventManager, OnXPFragmentChanged);

			UIButton iconButton = fragHub.gameObject.AddMissingComponent<UIButton>();
			if (iconButton != null)
			{
				EventDelegate.Add(iconButton.onClick, delegate { OnXpItemClick(fragHub.ProtoID); });
				Helpers.AddDragable(iconButton.gameObject);
			}

			_xpItems.Add(xpItem);

			// found is recomputed for each item, so only the common XP item can start the level-up
			// FTUE, and findFTUEelement limits it to one highlight per rebuild.
			found = fragHub.ProtoID == "proto_xpitem_xpcommon1";

			if (!findFTUEelement && !RalveRen.Instance.GetProfile().ProfileData.HasSeen(FTUESeenFlags.LevelUp) && found)
			{
				findFTUEelement = true;
				// When TryMarkAsTempSeen returns false, the highlight and popup are skipped for
				// this item.
				bool result = !RalveRen.Instance.GetProfile().ProfileData.TryMarkAsTempSeen("ClickOnXpElement", RalveRen.Instance.GetTrackingManager());
				if (result)
				{
					continue;
				}

				// The highlight's click does the same as a normal tap and then closes the FTUE
				// popup.
				UIHighlight highlight = fragHub.GetIcon().gameObject.AddComponent<UIHighlight>();
				highlight.highlightName = "XPItemIconButton";
				UIHighlightControllerParams param = new UIHighlightControllerParams()
				{
					eventManager = RalveRen.Instance.GetEventManager(),
					highlight = highlight,
					size = new Vector2(200, 200),
					clickCallback = () =>
					{
						OnXpItemClick(fragHub.ProtoID);
						RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(ImportantFTUEUIController.CloseImportantFTUEPopup));
					}
				};
				
				string message = RalveRen.Instance.GetLocalizationManager().T("ftue_popupwindow_levelup_desc");

				ImportantFTUEUIController.Show(message, UIWidget.Pivot.Bottom);

				RalveRen.Instance.GetUIManager().MakeHighlightCurrent(143, UIHighlightController.UIKey, param);
			}
		}

		// The "no XP" label shows when every item was skipped or the inventory is empty.
		noXPLabel.gameObject.SetActive (!hasXp);

		if (hasXp)
		{
			xpItemTable.Reposition();
		}
	}

	/// <summary>
	/// Callback given to each XpItemHub; it rereads the remaining count from the controller's
	/// inventory, so protoID must be a key there.
	/// </summary>
	private void OnXPFragmentChanged(string protoID, UILabel label)
	{
		int remainingXP = _heroLevelUpController.InventoryXpItem[protoID].GetRemainingCount();
		label.text = remainingXP.ToString();
	}

	/// <summary>
	/// Destroys the table's child objects and lets each hub tear down before the list is dropped.
	/// </summary>
	private void ClearXPItems()
	{
		FrameworkHelpers.ClearChildrenUnderRootObject(xpItemTable.transform);
		if (_xpItems != null)
		{
			for (int i = 0; i < _xpItems.Count; ++i)
			{
				XpItemHub xpItem = _xpItems[i];
				xpItem.Teardown();
			}
			_xpItems.Clear();
			_xpItems = null;
		}
	}

	/// <summary>
	/// The event manager reference is kept because detaching needs it; the other references are
	/// nulled.
	/// </summary>
	public void Teardown()
	{
		_protoDB = null;
		_localizationManager = null;
		_heroLevelUpController = null;

		_eventManager.DetachListener(this, "LevelUpButton");
		_eventManager.DetachListener(this, "AddedToInventoryPanel");
		_eventManager.DetachListener(this, "RemovedToInventoryPanel");
		_eventManager.DetachListener(this, "RemovedToShoppingCart");

		ClearXPItems();
	}

	private void OnTableReposition()
	{
		xpScrollView.ResetPosition();
	}

	/// <summary>
	/// Rows of the same damage type sort by XPValue, lowest first. Otherwise a row matching
	/// _sortingDamageType goes first, and two non-matching types fall back to enum order. With B
	/// preferred, A/100, B/50 and C/10 sort as B/50, A/100, C/10.
	/// </summary>
	private int CustomSort(Transform xTransform, Transform yTransform)
	{
		var x = xTransform.GetComponent<ItemRewardIconHub>();
		var y = yTransform.GetComponent<ItemRewardIconHub>();

		XPItemPrototype xpItemX = _heroLevelUpController.GetXPItemPrototype(x.ProtoID);
		XPItemPrototype xpItemY = _heroLevelUpController.GetXPItemPrototype(y.ProtoID);

		if (xpItemX.DamageType == xpItemY.DamageType)
		{
			return xpItemX.XPValue < xpItemY.XPValue ? -1 : 0;
		}

		if (xpItemX.DamageType == _sortingDamageType)
		{
			return -1;
		}

		if (xpItemY.DamageType == _sortingDamageType)
		{
			return 1;
		}

		return xpItemX.DamageType > xpItemY.DamageType ? 1 : -1;
	}

	public void OnCloseButton()
	{
		SetScreenState(false);
	}

	/// <summary>
	/// Opening activates the object first, so the rebuilt rows and the tween run on an active
	/// object. Closing resets the cart and deactivates the object only when the tween finishes.
	/// </summary>
	private void SetScreenState(bool open)
	{
		if (open)
		{
			gameObject.SetActive(open);
		}

		_eventManager.TriggerEvent(new ObjectEvent("LevelUpToggle", open));
		if (!open)
		{
			_heroLevelUpController.ResetShoppingCart(_characterProtoId);
		}
		else
		{
			RebuildXPDisplay();
		}

		TweenPosition tween = TweenPosition.Begin(this.gameObject, 0.14f, 
			open ? OpenPosition : ClosePosition);
		// Removes a deactivate callback left by an earlier close tween, so reopening during a
		// close doesn't hide the panel when that tween completes.
		tween.onFinished.Clear();
		if (!open)
		{
			tween.SetOnFinished(delegate {
				this.gameObject.SetActive(false);
			});
		}
	}

	private void TryApplyXP()
	{
		// Applies the cart only if the controller says it can be afforded; the caller closes the
		// panel either way.
		if (_heroLevelUpController.CanAffordShoppingCart(_characterProtoId))
		{
			_heroLevelUpController.ApplyXPToCharacter(_characterProtoId);
		}
	}

	public bool HandleEvent(IEvent evt)
	{
		switch (evt.GetName())
		{
			case "LevelUpButton":
				// An open panel applies the cart and closes; a hidden one opens.
				if (this.gameObject.activeSelf)
				{
					TryApplyXP();
					this.SetScreenState(false);
				}
				else
				{
					this.SetScreenState(true);
				}
				break;
			case "AddedToInventoryPanel":
			case "RemovedToInventoryPanel":
				RebuildXPDisplay();
				break;
			case "RemovedToShoppingCart":
				_clearAutoSelect = false;
				autoSelectLabel.text = _localizationManager.T("tf_herolevel_autoselect_button");
				break;
		}
		return false;
	}

	private void OnXpItemClick(string xpItemProtoId)
	{
		LocalizationManager localization = RalveRen.Instance.GetLocalizationManager();
		HeroLevelUpUC uiController = RalveRen.Instance.GetHeroLevelUpController();
		// Heroes with no XP left to gain get an info popup, and nothing is added.
		if (uiController.XPToMaxLevel(_characterProtoId) <= 0)
		{
			Helpers.QueueConfirmPopup(localization.T("tf_herolevel_maxlevel"), localization.T("tf_cant_apply_any"),
				delegate(PopupBehaviour _popup)
				{
					_popup.Close();
				},
				localization.T("tf_continue"), null, null, false, false, 0);
			return;
		}

		int countOwned = uiController.InventoryXpItem[xpItemProtoId].GetRemainingCount();
		//Skip selecting a xpitem quantity if only one remains to max level.
		int count =
			Mathf.Min(countOwned,
				uiController.GetQuantityToMaxLevel(_characterProtoId, xpItemProtoId) -
				uiController.InventoryXpItem[xpItemProtoId].ShoppingCartCount);
		if (count == 1)
		{
			RalveRen.Instance.GetProfile().ProfileData.TryMarkAsTempSeen("XPAmountSelectFTUE", RalveRen.Instance.GetTrackingManager());
			if (count <= countOwned)
			{
				// When the controller reports IsWastingHalfXpItem, a confirm popup adds the item
				// only if the player presses Continue.
				if (uiController.IsWastingHalfXpItem(_characterProtoId, xpItemProtoId))
				{
					Helpers.QueueConfirmPopup(localization.T("tf_herolevel_maxlevel"), localization.T("tf_cant_apply_all_wasting_xp"),
						delegate(PopupBehaviour _popup)
						{
							uiController.UpdateXpItemShoppingCartCount(_characterProtoId, xpItemProtoId, 1 + uiController.InventoryXpItem[xpItemProtoId].ShoppingCartCount);
							_popup.Close();
						},
						localization.T("tf_continue"),
						delegate(PopupBehaviour _popup) { _popup.Close(); }, localization.T("tf_cancel"), false, true, 0);
				}
				else
				{
					uiController.UpdateXpItemShoppingCartCount(_characterProtoId, xpItemProtoId,
						1 + uiController.InventoryXpItem[xpItemProtoId].ShoppingCartCount);
				}
			}
		}
		else
		{
			LevelUpApplyVH.Show(_characterProtoId, xpItemProtoId, this);
		}
	}

	/// <summary>
	/// Each SortFor method changes the preferred damage type and re-sorts the table through
	/// CustomSort.
	/// </summary>
	public void SortForStriker()
	{
		_sortingDamageType = BattleManager.DamageType.DamageTypeC;
		xpItemTable.Reposition();
	}

	public void SortForController()
	{
		_sortingDamageType = BattleManager.DamageType.DamageTypeA;
		xpItemTable.Reposition();
	}

	public void SortForBruser()
	{
		_sortingDamageType = BattleManager.DamageType.DamageTypeB;
		xpItemTable.Reposition();
	}

	/// <summary>
	/// The first press asks the controller to fill the cart and, if anything was chosen, relabels
	/// the button as a clear button; the next press resets the cart.
	/// </summary>
	public void AutoSelect()
	{
		if (_clearAutoSelect)
		{
			_heroLevelUpController.ResetShoppingCart(_characterProtoId);
			return;
		}
		Dictionary<string, int> result = _heroLevelUpController.AutoSelect(_characterProtoId);
		if (result.Count > 0)
		{
			_clearAutoSelect = true;
			autoSelectLabel.text = _localizationManager.T("tf_herolevel_clear_autoselect_button");
		}
	}
}
