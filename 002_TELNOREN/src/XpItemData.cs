/*
 * Tracks one XP item by proto ID: how many are owned, how many are in the cart, and whether it is
 * selected.
 */
using UnityEngine;
public class XpItemData
{
	public int TotalCount;

	public int ShoppingCartCount;

	public string ProtoId;

	public bool IsSelected;

	public int GetRemainingCount()
	{
		return this.TotalCount - this.ShoppingCartCount;
	}
}
