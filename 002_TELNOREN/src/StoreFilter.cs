/*
 * Base component for store filters; a subclass orders a given product list and returns a yes-or-no
 * decision for each product.
 */
using UnityEngine;
using System.Collections.Generic;
public abstract class StoreFilter : MonoBehaviour
{
	public abstract void SortProducts(List<StoreManager.StoreProduct> products);
	public abstract bool ProcessProduct(StoreManager.StoreProduct product);
}
