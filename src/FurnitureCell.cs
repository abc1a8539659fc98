/*
 * Furniture slot that takes a placed item: while FurnitureController holds a cursor preview,
 * hovering moves the preview onto the slot and clicking installs it, after which the controller is
 * told so it can clear the cursor. Items can also be created from a ShopItem prefab, either
 * replacing and returning the current one, or, for NPC installs, only into an empty slot. Enable
 * switches the slot's own colliders, renderers and canvases and sets the installed item's
 * colliders to the opposite state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FurnitureCell : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
	public ShopItem.ItemSize ItemSize;
	public ShopItem ShopItem
	{
		get; private set;
	}
	public Transform Item
	{
		get; private set;
	}

	public Apartment apartmet
	{
		get; private set;
	}

	public Button ShopButton;
	public Button RemoveButton;

	private Collider[] m_Collider;
	private Renderer[] m_Renderer;
	private Canvas[] m_Canvas;

	void Start()
	{
	}

	private bool m_ShowButtons;
	private bool m_PointerDown;

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		Transform item = FurnitureController.instance.GetCursorItem();
		ShopItem shopItem = FurnitureController.instance.GetShopItem();
		// Both the preview and its ShopItem must be set, and the ShopItem is stored first because
		// the Transform overload of InstallGodMode calls ShopItem.Install().
		if (item && shopItem)
		{
			ShopItem = shopItem;
			InstallGodMode(item);
			FurnitureController.instance.ItemInstalled();
		}
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{	
		Transform item = FurnitureController.instance.GetCursorItem();
		if (item)
		{
			item.position = transform.parent.position;
			if (Item)
			{
				// While the preview sits on the slot, the current item is moved to the world
				// origin; OnPointerExit puts it back at local zero.
				Item.transform.position = Vector3.zero;
			}
		}
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		Transform item = FurnitureController.instance.GetCursorItem();
		if (item)
		{
			item.transform.position = Vector3.zero;
		}
		if (Item)
		{
			Item.transform.localPosition = Vector3.zero;
		}
	}

	private void Awake()
	{
		// The true flag includes inactive children, so Enable can later switch parts that start
		// hidden.
		m_Collider = GetComponentsInChildren<Collider>(true);
		m_Renderer = GetComponentsInChildren<Renderer>(true);
		m_Canvas = GetComponentsInChildren<Canvas>(true);
    }

    private void Update()
    {
	    
    }

	public bool IsEmpy()
	{
		return Item == null;
	}

	public bool CanInstall()
	{
		return apartmet != null;
	}

	public void InstallGodMode(ShopItem _item)
	{
		if (ShopItem != null)
		{
			ReturnItem();
		}
		GameObject item = Instantiate<GameObject>(_item.m_Prefab);
		if (item)
		{
			ShopItem = _item;
			InstallGodMode(item.transform);
		}
	}

	/// <summary>
	/// Unlike InstallGodMode, this leaves an occupied slot as it is, does not call
	/// ShopItem.Install() and does not refresh the buttons.
	/// </summary>
	public void InstallByNpc(ShopItem _item)
	{
		if (ShopItem != null)
		{
			return;
		}
		GameObject item = Instantiate<GameObject>(_item.m_Prefab);
		if (item)
		{
			ShopItem = _item;
			Install(item.transform);
		}
	}

	public void InstallGodMode(Transform _item)
	{
		ShopItem.Install();
		if (Item)
		{
			Destroy(Item.gameObject);
			Item = null;
		}
		Install(_item);
		UpdateButtons();
	}

	private void Install(Transform _item)
	{
		Item = _item;
		Item.parent = transform.parent;
		Item.localPosition = Vector3.zero;
		Item.localRotation = Quaternion.identity;
	}

	public void Enable(bool _enable)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		foreach (Collider col in m_Collider)
		{
			col.enabled = _enable;
		}
		foreach (Renderer ren in m_Renderer)
		{
			ren.enabled = _enable;
		}
		foreach (Canvas can in m_Canvas)
		{
			can.enabled = _enable;
		}
		if (Item)
		{
			Collider[] col = Item.GetComponentsInChildren<Collider>();
			foreach (Collider c in col)
			{
				// Item colliders take the inverse of the slot's state, so while the slot is
				// clickable its installed item takes no pointer hits.
				c.enabled = !_enable;
			}
			Item.transform.localPosition = Vector3.zero;
		}
	}

	private void ReturnItem()
	{
		Destroy(Item.gameObject);
		ShopItem.Return();
		Item = null;
		ShopItem = null;
		UpdateButtons();
	}

	public void ShowButtons(bool _show)
	{
		m_ShowButtons = _show;
		UpdateButtons();
	}

	private void UpdateButtons()
	{
		if (m_ShowButtons)
		{
			ShopButton.gameObject.SetActive(true);
			RemoveButton.gameObject.SetActive(false);
		}
		else{	
			ShopButton.gameObject.SetActive(false);
			RemoveButton.gameObject.SetActive(false);		
		}
	}
}
