// Plain stand-in for Unity's Resources and asset types (TextAsset, Sprite, Texture, Texture2D, AudioClip, Material,
// Shader, Font), written for this port. TextAssets are read from TCG_RESOURCES_DIR (else <app dir>/Resources);
// Sprites, Textures and AudioClips are blank placeholders named as asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string _text;
        private readonly byte[] _bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            _text = text ?? string.Empty;
            _bytes = Encoding.UTF8.GetBytes(_text);
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
            _text = Encoding.UTF8.GetString(bytes);
            if (_text.Length > 0 && _text[0] == '\uFEFF')
            {
                _text = _text.Substring(1);
            }
        }

        public string text
        {
            get { return _text; }
        }

        public override string ToString()
        {
            return _text;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip-chain arguments are ignored here, unlike Unity, which uses them to
        /// choose the pixel storage and whether mipmaps are made.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>
        /// Copies nothing in this stub, while Unity copies the given rectangle of the active render
        /// target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// Does nothing here, whereas Unity uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>A valid PNG of the texture's size, all transparent black (nothing is drawn here).</summary>
        public byte[] EncodeToPNG()
        {
            int w = Math.Max(1, width);
            int h = Math.Max(1, height);
            byte[] raw = new byte[h * (w * 4 + 1)];
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(ms, System.IO.Compression.CompressionLevel.Optimal))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] header = new byte[13];
                WriteInt(header, 0, w);
                WriteInt(header, 4, h);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Frees nothing in this stub, unlike Unity, which releases the render texture's hardware
        /// resources.
        /// </summary>
        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        internal static Sprite Placeholder(string name)
        {
            Texture2D tex = new Texture2D(4, 4);
            tex.name = name;
            Sprite s = new Sprite();
            s.texture = tex;
            s.rect = new Rect(0f, 0f, 4f, 4f);
            s.name = name;
            return s;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        internal static AudioClip Placeholder(string name)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.length = 1f;
            return c;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a fresh shader for any name in this stub, whereas Unity returns null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        /// <summary>
        /// The shader argument is ignored here, while in Unity a material renders with its shader.
        /// </summary>
        public Material(Shader shader)
        {
            color = Color.white;
        }

        public Material(Material source)
        {
            color = source.color;
            mainTexture = source.mainTexture;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source._properties)
            {
                _properties[p.Key] = p.Value;
            }
            foreach (string k in source._keywords)
            {
                _keywords.Add(k);
            }
        }

        public Color color { get; set; }
        public Texture mainTexture { get; set; }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }

        public void SetFloat(string name, float value) { _properties[name] = value; }
        /// <summary>
        /// Integer IDs are stored under their own keys, apart from string names, so a value set by
        /// ID is not seen under its name as it would be in Unity, where an ID from
        /// Shader.PropertyToID names the same property.
        /// </summary>
        public void SetFloat(int nameID, float value) { _properties["#" + nameID] = value; }
        public void SetVector(string name, Vector4 value) { _properties[name] = value; }
        public void SetVector(int nameID, Vector4 value) { _properties["#" + nameID] = value; }
        public void SetTexture(string name, Texture value) { _properties[name] = value; }
        public void SetTexture(int nameID, Texture value) { _properties["#" + nameID] = value; }
    }

    public static class Resources
    {
        private static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TCG_RESOURCES_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
            }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string name = Path.GetFileName(path);
            // Sprites, textures and audio clips come back as placeholders whether or not any file
            // exists at path, unlike Unity, which returns null for a missing asset.
            if (systemTypeInstance == typeof(Sprite))
            {
                return Sprite.Placeholder(name);
            }
            if (systemTypeInstance == typeof(Texture2D) || systemTypeInstance == typeof(Texture))
            {
                Texture2D t = new Texture2D(4, 4);
                t.name = name;
                return t;
            }
            if (systemTypeInstance == typeof(AudioClip))
            {
                return AudioClip.Placeholder(name);
            }
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                string file = FindFile(path);
                if (file == null)
                {
                    return null;
                }
                TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = name;
                return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = (T)all[i];
            }
            return result;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        /// <summary>Everything under the folder at path, one asset per file (named after the file); a file at path
        /// alone gives itself.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> result = new List<Object>();
            string dir = Path.Combine(Root, path);
            List<string> files = new List<string>();
            if (Directory.Exists(dir))
            {
                files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
            }
            else
            {
                string file = FindFile(path);
                if (file != null)
                {
                    files.Add(file);
                }
            }
            foreach (string file in files)
            {
                if (file.EndsWith(".meta", StringComparison.Ordinal))
                {
                    continue;
                }
                string relative = file.Substring(Root.Length).TrimStart('/', '\\');
                string withoutExtension = Path.Combine(Path.GetDirectoryName(relative), Path.GetFileNameWithoutExtension(relative));
                Object o = Load(withoutExtension, systemTypeInstance == typeof(Object) ? typeof(TextAsset) : systemTypeInstance);
                if (o != null)
                {
                    result.Add(o);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// Frees nothing here, since the returned operation only completes, whereas Unity unloads
        /// assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(null);
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string name = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(dir))
            {
                if (Path.GetFileNameWithoutExtension(file) == name && !file.EndsWith(".meta", StringComparison.Ordinal))
                {
                    return file;
                }
            }
            return null;
        }
    }
}
