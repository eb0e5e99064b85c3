/*
 * Wraps the Addressables download calls behind IAssetDownloader: it reports how many bytes a key
 * still needs, downloads dependencies for one key or a list of keys, and refreshes remote
 * catalogs. CheckForAssetUpdate awaits two steps in order. It first finds which catalogs changed,
 * then updates them, and flattens the refreshed locators into a list of keys that callers can pass
 * back into downloads. The class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ObsaRio.AssetManagement.AddressableAssetManagement
{
    public class AddressableAssetDownloader : IAssetDownloader
    {
        public AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            return Addressables.GetDownloadSizeAsync(key);
        }

        public AsyncOperationHandle DownloadDependenciesAsync(object key, Type keyType, bool autoReleaseHandle)
        {
            // Only an exact keyType of IList<object> takes the list path, where Union mode
            // downloads dependencies of locations matching any of the keys. Any other keyType,
            // even List<object>, sends key as one single key.
            if (keyType == typeof(IList<object>))
            {
                return Addressables.DownloadDependenciesAsync((IList<object>)key, Addressables.MergeMode.Union, autoReleaseHandle);
            }
            return Addressables.DownloadDependenciesAsync(key, autoReleaseHandle);
        }

        public async Task<IList<object>> CheckForAssetUpdate()
        {

            // Passing false keeps the handle alive after it completes, so Status and Result can
            // still be read below.
            var checkForUpdateHandle = Addressables.CheckForCatalogUpdates(false);

            await checkForUpdateHandle.Task;

            if (checkForUpdateHandle.IsDone == false)
                throw new Exception("Something went wrong in checking for asset update : CheckForCatalogUpdate");

            if (checkForUpdateHandle.Status == AsyncOperationStatus.Succeeded)
            {
                List<string> catalogs = checkForUpdateHandle.Result;
                if (catalogs.Count > 0)
                {
                    Debug.LogWarning(string.Format("Assets update fetch successful - CheckForCatalogUpdate - percent {0} assets found {1} ", checkForUpdateHandle.PercentComplete, catalogs.Count));
                    var updateAsyncOperationHandle = Addressables.UpdateCatalogs(catalogs, false);

                    await updateAsyncOperationHandle.Task;

                    if (updateAsyncOperationHandle.IsDone == false)
                        throw new Exception("Something went wrong in checking for asset update : UpdateCatalogs");

                    List<object> locatorKeys = new List<object>();
                    // Keys of all updated locators are appended in order, without removing
                    // duplicates; two locators with 3 and 5 keys give a list of 8.
                    foreach (var resourceLocator in updateAsyncOperationHandle.Result)
                    {
                        locatorKeys.AddRange(resourceLocator.Keys);
                    }
                    Debug.LogWarning(string.Format("Assets update fetch successful - UpdateCatalog -, percent {0} assets found {1} ", checkForUpdateHandle.PercentComplete, locatorKeys.Count));
                    return locatorKeys;
                }
                else
                {
                    Debug.LogWarning("No updated catalogs found");
                }
            }
            else
            {
                Debug.LogError("Asset update fetch failed : CheckForCatalogUpdate");
            }
            // Reached when no catalog changed or the check failed, so callers get an empty list
            // instead of null.
            return new List<object>();
        }

        /// <summary>
        /// The class keeps no state, so there is nothing to release here.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
