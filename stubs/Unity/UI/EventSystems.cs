// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem (current, selection, drag
// threshold, RaycastAll over the enabled raycasters, and the touch input module's pointer events), the
// event data, the handler interfaces and EventTrigger.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public partial class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        [System.NonSerialized] GameObject m_CurrentSelected;
        int m_DragThreshold = 10;
        // The touch's pointer: its data, the object its press went to, the one that takes its drag.
        [System.NonSerialized] PointerEventData m_Pointer;
        [System.NonSerialized] GameObject m_PointerPress;
        [System.NonSerialized] GameObject m_PointerDrag;
        [System.NonSerialized] bool m_Dragging;

        public static EventSystem current
        {
            get
            {
                DropStale(s_EventSystems);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        /// <summary>
        /// Asks every enabled raycaster for the UI it hits at the event's position, frontmost first.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            DropStale(BaseRaycaster.s_Raycasters);
            // Canvases of one sorting order are drawn in hierarchy order: the later one is in front.
            foreach (BaseRaycaster raycaster in BaseRaycaster.s_Raycasters.OrderByDescending(r => HierarchyKey(r.transform), System.StringComparer.Ordinal).ToArray())
            {
                if (raycaster == null || !raycaster.IsActive()) continue;
                raycaster.Raycast(eventData, raycastResults);
            }
        }

        static string HierarchyKey(Transform t)
        {
            string key = string.Empty;
            for (; t != null; t = t.parent) key = t.GetSiblingIndex().ToString("D6") + "/" + key;
            return key;
        }

        /// <summary>
        /// The touch input module's work, once a frame: a touch that begins presses the frontmost UI under it
        /// (pointer down to its handler up the hierarchy) and may drag it; a move past the drag threshold begins
        /// the drag, each move after drags; the end lifts the press (pointer up) and ends the drag.
        /// </summary>
        protected virtual void Update()
        {
            if ((Input.touchCount == 0 && m_Pointer == null) || current != this) return;
            if (Input.touchCount == 0)
            {
                m_Pointer = null;
                return;
            }
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                m_Pointer = new PointerEventData(this) { position = touch.position, pressPosition = touch.position };
                List<RaycastResult> hits = new List<RaycastResult>();
                RaycastAll(m_Pointer, hits);
                GameObject hit = hits.Count > 0 ? hits[0].gameObject : null;
                m_PointerPress = Execute<IPointerDownHandler>(hit, h => h.OnPointerDown(m_Pointer));
                m_PointerDrag = Execute<IDragHandler>(hit, null);
                m_Dragging = false;
                return;
            }
            if (m_Pointer == null) return;
            bool moved = m_Pointer.position != touch.position;
            m_Pointer.position = touch.position;
            if (m_PointerDrag != null && moved && !m_Dragging && (m_Pointer.position - m_Pointer.pressPosition).sqrMagnitude >= m_DragThreshold * m_DragThreshold)
            {
                Execute<IBeginDragHandler>(m_PointerDrag, h => h.OnBeginDrag(m_Pointer));
                m_Dragging = true;
            }
            if (m_Dragging && moved) Execute<IDragHandler>(m_PointerDrag, h => h.OnDrag(m_Pointer));
            if (touch.phase != TouchPhase.Ended) return;
            Execute<IPointerUpHandler>(m_PointerPress, h => h.OnPointerUp(m_Pointer));
            if (m_Dragging) Execute<IEndDragHandler>(m_PointerDrag, h => h.OnEndDrag(m_Pointer));
            m_Pointer = null;
        }

        // The object up the hierarchy from the given one whose active component handles the event: it gets the
        // event (when one is given) and is returned; null when none.
        static GameObject Execute<T>(GameObject from, System.Action<T> send) where T : IEventSystemHandler
        {
            for (Transform t = from != null ? from.transform : null; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (!(c is T) || (c is Behaviour && !((Behaviour)c).isActiveAndEnabled)) continue;
                    if (send != null) send((T)(object)c);
                    return t.gameObject;
                }
            }
            return null;
        }

        // Host.Reset forgets the objects of the engine before it without disabling them: theirs go too.
        internal static void DropStale<T>(List<T> list) where T : MonoBehaviour
        {
            list.RemoveAll(x => !Host.s_Behaviours.Contains(x));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_EventSystems.Remove(this);
            base.OnDisable();
        }
    }

    public abstract partial class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }
    }

    public partial struct RaycastResult
    {
        GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }
    }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        Drag = 5,
        BeginDrag = 13
    }

    /// <summary>
    /// Hands the pointer events it gets to the callbacks of its entries for that event, as a scene's event
    /// trigger wires them.
    /// </summary>
    public partial class EventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        public partial class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public partial class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers)
            {
                if (entry.eventID == id) entry.callback.Invoke(eventData);
            }
        }

        public void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
        public void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
    }
}
