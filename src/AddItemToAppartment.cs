/*
 * Finds the apartment whose settings equal apartment. It then adds Item to the inventory of the
 * prop whose settings equal props, or to a random prop when props is null.
 */
using System;
using System.Linq;
using UnityEngine;

public class AddItemToAppartment : QuestAction
{
	public ApartmentSettings 	apartment;
	public PropsSettings		props;
	public InventoryItemBase	Item;

	public override void Run ()
	{
		var ap = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings.Equals(apartment));
		if(props == null)
		{
			Misc.RandomElement(ap.GetProps()).Inventory.Add(Item);
		}
		else 
		{
			ap.GetProps().FirstOrDefault(p => p.m_Settings.Equals(props)).Inventory.Add(Item);
		}
	}
}
