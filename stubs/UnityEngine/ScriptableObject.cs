// Stand-in for the Unity engine (ScriptableObject and the asset types the game references); not the real thing.
// Art assets are blank placeholders: they keep what is set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = (ScriptableObject)Cloner.NewInstance(type);
            Cloner.FillDefaults(asset);
            return asset;
        }

        internal override Object CloneObject()
        {
            var copy = CreateInstance(GetType());
            Cloner.CopyFields(this, copy, new Dictionary<object, object>());
            return copy;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) => this.text = text;
        public string text { get; internal set; }
        public override string ToString() => text;
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        private Color[] _pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates index the pixel array directly, so an x past the width lands in the next row
        /// and other out-of-range values throw; Unity clamps or repeats them by the texture's wrap
        /// mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        /// <summary>
        /// The data and mip level are ignored, whereas Unity copies the data into that mip level.
        /// </summary>
        public void SetPixelData<T>(T[] data, int mipLevel) { }
        public void Apply() { }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (_ids)
            {
                return _ids.TryGetValue(name, out var id) ? id : _ids[name] = _ids.Count + 1;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) => _globals[nameID] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => _globals[nameID] = value;
    }

    /// <summary>Keeps the properties set on it, by property id.</summary>
    public class Material : Object
    {
        private Dictionary<int, object> _values = new Dictionary<int, object>();

        /// <summary>
        /// Unity's Material has no parameterless public constructor; it is built from a Shader or
        /// another Material.
        /// </summary>
        public Material() { }

        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void SetInt(int nameID, int value) => _values[nameID] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;
        public Texture GetTexture(int nameID) => _values.TryGetValue(nameID, out var v) ? v as Texture : null;

        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy._values = new Dictionary<int, object>(_values);
            return copy;
        }
    }

}
