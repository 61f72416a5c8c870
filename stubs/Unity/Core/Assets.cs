// Stand-in for the Unity engine (UnityEngine): asset types (TextAsset, textures, Sprite, Material,
// Shader, AudioClip, RuntimeAnimatorController, ScriptableObject); blank when no art is present.
using System;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        internal TextAsset(string name, byte[] bytes)
        {
            m_Name = name;
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }

    public partial class ScriptableObject : Object
    {
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public partial class Texture : Object
    {
        internal int m_Width = 4;
        internal int m_Height = 4;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed partial class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// The mipmap flag is ignored here, so no mip chain exists, whereas Unity allocates mip
        /// levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
        {
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        Color[] Pixels
        {
            get
            {
                if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color[m_Width * m_Height];
                return m_Pixels;
            }
        }

        // Headless: nothing is rendered, so the screen reads as black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            Color[] pixels = Pixels;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px < m_Width && py < m_Height) pixels[py * m_Width + px] = Color.black;
                }
            }
        }
        /// <summary>
        /// Does nothing here, unlike Unity, which uploads changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Takes the size from a PNG header; pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            // Only PNG is accepted here, while Unity also loads JPG; after a load every pixel
            // holds default(Color), since the array is rebuilt empty on next access.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            m_Pixels = null;
            return true;
        }

        // An RGBA PNG of the texture's pixels.
        public byte[] EncodeToPNG()
        {
            Color[] pixels = Pixels;
            byte[] raw = new byte[m_Height * (m_Width * 4 + 1)];
            int i = 0;
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = pixels[y * m_Width + x];
                    raw[i++] = c.r;
                    raw[i++] = c.g;
                    raw[i++] = c.b;
                    raw[i++] = c.a;
                }
            }
            System.IO.MemoryStream png = new System.IO.MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, m_Width);
            WriteInt(header, 4, m_Height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            System.IO.MemoryStream z = new System.IO.MemoryStream();
            using (System.IO.Compression.ZLibStream zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void WriteChunk(System.IO.Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            s.Write(chunk, 0, chunk.Length);
        }
    }

    public sealed partial class Sprite : Object
    {
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_PixelsPerUnit = pixelsPerUnit, m_Name = texture != null ? texture.name : "" };
        }

        internal static Sprite Blank(string name)
        {
            Texture2D texture = new Texture2D(4, 4) { name = name };
            Sprite s = Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            s.m_Name = name;
            return s;
        }

        public Rect rect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(m_Rect.width, m_Rect.height) / m_PixelsPerUnit;
                Vector2 center = (new Vector2(m_Rect.width / 2f, m_Rect.height / 2f) - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(center, size);
            }
        }
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// Find never returns null here, unlike Unity, which gives null when no shader has that
        /// name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { m_Name = name }; }
    }

    public partial class Material : Object
    {
        /// <summary>
        /// The shader argument is dropped here; a Unity material keeps it as its shader.
        /// </summary>
        public Material(Shader shader) { }

        public Texture mainTexture { get; set; }

        readonly System.Collections.Generic.Dictionary<string, object> m_Values = new System.Collections.Generic.Dictionary<string, object>();

        public void SetFloat(string name, float value) { m_Values[name] = value; }
    }

    public sealed partial class AudioClip : Object
    {
    }

    public partial class RuntimeAnimatorController : Object
    {
    }
}
