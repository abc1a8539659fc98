/*
 * Completes when a rental matches ApartmentU and NpcU, each matching anything when unset.
 */
using UnityEngine;

public class RentApartmentCondition : QuestCondition
{
	public readonly ApartmentSettings	ApartmentU;
	public readonly NPCData	NpcU;

	public bool CheckCondition(Apartment apartment, Npc npc)
	{
		return ((ApartmentU == null || ApartmentU.Equals (apartment.m_Settings)) &&
			(NpcU == null || NpcU.Equals (npc.Data)));
	}
}
