// Stand-in for the engine (Unity): Color, an RGBA value in floats 0..1 with the engine's named
// colours; ToString prints "RGBA(1.000, 0.500, 0.000, 1.000)".
using System;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        /// <summary>The engine's yellow is slightly warm: (1, 0.92, 0.016, 1).</summary>
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
        public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

        public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
        public override bool Equals(object other) { return other is Color && Equals((Color)other); }
        public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }

        public override string ToString() { return ToString("F3"); }

        public string ToString(string format)
        {
            return "RGBA(" + MathText.Num(r, format) + ", " + MathText.Num(g, format) + ", " + MathText.Num(b, format) + ", " + MathText.Num(a, format) + ")";
        }
    }
}
