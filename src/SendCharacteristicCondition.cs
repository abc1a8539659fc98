/*
 * Counts down from Count as characteristics are sent for a matching NPC and interest, with null
 * filters matching anything. The condition is met once the remaining count reaches zero or below.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;

public class SendCharacteristicCondition : QuestCondition
{
	public readonly NPCData		NpcDataU;
	public readonly NPCInterest	InterestU;

	public readonly int			Count = 1;
	private int					m_Count;

	public override void OnActivated()
	{
		m_Count = Count;
		DescriptionChanged();
	}

	/// <summary>
	/// _count is added to the remaining count, so only negative values bring it toward zero. For
	/// example, Count 3 followed by calls with -1 and -2 goes 3, 2, 0 and returns true.
	/// </summary>
	public bool CheckCondition(Npc npc, string[] ids, int _count)
	{
		if(	(NpcDataU == null || NpcDataU.Equals(npc.Data)) &&
			(InterestU == null || ids.Contains(InterestU.name)))
		{
			m_Count += _count;
			DescriptionChanged();
			return m_Count <= 0;
		}

		return false;
	}

	/// <summary>
	/// Fills {0} in the description with the progress so far, Count - m_Count; for example, 3 - 2
	/// gives 1.
	/// </summary>
	protected override string DescriptionUpdater(string _description)
	{
		return string.Format(_description, (Count-m_Count).ToString());
	}

	public override void OnSave(Queue<object> data)
	{
		base.OnSave(data);
		data.Enqueue(m_Count);
	}

	public override void OnLoad(Queue<object> data)
	{
		base.OnLoad(data);
		m_Count = (int)data.Dequeue();
	}
}
