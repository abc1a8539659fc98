/*
 * Runs the main inventory window: opening or closing pauses play, toggles the blackout and the
 * animator flags, and registers with the closeable-window stack and the left GUI focus. On the
 * first state change the list view is bound to the player's inventory, with one InventoryItemView
 * per item. It also shows or hides sale prices on the item views and accepts dragged items,
 * handing them to the player.
 */
using System;
using System.Linq;

using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;

using Random = UnityEngine.Random;

public class InventoryWindow : InventoryDropHandler
{
	public static InventoryWindow instance { get; private set; }
	public PropsInventoryWindow CurrentPropsWindow { get; set; }
	public Transform FlyTarget;
	public Animator m_Animator;
	public ListView m_ItemsList;
	public Outline m_SelectEffect;
	public Button m_CloseButton;
	public WindowOutline m_WindowOutline;
	public ItemDescription Description;
	public Animator m_OpenButtonAnimator;
	private bool m_Initiated;
	private CanvasRenderer[] m_Renderers;
	public bool Shown { get; set; }
	public GameObject m_Blackout;
	public AudioSource m_OpenSound;
	
	void Awake()
	{
		// The single instance is set here, and renderers are cached only once, so SetVisible
		// reaches just those present at Awake.
		instance = this;
		m_Renderers = GetComponentsInChildren<CanvasRenderer>();
	}

	public void Show(bool show)
	{
		Show(show, false);
	}

	private void Show(bool show, bool with_another)
	{
		ExtendedInput.instance.ResetActions();

		// Opening is refused while the left GUI slot is occupied, and a call that repeats the
		// current state is ignored.
		if (show && !GuiManager.instance.IsClear(GuiManager.FocusState.Left))
		{
			return;
		}

		if (Shown == show)
		{
			return;
		}

		Description.gameObject.SetActive(false);

		// The list is bound only once, on the first call that passes the checks above.
		if (!m_Initiated)
		{
			m_ItemsList.SetDataSource<InventoryItemView, InventoryItemBase>(Player.instance.inventory.sourceList, delegate(InventoryItemView inventoryItemView, InventoryItemBase inventoryItem)
			{
				inventoryItemView.Init(inventoryItem);
			});
			m_Initiated = true;
		}

		Shown = show;
		m_Blackout.SetActive(show);
		TimeManager.instance.Pause(show);
		SceneGui.instance.DisableInventoryToggles();

		if (EventSystem.current)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}

		// Either visible flag counts as open; closing clears both, so the next open may set either
		// one.
		var animator_visible = m_Animator.GetBool("visible") || m_Animator.GetBool("visible_with_another");

		if (show && !animator_visible)
		{
			GetComponent<CloseableWindow>().AddToStack();
			GuiManager.instance.FocusLeft(m_WindowOutline, true);
			m_CloseButton.gameObject.SetActive(true);
			m_Animator.SetBool(with_another ? "visible_with_another" : "visible", show);
		}
		else if (!show && animator_visible)
		{
			GetComponent<CloseableWindow>().RemoveFromStack();
			m_Animator.SetBool("visible", show);
			m_Animator.SetBool("visible_with_another", show);
			GuiManager.instance.CloseLeft();
		}

		m_OpenButtonAnimator.SetBool("visible", !show);

		// Plays on both opening and closing.
		m_OpenSound.Play();
	}

	public void ShowWithAnotherWindow()
	{
		Show(true, true);
		// The close button is hidden after Show, which had just enabled it.
		m_CloseButton.gameObject.SetActive(false);
	}

	public InventoryItemView[] InventoryItems
	{
		get
		{
			return GetComponentsInChildren<InventoryItemView>();
		}
	}

	public void ShowPrice()
	{
		foreach (var inventoryItem in InventoryItems)
		{
			inventoryItem.ShowPrice(true);
		}
	}

	public void HidePrice()
	{
		// With no item views, the description panel's buy button is hidden instead.
		if (InventoryItems.Length > 0)
		{
			foreach (var inventoryItem in InventoryItems)
			{
				inventoryItem.ShowPrice(false);
			}
		}
		else
		{
			Description.m_BuyButton.gameObject.SetActive(false);
		}
	}

	protected override void OnDrop(InventoryItemBase item)
	{
		DropItem(item);
	}

	public void DropItem(InventoryItemBase item)
	{
		Player.instance.TakeItem(item);
		BehaviourSingleton<QuestManager>.instance.InvokeCondition<TakeObjectCondition>(item, -1);
	}

	public void SetVisible(bool value)
	{
		// Hides by alpha, keeping the window itself active, and turns the item list off.
		Misc.Modify(m_Renderers, delegate(CanvasRenderer r) { r.SetAlpha(value ? 1f : 0f); });
		m_ItemsList.gameObject.SetActive(value);
	}
	
	protected override bool CanDrop(InventoryItemBase item)
	{
		return true;
	}

	protected override void OnDragEnter()
	{
		var inventoryItems = GetComponentsInChildren<InventoryItemView>();
		// The highlight only appears for items dragged from elsewhere, not for one already listed
		// here.
		var count = inventoryItems.Count(i => i.item.Equals(DropHandler<InventoryItemBase>.draggingItem));

		if (count == 0)
			m_SelectEffect.enabled = true;
	}

	protected override void OnDragExit()
	{
		m_SelectEffect.enabled = false;
	}
}
