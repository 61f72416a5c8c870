// Stand-in for the Unity engine (UnityEngine): Canvas (a root canvas covers the screen),
// CanvasGroup and RectOffset (the parts of uGUI that live in UnityEngine).
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        internal override void OnAdded() { ApplyScreenLayout(); }

        // As Unity drives a root canvas's RectTransform: the screen's size, centred on the screen
        // (overlay: one unit per pixel).
        void ApplyScreenLayout()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null) return;
            if (transform.parent != null && transform.parent.GetComponentInParent<Canvas>() != null) return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            rt.localScale = Vector3.one;
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    [Serializable]
    public partial class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
    }
}
