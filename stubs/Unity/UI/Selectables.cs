// Stand-in for Unity's UnityEngine.UI controls: Selectable, Button, Toggle, ToggleGroup, InputField
// and ScrollRect. Their values are kept; Toggle and ToggleGroup keep Unity's on/off rules and
// callbacks; a Button calls its onClick listeners when clicked. No pointer input reaches them here: the
// host drives the code through its own calls (a click is the host's OnPointerClick message).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }
    }

    public partial class Button : Selectable
    {
        public partial class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click: the host sends OnPointerClick to the button, without event data.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData is never read, so the host's null is accepted; Unity's Button reads it and
            // reacts only to the left button, and its interactable check also takes parent
            // CanvasGroups into account.
            if (!IsActive() || !interactable) return;
            onClick.Invoke();
        }
    }

    public partial class Toggle : Selectable
    {
        public partial class ToggleEvent : UnityEvent<bool>
        {
        }

        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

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

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // A toggle in an active group that may not be all off stays on; turning one on turns
            // the others in its group off.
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
    }

    public partial class ToggleGroup : UIBehaviour
    {
        /// <summary>
        /// Unity's ToggleGroup, when enabled with no toggle on and switch-off not allowed, turns
        /// its first toggle on; this stub never does.
        /// </summary>
        bool m_AllowSwitchOff;
        // Filled by the toggles as they are enabled; not part of the component's saved state.
        [System.NonSerialized] readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle)
        {
            // A toggle that is not in the group is not checked for here; Unity's NotifyToggleOn
            // throws ArgumentException for one.
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                t.isOn = false;
            }
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Find(x => x.isOn) != null;
        }

        public void SetAllTogglesOff()
        {
            bool oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle t in m_Toggles.ToArray()) t.isOn = false;
            m_AllowSwitchOff = oldAllowSwitchOff;
        }
    }

    public partial class Scrollbar : Selectable
    {
        public partial class ScrollEvent : UnityEvent<float>
        {
        }

        float m_Value;
        readonly ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } }

        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        internal void Set(float input, bool sendCallback)
        {
            float currentValue = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == m_Value) return;
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
    }

    public partial class InputField : Selectable
    {
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public partial class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        readonly ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [System.NonSerialized] Vector3 m_PrevContentPosition;

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } }

        RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

        // The content's rectangle in the viewport's space (the content is the viewport's child).
        Rect ContentBounds()
        {
            // Built from the content's rect and its pivot's position only, so the content's scale
            // and rotation are ignored; Unity builds these bounds from the content's world
            // corners.
            Rect r = m_Content.rect;
            Vector3 p = viewRect.InverseTransformPoint(m_Content.position);
            return new Rect(r.x + p.x, r.y + p.y, r.width, r.height);
        }

        float GetNormalizedPosition(int axis)
        {
            if (m_Content == null) return 0f;
            Rect view = viewRect.rect;
            Rect bounds = ContentBounds();
            float contentSize = bounds.size[axis], viewSize = view.size[axis];
            float contentMin = bounds.min[axis], viewMin = view.min[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
                return (viewMin > contentMin) ? 1f : 0f;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Rect view = viewRect.rect;
            Rect bounds = ContentBounds();
            float hiddenLength = bounds.size[axis] - view.size[axis];
            float contentBoundsMinPosition = view.min[axis] - value * hiddenLength;
            Vector3 localPosition = m_Content.localPosition;
            float newPosition = localPosition[axis] + contentBoundsMinPosition - bounds.min[axis];
            if (Mathf.Abs(localPosition[axis] - newPosition) > 0.01f)
            {
                localPosition[axis] = newPosition;
                m_Content.localPosition = localPosition;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            if (m_Content != null) m_PrevContentPosition = m_Content.localPosition;
        }

        protected override void OnDisable()
        {
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            base.OnDisable();
        }

        // Unity reports a moved content once per frame, after the frame's updates.
        void LateUpdate()
        {
            // Unlike Unity's ScrollRect, nothing here drags, clamps or springs the content back;
            // this only reports moves made by other code.
            if (m_Content == null) return;
            Vector3 position = m_Content.localPosition;
            if (position != m_PrevContentPosition)
            {
                m_PrevContentPosition = position;
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.value = verticalNormalizedPosition;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }
    }
}
