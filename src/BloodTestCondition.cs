/*
 * Counts blood tests against the number of ParamedicBloodTest calls Paramedic reports at
 * activation, and completes at once if there are none.
 */
using System.Collections.Generic;
public class BloodTestCondition : QuestCondition
{
	private int m_Count;
	private int m_Untested;

	public override void OnActivated()
	{
		m_Count = Paramedic.instance.GetCallsCount<ParamedicBloodTest>();
		m_Untested = m_Count;
		DescriptionChanged();

        if (m_Count == 0)
            OnComplete();
    }

	public bool CheckCondition(Npc npc, int _count)
	{
		m_Untested += _count;
		DescriptionChanged();

		// Each _count is added to m_Untested, so tests arrive as negatives: with 3 calls and one -1
		// event, the description gets 1 and 3.
		return m_Untested <= 0;
	}

	protected override string DescriptionUpdater(string _description)
	{
		return string.Format(_description, m_Count - m_Untested, m_Count);
	}

	public override void OnSave(Queue<object> data)
	{
		base.OnSave(data);
		data.Enqueue(m_Count);
		data.Enqueue(m_Untested);
	}

	public override void OnLoad(Queue<object> data)
	{
		base.OnLoad(data);
		m_Count = (int)data.Dequeue();
		m_Untested = (int)data.Dequeue();
	}
}
