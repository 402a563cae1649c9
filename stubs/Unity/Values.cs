// Stand-in for Unity's value types and assets (UnityEngine): vectors, colours, rects, Mathf, textures,
// sprites and materials, with only what the plug-in and the game stand-in call. Nothing is drawn.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        public static float Distance(Vector2 a, Vector2 b) => Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public static implicit operator Color32(Color c) => new Color32
        {
            r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b), a = ToByte(c.a)
        };

        private static byte ToByte(float value) => (byte)MathF.Round(Mathf.Clamp01(value) * 255f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => MathF.Max(a, b);

        public static float Abs(float f) => MathF.Abs(f);

        public static float Sqrt(float f) => MathF.Sqrt(f);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public enum TextureFormat { RGBA32 }

    public enum FilterMode { Bilinear, Trilinear }

    public enum TextureWrapMode { Clamp }

    public class Texture2D : Object
    {
        private readonly Color[] m_pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color) => m_pixels[y * width + x] = color;

        // Unity uploads the pixels to the GPU here; the stand-in keeps them where SetPixel put them.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Material : Object
    {
    }
}
