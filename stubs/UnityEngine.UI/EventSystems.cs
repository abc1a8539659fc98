// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems): selection is real, raycasts find nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped; Unity's BaseEventData keeps it and also offers Use
        /// and used, which this class lacks.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public Vector3 worldPosition;
    }

    /// <summary>
    /// Unlike Unity's EventSystem, this one has no Update, so no input module runs. Pointer and
    /// selection handlers are reached only through the calls shown here or direct calls from game
    /// code.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        // The first live, enabled event system, as in Unity; destroyed ones (engine reset) drop out.
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
        }

        public int pixelDragThreshold = 10;
        private GameObject m_Selected;
        private bool m_Selecting;

        public GameObject currentSelectedGameObject { get { return m_Selected; } }
        public bool alreadySelecting { get { return m_Selecting; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        // Sends OnDeselect to the old selection's handlers and OnSelect to the new one's, as Unity does.
        public void SetSelectedGameObject(GameObject selected, BaseEventData eventData)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                GameObject old = m_Selected;
                m_Selected = selected;
                foreach (IDeselectHandler h in Handlers<IDeselectHandler>(old)) h.OnDeselect(eventData);
                foreach (ISelectHandler h in Handlers<ISelectHandler>(selected)) h.OnSelect(eventData);
            }
            finally { m_Selecting = false; }
        }

        // Nothing is drawn, so raycasts hit nothing.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }

        // The active, enabled components of a GameObject that implement T (ExecuteEvents' rule).
        internal static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T h)) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                list.Add(h);
            }
            return list;
        }
    }
}
