/*
 * Calls MoveOut on the apartment whose settings equal apartment.
 */
using System.Linq;

public class MoveoutApartment : QuestAction
{
	public ApartmentSettings apartment;

	public override void Run ()
	{
		var apart = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings.Equals(apartment));
		apart.MoveOut();
	}
}
