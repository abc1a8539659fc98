/*
 * Moves Candidate into an apartment, either through ForceRent on the candidate or through Rent on
 * the apartment.
 */
using System.Linq;
using UnityEngine;

public class MoveinNpc : QuestAction
{
	public NPCData Candidate;
	public NPCData OwnerU;
	public ApartmentSettings ApartmentU;
	public bool Force;

	public override void Run()
	{
		Apartment owned = null;
		Npc[] npcs = Npc.GetAllNpcs();
		// OwnerU's apartment wins when both OwnerU and ApartmentU are set. When neither is set,
		// owned stays null and the action only logs an error.
		if(OwnerU != null)
		{
			owned = npcs.Where(n => n.Data.Equals(OwnerU)).Select(n => n.apartment).FirstOrDefault();
		} else if(ApartmentU != null)
		{
			owned = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings.Equals(ApartmentU));
		}
		Npc candidate = npcs.FirstOrDefault(n => n.Data.Equals(Candidate));
		if(owned == null || candidate == null)
		{
			Debug.LogError("can't find npc or apartment");
			return;
		}
		// Force makes the candidate take the apartment; otherwise the apartment's Rent handles the
		// move.
		if(Force)
		{
			candidate.ForceRent(owned);
		}
		else 
		{
			owned.Rent(candidate);
		}
	}

}
