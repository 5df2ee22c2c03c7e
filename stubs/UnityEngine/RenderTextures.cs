// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D, Cubemap, RenderTexture, Sprite and their enums. Written from the callers in src/.
// Pixels are kept for real; there is no image decoder, so LoadImage takes the size from the PNG or JPEG header and leaves the pixels blank.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, RGB565 = 7 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        // Pixels of a mip level: each level halves the size, averaging 2x2 blocks of the level above.
        public Color[] GetPixels(int miplevel = 0)
        {
            Color[] level = Array.ConvertAll(pixels, p => (Color)p);
            int lw = w, lh = h;
            for (int m = 0; m < miplevel && (lw > 1 || lh > 1); m++)
            {
                int nw = Math.Max(1, lw / 2), nh = Math.Max(1, lh / 2);
                var next = new Color[nw * nh];
                for (int y = 0; y < nh; y++)
                    for (int x = 0; x < nw; x++)
                    {
                        int x0 = Math.Min(2 * x, lw - 1), x1 = Math.Min(2 * x + 1, lw - 1);
                        int y0 = Math.Min(2 * y, lh - 1), y1 = Math.Min(2 * y + 1, lh - 1);
                        next[y * nw + x] = (level[y0 * lw + x0] + level[y0 * lw + x1] + level[y1 * lw + x0] + level[y1 * lw + x1]) * 0.25f;
                    }
                level = next;
                lw = nw;
                lh = nh;
            }
            return level;
        }

        // No renderer: there is nothing on screen to read back.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public bool LoadImage(byte[] data)
        {
            if (!ImageSize(data, out int iw, out int ih)) return false;
            w = iw;
            h = ih;
            pixels = new Color32[iw * ih];
            return true;
        }

        static int Big16(byte[] d, int i) { return (d[i] << 8) | d[i + 1]; }

        static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null) return false;
            // PNG: signature, then the IHDR chunk with width and height big-endian.
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length >= 24 && d.AsSpan(0, 8).SequenceEqual(png))
            {
                width = (Big16(d, 16) << 16) | Big16(d, 18);
                height = (Big16(d, 20) << 16) | Big16(d, 22);
                return width > 0 && height > 0;
            }
            // JPEG: walk the segments to the frame header (SOF0..SOF15 but DHT, JPG, DAC).
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) return false;
                byte marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = Big16(d, i + 5);
                    width = Big16(d, i + 7);
                    return width > 0 && height > 0;
                }
                i += 2 + Big16(d, i + 2);
            }
            return false;
        }
    }

    public sealed class Cubemap : Texture
    {
        readonly Color[][] faces = new Color[6][];

        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            w = h = width;
            for (int f = 0; f < 6; f++) faces[f] = new Color[width * width];
        }

        public void SetPixels(Color[] colors, CubemapFace face)
        {
            if (colors == null || colors.Length != w * h) { Debug.LogError("SetPixels: size of data to be filled does not match the cubemap face"); return; }
            faces[(int)face] = (Color[])colors.Clone();
        }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width;
            h = height;
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // As Unity: pivot is given normalised and kept in pixels.
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}
