/*
 * Shows one carried item with icon, count and name, and lets the player sell it to the shop
 * trader. Init binds the item, takes the description panel from the parent InventoryWindow and
 * listens for published directives, so the price drops once the item is banned. Click, hover and
 * gamepad focus all drive that shared panel.
 */
using System;
using System.Collections.Generic;


using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;


public class InventoryItemView : MonoBehaviour, IGamepadSelectable, IPulseImage
{
	public InventoryItemBase item { get; protected set; }
	private ItemDescription m_Description;
	public Text m_CountText;
	public GameObject m_CountImage;
	public Text m_NameText;
	public GameObject m_BuyButton;
	public GameObject m_PriceContainer;
	public Text[] PriceText;
	public NpcShopWindow ShopWindow;
	public Image m_ToggleImage;
	public Toggle m_SelectButton;
	private int m_Price;
	public Image m_Image;
	private bool m_Selected;

	public void Init(InventoryItemBase item)
	{
		this.item = item;
		UpdateState();

		var inventory = GetComponentInParent<InventoryWindow>();
		m_Description = inventory.Description;
		m_SelectButton.group = SceneGui.instance.GetComponent<ToggleGroup>();

		UpdatePrice();

		BehaviourSingleton<Directives>.instance.publishedDirectives.ChangedEvent += OnNewDirectivePublished;
	}

	public void OnBuyClick()
	{
		// Sells one unit: a stack loses one count, while the last unit is deselected, removed from
		// the inventory and its description hidden.
		if (item.count > 1)
		{
			item.RemCount(1);
		}
		else
		{
			OnClick(false);
			Player.instance.inventory.Remove(item, false);
			m_Description.Show(null);
		}

		// Pays the price cached by UpdatePrice, so a ban already known has lowered it.
		Funds.instance.AddNpcSaleMoney(m_Price);

		// The trader's sale list gets one unit of the same item object, even when it has just left
		// the inventory.
		ShopWindow.npc.SaleItems.Add(item, 1);
		BehaviourSingleton<QuestManager>.instance.InvokeCondition<SellItemToDealer>(item);
	}

	public void UpdateState()
	{
		m_Image.sprite = item.icon;

		m_CountText.text = item.count.ToString();
		m_CountImage.SetActive(item.count > 1);

		m_NameText.text = item.Name;

		if (m_ToggleImage != null)
		{
			m_ToggleImage.sprite = m_Image.sprite;
		}
	}

	public void OnClick(bool select)
	{
		// A press of Action1 is left to OnAction1, so the click is ignored.
		if (InputService.action.Action1.WasPressed)
		{
			return;
		}

		m_Description.Show(select ? this : null);
		// Clicking the item that is already selected deselects it, clearing all inventory toggles
		// and hiding the panel.
		if (select && m_Selected)
		{
			SceneGui.instance.DisableInventoryToggles();
			m_Description.Show(null);
			m_Selected = false;
		}
		else
		{
			m_Selected = select;
		}
	}

	public void OnPointerEnter()
	{
		// Hover previews only while nothing is selected by click, so it never replaces a chosen
		// item.
		if (!m_Description.HasSelectedItem())
		{
			m_Description.Show(this, true);
		}
	}

	public void OnPointerExit()
	{
		if (!m_Description.HasSelectedItem())
		{
			m_Description.Show(null);
		}
	}

	public MonoBehaviour GetObject()
	{
		return this;
	}

	public Image GetImage()
	{
		return m_Image;
	}

	void Start() {}

	void OnDestroy()
	{
		if (BehaviourSingleton<Directives>.instance)
			BehaviourSingleton<Directives>.instance.publishedDirectives.ChangedEvent -= OnNewDirectivePublished;
	}

	public void UpdatePrice()
	{
		UpdatePrice(BehaviourSingleton<Directives>.instance.IsItemForbidden(item));
	}

	private void OnNewDirectivePublished(ObservableCollectionEvent _event, params object[] _objects)
	{
		// Only inserted directives are checked; any forbidden object with this item's name lowers
		// the price, and the search stops there.
		if (_event == ObservableCollectionEvent.Insert)
		{
			foreach (var item in _objects)
			{
				foreach (var obj in (item as Directive).ForbiddenObjects ?? new Directive.ForbiddenObject[0])
				{
					if (obj.Object.name.Equals(this.item.name))
					{
						UpdatePrice(true);
						return;
					}
				}
			}
		}
	}

	private void UpdatePrice(bool _item_forbidden)
	{
		// The result is truncated toward zero: a price of 75 with a coefficient of 0.5 gives 37.5,
		// stored as 37.
		var forbidden_price_coef = _item_forbidden ? BalanceSingleton<GameSettings>.instance.ForbiddenPriceCoefPlayer : 1f;
		m_Price = (int)(item.Price * forbidden_price_coef);

		foreach (var txt in PriceText)
		{
			txt.text = m_Price.ToString();
		}
	}

	void Update()
	{
		// Refreshed each frame because selling decrements count without calling UpdateState.
		m_CountText.text = item.count.ToString();
		m_CountImage.SetActive(item.count > 1);
	}

	public void ShowPrice(bool show)
	{
		m_PriceContainer.SetActive(show);
		m_BuyButton.SetActive(show);
	}

	public void OnGamepadSelect()
	{
		if (InputService.IsGamepad())
		{
			if (m_Description)
			{
				m_Description.Show(this);
			}
		}
	}

	public void OnGamepadDeselect()
	{
		if (InputService.IsGamepad())
		{
			if (m_Description)
			{
				m_Description.Show(null);
			}
		}
	}

	public void OnAction1()
	{
		var props_inventory = InventoryWindow.instance.CurrentPropsWindow;
		// With a props window open and an item selected, Action1 takes it; otherwise it sells one
		// unit when the buy button shows.
		if (props_inventory != null && m_Description.HasSelectedItem())
		{
			m_Description.OnTakeClick();
		}
		else if (m_BuyButton.activeSelf)
		{
			OnBuyClick();
		}
	}

	public void OnAction2() {}
	public void OnAction3() {}
	public void OnAction4() {}
}
