/// <summary>
/// Completes on an event for the apartment with SettingsU, or for any apartment when unset.
/// </summary>
public class RepairApartmentCondition : QuestCondition
{
	public readonly ApartmentSettings SettingsU;

	public bool CheckCondition(Apartment apartment)
	{
		return SettingsU == null || apartment.m_Settings.Equals (SettingsU);
	}
}
