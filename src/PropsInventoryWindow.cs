/*
 * Window listing the contents of a SearchableProps container next to the inventory window. It
 * registers itself as InventoryWindow.instance.CurrentPropsWindow, moves one unit of an item into
 * the container for each drop, and keeps the take-all button in step by subscribing to the
 * container list's ChangedEvent while enabled. Closing starts the hide animation, and the object
 * is deactivated only when the animation controller raises OnHidden. Show must run before the
 * object is first enabled, because OnEnable reads m_Props.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PropsInventoryWindow : InventoryDropHandler
{
    public ListView m_ItemsList;
    public Outline m_SelectEffect;
    public Text m_Title;
    public PropsItemDescription m_Description;
    public GameObject tutorial_Step;
    public ToggleAnimationController m_AnimationController;
    bool tutorialStarted = false;

    private SearchableProps m_Props;

    public WindowOutline m_WindowOutline;

    public Npc[] npcs
    {
        // Null when the props have no apartment.
        get { return m_Props.Apartment != null ? m_Props.Apartment.roomers : null; }
    }

    void Awake()
    {
        // Subscribing here, not in OnEnable, keeps the handler attached while the object is
        // inactive, so the hide callback can still deactivate it.
        m_AnimationController.OnHidden += OnHidden;
    }

    public void StartTutorial(bool _activate)
    {
        tutorialStarted = _activate;
    }

    public void Show(SearchableProps props)
    {
        // Clear props list
        m_ItemsList.Clear();

        InventoryWindow.instance.ShowWithAnotherWindow();
        InventoryWindow.instance.CurrentPropsWindow = this;
        // When enabled, the old container is unsubscribed before the swap and the new one
        // subscribed after it. When disabled, OnDisable has already unsubscribed, and OnEnable,
        // triggered by SetActive(true) below, subscribes to the new m_Props.
        if (isActiveAndEnabled && m_Props)
            m_Props.Inventory.sourceList.ChangedEvent -= UpdateTakeAllButton;
        m_Props = props;
        if (isActiveAndEnabled)
            m_Props.Inventory.sourceList.ChangedEvent += UpdateTakeAllButton;
        if (tutorial_Step != null)
        {
            // The tutorial step shows only when the tutorial is on, the container has items, and
            // it sits in apartment number 2.
            if(tutorialStarted && props.Inventory.Any())
            {
                var apart = props.GetComponentInParent<Apartment>();
                tutorial_Step.SetActive(apart != null && apart.number == 2);
            }
            else tutorial_Step.SetActive(false);
                
        }
        gameObject.SetActive(true);
        GetComponent<CloseableWindow>().AddToStack();
        m_ItemsList.SetDataSource<PropsInventoryItemView, InventoryItemBase>(props.Inventory.sourceList, (inventoryItemView, inventoryItem) =>
        {
            inventoryItemView.Init(inventoryItem);
        });
        m_Description.Init(props.Inventory.sourceList);
        m_Title.text = props.GetName();
        var scroll = GetComponentInChildren<ScrollRect>();
        if (scroll)
        {
            // A normalized position of 1 is the top of the scroll area.
            scroll.verticalNormalizedPosition = 1f;
        }

        m_AnimationController.Show(true);
        GuiManager.instance.FocusCenter(m_WindowOutline, true);
    }

    public void TakeAll()
    {
        if (!Player.instance.CanTakeAll())
        {
            return;
        }

        // A snapshot is taken because dropping items changes the source list while it is being
        // walked.
        var items = m_Props.Inventory.sourceList.ToList();
        items.Modify(item =>
        {
            // Each item is dropped repeatedly, and the loop ends only when those calls bring its
            // count to 0.
            while (item.count > 0)
            {
                InventoryWindow.instance.DropItem(item);
            }
        });
        m_Description.UpdateTakeAllButton();
    }

    void OnEnable()
    {
        m_Props.Inventory.sourceList.ChangedEvent += UpdateTakeAllButton;
    }

    void OnDisable()
    {
        m_Props.Inventory.sourceList.ChangedEvent -= UpdateTakeAllButton;
        m_ItemsList.Clear();
    }

    private void UpdateTakeAllButton(ObservableCollectionEvent op, object[] items)
    {
        m_Description.UpdateTakeAllButton();
    }

    public void Close()
    {
        // Hiding runs only if the object is active and still marked visible. Deactivation waits
        // for OnHidden at the end of the hide animation.
        if (InventoryWindow.instance.CurrentPropsWindow)
        {
            GuiManager.instance.CloseMiddle();
        }
        if (gameObject.activeSelf && m_AnimationController.IsVisible())
        {
            m_Description.gameObject.SetActive(false);
            InventoryWindow.instance.Show(false);
            InventoryWindow.instance.CurrentPropsWindow = null;

            GetComponent<CloseableWindow>().RemoveFromStack();
            m_AnimationController.Show(false);
        }
    }

    public void DropItem(InventoryItemBase item)
    {
        // RemCount clamps at zero. Add(item, 1) then clones or merges a single unit into the
        // container, whatever count the source item has left.
        item.RemCount(1);
        m_Props.Inventory.Add(item, 1);
        QuestManager.instance.InvokeCondition<TakeObjectCondition>(item, 1);
        m_Description.UpdateTakeAllButton();

        // Запрос наблюдателя на помещение в квартиру   
        if (Player.instance.CurrentApartment)
        {
            QuestManager.instance.InvokeCondition<PutItemToApartment>(Player.instance.CurrentApartment, m_Props, item);
        }
    }

    protected override void OnDrop(InventoryItemBase item)
    {
        DropItem(item);
    }

    protected override bool CanDrop(InventoryItemBase item)
    {
        // An is-check is false for null, so any non-null item can be dropped.
        return item is InventoryItemBase;
    }

    protected override void OnDragEnter()
    {
        var items = GetComponentsInChildren<PropsInventoryItemView>();
        // Highlight only when the dragged item is not already shown in this window's list, so
        // dragging out of the window does not light it up.
        if (items.Count(i => i.item.Equals(draggingItem)) == 0)
        {
            m_SelectEffect.enabled = true;
        }
    }

    protected override void OnDragExit()
    {
        m_SelectEffect.enabled = false;
    }

    void OnHidden()
    {
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        // On a gamepad, Action3 takes everything, which replaces the take-all button click.
        if (InputService.IsGamepad() && InputService.action.Action3.WasPressed)
        {
            TakeAll();
        }
    }
}
