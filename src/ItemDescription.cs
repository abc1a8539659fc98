/*
 * Shows the name and description of the item behind an inventory item view. It shows only for
 * InventoryItem or InventoryItemSpyDevice and hides otherwise. The Take button is visible only
 * while a props window is registered on InventoryWindow and the panel is not in brief mode. Update
 * re-checks that every frame, and OnTakeClick hands the item to that window.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDescription : MonoBehaviour
{
    public Text m_ItemName;
    public Text m_Descr;
    public Button TakeButton;
    public Button m_BuyButton;

    InventoryItemView m_ItemView;
    private bool m_BriefView;

    // Use this for initialization
    void Start()
    {

    }

    public void Show(InventoryItemView _itemView, bool brief = false)
    {
        m_ItemView = _itemView;
        m_BriefView = brief;
        // The Unity bool check on _itemView treats a null or destroyed view as absent, so both
        // casts yield null.
        var item = (_itemView && _itemView.item is InventoryItem) ? _itemView.item as InventoryItem : null;
        var spydevice = (_itemView && _itemView.item is InventoryItemSpyDevice) ? _itemView.item as InventoryItemSpyDevice : null;
        var hasitem = item != null || spydevice != null;
        gameObject.SetActive(hasitem);
        if (hasitem)
        {
            gameObject.SetActive(true);
            TakeButton.gameObject.SetActive(IsButtonActive());
            m_ItemName.text = _itemView.item.Name;
            // One of the two casts succeeded here, and the description is taken from whichever
            // did.
            m_Descr.text = item != null ? item.Description : spydevice.Description;
            m_ItemView.UpdatePrice();
        }
        else gameObject.SetActive(false);
    }

    public void OnTakeClick()
    {
        var window = InventoryWindow.instance.CurrentPropsWindow;
        if (window != null)
        {
            // The props window's DropItem takes one unit off the item. Once the last unit is gone,
            // the panel clears itself through Show(null).
            window.DropItem(m_ItemView.item);
            if (m_ItemView.item.count == 0)
            {
                Show(null, false);
            }
        }
    }

    public void OnBuyClick()
    {
        if (HasSelectedItem())
        {
            m_ItemView.OnBuyClick();
        }
    }

    public bool HasSelectedItem()
    {
        return m_ItemView != null && !m_BriefView;
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame so the button follows props windows opening and closing.
        TakeButton.gameObject.SetActive(IsButtonActive());
    }

    private bool IsButtonActive()
    {
        return InventoryWindow.instance.CurrentPropsWindow != null && !m_BriefView;
    }
}
