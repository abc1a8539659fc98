/*
 * Finds the roomer whose data equals Npc and hands Items to Misc.Modify. Each time the lambda
 * runs, it puts the item into a random prop from that roomer's apartment.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AddItemsToNpcApartment : QuestAction 
{
	public NPCData					Npc;
	public PropsSettings			PropsU;
	public List<InventoryItemBase>	Items;
	
	public override void Run ()
	{
		var npc = Apartment.GetAllRoomers().FirstOrDefault(n => n.Data.Equals(Npc));
		if(npc)
		{
			// With PropsU null every prop qualifies; otherwise only props whose settings equal
			// PropsU do.
			var props = npc.apartment.GetProps().Where(p => PropsU == null || PropsU.Equals(p.m_Settings));
			Misc.Modify(Items, item => 
			{
				Misc.RandomElement(props).Inventory.Add(item);
			});
		} else
			Debug.LogError("can't found npc");
	}
}
