/*
 * Shows one item inside a props inventory window, with icon, count, name and an exclamation mark
 * when the window's NPCs need it for a dossier. Init takes the description panel and the NPC list
 * from the parent PropsInventoryWindow. Click, hover and gamepad focus then show the item with
 * those NPCs on that panel.
 */
using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;

public class PropsInventoryItemView : MonoBehaviour, IGamepadSelectable
{
	public InventoryItemBase item { get; private set; }
	private PropsItemDescription m_Description;
	public Text m_CountText;
	public GameObject m_CountImage;
	public Text m_NameText;
	private Npc[] m_Npcs;
	public Toggle m_Toggle;
	public GameObject m_Exclamation;
	public Image[] m_Images;
	private bool m_Selected;

	public void Init(InventoryItemBase item)
	{
		this.item = item;

		var inventory = GetComponentInParent<PropsInventoryWindow>();
		m_Description = inventory.m_Description;
		m_Npcs = inventory.npcs;
		m_Toggle.group = SceneGui.instance.GetComponent<ToggleGroup>();
		UpdateState();
	}

	public void UpdateState()
	{
		foreach (var img in m_Images)
			img.sprite = item.icon;

		m_CountText.text = item.count.ToString();
		m_NameText.text = item.Name;

		m_CountImage.SetActive(item.count > 1);

		// Without NPCs from the window, the mark stays hidden.
		m_Exclamation.SetActive(m_Npcs != null && item.NeedForDossier(m_Npcs));
	}

	public void OnClick(bool select)
	{
		// A press of Action1 is left to OnAction1, so the click is ignored.
		if (InputService.action.Action1.WasPressed)
		{
			return;
		}

		if (select)
		{
			m_Description.Show(this, m_Npcs);
		}
		else
		{
			m_Description.Show(null, null);
		}

		// A second click on the selected item clears all toggles and hides the panel.
		if (select && m_Selected)
		{
			SceneGui.instance.DisableInventoryToggles();
			m_Description.Show(null, null);
			m_Selected = false;
		}
		else
		{
			m_Selected = select;
		}
		
	}

	public void OnPointerEnter()
	{
		if (!m_Description.HasSelectedItem())
		{
			m_Description.Show(this, m_Npcs, true);
		}
	}

	public void OnPointerExit()
	{
		if (!m_Description.HasSelectedItem())
		{
			m_Description.Show(null, null);
		}
	}

	void Start() {}

	void Update()
	{
		// Refreshed every frame so count changes show without UpdateState; the exclamation mark is
		// not refreshed here.
		m_CountText.text = item.count.ToString();
		m_CountImage.SetActive(item.count > 1);
	}

	public void OnGamepadSelect()
	{
		if (InputService.IsGamepad())
		{
			if (m_Description)
			{
				m_Description.Show(this, m_Npcs);
			}
		}
	}

	public void OnGamepadDeselect()
	{
		if (InputService.IsGamepad())
		{
			if (m_Description)
			{
				m_Description.Show(null, null);
			}
		}
	}

	public void OnAction1()
	{
		if (m_Description && m_Description.HasSelectedItem())
			m_Description.OnTakeClick();
	}

	public void OnAction2() {}
	public void OnAction3() {}

	public void OnAction4()
	{
		// Action4 opens info only when the panel reports it enabled.
		if (m_Description && m_Description.IsInfoEnabled())
			m_Description.OnInfoClick();
	}
}
