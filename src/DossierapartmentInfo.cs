/*
 * One row of the dossier index for an apartment, showing its label, repair cost, current roomers
 * and an action panel. Update re-evaluates the row every frame, and the roomer list is rebuilt
 * only when the set of roomers changes. The button rents the apartment when it can. Otherwise, for
 * a broken apartment, it asks for confirmation and repairs, closing the book when the repair
 * succeeds.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class DossierApartmentInfo : MonoBehaviour {
    public GameObject m_ShortPanel;
    public Text m_ShortApartmentName;

    public GameObject m_LongPanel;

    public Text m_Action;
    public GameObject m_Price;
    public Text m_PriceText;

    public Button m_ActionButton;

    public GameObject m_RepairIcon;
    public GameObject m_RentIcon;

    public ListView m_NpcInfos;

    private Apartment m_Apartment;
    /// <summary>
    /// Roomers shown last time, kept to detect changes.
    /// </summary>
    private List<Npc> m_Npcs = new List<Npc>();

    public void SetApartment(Apartment apartment) {
        m_Apartment = apartment;
        m_ShortApartmentName.text = apartment.m_Settings.m_Label;
        m_PriceText.text = m_Apartment.m_Settings.m_RepairCost.ToString();
        UpdateState();
    }

    public Apartment GetApartment() {
        return m_Apartment;
    }

    public void OnButtonClick() {
        // Renting is checked before repairing, the same priority that UpdateState uses for the
        // label.
        if (m_Apartment.CanRent()) {
            m_Apartment.TryRent();
        } else if (m_Apartment.IsBroken()) {
            string info = string.Format(LC.T(140000), m_Apartment.number, m_Apartment.m_Settings.m_RepairCost);
            MessageBox.Show(info, ok => {
                // The book closes only when the player confirms and TryRepair reports success.
                if (ok && m_Apartment.TryRepair()) {
                    BehaviourSingleton<Book>.instance.Show(false);
                }
            });
        }
    }

    private void Update() {
        if (m_Apartment != null) {
            UpdateState();
        }
    }

    private void UpdateState() {
        Npc[] roomers = m_Apartment.roomers;

        // A change means a different count or any roomer not cached. Cached [A,B] against roomers
        // [B,A] is no change; against [A,C] it is a change.
        bool npcChange = m_Npcs.Count != roomers.Length || roomers.Any(n => !m_Npcs.Contains(n));

        if (npcChange) {
            m_NpcInfos.Clear();
            foreach (var npc in roomers) {
                m_NpcInfos.CreateItem<DossierNpcInfo>().Init(npc);
            }

            m_Npcs = roomers.ToList();
        }

        m_RepairIcon.SetActive(false);
        m_RentIcon.SetActive(false);

        bool broken = m_Apartment.IsBroken();
        bool canRent = m_Apartment.CanRent();
        bool noRoommers = m_Npcs.Count == 0;

        // The action panel is hidden only for an apartment that is intact, not rentable and
        // occupied.
        bool hideButton = !broken && !canRent && !noRoommers;

        m_LongPanel.SetActive(!hideButton);

        // Visibility and interactivity are reset every frame before the branches below adjust
        // them.
        m_Action.gameObject.SetActive(true);
        m_Price.SetActive(true);
        m_ActionButton.interactable = true;

        if (broken) {
            m_Action.text = "$14219";
            m_RepairIcon.SetActive(true);
        } else if (canRent) {
            m_Action.text = "$14234";
            m_Price.SetActive(false);
            m_RentIcon.SetActive(true);
        } else if (noRoommers) {
            if (m_Apartment.repairing) {
                m_Action.text = "$14436";
            } else {
                m_Action.gameObject.SetActive(false);
            }

            m_Price.SetActive(false);
            m_ActionButton.interactable = false;
        }
    }
}
