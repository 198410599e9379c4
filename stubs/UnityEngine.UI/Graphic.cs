// Stand-in for the engine (Unity): UnityEngine.UI graphics — Graphic (a colour, white by default),
// Text (the string shown) and Image (the sprite shown). Nothing is drawn; the host reads
// the stored values to print the screen.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public class Text : Graphic
    {
        private string m_Text = string.Empty;

        /// <summary>The string shown; null is stored as "".</summary>
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Image : Graphic
    {
        private Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }
}
