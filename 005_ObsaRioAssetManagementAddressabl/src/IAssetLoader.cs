/*
 * Contract for loading, instantiating and releasing Addressable content. Its loading calls return
 * handles that are later given back to ReleaseAsset, ReleaseInstance or UnloadSceneAsync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;

namespace ObsaRio.AssetManagement.AddressableAssetManagement
{
    public interface IAssetLoader : IDisposable
    {
        AsyncOperationHandle LoadAssetWithPathAsync<T>(string path) where T : UnityEngine.Object;
        /// <summary>
        /// priority defaults to 100 when omitted.
        /// </summary>
        AsyncOperationHandle<SceneInstance> LoadSceneAtPathAsync(string path, LoadSceneMode mode, bool activeOnLoad, int priority = 100);
        /// <summary>
        /// onSingleAssetLoaded defaults to null, so AssetProvider can start a preload with the
        /// label alone.
        /// </summary>
        AsyncOperationHandle PreloadGroupAsync<T>(string label, Action<T> onSingleAssetLoaded = null);
        AsyncOperationHandle UnloadSceneAsync(AsyncOperationHandle<SceneInstance> asyncOperationHandle);
        void ReleaseAsset(UnityEngine.Object objectInstance);
        void ReleaseAsset(AsyncOperationHandle objectInstance);
        AsyncOperationHandle<GameObject> InstantiateAsync(string prefabAssetID, Transform parent, bool instantiateInWorldSpace);
        void ReleaseInstance(GameObject gameObject);
        AsyncOperationHandle<IList<IResourceLocation>> CheckForAsset(string key);
    }
}
