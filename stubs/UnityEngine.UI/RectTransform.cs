// Stand-in for the engine (Unity): RectTransform, the Transform of UI objects. It keeps the layout
// values the UI code sets (anchorMin, anchorMax, pivot) as plain stored values; no layout is
// computed. Hierarchy, Find/FindChild and GetChild come from Transform. A GameObject gets one as its
// transform through AddComponent<RectTransform>().
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
    }
}
