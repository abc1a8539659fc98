/*
 * Adds Item to the sale list of the dealer for the current chapter, finding that NPC in the scene
 * by its data asset name.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class AddNpcSaleItem : QuestAction 
{
	public InventoryItemBase Item;
	public int CountU;

	/// <summary>
	/// Maps each chapter to the dealer's NPCData name. A chapter missing from this map makes the
	/// indexer in Run throw KeyNotFoundException.
	/// </summary>
	private Dictionary<ChaptersSettings.Chapters, string> m_DealerDataNames = new Dictionary<ChaptersSettings.Chapters, string>()
	{
		{ ChaptersSettings.Chapters.Main, "Fat_Dealer" },
		{ ChaptersSettings.Chapters.BlissfulSleep, "Fat_Dealer_dlc" }
	};

	public override void Run ()
	{
		string dealerName = m_DealerDataNames[BalanceSingleton<ChaptersSettings>.instance.CurrentChapter];
		Npc dealer = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault(n => n.Data.name.Equals(dealerName));
		if(dealer)
		{
			// A CountU above zero is passed as an explicit count; zero or a negative value uses
			// the single-argument Add.
			if(CountU > 0)
				dealer.SaleItems.Add(Item, CountU);
			else dealer.SaleItems.Add(Item);
		} else
		{
			Debug.LogError("AddNpcSaleItem can't find " + dealerName);
		}
	}
}
