// Stand-in for Unity's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, RawImage and Text,
// and the GraphicRaycaster of a canvas. Nothing is drawn; the values the code sets are kept and read
// back.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        static Material s_DefaultGraphicMaterial;

        Color m_Color = Color.white;
        Material m_Material;
        bool m_RaycastTarget = true;
        [System.NonSerialized] Coroutine m_AlphaFade;

        // A placeholder's graphic is blank art whose place on the screen is unknown: it catches no taps
        // unless the scene gives it its place and makes it a raycast target.
        internal override void OnAdded()
        {
            if (gameObject.m_IsPlaceholder) m_RaycastTarget = false;
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null) s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }

        /// <summary>
        /// Fades the CanvasRenderer's alpha (not the colour) to alpha over duration seconds, once a
        /// frame; at once when the object is inactive. A new fade stops the one running.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer renderer = canvasRenderer;
            if (renderer == null) return;
            if (m_AlphaFade != null)
            {
                StopCoroutine(m_AlphaFade);
                m_AlphaFade = null;
            }
            float startAlpha = renderer.GetAlpha();
            if (startAlpha.Equals(alpha)) return;
            if (!gameObject.activeInHierarchy)
            {
                renderer.SetAlpha(alpha);
                return;
            }
            m_AlphaFade = StartCoroutine(FadeAlpha(renderer, startAlpha, alpha, duration, ignoreTimeScale));
        }

        IEnumerator FadeAlpha(CanvasRenderer renderer, float startAlpha, float targetAlpha, float duration, bool ignoreTimeScale)
        {
            float elapsedTime = 0f;
            while (elapsedTime < duration)
            {
                elapsedTime += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                renderer.SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, Mathf.Clamp01(elapsedTime / duration)));
                yield return null;
            }
            renderer.SetAlpha(targetAlpha);
        }

        public virtual void SetNativeSize()
        {
        }

        // The screen point (an overlay canvas's units are pixels) is inside the graphic's rectangle.
        internal bool Contains(Vector2 screenPoint)
        {
            RectTransform rt = rectTransform;
            return rt != null && rt.rect.Contains(rt.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rt.position.z)));
        }
    }

    /// <summary>
    /// A canvas's raycaster: the active, enabled raycast-target graphics under the canvas whose rectangle
    /// holds the point, front first (later in the hierarchy is drawn in front).
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public partial class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            List<Graphic> hits = new List<Graphic>();
            Collect(transform, eventData.position, hits);
            for (int i = hits.Count - 1; i >= 0; i--) resultAppendList.Add(new RaycastResult { gameObject = hits[i].gameObject });
        }

        static void Collect(Transform t, Vector2 point, List<Graphic> hits)
        {
            if (!t.gameObject.activeSelf) return;
            foreach (Graphic graphic in t.GetComponents<Graphic>())
            {
                if (graphic.enabled && graphic.raycastTarget && graphic.Contains(point)) hits.Add(graphic);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), point, hits);
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public override void SetNativeSize()
        {
            if (m_Sprite == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            // Sprite pixels per unit over the canvas's reference pixels per unit (100).
            float pixelsPerUnit = m_Sprite.pixelsPerUnit / 100f;
            rt.sizeDelta = new Vector2(m_Sprite.rect.width / pixelsPerUnit, m_Sprite.rect.height / pixelsPerUnit);
        }
    }

    public partial class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public override void SetNativeSize()
        {
            if (m_Texture == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }

    public partial class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
