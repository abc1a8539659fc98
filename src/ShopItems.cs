/*
 * A balance object holding the item array that ShopWindow builds its cells from.
 */
using UnityEngine;

	public class ShopItems : BalanceObject
	{
		public readonly InventoryItemBase[] Items;
	}
