/*
 * Declares the contract for preloading, loading, instantiating, releasing and downloading Unity
 * assets and scenes, in both callback and Task-returning forms, plus an immutable options object
 * for scene loads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObsaRio.AssetManagement
{ 
    /// <summary>
    /// Scene-load settings whose fields are set once in the constructor and are read-only
    /// afterwards.
    /// </summary>
    public class LoadSceneInfo
    {
        public readonly LoadSceneMode LoadSceneMode;
        public readonly bool ActiveOnLoad;
        public readonly int Priority;
        public readonly Action<float> ProgressCallback;
            
        /// <summary>
        /// Only the load mode and progress callback are required; omitted arguments give
        /// ActiveOnLoad true and Priority 100.
        /// </summary>
        public LoadSceneInfo(LoadSceneMode loadSceneMode, Action<float> progressCallback, bool activeOnLoad = true,
            int priority = 100)
        {
            LoadSceneMode = loadSceneMode;
            ProgressCallback = progressCallback;
            ActiveOnLoad = activeOnLoad;
            Priority = priority;
        }
    }

    public interface IAssetProvider : IDisposable
    {
        /// <summary>
        /// The callback and Task overloads take the same label and progress parameters; the Task
        /// version returns the int instead of passing it to success.
        /// </summary>
        void PreloadAssetsAsync<T>(string label, Action<int> success, Action<Exception> error, Action<float> progressChanged = null) where T : UnityEngine.Object;
        Task<int> PreloadAssetsAsync<T>(string label, Action<float> progress = null) where T : UnityEngine.Object;

        void LoadAssetAsync<T>(string assetPath, Action<T> success, Action<Exception> error)
            where T : UnityEngine.Object;

        void LoadSceneAsync(string assetPath, LoadSceneInfo loadSceneInfo, Action<int> success,
            Action<Exception> error);

        void ReleaseAsset(UnityEngine.Object objectInstance);
        T LoadAsset<T>(string assetPath) where T : UnityEngine.Object;
        Task<T> LoadAssetAsync<T>(string assetPath) where T : UnityEngine.Object;
        void ReleasePreloadedAssets(int releaseHandle);
        Task<GameObject> InstantiateAsync(string assetID,Transform parent,bool instantiateInWorldSpace = false);
        void ReleaseInstance(GameObject gameObject);
        Task<bool> CheckForAsset(string key);
        Task<IList<object>> CheckForAssetUpdate();
        /// <summary>
        /// autoReleaseHandle is true when omitted, and failures arrive as a string rather than the
        /// Exception used by the loading methods.
        /// </summary>
        Task<int> DownloadAssetAsync(object key, Type keyType, Action<float> progress, Action<object> success,
            Action<string> failure, bool autoReleaseHandle = true);
        Task<long> GetDownloadSizeAsync(object key);
    }
}
