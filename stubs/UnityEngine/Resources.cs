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

        public byte[] bytes
        {
            get { return _bytes; }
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
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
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
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[Math.Max(0, width * height)];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public Color GetPixel(int x, int y)
        {
            return _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                _pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            _pixels = (Color[])colors.Clone();
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>A blank PNG-like byte block; nothing is drawn here.</summary>
        public byte[] EncodeToPNG()
        {
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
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

        public bool Create()
        {
            return true;
        }

        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = pivot;
            s.pixelsPerUnit = pixelsPerUnit;
            return s;
        }

        internal static Sprite Placeholder(string name)
        {
            Texture2D tex = new Texture2D(4, 4);
            tex.name = name;
            Sprite s = Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public int samples { get; internal set; }
        public int channels { get; internal set; }
        public int frequency { get; internal set; }

        internal static AudioClip Placeholder(string name)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.length = 1f;
            c.channels = 1;
            c.frequency = 44100;
            c.samples = 44100;
            return c;
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }

        public static int PropertyToID(string name)
        {
            return Animator.StringToHash(name);
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            color = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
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

        public Shader shader { get; set; }
        public Color color { get; set; }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }

        public string[] shaderKeywords
        {
            get { return new List<string>(_keywords).ToArray(); }
        }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

        public void SetFloat(string name, float value) { _properties[name] = value; }
        public void SetFloat(int nameID, float value) { _properties["#" + nameID] = value; }
        public void SetInt(string name, int value) { _properties[name] = value; }
        public void SetColor(string name, Color value) { _properties[name] = value; }
        public void SetVector(string name, Vector4 value) { _properties[name] = value; }
        public void SetVector(int nameID, Vector4 value) { _properties["#" + nameID] = value; }
        public void SetTexture(string name, Texture value) { _properties[name] = value; }
        public void SetTexture(int nameID, Texture value) { _properties["#" + nameID] = value; }

        public float GetFloat(string name) { return Get<float>(name); }
        public int GetInt(string name) { return Get<int>(name); }
        public Color GetColor(string name) { return Get<Color>(name); }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public bool HasProperty(string name) { return _properties.ContainsKey(name); }

        private T Get<T>(string name)
        {
            object v;
            return _properties.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }
    }

    public class Font : Object
    {
    }

    public class Mesh : Object
    {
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

        public static void UnloadAsset(Object assetToUnload)
        {
        }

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
