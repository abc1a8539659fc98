/*
 * Finds the apartment matching apartment, then the child SearchableProps matching props, and calls
 * TryToBroke on it. If no match is found at either step, nothing happens.
 */
using UnityEngine;
using System.Linq;

public class BokeProps : QuestAction 
{
	public ApartmentSettings 	apartment;
	public PropsSettings		props;
	
	public override void Run ()
	{
		var ap = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings.Equals(apartment));
		if(ap != null)
		{
			var pr = ap.GetComponentsInChildren<SearchableProps>().FirstOrDefault(s => s.m_Settings.Equals(props));
			if(pr != null)
			{
				pr.TryToBroke();
			}
		}
	}
}
