// Stand-in for the HighlightingSystem outline-highlight library: a Highlighter keeps its mode and
// colours for the host to show; nothing is rendered.
using UnityEngine;

namespace HighlightingSystem
{
    public enum HighlightMode { Off, Constant, Flashing }

    public class Highlighter : MonoBehaviour
    {
        /// <summary>Off, Constant or Flashing.</summary>
        public HighlightMode mode { get; private set; }
        /// <summary>The constant colour, or the first flashing colour.</summary>
        public Color color1 { get; private set; }
        /// <summary>The second flashing colour.</summary>
        public Color color2 { get; private set; }

        public void ConstantOn(Color color)
        {
            mode = HighlightMode.Constant;
            color1 = color;
            color2 = color;
        }

        public void FlashingOn(Color color1, Color color2)
        {
            mode = HighlightMode.Flashing;
            this.color1 = color1;
            this.color2 = color2;
        }

        public void Off()
        {
            mode = HighlightMode.Off;
        }
    }
}
