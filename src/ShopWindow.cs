/*
 * The shop window. On first enable it builds one ShopCell per GameSettings shop item, and on every
 * enable it refreshes all cells. Cells report hover and selection through ShowDescription, which
 * fills the preview panel and remembers the selected cell that BuyItem forwards to. Show and Close
 * drive ToggleAnimationController, whose start-show, start-hide and hidden callbacks manage the
 * CloseableWindow stack, InventoryWindow and GuiManager's middle focus. The object is deactivated
 * only once hiding finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : MonoBehaviour
{
	public ListView m_ItemsList;
	public GameObject m_CellPrefab;
	public Image m_Preview;
	public Text m_NameText;
	public Text m_DescriptionText;
	public GameObject m_PriceMoneyContainer;
	public GameObject m_PriceStateContainer;
	public Button m_BuyButton;
	public Button m_NotEnoughMoneyButton;
	public Animator m_Animator;
	public ToggleAnimationController m_AnimationController;
	public WindowOutline m_WindowOutline;

	List<ShopCell> m_Cells;
	ShopCell m_SelectedCell;

	public bool Shown { get; set; }

	public bool HasSelectedItem { get; private set; }

	public void Awake()
	{
		BehaviourSingleton<Funds>.instance.ChangeMoneyEvent += (int val) => UpdateBuyButtonState();
		BehaviourSingleton<Funds>.instance.ChangeStatePointsEvent += (int val) => UpdateBuyButtonState();
		m_AnimationController.OnStartShow += OnStartShow;
		m_AnimationController.OnStartHide += OnStartHide;
		m_AnimationController.OnHidden += OnHidden;
	}

	void OnEnable()
	{
		// A null list means the cells were never built, so they are created once and later enables
		// only refresh them.
		if (m_Cells == null)
		{
			m_Cells = new List<ShopCell>();

			FillList(m_ItemsList, BalanceSingleton<GameSettings>.instance.m_ShopItems.Items);
		}
		UpdateState();
	}

	void FillList(ListView list, InventoryItemBase[] items)
	{
		if (items != null)
		{
			foreach (var item in items)
			{
				var listItem = Instantiate(m_CellPrefab);
				listItem.transform.SetParent(list.transform, false);

				var shopCell = listItem.GetComponent<ShopCell>();
				shopCell.m_Item = item;
				m_Cells.Add(shopCell);

				var shopCellToggle = shopCell.m_SelectButtonDisabled;
				var toggleGroup = this.GetComponent<ToggleGroup>();

				shopCell.m_SelectButton.group = toggleGroup;
				shopCellToggle.group = toggleGroup;
			}
		}
	}

	void UpdateState()
	{
		foreach (var cell in m_Cells)
		{
			cell.UpdateState(this);
		}
	}

	public void ShowAll()
	{
		// Does nothing if already active. Otherwise it opens the shop and the inventory window
		// together.
		if (!gameObject.activeSelf)
		{
			Show();
			InventoryWindow.instance.ShowWithAnotherWindow();
		}
	}

	public void ShowFCell(FurnitureCell _cell)
	{
		Show();
	}

	public void CloseFCell(ShopItem _item)
	{
		Close();
	}

	public int GetCellSize()
	{
		return -1;
	}

	public void Show()
	{
		// Refuses to open unless GuiManager reports the middle focus slot clear.
		if (!GuiManager.instance.IsClear(GuiManager.FocusState.Middle))
		{
			return;
		}
		
		GUI.FocusControl(name);
		
		// Clears any stale description before the window becomes visible.
		HideDescription();
		gameObject.SetActive(true);
		m_AnimationController.Show(true);
		GetComponent<CloseableWindow>().AddToStack();
		Shown = true;
		
		GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
	}

	public void ShowDescription(Sprite _sprite, string _name, string _desc, bool brief = false, ShopCell selectedCell = null)
	{
		if (m_Preview)
		{
			if (_sprite)
			{
				m_Preview.gameObject.SetActive(true);
				m_Preview.sprite = _sprite;
			}
			else
			{
				m_Preview.gameObject.SetActive(false);
			}
		}
		// An empty string hides the matching text element.
		m_NameText.gameObject.SetActive(_name != string.Empty);
		m_NameText.text = _name;
		m_DescriptionText.gameObject.SetActive(_desc != string.Empty);
		m_DescriptionText.text = _desc;
		// True only for a non-brief description with text. Hover passes brief as true, and
		// clearing passes an empty description, so both leave it false and later hovers can still
		// replace the panel.
		HasSelectedItem = _desc != string.Empty && !brief;
		// Null deselects, which hides the buy button in UpdateBuyButtonState.
		m_SelectedCell = selectedCell;
		UpdateBuyButtonState();
	}

	public void HideDescription()
	{
		if (m_Preview)
		{
			m_Preview.gameObject.SetActive(false);
		}
		m_NameText.gameObject.SetActive(false);
		m_DescriptionText.gameObject.SetActive(false);
	}

	public void Close()
	{
		m_AnimationController.Show(false);
	}

	public void BuyItem()
	{
		if (m_SelectedCell != null)
		{
			m_SelectedCell.OnBuyButtonClick();
		}
	}

	public void NotEnoughMoney()
	{
		MessageBox.Show("$574");
	}

	private void UpdateBuyButtonState()
	{
		// The buy button shows only while a cell is selected. The price container for the item's
		// currency is swapped in, the same way ShopCell does it.
		m_BuyButton.gameObject.SetActive(m_SelectedCell != null);
		if (m_SelectedCell != null)
		{
			var item = m_SelectedCell.m_Item;
			if (item.Currency == InventoryItemBase.CurrencyInShop.Money)
			{
				m_PriceStateContainer.SetActive(false);
				m_PriceMoneyContainer.SetActive(true);
				m_PriceMoneyContainer.GetComponentInChildren<Text>().text = item.Price.ToString();
			}
			else
			{
				m_PriceMoneyContainer.SetActive(false);
				m_PriceStateContainer.SetActive(true);
				m_PriceStateContainer.GetComponentInChildren<Text>().text = item.StatePointsPrice.ToString();
			}
			var hasEnoughMoney = item.Currency == InventoryItemBase.CurrencyInShop.Money ?
				item.Price <= BehaviourSingleton<Funds>.instance.money :
				item.StatePointsPrice <= BehaviourSingleton<Funds>.instance.statePoints;
			m_BuyButton.interactable = hasEnoughMoney;
			// Switches only the Button component, not its GameObject. It is enabled exactly when
			// the item is unaffordable.
			m_NotEnoughMoneyButton.enabled = !hasEnoughMoney;
		}
	}

	void OnStartShow()
	{
		HideDescription();
		GetComponent<CloseableWindow>().AddToStack();
	}

	void OnStartHide()
	{
		// Runs when hiding starts, so the inventory window closes along with the shop.
		InventoryWindow.instance.Show(false);
		GetComponent<CloseableWindow>().RemoveFromStack();
	}

	void OnHidden()
	{
		// Deferred until the hide animation ends, so the window stays visible while it animates
		// out.
		gameObject.SetActive(false);
		Shown = false;

		GuiManager.instance.CloseMiddle();
	}
}
