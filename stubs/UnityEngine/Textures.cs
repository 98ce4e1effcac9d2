/*
 * Part of the stand-in for the Unity engine: textures. Texture2D keeps real pixels (row 0 is the
 * bottom row, as in Unity; 8-bit formats store 8-bit values) and encodes them as a real PNG.
 * RenderTexture holds a pixel buffer that Camera.Render clears and ReadPixels and Graphics.Blit
 * copy. ScreenCapture writes a PNG of the screen, which holds the main camera's background colour
 * since nothing is drawn.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public class Texture : Object
    {
        internal int widthValue, heightValue;
        public int width { get { return widthValue; } }
        public int height { get { return heightValue; } }
        /// <summary>The pixels (row 0 at the bottom), or null when the texture holds none.</summary>
        internal virtual Color[] Buffer { get { return null; } }

        /// <summary>A colour as an 8-bit texel stores it; without alpha channel the alpha reads as 1.</summary>
        internal static Color Texel(Color c, bool alpha)
        {
            return new Color(Byte(c.r) / 255f, Byte(c.g) / 255f, Byte(c.b) / 255f, alpha ? Byte(c.a) / 255f : 1f);
        }
        internal static byte Byte(float value) { return (byte)Math.Round(Mathf.Clamp01(value) * 255f); }

        /// <summary>Copies source into destination, sampling the nearest texel when the sizes differ.</summary>
        internal static void Resample(Color[] source, int sw, int sh, Color[] destination, int dw, int dh)
        {
            for (var y = 0; y < dh; y++)
            {
                var sy = Math.Min(sh - 1, y * sh / dh);
                for (var x = 0; x < dw; x++) destination[y * dw + x] = source[sy * sw + Math.Min(sw - 1, x * sw / dw)];
            }
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            widthValue = width;
            heightValue = height;
            format = textureFormat;
            pixels = new Color[width * height];
            if (!HasAlpha) for (var i = 0; i < pixels.Length; i++) pixels[i].a = 1f;
        }

        public TextureFormat format { get; }
        bool HasAlpha { get { return format != TextureFormat.RGB24; } }
        internal override Color[] Buffer { get { return pixels; } }

        /// <summary>A 4×4 white texture, as Unity's built-in one.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (var i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        int Index(int x, int y)
        {
            x %= widthValue;
            y %= heightValue;
            return (y < 0 ? y + heightValue : y) * widthValue + (x < 0 ? x + widthValue : x);
        }

        /// <summary>Coordinates outside the texture repeat, as with the default wrap mode.</summary>
        public void SetPixel(int x, int y, Color color) { pixels[Index(x, y)] = Texel(color, HasAlpha); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (var i = 0; i < pixels.Length; i++) pixels[i] = Texel(colors[i], HasAlpha);
        }
        /// <summary>Uploads to the GPU in Unity; the pixels here are already in place.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Copies a rectangle of the active render texture (the screen when none is active), both
        /// with y up from the bottom, to (destX, destY) of this texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var active = RenderTexture.active;
            int sw, sh;
            Color[] from;
            if (active)
            {
                sw = active.width;
                sh = active.height;
                from = active.Pixels;
            }
            else
            {
                sw = Screen.width;
                sh = Screen.height;
                from = ScreenCapture.ScreenPixels();
            }
            int x0 = Mathf.RoundToInt(source.x), y0 = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (var y = 0; y < h; y++)
            {
                int sy = y0 + y, dy = destY + y;
                if (sy < 0 || sy >= sh || dy < 0 || dy >= heightValue) continue;
                for (var x = 0; x < w; x++)
                {
                    int sx = x0 + x, dx = destX + x;
                    if (sx < 0 || sx >= sw || dx < 0 || dx >= widthValue) continue;
                    pixels[dy * widthValue + dx] = Texel(from[sy * sw + sx], HasAlpha);
                }
            }
        }

        public byte[] EncodeToPNG() { return Png.Encode(pixels, widthValue, heightValue); }

        internal override Object Copy()
        {
            var copy = (Texture2D)base.Copy();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }
    }

    public class RenderTexture : Texture
    {
        Color[] pixels;
        static RenderTexture activeTexture;

        static RenderTexture() { Engine.Cleared += () => activeTexture = null; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            widthValue = width;
            heightValue = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;

        public static RenderTexture active { get { return activeTexture; } set { activeTexture = value; } }

        /// <summary>The colour buffer, created on first use as Unity creates a render texture when it is used.</summary>
        internal Color[] Pixels { get { return pixels ?? (pixels = new Color[widthValue * heightValue]); } }
        internal override Color[] Buffer { get { return Pixels; } }

        public bool Create() { _ = Pixels; return true; }
        public void Release() { pixels = null; }

        internal void Clear(Color color)
        {
            var texel = Texel(color, true);
            var buffer = Pixels;
            for (var i = 0; i < buffer.Length; i++) buffer[i] = texel;
        }

        internal override Object Copy()
        {
            var copy = (RenderTexture)base.Copy();
            copy.pixels = null;
            return copy;
        }
        internal override void OnDestroyed() { pixels = null; }
    }

    public static class ScreenCapture
    {
        /// <summary>The screen: the main camera's background colour (black without one), opaque.</summary>
        internal static Color[] ScreenPixels()
        {
            var main = Camera.main;
            var color = main ? main.backgroundColor : Color.black;
            var texel = Texture.Texel(new Color(color.r, color.g, color.b, 1f), true);
            var buffer = new Color[Screen.width * Screen.height];
            for (var i = 0; i < buffer.Length; i++) buffer[i] = texel;
            return buffer;
        }

        /// <summary>Writes the screen as a PNG at once (Unity writes it at the end of the frame).</summary>
        public static void CaptureScreenshot(string filename)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllBytes(filename, Png.Encode(ScreenPixels(), Screen.width, Screen.height));
        }
    }

    /// <summary>A PNG encoder for RGBA8 images given bottom row first.</summary>
    internal static class Png
    {
        static uint[] crcTable;

        internal static byte[] Encode(Color[] pixels, int width, int height)
        {
            var raw = new byte[(width * 4 + 1) * height];
            var i = 0;
            for (var row = height - 1; row >= 0; row--)
            {
                raw[i++] = 0;
                for (var x = 0; x < width; x++)
                {
                    var c = pixels[row * width + x];
                    raw[i++] = Texture.Byte(c.r);
                    raw[i++] = Texture.Byte(c.g);
                    raw[i++] = Texture.Byte(c.b);
                    raw[i++] = Texture.Byte(c.a);
                }
            }
            var output = new MemoryStream();
            output.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            Chunk(output, "IHDR", header);
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) zlib.Write(raw);
            Chunk(output, "IDAT", compressed.ToArray());
            Chunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        static void BigEndian(byte[] target, int offset, uint value)
        {
            target[offset] = (byte)(value >> 24);
            target[offset + 1] = (byte)(value >> 16);
            target[offset + 2] = (byte)(value >> 8);
            target[offset + 3] = (byte)value;
        }

        static void Chunk(Stream output, string type, byte[] data)
        {
            var block = new byte[data.Length + 12];
            BigEndian(block, 0, (uint)data.Length);
            for (var i = 0; i < 4; i++) block[4 + i] = (byte)type[i];
            Array.Copy(data, 0, block, 8, data.Length);
            BigEndian(block, data.Length + 8, Crc(block, 4, data.Length + 4));
            output.Write(block);
        }

        static uint Crc(byte[] data, int offset, int count)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    var c = n;
                    for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
