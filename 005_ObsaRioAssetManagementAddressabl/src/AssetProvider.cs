/*
 * Gives game code one entry point for loading, preloading, instantiating, downloading and
 * releasing Addressable content, passing every engine call to the IAssetLoader and
 * IAssetDownloader it receives. Preloads and scene loads that succeed are stored in dictionaries
 * under an int key, and that key is handed back to the caller as the token for a later release.
 * Dispose walks both dictionaries to release whatever is still held. Most operations come in two
 * shapes: async void methods that report through success and error callbacks, and Task methods
 * that return the value or throw. When progress is requested, it is reported by polling the handle
 * and yielding between polls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace ObsaRio.AssetManagement.AddressableAssetManagement
{
    public class AssetProvider : IAssetProvider
    {
        /// <summary>
        /// Preload handles keyed by the token that PreloadAssetsAsync returns; entries leave only
        /// through ReleasePreloadedAssets or Dispose.
        /// </summary>
        private readonly Dictionary<int, AsyncOperationHandle> _loadedAssets;
        private readonly IAssetLoader _internalLoader;
        private readonly IAssetDownloader _internalDownloader;

        /// <summary>
        /// Scene load handles keyed by the hash of their SceneInstance; only Dispose removes
        /// entries, unloading each scene first.
        /// </summary>
        private readonly Dictionary<int, AsyncOperationHandle<UnityEngine.ResourceManagement.ResourceProviders.SceneInstance>> _loadedSceneHandles;

        public AssetProvider(IAssetLoader internalLoader, IAssetDownloader internalDownloader)
        {
            _internalLoader = internalLoader;
            _internalDownloader = internalDownloader;
            _loadedSceneHandles = new Dictionary<int, AsyncOperationHandle<UnityEngine.ResourceManagement.ResourceProviders.SceneInstance>>();
            _loadedAssets = new Dictionary<int, AsyncOperationHandle>();

        }

        public async void PreloadAssetsAsync<T>(string label, Action<int> success, Action<Exception> error, Action<float> progressChanged = null) where T : UnityEngine.Object
        {
            var operationHandle = _internalLoader.PreloadGroupAsync<T>(label);
            // An invalid handle, or one without a task, cannot be awaited, so the error callback
            // fires and nothing is stored.
            if (!operationHandle.IsValid() || (Task<object>)operationHandle.Task == null)
            {
                error(new Exception("Operation is invalid, Something went wrong when calling LoadAssetsAsync"));
                return;
            }

            if (progressChanged != null)
            {
                // Reads PercentComplete once per pass and yields, so the callback runs repeatedly
                // until the handle reports done.
                while (!operationHandle.IsDone)
                {
                    progressChanged(operationHandle.PercentComplete);
                    await Task.Yield();
                }
            }
            else
            {
                await (Task<object>)operationHandle.Task;
            }

            switch (operationHandle.Status)
            {
                case AsyncOperationStatus.Succeeded:
                    // The handle's hash code is the first candidate for the release token passed
                    // to success.
                    int hash = operationHandle.GetHashCode();
                    // Each preload keeps its own reference under its own key, also when two
                    // handles give the same hash code.
                    while (_loadedAssets.ContainsKey(hash))
                        hash++;
                    _loadedAssets.Add(hash, operationHandle);
                    success(hash);
                    break;
                // A failed load goes to error and is not stored, so there is nothing to release
                // later.
                case AsyncOperationStatus.Failed:
                    error(operationHandle.OperationException);
                    break;
                default:
                    error(new Exception("Unknown error occurred while loading assets with label " + label + "!"));
                    break;
            }
        }

        public async Task<int> PreloadAssetsAsync<T>(string label, Action<float> progress = null) where T : UnityEngine.Object
        {
            // Same flow as the callback overload, except that failures are thrown and the token is
            // the task's result.
            var operationHandle = _internalLoader.PreloadGroupAsync<T>(label);
            if (!operationHandle.IsValid() || (Task<object>)operationHandle.Task == null)
            {
                throw new Exception("Operation is invalid, Something went wrong when calling PreloadGroupAsync");
            }

            if (progress != null)
            {
                await ReportProgressTask<T>(progress, operationHandle);
            }
            else
            {
                await (Task<object>)operationHandle.Task;
            }

            switch (operationHandle.Status)
            {
                case AsyncOperationStatus.Succeeded:
                    int hash = operationHandle.GetHashCode();
                    // Collision example: if token 42 is already held, this handle is stored and
                    // returned as 43.
                    while (_loadedAssets.ContainsKey(hash))
                        hash++;
                    _loadedAssets.Add(hash, operationHandle);
                    return hash;
                case AsyncOperationStatus.Failed:
                    throw operationHandle.OperationException;
                default:
                    throw new Exception("Unknown error occurred while loading assets with label " + label + "!");
            }
        }

        private static async Task ReportDownloadProgressTask<T>(Action<float> progress, AsyncOperationHandle operationHandle) where T : UnityEngine.Object
        {
            // Loops while the handle has no outcome yet, reporting the download-status percent,
            // which tracks bytes downloaded rather than overall operation progress.
            while (operationHandle.Status == AsyncOperationStatus.None)
            {
                progress(operationHandle.GetDownloadStatus().Percent);
                await Task.Yield();
            }
        }

        private static async Task ReportProgressTask<T>(Action<float> progress, AsyncOperationHandle operationHandle) where T : UnityEngine.Object
        {
            // Stops as soon as the handle becomes invalid, finishes or gets a status, so it also
            // ends quietly if the handle is released mid-load.
            while (operationHandle.IsValid() && !operationHandle.IsDone && operationHandle.Status == AsyncOperationStatus.None)
            {
                progress(operationHandle.PercentComplete);
                await Task.Yield();
            }
        }

        public async void LoadAssetAsync<T>(string assetPath, Action<T> success, Action<Exception> error) where T : UnityEngine.Object
        {
            try
            {
                // Exceptions thrown while the loader starts the load, including ones it logs and
                // rethrows, land in the catch below.
                var loadOperation = _internalLoader.LoadAssetWithPathAsync<T>(assetPath);

                await loadOperation.Task;

                // The as cast gives null when the result is not a T, and on success that null is
                // still passed to success.
                T result = loadOperation.Result as T;
                switch (loadOperation.Status)
                {
                    case AsyncOperationStatus.Succeeded:
                        success?.Invoke(result);
                        break;
                    case AsyncOperationStatus.Failed:
                        error?.Invoke(loadOperation.OperationException);
                        break;
                    default:
                        error?.Invoke(new Exception(string.Format("Unknown errorn occurred while loading asset with path {0}", assetPath)));
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                error(e);
            }
        }

        public async void LoadSceneAsync(string assetPath, LoadSceneInfo loadSceneInfo, Action<int> success, Action<Exception> error)
        {
            try
            {
                var loadOperation = _internalLoader.LoadSceneAtPathAsync(assetPath, mode: loadSceneInfo.LoadSceneMode, 
                    priority: loadSceneInfo.Priority, activeOnLoad: loadSceneInfo.ActiveOnLoad);

                await loadOperation.Task;

                switch (loadOperation.Status)
                {
                    case AsyncOperationStatus.Succeeded:
                        // The SceneInstance hash is the token. Dictionary.Add throws on a
                        // duplicate, and the catch turns that into an error callback without
                        // calling success.
                        int hash = loadOperation.Result.GetHashCode();
                        _loadedSceneHandles.Add(hash, loadOperation);
                        success?.Invoke(hash);
                        break;
                    case AsyncOperationStatus.Failed:
                        error?.Invoke(loadOperation.OperationException);
                        break;
                    default:
                        error?.Invoke(new Exception("Unknown error while loading scene!"));
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                error?.Invoke(e);
            }
        }

        public void ReleaseAsset(UnityEngine.Object objectInstance)
        {
            _internalLoader.ReleaseAsset(objectInstance);
        }

        /// <summary>
        /// Waits for the load on the calling thread; a failed load gives null.
        /// </summary>
        public T LoadAsset<T>(string assetPath) where T : UnityEngine.Object
        {
            var loadOperation = _internalLoader.LoadAssetWithPathAsync<T>(assetPath);
            // A result that loads but is not a T also comes back as null because of the as cast.
            return loadOperation.WaitForCompletion() as T;
        }

        public async Task<T> LoadAssetAsync<T>(string assetPath) where T : UnityEngine.Object
        {
            // The completion source carries the outcome: success sets the result, while a failure
            // or caught exception sets the exception, which the final await rethrows.
            TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
            try
            {
                var loadOperation = _internalLoader.LoadAssetWithPathAsync<T>(assetPath);

                await loadOperation.Task;

                T result = loadOperation.Result as T;
                switch (loadOperation.Status)
                {
                    case AsyncOperationStatus.Succeeded:
                        tcs.SetResult(result);
                        break;
                    case AsyncOperationStatus.Failed:
                        tcs.SetException(loadOperation.OperationException);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                tcs.SetException(e);
            }

            return await tcs.Task;
        }

        public void ReleasePreloadedAssets(int releaseHandle)
        {
            // A token that is unknown or already released is ignored.
            if (_loadedAssets.ContainsKey(releaseHandle))
            {
                _internalLoader.ReleaseAsset(_loadedAssets[releaseHandle]);
                _loadedAssets.Remove(releaseHandle);
            }
        }

        public async Task<GameObject> InstantiateAsync(string assetID, Transform parent, bool instantiateInWorldSpace = false)
        {
            var instantiatOperation = _internalLoader.InstantiateAsync(assetID, parent, instantiateInWorldSpace);
            // If instantiation has already finished successfully, the result is returned without
            // awaiting.
            if (instantiatOperation.IsDone && instantiatOperation.Status == AsyncOperationStatus.Succeeded)
            {
                return instantiatOperation.Result;
            }
            await instantiatOperation.Task;
            if (instantiatOperation.Status == AsyncOperationStatus.Succeeded)
            {
                return instantiatOperation.Result;
            }
            else
            {
                // Failure is logged and returned as null rather than thrown, so callers must check
                // the result.
                Debug.LogException(instantiatOperation.OperationException);
                return null;
            }
        }

        public void ReleaseInstance(GameObject gameObject)
        {
            _internalLoader.ReleaseInstance(gameObject);
        }

        public void Dispose()
        {
            // Scenes are unloaded before preload handles are released, and the unload handles are
            // not awaited. Both dictionaries are cleared afterwards, so tokens issued earlier no
            // longer match anything.
            foreach (var scene in _loadedSceneHandles)
            {
                _internalLoader.UnloadSceneAsync(scene.Value);
            }
            foreach (var asset in _loadedAssets)
            {
                _internalLoader.ReleaseAsset(asset.Value);
            }
            _loadedSceneHandles.Clear();
            _loadedAssets.Clear();
        }

        public async Task<bool> CheckForAsset(string key)
        {
            var assetCheckOperation = _internalLoader.CheckForAsset(key);
            await assetCheckOperation.Task;
            if (assetCheckOperation.Status == AsyncOperationStatus.Succeeded 
                && new List<IResourceLocation>(assetCheckOperation.Result).Count > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<IList<object>> CheckForAssetUpdate()
        {
            return await _internalDownloader.CheckForAssetUpdate();
        }

        public async Task<long> GetDownloadSizeAsync(object key)
        {
            var asyncOperationHandle = _internalDownloader.GetDownloadSizeAsync(key);
            await asyncOperationHandle.Task;
            // A failed size query gives 0, so a failure and a zero-byte result look the same to
            // the caller.
            var downloadSize = 0L;
            if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
                downloadSize = asyncOperationHandle.Result;
            return downloadSize;
        }

        /// <summary>
        /// Returns the handle hash on success and -1 on any failure; with autoReleaseHandle true
        /// the handle is released here once its outcome has been read.
        /// </summary>
        public async Task<int> DownloadAssetAsync(object key, Type keyType, Action<float> progress, Action<object> success, Action<string> failure, bool autoReleaseHandle = true)
        {
            var operationHandle = default(AsyncOperationHandle);
            try
            {
                // false keeps the handle valid until its status has been read; whether to release
                // it is decided in the finally block.
                operationHandle = _internalDownloader.DownloadDependenciesAsync(key, keyType, false);

                if (!operationHandle.IsValid() || (Task<object>)operationHandle.Task == null)
                    throw new Exception("Operation is invalid, Something went wrong when calling PreDownloadAssetAsync");

                Debug.Log("Download started on key " + key);
                if (progress != null)
                {
                    // AssetBundle only fills the generic parameter; the loop reads the download
                    // percent from the handle.
                    await ReportDownloadProgressTask<AssetBundle>(progress, operationHandle);
                }
                else
                {
                    await (Task<object>)operationHandle.Task;
                }
                Debug.Log("Download completed on key " + key);

                switch (operationHandle.Status)
                {
                    case AsyncOperationStatus.Succeeded:
                        // This hash is not stored in _loadedAssets, so it cannot be used with
                        // ReleasePreloadedAssets. With autoReleaseHandle true, the handle is
                        // released before the caller receives the hash.
                        int hash = operationHandle.GetHashCode();
                        Debug.Log("reporting success of download for key " + key);
                        success?.Invoke(key);
                        return hash;
                    case AsyncOperationStatus.Failed:
                        Debug.Log("reporting failure of download for key " + key);
                        failure?.Invoke(operationHandle.OperationException.Message);
                        return -1;
                    default:
                        // The catch below handles this throw, so an unexpected status also ends in
                        // failure and a -1 return.
                        throw new Exception($"Unknown error occurred while downloading assets with label {key}!");
                }
            }
            catch (Exception e)
            {
                // Any exception, including the invalid-handle one above, reaches failure as its
                // message only.
                failure?.Invoke(e.Message);
            }
            finally
            {
                if (autoReleaseHandle && operationHandle.IsValid())
                    _internalLoader.ReleaseAsset(operationHandle);
            }
            return -1;
        }
    }
}
