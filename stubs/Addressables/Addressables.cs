// Stand-in for Unity Addressables: serves the game's data folder (Application.dataPath), one file per
// key. A TextAsset comes from the file's bytes, a ScriptableObject (or a mixer) from a JSON file of its
// serialized fields, art (Sprite, Texture2D, AudioClip, SpriteAtlas, Material, fonts) is a blank
// placeholder. A prefab is a view shipped as data (KEY.prefab, built by PrefabBuilder); scenes are not
// written: the objects the game finds in them are created by host/, the engine's part.
// labels.json in the data folder maps each label to its keys and their type names; a label preloads
// the entries that exist. As in the engine's editor, what the level tools
// write under Assets/ of the working folder (the editor's project folder) is served too, read afresh.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using ResourceLocation = UnityEngine.ResourceManagement.ResourceLocations.ResourceLocation;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"No Location found for Key={key}, Type={type?.Name}")
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }
        public Type Type { get; }
    }

    public static class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2
        }

        private static readonly Type[] ArtTypes =
        {
            typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(AudioClip), typeof(U2D.SpriteAtlas), typeof(Material), typeof(Font),
            typeof(Audio.AudioMixer)
        };

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>(new Operation(() => AddressablesContent.Load(key?.ToString(), typeof(TObject))));

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback) =>
            new AsyncOperationHandle<IList<TObject>>(new Operation(() =>
            {
                IList<TObject> assets = AddressablesContent.LoadLabel(key?.ToString(), typeof(TObject)).Cast<TObject>().ToList();
                foreach (TObject asset in assets) callback?.Invoke(asset);
                return assets;
            }));

        /// <summary>
        /// The type argument is ignored, so locations of every type come back, unlike Addressables,
        /// which filters them by type.
        /// </summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null) =>
            new AsyncOperationHandle<IList<IResourceLocation>>(new Operation(() => (IList<IResourceLocation>)AddressablesContent.Locations(key?.ToString()).ToList()));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true) =>
            new AsyncOperationHandle<GameObject>(new Operation(() =>
            {
                var prefab = (GameObject)AddressablesContent.Load(key?.ToString(), typeof(GameObject));
                return Object.Instantiate(prefab, parent, instantiateInWorldSpace);
            }));

        /// <summary>
        /// Scenes are never served here: the operation always fails with InvalidKeyException,
        /// whereas Addressables loads the scene behind the key.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100) =>
            new AsyncOperationHandle<SceneInstance>(new Operation(() => throw new InvalidKeyException(key, typeof(SceneInstance))));

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true) =>
            new AsyncOperationHandle<SceneInstance>(new Operation(() => handle.Result));

        /// <summary>
        /// Always reports 0 bytes, while Addressables reports the size of remote bundles not yet
        /// cached.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) =>
            new AsyncOperationHandle<long>(new Operation(() => 0L));

        /// <summary>Everything is local: a download of known keys succeeds with nothing to fetch; unknown keys fail.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) =>
            new AsyncOperationHandle(new Operation(() => AddressablesContent.Locations(key?.ToString()).Any() ? (object)true : throw new InvalidKeyException(key, null)));

        /// <summary>
        /// The merge mode is ignored, and the download succeeds if any one key is known;
        /// Addressables combines the keys' locations by the mode.
        /// </summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(IList<object> keys, MergeMode mode, bool autoReleaseHandle = false) =>
            new AsyncOperationHandle(new Operation(() =>
                keys.Any(k => AddressablesContent.Locations(k?.ToString()).Any()) ? (object)true : throw new InvalidKeyException(string.Join(",", keys), null)));

        /// <summary>
        /// Never finds an update, unlike Addressables, which checks the remote catalogs for
        /// changes.
        /// </summary>
        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true) =>
            new AsyncOperationHandle<List<string>>(new Operation(() => new List<string>()));

        /// <summary>
        /// Updates nothing and gives an empty list, whereas Addressables reloads the named
        /// catalogs, or all changed ones.
        /// </summary>
        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true) =>
            new AsyncOperationHandle<List<IResourceLocator>>(new Operation(() => new List<IResourceLocator>()));

        /// <summary>
        /// An asset passed here is not released: only a boxed handle is marked, whereas
        /// Addressables releases the handle that loaded the asset.
        /// </summary>
        public static void Release<TObject>(TObject obj)
        {
            if (obj is AsyncOperationHandle handle && handle.Op != null) handle.Op.Released = true;
        }

        /// <summary>
        /// Only marks the operation released; Addressables also lowers its reference count and
        /// unloads the asset when the count reaches zero.
        /// </summary>
        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.Op != null) handle.Op.Released = true;
        }

        /// <summary>
        /// Destroys any non-null object and returns true, unlike Addressables, which returns false
        /// for an object it did not instantiate.
        /// </summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null) return false;
            Object.Destroy(instance);
            return true;
        }

        internal static bool IsArt(Type type) => ArtTypes.Contains(type) || type.FullName == "TMPro.TMP_FontAsset";
    }

    /// <summary>Stand-in only (not an Addressables API): the data folder's catalog, and the prefabs built from it.</summary>
    public static class AddressablesContent
    {
        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        private static readonly Dictionary<(string, Type), object> Loaded = new Dictionary<(string, Type), object>();

        public static void Clear()
        {
            Prefabs.Clear();
            Loaded.Clear();
            _catalogRoot = null;
        }

        private static string _catalogRoot;
        private static Dictionary<string, string> _files;
        private static Dictionary<string, Dictionary<string, string>> _labels;

        /// <summary>
        /// Indexes the data folder once: every file under its name, its name without extension and
        /// its path without extension (the shortest path wins a shared key), and the labels file.
        /// </summary>
        private static void EnsureCatalog()
        {
            string root = Application.dataPath;
            if (_catalogRoot == root) return;
            _files = new Dictionary<string, string>();
            if (Directory.Exists(root))
            {
                foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f.Length))
                {
                    _files.TryAdd(Path.GetFileName(file), file);
                    _files.TryAdd(Path.GetFileNameWithoutExtension(file), file);
                    _files.TryAdd(KeyOfPath(file), file);
                    _files.TryAdd(Path.GetRelativePath(root, file).Replace('\\', '/'), file);
                }
            }
            string labels = Path.Combine(root, "labels.json");
            _labels = File.Exists(labels)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(labels))
                : new Dictionary<string, Dictionary<string, string>>();
            _catalogRoot = root;
        }

        private static string FindFile(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            string edited = EditorFile(key);
            if (edited != null) return edited;
            EnsureCatalog();
            return _files.TryGetValue(key, out string file) ? file : null;
        }

        /// <summary>
        /// A file the level tools wrote under Assets/ of the working folder, looked up on every load
        /// (never indexed or cached), so a level saved in the editor is what plays next.
        /// </summary>
        private static string EditorFile(string key)
        {
            string assets = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            if (string.IsNullOrEmpty(key) || !Directory.Exists(assets) || key.IndexOfAny(new[] { '/', '\\' }) >= 0) return null;
            return Directory.EnumerateFiles(assets, key + ".*", SearchOption.AllDirectories).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == key);
        }

        /// <summary>A file's path under the data folder, without extension: the key of Resources/ files.</summary>
        private static string KeyOfPath(string file)
        {
            string relative = Path.GetRelativePath(Application.dataPath, file).Replace('\\', '/');
            string extension = Path.GetExtension(relative);
            return extension.Length > 0 ? relative.Substring(0, relative.Length - extension.Length) : relative;
        }

        private static Dictionary<string, Dictionary<string, string>> Labels()
        {
            EnsureCatalog();
            return _labels;
        }

        internal static IEnumerable<IResourceLocation> Locations(string key)
        {
            if (key != null && Labels().TryGetValue(key, out var entries))
            {
                return entries.Select(e => (IResourceLocation)new ResourceLocation(e.Key, FindFile(e.Key) ?? e.Key, null));
            }
            string file = FindFile(key);
            if (file != null) return new IResourceLocation[] { new ResourceLocation(key, file, null) };
            return Array.Empty<IResourceLocation>();
        }

        internal static IEnumerable<object> LoadLabel(string label, Type type)
        {
            if (label == null || !Labels().TryGetValue(label, out var entries))
            {
                return FindFile(label) != null ? new[] { Load(label, type) } : throw new InvalidKeyException(label, type);
            }
            var assets = new List<object>();
            foreach (var entry in entries.Where(e => type == typeof(object) || type == typeof(Object) || e.Value == type.Name))
            {
                try
                {
                    assets.Add(Load(entry.Key, type));
                }
                catch (InvalidKeyException e)
                {
                    // A label's prefabs are editor assets that are not written: the label preloads what exists.
                    Debug.LogWarning(e.Message);
                }
            }
            return assets;
        }

        /// <summary>A key loads once; later loads of the same key and type get the same asset, as Addressables does (the editor's files excepted).</summary>
        internal static object Load(string key, Type type)
        {
            var cacheKey = (key, type);
            bool edited = EditorFile(key) != null;
            if (!edited && Loaded.TryGetValue(cacheKey, out object cached) && !(cached is Object o && o == null)) return cached;
            object asset = LoadNew(key, type);
            if (!edited && !(asset is GameObject) && !(asset is Component)) Loaded[cacheKey] = asset;
            return asset;
        }

        private static object LoadNew(string key, Type type)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                string prefabFile = FindFile(key);
                if (prefabFile == null || !prefabFile.EndsWith(".prefab")) throw new InvalidKeyException(key, type);
                if (!Prefabs.TryGetValue(key, out GameObject prefab) || prefab == null) Prefabs[key] = prefab = PrefabBuilder.Build(key, prefabFile);
                return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            string file = FindFile(key);
            if (type == typeof(TextAsset))
            {
                if (file == null) throw new InvalidKeyException(key, type);
                return new TextAsset(File.ReadAllBytes(file)) { name = key };
            }
            if (typeof(Object).IsAssignableFrom(type) && (file != null && file.EndsWith(".json") || !Addressables.IsArt(type)))
            {
                if (file == null || type.IsAbstract) throw new InvalidKeyException(key, type);
                var asset = (Object)Activator.CreateInstance(type, true);
                JsonConvert.PopulateObject(File.ReadAllText(file), asset, SerializedFieldSettings);
                asset.name = key;
                if (asset is ScriptableObject) PlayerLoop.CallLifecycle(asset, "OnEnable");
                return asset;
            }
            if (Addressables.IsArt(type) || type == typeof(Object))
            {
                return Placeholder(type == typeof(Object) ? typeof(Texture2D) : type, key);
            }
            throw new InvalidKeyException(key, type);
        }

        private static object Placeholder(Type type, string key)
        {
            Object asset = type == typeof(Sprite)
                ? Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f))
                : type == typeof(Texture2D) || type == typeof(Texture)
                    ? new Texture2D(1, 1)
                    : type == typeof(Material)
                        ? new Material((Shader)null)
                        : (Object)Activator.CreateInstance(type, true);
            asset.name = key;
            return asset;
        }

        /// <summary>Unity serializes public fields and [SerializeField] private fields, not properties.</summary>
        internal static readonly JsonSerializerSettings SerializedFieldSettings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        private sealed class SerializedFieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.Name.Contains("<")));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public int handle { get; internal set; }
    }
}
