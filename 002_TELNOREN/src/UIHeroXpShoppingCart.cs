/*
 * Shows the XP items queued for a hero's level-up as a scrolling grid of icons, rebuilt from the
 * level-up controller's inventory whenever cart-related events arrive. Setup must run first: it
 * caches the app, prototype database and controller, registers for six events and hides the panel,
 * and Teardown detaches the same six. HandleEvent routes each event to a visibility change, a grid
 * rebuild or a scroll. Tapping an icon asks the controller to set that item's cart count to zero,
 * and a rebuild removes any icon whose count is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIHeroXpShoppingCart : MonoBehaviour, IEventListener
{
	[SerializeField]
	private UIGrid		Grid;

	[SerializeField]
	private UIScrollView ScrollView;

	[SerializeField]
	private UILabel		Text;

	private string		_characterProtoId;
    private RalveRen _app;
	private HeroLevelUpUC _uiController;
	private ProtoDBManager _protoDB;

    public void Setup(RalveRen app, ProtoDBManager protoDB, CharacterInstance c)
    {
		_app = app;
		_protoDB = protoDB;
		_uiController = _app.GetHeroLevelUpController ();
		Text.text = _app.GetLocalizationManager().T("tf_xp_empty"); // Set default text.
		_characterProtoId = c.ProtoID;

		_app.GetEventManager().AddListener(this, UIHeroProfileEvents.LEVEL_UP_SCREEN_TOGGLE);
		_app.GetEventManager().AddListener(this, UIHeroProfileEvents.LEVEL_UP_XP_APPLIED);
		_app.GetEventManager().AddListener(this, UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_ADDED);
		_app.GetEventManager().AddListener(this, UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_REMOVED);
		_app.GetEventManager().AddListener(this, UIHeroProfileEvents.LEVEL_UP_GLOBAL_UPDATED);
		_app.GetEventManager().AddListener(this, UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_UPDATED);
		SetVisible(false); 
    }

    public void Teardown()
    {		
        _app.GetEventManager().DetachListener(this, UIHeroProfileEvents.LEVEL_UP_SCREEN_TOGGLE);
        _app.GetEventManager().DetachListener(this, UIHeroProfileEvents.LEVEL_UP_XP_APPLIED);
        _app.GetEventManager().DetachListener(this, UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_ADDED);
        _app.GetEventManager().DetachListener(this, UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_REMOVED);
        _app.GetEventManager().DetachListener(this, UIHeroProfileEvents.LEVEL_UP_GLOBAL_UPDATED);
		_app.GetEventManager().DetachListener(this, UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_UPDATED);

		_characterProtoId = null;
		_protoDB = null;
		_app = null;
    }

	/// <summary>
	/// Sets the visibility of the shopping cart through the alpha of its panel.
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public void SetVisible(bool enable)
    {
		// Hiding works through the panel's alpha, so the object stays active and keeps receiving
		// events while it is invisible.
		GetComponent<UIPanel> ().alpha = enable ? 1.0f : 0.0f;
    }

    public void UpdateShoppingCart()
    {
		foreach (var inventoryItem in _uiController.InventoryXpItem)
		{
			// Grid children are looked up by the name "Item: " plus the XP prototype ID, so an
			// existing icon is reused instead of being recreated on every rebuild.
			Transform shoppingCartItem = Grid.transform.FindChild("Item: " + inventoryItem.Key);
			if (inventoryItem.Value.ShoppingCartCount == 0)
			{
				if (shoppingCartItem != null)
				{
					Grid.RemoveChild(shoppingCartItem);
					// DestroyImmediate, unlike Destroy, removes the child at once, so Reposition
					// and any later child count in this same pass no longer see it.
					GameObject.DestroyImmediate(shoppingCartItem.gameObject);
				}
				continue;
			}
			// An item with a nonzero count gets an icon the first time it is seen; later rebuilds
			// only refresh the selection state of the existing icon.
			if (shoppingCartItem == null)
			{
				shoppingCartItem = CreateXpItem(inventoryItem);
			}
			if (shoppingCartItem != null)
			{
				ItemRewardIconHub xpFrag = shoppingCartItem.GetComponent<ItemRewardIconHub>();
				xpFrag.SelectItem(inventoryItem.Value.IsSelected);
			}
		}

		// The hint text switches between the empty-cart message and the tap-to-deselect prompt.
		if (_uiController.IsShoppingCartEmpty())
		{
			Text.text = _app.GetLocalizationManager().T("tf_xp_empty");
		}
		else
		{
			Text.text = _app.GetLocalizationManager().T("tf_tap_deselect");
		}
		
		// Repositioning after all adds and removals closes the gaps left by destroyed icons before
		// the scroll view updates its position.
		Grid.Reposition();
		ScrollView.UpdatePosition();
    }

	private Transform CreateXpItem(KeyValuePair<string,XpItemData> xpItem)
	{
		XPItemPrototype xpProto = _protoDB.GetPrototype<XPItemPrototype>(xpItem.Key);
		ItemRewardIconHub fragHub = Helpers.CreateXPItemUIElement(
            _app, 
            Grid, 
            xpProto, 
            xpItem.Value.ShoppingCartCount,
            Helpers.ElementFragmentSize._95);
		XpItemHub xpHub = fragHub.gameObject.GetComponent<XpItemHub>();
		xpHub.Setup(_app.GetEventManager(), delegate(string protoID, UILabel label) {
			label.text = xpItem.Value.ShoppingCartCount.ToString();
		});
		// AddMissingComponent reuses a UIButton already on the icon if there is one; its click
		// handler sets this item's cart count to zero for the current hero through the controller.
		UIButton overlayButton = fragHub.gameObject.AddMissingComponent<UIButton>();
		if (overlayButton != null)
		{
			EventDelegate.Add(overlayButton.onClick, delegate() { 
                _uiController.UpdateXpItemShoppingCartCount(_characterProtoId, fragHub.ProtoID, 0);
			});
			Helpers.AddDragable(fragHub.gameObject);
		}
		return fragHub.transform;
	}

    public bool HandleEvent(IEvent evt)
    {
        switch (evt.GetName())
        {
            case UIHeroProfileEvents.LEVEL_UP_SCREEN_TOGGLE:
				// The toggle event carries a bool payload; any other payload type throws on this
				// cast.
				SetVisible((bool)evt.GetData());
                break;
		case UIHeroProfileEvents.LEVEL_UP_XP_APPLIED:
		case UIHeroProfileEvents.LEVEL_UP_GLOBAL_UPDATED:
		case UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_UPDATED:
			UpdateShoppingCart();
			// The event data is read as the XP prototype ID to scroll to; a payload that is not a
			// string becomes null and normally matches no icon, so the view does not scroll.
			ScrollTo(evt.GetData() as string);
			break;
        case UIHeroProfileEvents.LEVEL_UP_SHOPPINGCART_REMOVED:
            UpdateShoppingCart();
			// After a removal, the view scrolls to whichever icon is now last in the grid.
			ScrollToLast();
            break;
        }
        return false;
    }

	IEnumerator DragToEnd()
	{
		yield return TimeCache.WaitForSeconds(0.15f);
		ScrollView.SetDragAmount(0.0f, 1.0f, false);
	}

	private void ScrollTo(string xpProtoId)
	{
		int index = GetIndexInGridForXpProtoID(xpProtoId);
		if (index >= 0)
		{
			// Integer division turns the grid index into a row, and any row after the first is
			// moved one row further; with maxPerLine 4 and 10 icons, index 9 gives row 2, moved to
			// 3, an offset of 3 cell heights over a total of 3, so a drag amount of 1, while index
			// 5 gives 2 of 3 and index 2 gives 0.
			float lineIndex = Mathf.Max(0, index / Grid.maxPerLine);
			if (lineIndex > 0)
			{
				lineIndex += 1;
			}
			float scrollOffset = lineIndex * Grid.cellHeight;
			float totalHeightGrid = GetTotalHeightGrid();
			ScrollView.SetDragAmount(0.0f, scrollOffset / totalHeightGrid, false);
		}
	}
	private void ScrollToLast()
	{
		// An empty grid has no last icon, so nothing scrolls.
		if (Grid.transform.childCount <= 0)
			return;

		Transform item = Grid.transform.GetChild(Grid.transform.childCount - 1);
		ItemRewardIconHub hub = item.GetComponent<ItemRewardIconHub>();
		if (hub != null)
		{
			ScrollTo(hub.ProtoID);
		}
	}


	private float GetTotalHeightGrid()
	{
		float totalHeight = 0.0f;
		// The row count is a ceiling division written as (children - 1) / maxPerLine + 1; 10
		// children at 4 per line give 3 rows, and because C# division truncates toward zero, an
		// empty grid with maxPerLine above 1 still counts as one row.
		float lineIndex = Mathf.Max(0, (Grid.gameObject.transform.childCount - 1) / Grid.maxPerLine + 1);
		totalHeight = lineIndex * Grid.cellHeight;
		
		return totalHeight;
	}

	private int GetIndexInGridForXpProtoID(string protoId)
	{
		int index = 0;
		// Position is counted in transform child order; every child is expected to carry an
		// ItemRewardIconHub, and a result of -1 means the ID is not in the grid.
		foreach(Transform t in Grid.transform) {
			ItemRewardIconHub hub = t.GetComponent<ItemRewardIconHub>();
			if (hub.ProtoID == protoId)
			{
				return index;
			}
			index +=1;
		}
		return -1;
	}
}
