/*
 * Sends a blackmail report built from the selected dossier items for the report's Npc, then
 * removes the first item from that Npc's dossier and switches the book to the report results page.
 * When ReportChecker says the Npc is not available for a report, the blackmail is recorded as
 * failed and checked straight away. Otherwise the apartment records it and Check decides success.
 * Check succeeds at once if any selected item matches the Npc's compromising data. Failing that,
 * it needs an item or action forbidden by the first item's directive, and AddBlackmailedDirective
 * must also accept that directive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BlackmailView : BaseRaportView {
    public Text m_PlaceText;

    public override void UpdateState(Npc npc) {
        base.UpdateState(npc);
        // The current text is the format template, so once its placeholder is filled, later calls
        // find nothing left to replace.
        m_PlaceText.text = string.Format(m_PlaceText.text, BalanceSingleton<GameSettings>.instance.BlackmailPaidItem.Nominal);
    }

    public override void Send() {
        // Each item contributes its Item name, or else its Action name; items with neither are
        // dropped.
        string[] actions = m_Items.Select(i => i.Item != null ? i.Item.name : i.Action != null ? i.Action.name : null).Where(i => i != null).ToArray();

        if (!BehaviourSingleton<ReportChecker>.instance.AvailableForRaport(Npc)) {
            BehaviourSingleton<ReportChecker>.instance.AddBlackmail(Npc, actions, false);
            BehaviourSingleton<ReportChecker>.instance.CheckBlackmail(Npc, false, false);
        } else {
            Npc.apartment.AddBlackmail(Npc);
            BehaviourSingleton<ReportChecker>.instance.AddBlackmail(Npc, actions, Check(m_Items, Npc));
        }

        // m_Items must hold at least one item here, because First throws on an empty sequence.
        DossierItem firstItem = m_Items.First();

        BehaviourSingleton<Dossier>.instance.GetDossier(firstItem.Npc).Remove(firstItem);
        Close();
        gameObject.SetActive(false);
        BehaviourSingleton<Book>.instance.OpenReportResultsPage();
        BehaviourSingleton<Book>.instance.Show(true);
    }

    private bool Check(IEnumerable<DossierItem> items, Npc npc) {
        if (HasCompromat(npc)) {
            return true;
        }

        Directive d = GetDirective(m_Items.First());

        bool containsForbidden = false;

        //Does blackmail has any actions or items which are forbidden by the directive?
        foreach (DossierItem i in items) {
            // Only items that belong to this npc count, so evidence about other Npcs never makes
            // the blackmail succeed.
            if (i.Action != null && i.Npc == npc && d.IsForbidden(i.Action)) {
                containsForbidden = true;
                break;
            }
            if (i.Item != null && i.Npc == npc && d.IsForbidden(i.Item)) {
                containsForbidden = true;
                break;
            }
        }
        // A forbidden item found for a directive that AddBlackmailedDirective rejects gives false,
        // the same result as finding nothing forbidden.
        if (containsForbidden && !npc.AddBlackmailedDirective(d.number)) {
            return false;
        }

        return containsForbidden;
    }

    private bool HasCompromat(Npc npc) {
        foreach (DossierItem i in m_Items) {
            // Matching is by name, so any compromising entry with the same name as the item
            // counts.
            if (i.Item != null && npc.Data.Сompromising.Any(j => j.name.Equals(i.Item.name))) {
                return true;
            }
        }
        return false;
    }
}
