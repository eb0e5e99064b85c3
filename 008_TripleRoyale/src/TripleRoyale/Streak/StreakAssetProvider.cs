/*
 * Gives the streak feature one access point to the shared asset provider. Initialize fetches the
 * provider and must run before any other call. PreloadAssets loads the "game_streaks" group and
 * keeps the handle it reports. Instantiate, GetPrefab and ReleaseAssetInstance pass straight
 * through to the provider. Dispose hands the stored handle back.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.Streak
{
    public class StreakAssetProvider : IDisposable
    {
        private IAssetProvider _assetProvider;
        private int _releaseHandle;

        public void Initialize()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public void PreloadAssets(Action onComplete)
        {
            _assetProvider.PreloadAssetsAsync<GameObject>("game_streaks", i =>
            {
                // The handle is saved before onComplete runs, so Dispose releases the right group.
                _releaseHandle = i;
                onComplete.Invoke();
            }, Debug.LogException);
        }

        public async Task<T> Instantiate<T>(string assetId, Transform parent) where T : MonoBehaviour
        {
            var result = await _assetProvider.InstantiateAsync(assetId, parent);
            return result.GetComponent<T>();
        }

        public GameObject GetPrefab<T>(string assetId) where T : MonoBehaviour
        {
            return _assetProvider.LoadAsset<GameObject>(assetId);
        }

        public void ReleaseAssetInstance(GameObject asset)
        {
            _assetProvider.ReleaseInstance(asset);
        }

        public void Dispose()
        {
            _assetProvider.ReleasePreloadedAssets(_releaseHandle);
        }
    }
}
