/*
 * Balance data for one furniture item: its name, slot size, prefab, NPC actions for adding and
 * removing it, texture and rent addition.
 */
using UnityEngine;
using FullInspector;

public class FurnitureData : BalanceObject  
{
	[InspectorName("Название")]
	public readonly string m_Name;
	public enum ItemSize
	{
		Small,
		Middle,
		Big
	}
	public readonly ItemSize m_Size;
	public readonly GameObject m_Prefab;
	public readonly NPCAction AddAction;
	public readonly NPCAction RemoveAction;
	public readonly Texture Texture;
	public readonly float RentAddition;
}
