// Stand-in for the engine's Color and ColorUtility: only the members the game and the stand-in call.
using System;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Debug.isDebugBuild is always true in this stub, whereas Unity gives true only in the editor
    /// and in development builds.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct Color
    {
        [DataMember] public float r;
        [DataMember] public float g;
        [DataMember] public float b;
        [DataMember] public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }

        public static Color Lerp(Color x, Color y, float t) {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static bool operator ==(Color x, Color y) {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
    }

    public static class ColorUtility
    {
        // Eight upper-case hex digits, RRGGBBAA, each channel clamped to 0..1 and scaled to 0..255.
        public static string ToHtmlStringRGBA(Color c) {
            return Byte(c.r) + Byte(c.g) + Byte(c.b) + Byte(c.a);
        }

        static string Byte(float f) { return ((int)Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2"); }
    }
}
