/*
 * Counts furniture items of one kind, or of any kind when ItemU is unset, towards Count, and the
 * description shows how many are done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AddPosterCondition : QuestCondition
{
	public readonly InventoryItemFurniture ItemU;
	public readonly int Count = 1;

	private int	m_Count;

	public override void OnActivated()
	{
		m_Count = Count;
		DescriptionChanged();		
	}

	public bool CheckCondition(InventoryItemFurniture item, int _count)
	{
		if (ItemU == null || ItemU.name.Equals(item.name))
		{
			m_Count += _count;
			DescriptionChanged();

			// Progress needs a negative _count: with Count 3, each -1 lowers m_Count by one, the
			// description shows Count minus m_Count, and the third such event returns true.
			return m_Count <= 0;
		}

		return false;
	}

	protected override string DescriptionUpdater(string _description)
	{
		return string.Format(_description,(Count - m_Count).ToString());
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
