// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, Cubemap): sizes and pixels are kept in memory, nothing reaches a GPU.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20,
        BC7 = 25, DXT5Crunched = 29, PVRTC_RGBA2 = 31, PVRTC_RGBA4 = 33, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47,
        ASTC_RGBA_4x4 = 54, ASTC_RGBA_5x5 = 55, ASTC_RGBA_6x6 = 56, ASTC_RGBA_8x8 = 57, ASTC_RGBA_10x10 = 58, ASTC_RGBA_12x12 = 59
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        /// <summary>
        /// Empty in this stub; the limits are never stored or applied.
        /// </summary>
        public static void SetGlobalAnisotropicFilteringLimits(int ForcedMin, int GlobalMax) { }
    }

    public class Texture2D : Texture
    {
        Color[][] m_Mips;
        public TextureFormat format { get; private set; }
        public int mipmapCount { get { return m_Mips.Length; } }

        internal Texture2D() : this(4, 4, TextureFormat.RGBA32, false) { }
        public Texture2D(int Width, int Height) : this(Width, Height, TextureFormat.RGBA32, true) { }
        public Texture2D(int Width, int Height, TextureFormat Format, bool MipChain, bool Linear = false) { format = Format; Init(Width, Height, MipChain); }

        void Init(int Width, int Height, bool MipChain)
        {
            m_Width = Math.Max(0, Width);
            m_Height = Math.Max(0, Height);
            int Count = 1;
            if (MipChain) while ((Math.Max(m_Width, m_Height) >> Count) > 0) Count++;
            m_Mips = new Color[Count][];
            for (int i = 0; i < Count; i++) m_Mips[i] = new Color[MipW(i) * MipH(i)];
        }
        int MipW(int Level) { return m_Width == 0 ? 0 : Math.Max(1, m_Width >> Level); }
        int MipH(int Level) { return m_Height == 0 ? 0 : Math.Max(1, m_Height >> Level); }

        public bool Reinitialize(int Width, int Height) { Init(Width, Height, m_Mips.Length > 1); return true; }
        public Color[] GetPixels(int MipLevel = 0) { return (Color[])m_Mips[MipLevel].Clone(); }
        public void SetPixels(Color[] Colors, int MipLevel = 0)
        {
            if (Colors.Length != m_Mips[MipLevel].Length) throw new ArgumentException("SetPixels: array size is wrong");
            Colors.CopyTo(m_Mips[MipLevel], 0);
        }

        /// <summary>With UpdateMipmaps each level below 0 is rebuilt as the 2x2 average of the level above.</summary>
        public void Apply(bool UpdateMipmaps = true, bool MakeNoLongerReadable = false)
        {
            // MakeNoLongerReadable is ignored, so GetPixels keeps working afterwards, unlike
            // Unity, where the texture then stops being readable.
            if (!UpdateMipmaps) return;
            for (int L = 1; L < m_Mips.Length; L++)
            {
                Color[] Up = m_Mips[L - 1], Dn = m_Mips[L];
                int Uw = MipW(L - 1), Uh = MipH(L - 1), W = MipW(L), H = MipH(L);
                for (int y = 0; y < H; y++)
                    for (int x = 0; x < W; x++)
                    {
                        int X0 = Math.Min(x * 2, Uw - 1), X1 = Math.Min(x * 2 + 1, Uw - 1), Y0 = Math.Min(y * 2, Uh - 1), Y1 = Math.Min(y * 2 + 1, Uh - 1);
                        Dn[y * W + x] = (Up[Y0 * Uw + X0] + Up[Y0 * Uw + X1] + Up[Y1 * Uw + X0] + Up[Y1 * Uw + X1]) * 0.25f;
                    }
            }
        }

        /// <summary>Reads the PNG or JPEG header for the size; the pixels stay blank (no decoder).</summary>
        public bool LoadImage(byte[] Data, bool MarkNonReadable = false)
        {
            int W = 0, H = 0;
            if (Data == null || Data.Length < 24) return false;
            if (Data[0] == 0x89 && Data[1] == 'P' && Data[2] == 'N' && Data[3] == 'G')
            {
                W = Data[16] << 24 | Data[17] << 16 | Data[18] << 8 | Data[19];
                H = Data[20] << 24 | Data[21] << 16 | Data[22] << 8 | Data[23];
                format = TextureFormat.RGBA32;
            }
            else if (Data[0] == 0xFF && Data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < Data.Length && Data[i] == 0xFF; i += 2 + (Data[i + 2] << 8 | Data[i + 3]))
                {
                    byte M = Data[i + 1];
                    if (M >= 0xC0 && M <= 0xCF && M != 0xC4 && M != 0xC8 && M != 0xCC)
                    {
                        H = Data[i + 5] << 8 | Data[i + 6];
                        W = Data[i + 7] << 8 | Data[i + 8];
                        break;
                    }
                }
                format = TextureFormat.RGB24;
            }
            if (W <= 0 || H <= 0) return false;
            Init(W, H, m_Mips.Length > 1);
            return true;
        }

        /// <summary>Not a real encoder: a header-only JPEG (SOI, JFIF APP0, SOF0 with the size, EOI), no image data.</summary>
        public byte[] EncodeToJPG(int Quality = 75)
        {
            return new byte[]
            {
                0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
                0xFF, 0xC0, 0, 17, 8, (byte)(m_Height >> 8), (byte)m_Height, (byte)(m_Width >> 8), (byte)m_Width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0,
                0xFF, 0xD9
            };
        }

        /// <summary>The screen is not rendered: the read area becomes opaque black.</summary>
        public void ReadPixels(Rect Source, int DestX, int DestY, bool RecalculateMipMaps = true)
        {
            for (int y = 0; y < (int)Source.height; y++)
                for (int x = 0; x < (int)Source.width; x++)
                    if (DestX + x < m_Width && DestY + y < m_Height && DestX + x >= 0 && DestY + y >= 0) m_Mips[0][(DestY + y) * m_Width + DestX + x] = Color.black;
        }

        static Texture2D m_White, m_Black;
        public static Texture2D whiteTexture { get { return m_White ?? (m_White = Filled(Color.white, "UnityWhite")); } }
        public static Texture2D blackTexture { get { return m_Black ?? (m_Black = Filled(Color.black, "UnityBlack")); } }
        static Texture2D Filled(Color C, string Name)
        {
            Texture2D T = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < 16; i++) T.m_Mips[0][i] = C;
            T.name = Name;
            return T;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int Width, int Height, int Depth) { m_Width = Width; m_Height = Height; }
        /// <summary>
        /// Every call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
        /// pools temporary textures for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int Width, int Height, int DepthBuffer = 0, RenderTextureFormat Format = RenderTextureFormat.Default, RenderTextureReadWrite ReadWrite = RenderTextureReadWrite.Default)
        {
            return new RenderTexture(Width, Height, DepthBuffer);
        }
        public static void ReleaseTemporary(RenderTexture Temp) { }
    }

    public class Cubemap : Texture
    {
        internal Cubemap() { }
    }
}
