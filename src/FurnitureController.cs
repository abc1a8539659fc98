using System;
using UnityEngine;

public class FurnitureController : MonoBehaviour
{
	public static FurnitureController instance
	{
		get; private set;
	}

	public ShopWindow ShopWindow;

	private FurnitureCell[] m_Cells;

	private bool m_Show;
	private ShopItem m_ShopItem;
	private Transform m_CursorItem;

	private float m_TimeScale;
	
	public void InstallItem(ShopItem _item)
	{
		m_ShopItem = _item;
		m_CursorItem = Instantiate<GameObject>(_item.m_Prefab).transform;
		Collider[] col = m_CursorItem.GetComponentsInChildren<Collider>(true);
		foreach (Collider c in col)
		{
			c.enabled = false;
		}

		foreach (FurnitureCell cell in m_Cells)
		{
			cell.Enable(false);
			cell.ShowButtons(false);
			if (cell.ItemSize == m_ShopItem.m_Size && cell.IsEmpy() && cell.CanInstall() && NobodyUseIt(cell.Item))
			{
				cell.Enable(true);
			}
		}
	}

	public void ItemInstalled()
	{
		Collider[] col = m_CursorItem.GetComponentsInChildren<Collider>(true);
		foreach (Collider c in col)
		{
			c.enabled = true;
		}

		m_ShopItem = null;
		m_CursorItem = null;
		ShowCells(false);
	}

    public bool CanInstall(ShopItem shopItem, Apartment apartment)
    {
        foreach (var cell in m_Cells)
        {
            if (cell.ItemSize == shopItem.m_Size && cell.IsEmpy() && cell.CanInstall() &&
                cell.apartmet.Equals(apartment))
            {
                return true;
            }
        }
        return false;
    }

	private void Clear()
	{
		m_ShopItem = null;
		if (m_CursorItem)
		{
			Destroy(m_CursorItem.gameObject);
		}
		m_CursorItem = null;
	}

	public void ClearItem()
	{
		Clear();
		ShowCells(false);
	}

	public Transform GetCursorItem()
	{
		return m_CursorItem;
	}

	public ShopItem GetShopItem()
	{
		return m_ShopItem;
	}

    private void Start()
    {
		instance = this;
		m_Cells = GetComponentsInChildren<FurnitureCell>(true);
		foreach (FurnitureCell cell in m_Cells)
		{
			FurnitureCell c = cell;
			cell.ShopButton.onClick.AddListener(delegate()
			{
				ShopWindow.ShowFCell(c);
			});
		}
    }

	private bool NobodyUseIt(Transform _item)
	{
		if (_item == null)
		{
			return true;
		}
		Npc[] npcs = GetComponentsInChildren<Npc>();
		foreach (Npc npc in npcs)
		{
			if (npc.Target != null)
			{
				if (npc.Target == _item || npc.Target.parent == _item)
				{
					return false;
				}
			}
		}
		return true;
	}

    private void Update()
    {
	    
    }

	public void SwitchCells(bool on)
	{
		Clear();
		m_Show = on;
		ShowCells(m_Show);
	}

	public void InstallToFreeCell(ShopItem item, Apartment apartment)
	{
		m_ShopItem = item;
		foreach (FurnitureCell cell in m_Cells)
		{
			cell.Enable(false);
			cell.ShowButtons(false);
			if (cell.ItemSize == m_ShopItem.m_Size && cell.IsEmpy() && cell.CanInstall() &&
			    cell.apartmet.Equals(apartment))
			{
				cell.InstallByNpc(m_ShopItem);
				break;
			}
		}
	}

	private void ShowCells(bool _show)
	{
		foreach (FurnitureCell cell in m_Cells)
		{
			if (NobodyUseIt(cell.Item) && cell.CanInstall())
			{
				cell.Enable(_show);
				cell.ShowButtons(_show);
			}
		}
		if (Time.timeScale != 0f)
		{
			m_TimeScale = Time.timeScale;
		}
		Time.timeScale = _show ? 0f : m_TimeScale;
		m_Show = _show;
	}
}
