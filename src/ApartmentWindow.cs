/*
 * Fills the apartment info window from an Apartment's current state, then shows it. Repairing
 * apartments show no details, and broken ones show a repair request. Repaired apartments list each
 * roomer, or show an empty notice, plus the upkeep costs.
 */
using UnityEngine;
using UnityEngine.UI;


public class ApartmentWindow: MonoBehaviour
{
    public Text m_Title;
    public Text[] m_Roomers;
    public Text m_Rent;
    public Text m_Costs;
    
	public void Show (Apartment apartment)
	{
        m_Title.text = apartment.m_Settings.m_Label;
        // Both roomer lines are reset first so that text from a previously shown apartment does
        // not remain.
        m_Roomers[0].text = string.Empty;
        m_Roomers[1].text = string.Empty;
        if (!apartment.repaired)
        {
            if (apartment.repairing)
            {
                m_Rent.text = string.Empty;
                m_Costs.text = string.Empty;
            } 
            else 
            {
                m_Roomers[0].text = LC.T(ui.k.RequestRepair);
                m_Rent.text = string.Empty;
                m_Costs.text = string.Empty;
            }
        }
        else 
        {
            if (apartment.rented)
            {
                m_Rent.text = string.Empty;
                var index = 0;
                foreach (var npc in apartment.roomers)
                {
                    // Each line formats the roomer's name, localised job and loyalty, truncated to
                    // an int.
                    m_Roomers[index].text = string.Format(LC.T(ui.k.RoomerFormat), npc.GetName(), LC.T(npc.Job.SreId, false), (int)npc.Stats.Loyalty);
                    ++index;
                }
            }
            else 
            {
                m_Roomers[0].text = LC.T(ui.k.EmptyApartment);
                m_Rent.text = string.Empty;
            }
            m_Costs.text = string.Format(LC.T(ui.k.ApartmentCosts), apartment.costs);
        }
        gameObject.SetActive(true); 
	}
}
