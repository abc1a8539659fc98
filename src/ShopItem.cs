/*
 * A balance-configured shop item with a name, price, size and prefab, plus a runtime stock count
 * that is not serialized. Install uses up a stocked unit when one exists. Otherwise it reports a
 * BuyPropsCondition to QuestManager and charges m_Price in money. Return adds one unit back, and
 * Clear empties the stock.
 */
using UnityEngine;

public class ShopItem : BalanceObject
{
	public enum ItemSize
	{
		Small,
		Middle,
		Big
	}

	[FullInspector.InspectorName("Название")]
	public readonly string m_Name;

	[FullInspector.InspectorName("Цена")]
	public readonly int m_Price;

	public readonly ItemSize m_Size;
	public readonly GameObject m_Prefab;
	public readonly Texture Texture;
	public readonly float RentAddition;

	public int count { get { return m_Count; } }

	[FullInspector.NotSerialized]
	private int m_Count;

	public void Install()
	{
		if (m_Count > 0)
		{
			m_Count--;
		}
		else
		{
			BehaviourSingleton<QuestManager>.instance.InvokeCondition<BuyPropsCondition>(new object[] { this });
			BehaviourSingleton<Funds>.instance.BuyFurniture(m_Price, m_Name, InventoryItemBase.CurrencyInShop.Money);
		}
	}

	public void Return()
	{
		m_Count++;
	}

	public void Clear()
	{
		m_Count = 0;
	}
}
