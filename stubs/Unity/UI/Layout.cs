// Stand-in for Unity's UnityEngine.UI layout and canvas helpers: the layout groups, LayoutRebuilder
// and CanvasScaler. Their settings are kept; no layout pass runs here, since nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class LayoutGroup : UIBehaviour
    {
        RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
        int m_ConstraintCount = 2;

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }
    }

    public partial class LayoutRebuilder
    {
        /// <summary>
        /// Asks for the layout under rect to be rebuilt before the next draw; with nothing drawn and
        /// no layout pass here, there is nothing to redo.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }

    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }
    }
}
