// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro and
// TMP_InputField. Texts, colours and sorting are kept; nothing is laid out or drawn.
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    public partial class TextMeshPro : TMP_Text
    {
        int m_sortingOrder;

        public int sortingOrder
        {
            get { return m_sortingOrder; }
            set { m_sortingOrder = value; }
        }
    }

    public partial class TMP_InputField : Selectable
    {
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
