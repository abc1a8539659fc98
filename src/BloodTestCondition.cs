/*
 * Counts blood tests against the number of ParamedicBloodTest calls Paramedic reports at
 * activation, and completes at once if there are none.
 */
using System.Collections.Generic;
public class BloodTestCondition : QuestCondition
{
	private int m_Count;
	private int m_Tested;

	public override void OnActivated()
	{
		m_Count = Paramedic.instance.GetCallsCount<ParamedicBloodTest>();
		m_Tested = m_Count;
		DescriptionChanged();

        if (m_Count == 0)
            OnComplete();
    }

	public bool CheckCondition(Npc npc, int _count)
	{
		m_Tested += _count;
		DescriptionChanged();

		// Each _count is added to m_Tested, so tests arrive as negatives: with 3 calls and one -1
		// event, the description gets 1 and 3.
		return m_Tested <= 0;
	}

	protected override string DescriptionUpdater(string _description)
	{
		return string.Format(_description, m_Count - m_Tested, m_Count);
	}

	public override void OnSave(Queue<object> data)
	{
		base.OnSave(data);
		data.Enqueue(m_Count);
		data.Enqueue(m_Tested);
	}

	public override void OnLoad(Queue<object> data)
	{
		base.OnLoad(data);
		m_Count = (int)data.Dequeue();
		m_Tested = (int)data.Dequeue();
	}
}
