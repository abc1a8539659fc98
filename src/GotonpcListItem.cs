/*
 * List row that shows an Npc's photo and name; Init stores the Npc and fills both fields from its
 * Data.
 */
using UnityEngine;
using UnityEngine.UI;

public class GotonpcListItem : MonoBehaviour
{
	public Text m_NameText;
	public Image m_Preview;

	public Npc item {get; protected set;}
	public void Init(Npc item)
	{
		this.item = item;
		UpdateState();
	}

	public void UpdateState()
	{
		m_Preview.sprite = item.Data.Photo;
		m_NameText.text = item.Data.GetName();
	}
}
