/*
 * Maps IAssetLoader straight onto the static Addressables API, one call per method, with no state
 * kept. Most members are explicit interface implementations, so they can be reached only through
 * an IAssetLoader reference, while CheckForAsset, InstantiateAsync and Dispose are also public on
 * the class. Returned handles belong to the caller, who releases them through ReleaseAsset,
 * ReleaseInstance or UnloadSceneAsync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace ObsaRio.AssetManagement.AddressableAssetManagement
{
    public sealed class AddressableAssetLoader : IAssetLoader
    {
        AsyncOperationHandle<SceneInstance> IAssetLoader.LoadSceneAtPathAsync(string path, LoadSceneMode mode, bool activeOnLoad, int priority)
        {
            return Addressables.LoadSceneAsync(path, mode, activateOnLoad: activeOnLoad, priority);
        }

        AsyncOperationHandle IAssetLoader.PreloadGroupAsync<T>(string label, Action<T> onSingleAssetLoaded)
        {
            try
            {
                // onSingleAssetLoaded runs once for each asset loaded under the label; an
                // exception thrown while starting the load is logged and rethrown unchanged.
                return Addressables.LoadAssetsAsync(label, onSingleAssetLoaded);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw;
            }
        }

        void IAssetLoader.ReleaseAsset(UnityEngine.Object objectInstance)
        {
            Addressables.Release(objectInstance);
        }

        void IAssetLoader.ReleaseInstance(UnityEngine.GameObject objectInstance)
        {
            Addressables.ReleaseInstance(objectInstance);
        }

        public AsyncOperationHandle<IList<IResourceLocation>> CheckForAsset(string key)
        {
            return Addressables.LoadResourceLocationsAsync(key);
        }

        void IAssetLoader.ReleaseAsset(AsyncOperationHandle objectInstance)
        {
            Addressables.Release(objectInstance);
        }

        public AsyncOperationHandle<GameObject> InstantiateAsync(string prefabAssetID, Transform parent, bool instantiateInWorldSpace)
        {
            // trackHandle true lets the instance be released later by passing only the GameObject
            // to ReleaseInstance.
            return Addressables.InstantiateAsync(prefabAssetID, parent, instantiateInWorldSpace, trackHandle: true);
        }

        AsyncOperationHandle IAssetLoader.LoadAssetWithPathAsync<T>(string path)
        {
            try
            {
                return Addressables.LoadAssetAsync<T>(path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw;
            }
        }

        AsyncOperationHandle IAssetLoader.UnloadSceneAsync(AsyncOperationHandle<SceneInstance> asyncOperationHandle)
        {
            // false keeps the returned unload handle from being released automatically.
            return Addressables.UnloadSceneAsync(asyncOperationHandle, false);
        }

        public void Dispose()
        {
            // Asks Unity to unload assets that are no longer referenced, which matters once
            // callers have released their handles.
            Resources.UnloadUnusedAssets();
        }

    }
}
