/*
 * One shop entry for an InventoryItemBase. It shows the item's price in money or state points, its
 * icon, and whether its select toggle is usable, and it performs the purchase. ShopWindow assigns
 * m_Item and calls UpdateState, which also stores the window, so UpdateState must run before any
 * select, hover or buy call reaches the window. Funds change events re-check affordability.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopCell : MonoBehaviour
{
	public Button m_BuyButton;
	public Toggle m_SelectButton;
	public Toggle m_SelectButtonDisabled;
	public Text m_CountText;
	public Image m_CountImage;
	public GameObject m_PriceMoneyContainer;
	public GameObject m_PriceStateContainer;
	public Image m_Texture;
	public Image m_DisableImage;
	public Image m_ToggleImage;
	public Image m_ToggleDisableImage;

	public float Disbaled = 0.5f;

	[HideInInspector]
	public InventoryItemBase m_Item;

	private ShopWindow m_ShopWindow;
	private bool m_Selected;

	void Awake()
	{
		// The lambdas ignore the new value and only re-evaluate the buy button against current
		// funds.
		BehaviourSingleton<Funds>.instance.ChangeMoneyEvent += (int val) => UpdateBuyButtonState();
		BehaviourSingleton<Funds>.instance.ChangeStatePointsEvent += (int val) => UpdateBuyButtonState();
	}

	void Start()
	{
		m_SelectButton.onValueChanged.AddListener(OnSelectButtonClick);
		m_SelectButtonDisabled.onValueChanged.AddListener(OnSelectButtonClick);
		// Start runs after ShopWindow.FillList has set that window's ToggleGroup, so this group
		// replaces it.
		m_SelectButton.group = BehaviourSingleton<SceneGui>.instance.GetComponent<ToggleGroup>();
		m_SelectButtonDisabled.group = BehaviourSingleton<SceneGui>.instance.GetComponent<ToggleGroup>();
	}

	public void UpdateState(ShopWindow shopWindow)
	{
		m_ShopWindow = shopWindow;

		// Hides the other currency's container and writes the price into the first Text under the
		// active one.
		if (m_Item.Currency == InventoryItemBase.CurrencyInShop.Money)
		{
			m_PriceStateContainer.SetActive(false);
			m_PriceMoneyContainer.GetComponentInChildren<Text>().text = m_Item.Price.ToString();
		}
		else
		{
			m_PriceMoneyContainer.SetActive(false);
			m_PriceStateContainer.GetComponentInChildren<Text>().text = m_Item.StatePointsPrice.ToString();
		}

		m_Texture.sprite = m_Item.icon;
		var visible = false;

		// Spy devices and non-furniture items are always selectable. Furniture is selectable only
		// if at least one NPC is a settler.
		if (m_Item is InventoryItemSpyDevice)
		{
			visible = true;
		}
		else if (m_Item is InventoryItemFurniture)
		{
			var furniture = m_Item as InventoryItemFurniture;
			var allNpc = Npc.GetAllNpcs();
			foreach (var npc in allNpc)
			{
				if (npc.Settler)
				{
					visible = true;
				}
			}
		}
		else
		{
			visible = true;
		}

		m_DisableImage.gameObject.SetActive(!visible);
		UpdateBuyButtonState();

		if (m_ToggleImage != null)
		{
			m_ToggleImage.sprite = m_Item.icon;
		}

		if (m_ToggleDisableImage != null)
		{
			m_ToggleDisableImage.sprite = m_Item.icon;
		}

		m_SelectButton.gameObject.SetActive(visible);
		m_SelectButtonDisabled.gameObject.SetActive(!visible);
	}

	void UpdateBuyButtonState()
	{
		if (m_BuyButton != null)
		{
			// Affordable when the price is at most the balance in the item's currency. For
			// example, a price of 100 with exactly 100 money makes it interactable.
			m_BuyButton.interactable = m_Item.Currency == InventoryItemBase.CurrencyInShop.Money ?
				m_Item.Price <= BehaviourSingleton<Funds>.instance.money :
				m_Item.StatePointsPrice <= BehaviourSingleton<Funds>.instance.statePoints;
		}
	}

	private void OnInstallButtonClick()
	{
		Install();
	}

	public void OnBuyButtonClick()
	{
		// Both purchase paths re-check funds themselves, so an unaffordable click only refreshes
		// the cell.
		if (m_Item.Currency == InventoryItemBase.CurrencyInShop.Money)
		{
			Install();
		}
		else
		{
			BuyForStatePoints();
		}
	}

	private void OnSelectButtonClick(bool _value)
	{
		ShowDescription(_value);
		// Toggling on a cell that is already selected clears it instead: SceneGui turns the
		// toggles off and the description is hidden. Otherwise m_Selected follows the toggle.
		if (_value && m_Selected)
		{
			BehaviourSingleton<SceneGui>.instance.DisableInventoryToggles();
			ShowDescription(false);
			m_Selected = false;
		}
		else
		{
			m_Selected = _value;
		}
	}

	/// <summary>
	/// False sends a null sprite and empty strings, which the window reads as "clear". Brief marks
	/// a hover preview, so the window does not count it as a selection.
	/// </summary>
	private void ShowDescription(bool _value, bool brief = false)
	{
		Sprite sprite = null;
		string name = string.Empty;
		string desc = string.Empty;
		ShopCell cell = null;
		if (_value)
		{
			sprite = m_Item.Preview;
			name = LC.T(m_Item.Name);
			desc = LC.T(m_Item.Description);
			cell = this;
		}

		m_ShopWindow.ShowDescription(sprite, name, desc, brief, cell);
	}

	public void OnPointerEnter()
	{
		// Hover previews only when nothing is selected, so a clicked selection is not overwritten.
		if (!m_ShopWindow.HasSelectedItem)
		{
			ShowDescription(true, true);
		}
	}

	public void OnPointerExit()
	{
		if (!m_ShopWindow.HasSelectedItem)
		{
			ShowDescription(false);
		}
	}

	private void Install()
	{
		if (BehaviourSingleton<Funds>.instance.money >= m_Item.Price)
		{
			BehaviourSingleton<Player>.instance.inventory.Add(m_Item);
			BehaviourSingleton<Funds>.instance.BuyFurniture(m_Item.Price, LC.T(m_Item.Name), InventoryItemBase.CurrencyInShop.Money);
		}
		// Refreshes the cell whether or not the purchase went through.
		UpdateState(m_ShopWindow);
	}

	private void BuyForStatePoints()
	{
		if (BehaviourSingleton<Funds>.instance.statePoints >= m_Item.StatePointsPrice)
		{
			BehaviourSingleton<Player>.instance.inventory.Add(m_Item);
			BehaviourSingleton<Funds>.instance.BuyFurniture(m_Item.StatePointsPrice, LC.T(m_Item.Name), m_Item.Currency);
		}
		UpdateState(m_ShopWindow);
	}

	void OnDisable()
	{
		// Turning the toggles off fires onValueChanged, which routes through
		// OnSelectButtonClick(false) and clears the window's description.
		m_SelectButton.isOn = false;
		m_SelectButtonDisabled.isOn = false;
	}
}
