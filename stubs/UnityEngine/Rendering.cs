// Stand-in for the Unity engine: assets and renderers (Sprite, Texture2D, Material, TextAsset, Camera,
// Canvas, SpriteRenderer, ...). Nothing is drawn; components hold their values.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes) => _bytes = bytes;

        public byte[] bytes => (byte[])_bytes.Clone();
        public string text => Encoding.UTF8.GetString(_bytes);
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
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
        private byte[] _data = Array.Empty<byte>();

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>Keeps the bytes as they are; no image decoder here.</summary>
        public bool LoadImage(byte[] data)
        {
            _data = data ?? Array.Empty<byte>();
            // Always true, and width and height keep their constructor values, while Unity gives
            // false for data it cannot decode and resizes the texture to the image.
            return true;
        }

        /// <summary>
        /// Hands back the stored bytes and ignores quality, while Unity encodes the pixels as JPG.
        /// </summary>
        public byte[] EncodeToJPG(int quality = 75) => _data;
    }

    public class RenderTexture : Texture
    {
        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0));

        /// <summary>
        /// pixelsPerUnit is ignored, so bounds always divide the rect by 100, while Unity scales by
        /// the given value.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            shader = source?.shader;
            if (source != null)
            {
                foreach (var pair in source._properties) _properties[pair.Key] = pair.Value;
                color = source.color;
            }
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        public void SetColor(int id, Color value) => _properties[id] = value;
        public void SetFloat(int id, float value) => _properties[id] = value;
    }

    public class Font : Object
    {
    }

    public class Renderer : Component
    {
        private Material _material;
        public bool enabled { get; set; } = true;
        public Material material
        {
            get => _material ??= new Material((Shader)null);
            set => _material = value;
        }
        /// <summary>
        /// Takes the transform's position as centre and its lossyScale as size, not the drawn
        /// extent as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                // Falls back to any Camera when none is tagged MainCamera, where Unity gives null.
                return go != null ? go.GetComponent<Camera>() : Object.FindObjectOfType<Camera>();
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public float aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;

        /// <summary>Orthographic projection centred on the camera: orthographicSize world units is half the screen height.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Always orthographic and blind to the camera's rotation, unlike Unity, which also
            // projects perspective cameras.
            float unitsToPixels = Screen.height / (2f * orthographicSize);
            Vector3 local = position - transform.position;
            return new Vector3(Screen.width / 2f + local.x * unitsToPixels, Screen.height / 2f + local.y * unitsToPixels, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float pixelsToUnits = 2f * orthographicSize / Screen.height;
            Vector3 origin = transform.position;
            return new Vector3(origin.x + (position.x - Screen.width / 2f) * pixelsToUnits, origin.y + (position.y - Screen.height / 2f) * pixelsToUnits, position.z);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size and dpi, while Unity reports the actual screen.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 440f;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>An atlas: a blank placeholder that hands out blank sprites by name.</summary>
    public class SpriteAtlas : Object
    {
        /// <summary>
        /// Any name gives a fresh 1×1 sprite, even one not in the atlas, while Unity returns null.
        /// </summary>
        public Sprite GetSprite(string name) => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f)).Named(name);
    }

    internal static class SpriteNaming
    {
        internal static Sprite Named(this Sprite sprite, string name)
        {
            sprite.name = name;
            return sprite;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Resources: loads from the data folder's Resources subfolder like Addressables keys.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            try
            {
                return (T)AddressableAssets.AddressablesContent.Load("Resources/" + path, typeof(T));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    /// <summary>No asset bundles are built for this stand-in: nothing loads from them.</summary>
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => null;
        public Object LoadAsset(string name) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
    }
}
