/*
 * Matches a searched apartment and prop against optional filters; a null ApartmentU or PropsU
 * accepts any value.
 */
using UnityEngine;
using FullSerializer;

public class SearchApartmentCondition : QuestCondition
{
	public readonly ApartmentSettings	ApartmentU;
	public readonly PropsSettings		PropsU;

	public bool CheckCondition (Apartment apartment, SearchableProps props)
	{
		return
			(ApartmentU == null || ApartmentU.Equals(apartment.m_Settings)) &&
			(PropsU == null || PropsU.Equals(props.m_Settings));
	}
}
