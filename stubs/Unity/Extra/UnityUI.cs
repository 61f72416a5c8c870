// Stand-in for the Unity engine (UnityEngine): CanvasRenderer, the part of uGUI in UnityEngine that a
// Graphic draws through. Nothing is drawn; the alpha set on it is kept.
namespace UnityEngine
{
    public sealed partial class CanvasRenderer : Component
    {
        float m_Alpha = 1f;

        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
    }
}
