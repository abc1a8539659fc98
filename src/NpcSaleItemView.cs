/*
 * One row in an NPC's shop list. Init fixes the price from the item and global coefficients, binds
 * the toggle to the scene toggle group and finds the parent NpcShopWindow, which the row then
 * feeds on hover, selection and gamepad focus. Buying moves one unit to the player, charges money
 * and shrinks or removes the NPC's stock.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class NpcSaleItemView : MonoBehaviour, IGamepadSelectable
{
    public Image m_Icon;
    public Image m_ToggleIcon;
    public Text[] m_PriceText;
    public Button m_BuyButton;
    public Toggle m_Toggle;
    public Text m_NameText;
    public Text m_CountText;
    public GameObject m_CountImage;

    InventoryItemBase m_Item;
    Npc m_Npc;

    NpcShopWindow m_Window;
    bool m_Selected;
    int m_Price;

    public void Init(InventoryItemBase item, Npc npc)
    {
        int forbiddenCoef = BehaviourSingleton<Directives>.instance.IsItemForbidden(item) ? BalanceSingleton<GameSettings>.instance.ForbiddenPriceCoef : 1;
        // Integer product: Price 10 and PriceCoef 2 give 20, or 60 for a forbidden item with
        // ForbiddenPriceCoef 3. Computed once here, so later directive changes do not update it.
        m_Price = item.Price * BalanceSingleton<GameSettings>.instance.PriceCoef * forbiddenCoef;

        m_Icon.sprite = item.icon;
        m_ToggleIcon.sprite = item.icon;

        UpdatePrice();
        m_CountText.text = item.count.ToString();
        m_Item = item;
        m_Npc = npc;
        m_Toggle.group = BehaviourSingleton<SceneGui>.instance.GetComponent<ToggleGroup>();
        m_NameText.text = item.Name;

        m_Window = GetComponentInParent<NpcShopWindow>();
    }

    public void OnBuyClick()
    {
        if(m_Price > BehaviourSingleton<Funds>.instance.money)
        {
            // Too little money shows a message and changes nothing.
            MessageBox.Show("$574");
            return;
        }
        BehaviourSingleton<Player>.instance.inventory.Add(m_Item, 1);
        BehaviourSingleton<Funds>.instance.AddNpcSaleMoney(-m_Price);
        InventoryWindow.instance.ShowPrice();
        m_Npc.OnSaleItem(m_Item);
        // The last unit removes the item from SaleItems; its count is left at 1.
        if(m_Item.count > 1)
        {
            m_Item.count--;
        }
        else
        {
            m_Npc.SaleItems.Remove(m_Item);
        }
		QuestManager.instance.InvokeCondition<GetItemFromDealerCondition>(m_Item);
    }

    public void OnSelect(bool select)
    {
        // Ignores toggle changes in the frame Action1 was pressed, so a gamepad buy press does not
        // also change selection.
        if(InputService.action.Action1.WasPressed)
        {
            return;
        }
        m_Window.OnSelect(select ? m_Item : null);
        m_Window.SetNpcSaleItemView(select ? this : null);
        UpdatePrice();
        m_BuyButton.gameObject.SetActive(select);
        // Selecting an already selected row acts as a second click: toggles are disabled and the
        // window's selection is cleared.
        if(select && m_Selected)
        {
            BehaviourSingleton<SceneGui>.instance.DisableInventoryToggles();
            m_Window.OnSelect(null);
            m_Window.SetNpcSaleItemView(null);
            m_Selected = false;
        }
        else
        {
            m_Selected = select;
        }
    }

    public void OnPointerEnter()
    {
        // Hover shows brief details only while no row holds a fixed selection.
        if (!m_Window.HasSelectedItem)
        {
            m_Window.OnSelect(m_Item, true);
        }
    }

	public void OnPointerExit()
	{
        if (!m_Window.HasSelectedItem)
        {
            m_Window.OnSelect(null);
        }
	}

    public void Update()
    {
        m_CountText.text = m_Item.count.ToString();
        // The count badge appears only for more than one unit.
        m_CountImage.SetActive(m_Item.count > 1);
    }

    private void UpdatePrice()
    {
        foreach (Text t in m_PriceText)
        {
            t.text = m_Price.ToString();
        }
    }

    #region IGaempadSelectable implementation

    public void OnGamepadSelect()
    {
        if(InputService.IsGamepad())
        {
            if(m_Window)
            {
                m_Window.OnSelect(m_Item, true);
            }
        }
    }

    public void OnGamepadDeselect()
    {
        if(InputService.IsGamepad())
        {
            if(m_Window)
            {
                m_Window.OnSelect(null);
            }
        }
    }

    public void OnAction1()
    {
        OnBuyClick();            
    }

    public void OnAction2()
    {
    }

    public void OnAction3()
    {
    }

    public void OnAction4()
    {
    }

    #endregion
}
