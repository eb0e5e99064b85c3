/*
 * Wraps the shared IAssetProvider for the "common_prefabs" group. Initialize fetches the provider,
 * and PreloadAssets loads the group and keeps the returned handle. GetPrefab creates instances and
 * ReleaseAssetInstance frees them, while Dispose releases the preload through the stored handle.
 * Initialize must run before any other call.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.Common_UI
{
    public class CommonPrefabAssetProvider : IDisposable
    {
        IAssetProvider _assetProvider;
        int releaseHandle = 0;
        public void Initialize()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public void PreloadAssets(Action onComplete=null)
        {
            _assetProvider.PreloadAssetsAsync<GameObject>("common_prefabs", i =>
            {
                // The handle is stored before the caller is notified, so a Dispose made after
                // onComplete releases this preload.
                releaseHandle = i;
                onComplete?.Invoke();
            }, Debug.LogException, null);
        }

        public async Task<GameObject> GetPrefab(string assetId,Transform parent)
        {
            return await _assetProvider.InstantiateAsync( assetId, parent ,false);
        }

        public void ReleaseAssetInstance(GameObject asset)
        {
            _assetProvider.ReleaseInstance(asset);
        } 

        public void Dispose()
        {
            _assetProvider.ReleasePreloadedAssets(releaseHandle);
        }
    }
}
