// Stand-in for Unity's Texture, Texture2D, RenderTexture, CustomRenderTexture and ImageConversion (UnityEngine): pixel
// buffers (row 0 at the bottom, as in Unity), PNG/JPG through StbImageWriteSharp and decoding through StbImageSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum CustomRenderTextureUpdateMode
    {
        OnLoad = 0,
        Realtime = 1,
        OnDemand = 2
    }

    public class Texture : Object
    {
        [SerializeField] protected int _width;
        [SerializeField] protected int _height;
        [SerializeField] private TextureWrapMode _wrapMode;

        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
        public TextureWrapMode wrapMode { get => _wrapMode; set => _wrapMode = value; }
    }

    public class Texture2D : Texture
    {
        [SerializeField] private TextureFormat _format = TextureFormat.RGBA32;
        private Color32[] _pixels;

        /// <summary>For the data reader.</summary>
        public Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The mipChain flag is ignored and pixels are kept as Color32 whatever the format, so
            // no mip levels exist in this stub.
            _format = textureFormat;
            Reinitialize(width, height);
        }

        public TextureFormat format => _format;

        /// <summary>The pixel buffer, made (transparent black) when missing or of the wrong size.</summary>
        private Color32[] Pixels
        {
            get
            {
                if (_pixels == null || _pixels.Length != _width * _height)
                    _pixels = new Color32[Math.Max(0, _width * _height)];
                return _pixels;
            }
        }

        public bool Reinitialize(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
            return true;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge, whatever wrapMode is; Unity
        /// repeats them when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height)
                Pixels[y * _width + x] = color;
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        /// <summary>
        /// An array of the wrong length is copied up to the shorter length, leaving any remaining
        /// pixels as they were; Unity rejects an array whose length is not width times height.
        /// </summary>
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Copies from the active render texture, whose content is its last fill colour.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Color32 fill = RenderTexture.active != null ? RenderTexture.active.FillColor : Color.black;
            int x0 = Math.Max(destX, 0), x1 = Math.Min(destX + (int)source.width, _width);
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, _height) && x1 > x0; y++)
                Array.Fill(Pixels, fill, y * _width + x0, x1 - x0);
        }

        /// <summary>Bytes in row order top to bottom (image files) from the bottom-up pixel rows.</summary>
        internal byte[] ToImageBytes(int components)
        {
            var data = new byte[_width * _height * components];
            Color32[] pixels = Pixels;
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    Color32 c = pixels[y * _width + x];
                    int o = ((_height - 1 - y) * _width + x) * components;
                    data[o] = c.r;
                    data[o + 1] = c.g;
                    data[o + 2] = c.b;
                    if (components == 4)
                        data[o + 3] = c.a;
                }
            }
            return data;
        }

        internal void FromImageBytes(int width, int height, byte[] rgba)
        {
            Reinitialize(width, height);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int o = ((height - 1 - y) * width + x) * 4;
                    _pixels[y * width + x] = new Color32(rgba[o], rgba[o + 1], rgba[o + 2], rgba[o + 3]);
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        [SerializeField] private int _depth;

        /// <summary>For the data reader.</summary>
        public RenderTexture() { }

        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
            _depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get => _depth; set => _depth = value; }

        /// <summary>What the texture holds: the clear colour of the last camera rendered into it.</summary>
        internal Color FillColor { get; set; } = Color.black;

        /// <summary>
        /// Always a new texture, and ReleaseTemporary below does nothing; Unity hands back pooled
        /// textures of matching size and format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
        public bool Create() => true;
        /// <summary>
        /// Create and IsCreated report true without allocating anything; Unity's IsCreated is false
        /// until the texture has been created.
        /// </summary>
        public bool IsCreated() => true;
        public void Release() { }
    }

    public class CustomRenderTexture : RenderTexture
    {
        [SerializeField] private CustomRenderTextureUpdateMode _updateMode = CustomRenderTextureUpdateMode.OnLoad;

        /// <summary>For the data reader.</summary>
        public CustomRenderTexture() { }

        public CustomRenderTexture(int width, int height) : base(width, height, 0) { }

        public CustomRenderTextureUpdateMode updateMode { get => _updateMode; set => _updateMode = value; }
        public void Update(int count = 1) { }
        public void Initialize() { }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(tex.ToImageBytes(4), tex.width, tex.height,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(tex.ToImageBytes(3), tex.width, tex.height,
                StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }

        /// <summary>Decodes PNG/JPG data into the texture, resizing it; false when the data is not an image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            try
            {
                StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                tex.FromImageBytes(image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
