/*
 * Detail panel for the selected item in a props window. Init binds it to the container's list and
 * hides it. Show fills in the name and description, shows Take or Steal depending on whether the
 * player has stolen the item, and swaps the description for an info link when the item is still
 * needed for a dossier of the given NPCs. OnInfoClick records the item in the dossiers and opens
 * the book.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public sealed class PropsItemDescription : MonoBehaviour
{
    public Text m_ItemName;
    public Text m_Descr;
    public GameObject m_Info;
    public GameObject TakeContainer;
    public GameObject StealContainer;
    public GameObject TakeAllContainer;
    public Button m_BuyButton;

    public IObservableCollection<InventoryItemBase> ItemsList { get; private set; }
    private PropsInventoryItemView m_ItemView;
    private Npc[] m_Npcs;
    private bool m_BriefView;

    public void Init(IObservableCollection<InventoryItemBase> source)
    {
        // Calling Show(null, null) hides the panel and refreshes the take-all button against the
        // new list.
        gameObject.SetActive(false);
        ItemsList = source;
        Show(null, null);
    }

    public void OnInfoClick()
    {
        // Disabling the hyperlink marks the info as used; IsInfoEnabled reads that same flag.
        m_Info.GetComponentInChildren<HyperLink>().enabled = false;
        m_Info.gameObject.SetActive(false);
        m_Descr.gameObject.SetActive(true);
        m_ItemView.m_Exclamation.SetActive(false);

        Npc infoOwner = null;
        // Every NPC gets the item offered. The loop does not stop early, so infoOwner ends as the
        // last NPC whose AddItem returned true.
        foreach (var npc in m_Npcs)
        {
            if (Dossier.instance.AddItem(npc, m_ItemView.item))
            {
                infoOwner = npc;
            }
        }
        Book.instance.OpenDossierPage();
        if (infoOwner)
        {
            // On a gamepad, the owner's page is opened a frame later after raising the layer.
            // Otherwise it opens at once and the dossier page is reopened with the forbidden check
            // negated.
            if (InputService.IsGamepad())
            {
                GuiManager.instance.IncLayer();
                GuiManager.instance.NextFrame(() =>
                {
                    Book.instance.OnClickApartmentIndex(infoOwner);
                });
            }
            else
            {
                Book.instance.OnClickApartmentIndex(infoOwner);

                Book.instance.OpenDossierPage(!Directives.instance.IsItemForbidden(m_ItemView.item));
            }
        }
    }

    public void OnInfoAnimationFinished()
    {
        m_Info.SetActive(false);
        m_Descr.gameObject.SetActive(true);
    }

    public bool IsInfoEnabled()
    {
        return m_Info.GetComponentInChildren<HyperLink>().enabled;
    }

    public void UpdateTakeAllButton()
    {
        // Example: with the mouse and a full, non-brief selection, the take-all button stays
        // hidden even when the list has items. With no selection or on a gamepad, it shows
        // whenever the list is non-empty and CanTakeAll allows it.
        var show = ItemsList != null && ItemsList.Any() && Player.instance.CanTakeAll() && (InputService.IsGamepad() || m_BriefView || m_ItemView == null);
        TakeAllContainer.SetActive(show);
    }

    public void Show(PropsInventoryItemView itemView, Npc[] npcs, bool brief = false)
    {
        m_ItemView = itemView;
        m_Npcs = npcs;
        m_BriefView = brief;

        // The Unity bool check treats a destroyed view as none.
        var item = itemView ? itemView.item : null;
        UpdateTakeAllButton();
        if (item != null)
        {
            gameObject.SetActive(true);
            var stoled = Player.instance.IsItemStolen(item);
            // A stolen item shows the Steal container instead of Take. Brief mode hides both.
            TakeContainer.SetActive(!stoled && !brief);
            StealContainer.SetActive(stoled && !brief);
            m_Descr.text = item.Description;
            m_ItemName.text = item.Name;

            var showInfo = false;
            // The info check runs only when NPCs are supplied, the view is not brief, and the item
            // is an InventoryItem. InfoText is passed through LC.T only when info is shown.
            if (m_Npcs != null && !brief)
            {
                var inventoryItem = item as InventoryItem;
                if (inventoryItem != null)
                {
                    showInfo = inventoryItem.NeedForDossier(m_Npcs);
                    m_Info.GetComponentInChildren<Text>().text = showInfo ? LC.T(inventoryItem.InfoText) : string.Empty;
                }
            }
            // The description and the info block are shown one at a time, never together.
            m_Descr.gameObject.SetActive(!showInfo);
            m_Info.SetActive(showInfo);
            m_Info.GetComponentInChildren<HyperLink>().enabled = showInfo;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OnTakeClick()
    {
        InventoryWindow.instance.DropItem(m_ItemView.item);
        // The panel clears once the selected item's last unit has been taken.
        if (m_ItemView && m_ItemView.item.count == 0)
        {
            Show(null, null);
        }
    }

    public bool HasSelectedItem()
    {
        return m_ItemView != null && !m_BriefView;
    }
}
