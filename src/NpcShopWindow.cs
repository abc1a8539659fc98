/*
 * NPC shop window built from the NPC's SaleItems list. Showing and hiding run through
 * ToggleAnimationController: when showing starts it opens the inventory with prices and joins the
 * close stack, when hiding starts it undoes both, and only when hiding finishes is the object
 * deactivated. Selections from item rows fill the name and description panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class NpcShopWindow : MonoBehaviour 
{
    public ListView m_Items;
	public Text m_Title;
    public Text m_NameText;
    public Text m_Descr;

    public bool HasSelectedItem { get; private set; }

	Npc m_Npc;
	public Npc npc { get { return m_Npc; } }


    NpcSaleItemView m_CurrentItemView;

	public WindowOutline m_WindowOutline;

	public ToggleAnimationController m_AnimationController;

	public void Awake()
	{
		m_AnimationController.OnStartHide += OnStartHide;
		m_AnimationController.OnStartShow += OnStartShow;
		m_AnimationController.OnHidden += OnHidden;
	}

    public void Show(Npc npc)
    {
		m_Title.text = npc.GetName();
        m_NameText.text = string.Empty;
        m_Descr.text = string.Empty;
		m_Npc = npc;
		GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
        gameObject.SetActive(true);

        m_Items.Clear();
        // Each row view is bound to one sale item via Init, which computes its price.
        m_Items.SetDataSource<NpcSaleItemView, InventoryItemBase>(npc.SaleItems.sourceList, (itemView, item) =>
        {
            itemView.Init(item, npc);
        });

		m_AnimationController.Show(true);
    }

    public void Close()
    {
        m_AnimationController.Show(false);
        // The hide animation is always requested, but GuiManager.CloseMiddle is skipped when the
        // window is already inactive.
        if (!gameObject.activeSelf)
        {
            return;
        }
		GuiManager.instance.CloseMiddle();
    }

    public void OnSelect(InventoryItemBase item, bool brief = false)
    {
        if (item == null)
        {
            m_NameText.text = string.Empty;
            m_Descr.text = string.Empty;
        }
        else
        {
            m_NameText.text = item.Name;
            m_Descr.text = item.Description;
        }
        // Brief (hover) selections show details without marking a fixed selection; a null item
        // always clears it.
        HasSelectedItem = !brief && item != null;
    }

    public void SetNpcSaleItemView(NpcSaleItemView view)
    {
        m_CurrentItemView = view;
    }

	private void OnDisable()
	{
		// Resumes the NPC stored by the last Show.
		m_Npc.Resume();
	}

    public void OnBuyButtonClick()
    {
        if(m_CurrentItemView != null)
        {
            m_CurrentItemView.OnBuyClick();
        }
    }

	private void OnStartShow()
	{
		InventoryWindow.instance.ShowWithAnotherWindow();
		InventoryWindow.instance.ShowPrice();
        GetComponent<CloseableWindow>().AddToStack();
	}

	private void OnStartHide()
	{
        GetComponent<CloseableWindow>().RemoveFromStack();
		InventoryWindow.instance.HidePrice();
		InventoryWindow.instance.Show(false);
	}

	private void OnHidden()
	{
		gameObject.SetActive(false);
	}
}
