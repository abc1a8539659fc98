/*
 * Completes when an event names an apartment whose settings equal ApartmentSettings.
 */
using UnityEngine;

public class ApartmentEmpty : QuestCondition
{
	public readonly ApartmentSettings ApartmentSettings;

	public bool CheckCondition(Apartment apartment)
	{
		return apartment.m_Settings.Equals (ApartmentSettings);
	}
}
