/*
 * Holds three UI helpers: a draggable base for dossier entries, a controller that merges quest
 * views sharing a group id, and a one-shot highlight effect. When a left-button drag starts, the
 * draggable base creates a ghost image on the canvas, moves it with the mouse, lets the subclass
 * handle the drop and then destroys it; the dragged item is published through DropHandler's static
 * draggingItem. The quest controller reacts to changes in both the active and the inactive quest
 * collections and asks each view whether it should be removed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class DraggableDossierView<T> : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPulseImage
{
  public UnityEngine.UI.Image m_Image;

  private GameObject m_DragObject;
  /// <summary>
  /// Static, and therefore shared by every instance with the same T; DestroyImage empties it, so a
  /// ghost left by any such entry is removed.
  /// </summary>
  private static List<GameObject> draggedObjects = new List<GameObject>();

  protected abstract void OnBeginDrag(PointerEventData eventData);
  protected abstract void OnDrag(PointerEventData eventData);
  protected abstract void OnEndDrag(PointerEventData eventData);
  protected abstract bool CanDrag();

  public T item { get; protected set; }

  void IEndDragHandler.OnEndDrag(PointerEventData eventData)
  {
    if (!CanDrag() || eventData.button != PointerEventData.InputButton.Left)
    {
      return;
    }

    OnEndDrag(eventData);

    DestroyImage();
    DropHandler<DossierItem>.draggingItem = null;
  }

  void IDragHandler.OnDrag(PointerEventData eventData)
  {
    // If the left mouse button is no longer held, the ghost is removed at once and not moved.
    if (!Input.GetKey(KeyCode.Mouse0))
    {
      DestroyImage();
      return;
    }

    if (!m_DragObject || !CanDrag() || eventData.button != PointerEventData.InputButton.Left)
    {
      return;
    }

    m_DragObject.transform.position = Input.mousePosition;

    OnDrag(eventData);
  }

  void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
  {
    if (m_DragObject || !CanDrag() || eventData.button != PointerEventData.InputButton.Left)
    {
      return;
    }

    DestroyImage();

    m_DragObject = new GameObject();
    draggedObjects.Add(m_DragObject);

    var drag = m_DragObject.AddComponent<UnityEngine.UI.Image>();
    drag.sprite = m_Image.sprite;
    // Without this, the ghost would catch the pointer raycast, and the drop target found in
    // OnEndDrag would be the ghost itself.
    drag.raycastTarget = false;

    // Parented to the enclosing canvas and set as the last sibling so that it draws above the
    // other UI.
    m_DragObject.transform.SetParent(GetComponentInParent<Canvas>().transform, false);
    m_DragObject.transform.localScale = Vector3.one;
    m_DragObject.transform.SetAsLastSibling();
    drag.SetNativeSize();

    DropHandler<T>.draggingItem = item;

    OnBeginDrag(eventData);
  }

  MonoBehaviour IPulseImage.GetObject()
  {
    return this;
  }

  UnityEngine.UI.Image IPulseImage.GetImage()
  {
    return m_Image;
  }

  private void DestroyImage()
  {
    if (m_DragObject != null)
    {
      m_DragObject.SetActive(false);
      Destroy(m_DragObject);
      m_DragObject = null;
    }

    draggedObjects.ForEach(o =>
    {
      if (o)
      {
        o.SetActive(false);
        Destroy(o);
      }
    });
    draggedObjects.Clear();
  }

  private void OnDisable()
  {
    DestroyImage();
  }
}

public abstract class GroupedQuestView : MonoBehaviour
{
  public bool ActiveQuests;

  public List<Quest> Quests { get; protected set; }

  private void Awake()
  {
    Quests = new List<Quest>();
  }

  public abstract void AddQuest(Quest quest);
  public abstract bool OnQuestsModified(Quest[] quests);
}

public class GroupedQuestViewsController : MonoBehaviour
{
  public bool ActiveQuests;

  private List<GroupedQuestView> views = new List<GroupedQuestView>();

  private void Start()
  {
    BehaviourSingleton<QuestManager>.instance.activeQuests.ChangedEvent += OnQuestsModified;
    BehaviourSingleton<QuestManager>.instance.inactiveQuests.ChangedEvent += OnQuestsModified;
  }

  private void OnDestroy()
  {
    if (BehaviourSingleton<QuestManager>.instance)
    {
      BehaviourSingleton<QuestManager>.instance.activeQuests.ChangedEvent -= OnQuestsModified;
      BehaviourSingleton<QuestManager>.instance.inactiveQuests.ChangedEvent -= OnQuestsModified;
    }
  }

  void OnQuestsModified(ObservableCollectionEvent operation, object[] objects)
  {
    var quests = objects.Select(o => o as Quest).ToArray();
    // Iterates over a copy because DestroyView and Remove change views during the loop; views
    // whose objects were destroyed are dropped, and a view that returns true is destroyed.
    views.ToList().ForEach(v =>
    {
      if (v)
      {
        if (v.OnQuestsModified(quests))
        {
          DestroyView(v);
        }
      }
      else
      {
        views.Remove(v);
      }
    });
  }

  public void DestroyView(GroupedQuestView view)
  {
    view.gameObject.SetActive(false);
    Destroy(view.gameObject);
    views.Remove(view);
  }

  private void AddView(GroupedQuestView view, Quest quest)
  {
    view.AddQuest(quest);
    views.Add(view);
    MoveableScrollRect scrollRect = GetComponent<MoveableScrollRect>();
    if (scrollRect != null)
      scrollRect.CenterOnItem(view);
  }

  public void CreateOrUpdateQuestView(GroupedQuestView view, Quest quest, bool showQuest)
  {
    view.gameObject.SetActive(true);
    view.ActiveQuests = ActiveQuests;

    // The view is activated and tagged before this check and is destroyed if the quest should not
    // be shown.
    if (!showQuest)
    {
      DestroyView(view);
      return;
    }

    if (string.IsNullOrEmpty(quest.GroupId))
    {
      AddView(view, quest);
    }
    else
    {
      // A matching view has the same ActiveQuests flag, and its first quest carries the same group
      // id; for example, a second quest with group id A is added to the view made for the first,
      // and the new view is destroyed.
      var existingView = views.FirstOrDefault(v => v.ActiveQuests == ActiveQuests && quest.GroupId.Equals(v.Quests.Select(q => q.GroupId).FirstOrDefault()));
      if (existingView != null)
      {
        DestroyView(view);
        existingView.AddQuest(quest);
      }
      else
      {
        AddView(view, quest);
      }
    }
  }
}

public class ItemHighlightingEffect : MonoBehaviour
{
  public GameObject m_Selection;
  /* Duration of selection effect in seconds */
  private float m_EffectDuration = 2f;
  private bool m_Shown;

  private void Start()
  {
    // The duration is the length of the quest_effect clip on the selection's animator, which
    // replaces the default of 2 seconds.
    m_EffectDuration = m_Selection.GetComponent<Animator>()
      .runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == "quest_effect").length; 
  }

  void OnDisable()
  {
    // Unity stops coroutines when the object is disabled, so the flag is reset here; otherwise
    // ShowSelectionEffect would never run again.
    m_Shown = false; 
    m_Selection.SetActive(false);
  }
  
  public void ShowSelectionEffect()
  {
    if (m_Shown)
    {
      return;
    }

    m_Shown = true;
    StartCoroutine(SelectionEffectCoroutine());
  }

  private System.Collections.IEnumerator SelectionEffectCoroutine()
  {
    m_Selection.SetActive(true);

    yield return new WaitForSeconds(m_EffectDuration);
    m_Selection.SetActive(false);

    m_Shown = false;
  }
}
