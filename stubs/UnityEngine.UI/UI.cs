// Stand-in for the Unity engine's UI controls (UnityEngine.UI): buttons, toggles, sliders, scroll views keep their values and raise their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        // The target graphic defaults to the graphic on the same object, as Unity sets it up.
        public Image image
        {
            get
            {
                if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
                return m_TargetGraphic as Image;
            }
        }

        // Turning it off drops it from the event system's selection, as in Unity.
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Only the component's own flag counts here; Unity's Selectable also returns false when a
        /// parent CanvasGroup blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); } }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        // Registration with a group follows the toggle's active state; the group member is kept while inactive.
        private void SetToggleGroup(ToggleGroup newGroup, bool setMember)
        {
            ToggleGroup old = m_Group;
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMember) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && newGroup != old && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        // In a group that may not be empty the last toggle stays on; switching one on turns the others off.
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        internal void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public void NotifyToggleOn(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) throw new ArgumentException("Toggle " + toggle + " is not part of ToggleGroup " + this);
            foreach (Toggle t in m_Toggles.ToArray())
                if (t != toggle) t.isOn = false;
        }

        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>
        /// Unity's Slider sends onValueChanged when a new maxValue clamps the current value; here
        /// the value is clamped with no event. For example, value 0.8 with maxValue set to 0.5
        /// silently becomes 0.5.
        /// </summary>
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, false); } }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        // Clamped to the range from 0; the event fires only on a change.
        private void Set(float input, bool sendCallback)
        {
            // Unity clamps between minValue and maxValue and rounds when wholeNumbers is set; this
            // slider has neither a minimum field nor rounding.
            float v = Mathf.Clamp(input, 0f, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;
        [SerializeField] private int m_NumberOfSteps;

        public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; } }

        // 0..1, snapped to the steps when there are more than one.
        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = (float)Math.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            // Unity's Scrollbar raises onValueChanged when the value changes; this one has no such
            // event, and setting it only stores the clamped number.
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }

        // No layout runs: the scroll position is kept as plain state.
        public Vector2 normalizedPosition { get { return m_NormalizedPosition; } set { m_NormalizedPosition = value; } }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { m_NormalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }

        /// <summary>
        /// Dragging does nothing here; Unity's ScrollRect moves the content during the drag and,
        /// with inertia, keeps it moving after OnEndDrag.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
