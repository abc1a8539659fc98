/*
 * Fills and sends a report on an Npc. UpdateState acts only for NPCs that ReportChecker accepts,
 * numbering the title one past reportNumber. Send builds a Raport from the first item's directive
 * and the form fields and passes it to ReportChecker. It then moves the tutorial on and removes
 * that first item from the NPC's dossier. Finally it opens the book's report results page.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RaportView : BaseRaportView
{
    public Text m_Title;
	public Text m_Department;

	public override void UpdateState(Npc npc)
    {
        if (npc == null || !BehaviourSingleton<ReportChecker>.instance.AvailableForRaport(npc))
        {
            return;
        }

		base.UpdateState(npc);

		// reportNumber 4 is shown as report 5.
		m_Title.text = string.Format(LC.T(MyTexts.Key.report_header), BehaviourSingleton<ReportChecker>.instance.reportNumber + 1);
	}

	public override void Send()
	{
		Close();

		// m_Items must not be empty, because First throws otherwise.
		var directive = GetDirective(m_Items.First());

        var raport = new Raport(
	        Npc, 
			m_Department.text,
            Npc.apartment.number,
			directive.number,
			Misc.ToString(directive.Date, false),
			m_Items.ToArray());
		BehaviourSingleton<ReportChecker>.instance.AddRaport(raport);

		// The tutorial moves to Reported only when CheckNpcDossier passes; otherwise that step is
		// hidden.
		if (WorktableTutorial.instance.CheckNpcDossier(Npc))
		{
			WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.ReportSend);
			WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.Reported);
		}
		else
		{
			WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.Reported);
		}

		// All items go into the report, but only the first is removed from its dossier.
		var remove_item = m_Items.First();
		BehaviourSingleton<Dossier>.instance.GetDossier(remove_item.Npc).Remove(remove_item);

		gameObject.SetActive(false);

		BehaviourSingleton<Book>.instance.OpenReportResultsPage();
		BehaviourSingleton<Book>.instance.Show(true);
	}	
}
