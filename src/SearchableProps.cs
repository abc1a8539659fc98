/*
 * Searchable furniture that holds an inventory, shows a magnifier cursor and an outline on hover,
 * and can be broken and repaired with a world-space broken icon. Search refuses access while
 * non-animal roomers live in the apartment (unless it is always open) or while police are there.
 * Otherwise it raises quest conditions and opens the inventory panel. Active state, broken state,
 * collider state and inventory are saved through SaveLoadManager, which the object registers with
 * in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Classes that can be searched by player for keys
/// </summary>
public class SearchableProps : BaseBehaviour, IPointerEnterHandler, IPointerExitHandler, SaveLoadHandler
{
    public PropsSettings m_Settings;

    [HideInInspector]
    public bool Broke;

    public bool isHighlighted = false;
    private GameObject m_BrokeIcon;

    private Inventory<InventoryItemBase> m_Inventory = new Inventory<InventoryItemBase>();

    #region == OnPointer ==
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
		OutlineSpriteRenderer.Select(gameObject);
        GameCursors.instance.SetCursor(GameCursors.Types.Magnifier);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
		OutlineSpriteRenderer.Unselect(gameObject);
        GameCursors.instance.SetCursor(GameCursors.Types.Default);
    }
    #endregion


    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        // OnLoad dequeues in this exact order: active flag, Broke, collider enabled, then the
        // inventory's own entries.
        data.Enqueue(gameObject.activeSelf);
        data.Enqueue(Broke);
        data.Enqueue(GetComponent<Collider>().enabled);
        Inventory.OnSave(data);
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        // Active state is restored first because deactivating runs OnDisable, which calls Repair;
        // the saved Broke value is applied after that.
        gameObject.SetActive((bool)data.Dequeue());
        Broke = (bool)data.Dequeue();
        // The icon is created in Start, so before Start only the flag is restored.
        if (m_BrokeIcon != null)
        {
            m_BrokeIcon.SetActive(Broke);
        }
        GetComponent<Collider>().enabled = (bool)data.Dequeue();
        Inventory.OnLoad(data);
    }

    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }

    public Inventory<InventoryItemBase> Inventory
    {
        get { return m_Inventory; }
    }

    private void Awake()
    {
        SaveLoadManager.Handle(this);
    }

    private void Start()
    {
        if (m_BrokeIcon == null)
        {
            // The icon follows the child named gui_point if there is one, and otherwise the object
            // itself.
            Transform point = transform.FindChild("gui_point");
            m_BrokeIcon = Instantiate(BalanceSingleton<GameSettings>.instance.m_BrokeIcon).gameObject;
            IconsLayer.instance.AddIcon(m_BrokeIcon.transform as RectTransform, point == null ? transform : point);
            m_BrokeIcon.SetActive(Broke);
        }
    }

    private void OnDestroy()
    {
        if (IconsLayer.instance && m_BrokeIcon)
        {
            IconsLayer.instance.RemoveIcon(m_BrokeIcon.transform as RectTransform);
        }
    }

    private void OnDisable()
    {
        // Disabling the object clears any broken state and raises the repair quest condition.
        Repair();
    }

    public string GetName()
    {
        return m_Settings.m_ShopItem.m_Name;
    }

    public Apartment Apartment
    {
        // Looked up in the parents on every access, and null when the prop is not inside an
        // Apartment.
        get { return GetComponentInParent<Apartment>(); }
    }

    /// <summary>
    /// Show the objects inventory unless the apartment is occupied by non-animal roomers or police is here
    /// </summary>
    public void Search()
    {
        if (Apartment != null)
        {
            if ((Apartment.GetBoundedNpcs().Any(n => n.Data.NpcKind != NPCData.NPCKind.Animal) && !Apartment.AlwaysOpen)|| Apartment.PoliceHere)
            {
                // A refused search also revokes the apartment's FullAccess and shows no inventory.
                Apartment.FullAccess = false;
                return;
            }

            BehaviourSingleton<QuestManager>.instance.InvokeCondition<SearchApartmentCondition>(Apartment, this);
        }
        // Without an apartment the inventory still opens, but no quest conditions are raised.
        foreach (InventoryItemBase item in Inventory)
        {
            if (Apartment != null)
            {
                BehaviourSingleton<QuestManager>.instance.InvokeCondition<FindObjectCondition>(Apartment, this, item);
            }
        }
        BehaviourSingleton<SceneGui>.instance.ShowPropsInventoty(this);
    }

    public void DoBroke()
    {
        if (Apartment != null && Apartment.roomers.Length > 0)
        {
            Broke = true;
            m_BrokeIcon.SetActive(true);
        }
    }

    public bool TryToBroke()
    {
        // Returns true if the prop is already broken and false when the apartment is missing or
        // has no roomers; otherwise it breaks the prop the same way DoBroke does.
        if (Broke) return true;
        if (Apartment == null || Apartment.roomers.Length == 0) return false;
        m_BrokeIcon.SetActive(true);
        Broke = true;
        return Broke;
    }

    public void Repair()
    {
        if (Broke)
        {
            Broke = false;
            if (m_BrokeIcon != null)
            {
                m_BrokeIcon.SetActive(false);
            }
            if (BehaviourSingleton<QuestManager>.instance != null)
            {
                BehaviourSingleton<QuestManager>.instance.InvokeCondition<RepairPropsCondition>(Apartment, this, -1);
            }
        }
    }  
}
