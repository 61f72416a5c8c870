// Stand-in for the Unity engine (UnityEngine): Canvas (a root canvas covers the screen),
// CanvasGroup, RectOffset and RectTransformUtility (the parts of uGUI that live in UnityEngine).
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        Camera m_WorldCamera;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; ApplyScreenLayout(); }
        }

        public Camera worldCamera
        {
            get { return m_WorldCamera; }
            set { m_WorldCamera = value; ApplyScreenLayout(); }
        }

        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingLayerID { get; set; }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.gameObject.FindComponent(typeof(Canvas)) as Canvas;
                    if (c != null) root = c;
                }
                return root;
            }
        }

        internal override void OnAdded() { ApplyScreenLayout(); }

        // As Unity drives a root canvas's RectTransform: the screen's size, centred on the screen
        // (overlay: one unit per pixel) or in front of the camera scaled to its view.
        void ApplyScreenLayout()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace) return;
            if (transform.parent != null && transform.parent.GetComponentInParent<Canvas>() != null) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.rotation = Quaternion.identity;
            if (m_RenderMode == RenderMode.ScreenSpaceOverlay || m_WorldCamera == null)
            {
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                rt.localScale = Vector3.one;
                return;
            }
            float k = 2f * m_WorldCamera.orthographicSize / Screen.height;
            rt.position = m_WorldCamera.transform.position + new Vector3(0f, 0f, planeDistance);
            rt.localScale = new Vector3(k, k, k);
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    [Serializable]
    public partial class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    public static partial class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        // The screen point in the rect's local plane: through the camera when one is given, else one
        // unit per pixel from the screen's bottom-left (a screen space overlay canvas).
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
