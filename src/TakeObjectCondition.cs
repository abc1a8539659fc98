/*
 * Counts down from Count, set on activation, as items matching ItemU by name are taken; a null
 * ItemU matches any item. The condition is met once the remaining count is zero or below.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;

public class TakeObjectCondition : QuestCondition
{	
	public readonly InventoryItemBase	ItemU;
	
	public readonly int					Count = 1;
	private int							m_Count;
	
	/// <summary>
	/// For example, Count 2 and a call with _count -2 drops m_Count to 0 and returns true; positive
	/// values move it away from completion.
	/// </summary>
	public bool CheckCondition(InventoryItemBase item, int _count)
	{
		if(ItemU == null || ItemU.name.Equals(item.name))
		{
			m_Count += _count;
			DescriptionChanged();
			return m_Count <= 0;
		}
		
		return false;
	}
	
	public override void OnActivated()
	{
		m_Count = Count;
		DescriptionChanged();
	}
	
	protected override string DescriptionUpdater (string description)
	{
		return string.Format(description, (Count-m_Count).ToString());
	}
	
	/// <summary>
	/// The remaining count is saved after the base data, and OnLoad reads it back in that same
	/// order.
	/// </summary>
	public override void OnSave (Queue<object> data)
	{
		base.OnSave (data);
		data.Enqueue(m_Count);
	}
	
	public override void OnLoad (Queue<object> data)
	{
		base.OnLoad (data);
		m_Count = (int)data.Dequeue();
	}
}
