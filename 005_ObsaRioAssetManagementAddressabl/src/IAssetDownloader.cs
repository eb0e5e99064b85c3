/*
 * Contract for the remote-content side of asset management: catalog update checks, download-size
 * queries and dependency downloads, each returning a task or an Addressables handle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ObsaRio.AssetManagement.AddressableAssetManagement
{
    public interface IAssetDownloader : IDisposable
    {
        Task<IList<object>> CheckForAssetUpdate();
        AsyncOperationHandle<long> GetDownloadSizeAsync(object key);
        AsyncOperationHandle DownloadDependenciesAsync(object key, Type keyType, bool autoReleaseHandle);
    }
}
