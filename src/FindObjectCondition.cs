/*
 * Completes when Item, compared by name, is found in a searchable prop; ApartmentU and PropsU
 * narrow where, and each matches anything when unset.
 */
using System;

public class FindObjectCondition : QuestCondition
{
	public readonly InventoryItemBase	Item;

	public readonly ApartmentSettings	ApartmentU;

	public readonly PropsSettings PropsU;

	public bool CheckCondition(Apartment apartment, SearchableProps props, InventoryItem item)
	{
		return Item.name.Equals (item.name) &&
			(ApartmentU == null || ApartmentU.Equals (apartment.m_Settings)) &&
			(PropsU == null || PropsU.Equals (props.m_Settings));
	}
}
