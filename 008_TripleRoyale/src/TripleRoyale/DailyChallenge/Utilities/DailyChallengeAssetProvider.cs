/*
 * Wraps the shared IAssetProvider for daily challenge content, instantiating prefabs, loading
 * sticker sprites and releasing assets and instances through it. Initialize must run before any
 * other call, since every method uses the provider it resolves.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.Utilities
{
    public class DailyChallengeAssetProvider : IDisposable
    {
        private IAssetProvider _assetProvider;
        /// <summary>
        /// Starts at -1, meaning there is no preloaded batch to release; Dispose skips the release
        /// while it holds that value or the provider is unset.
        /// </summary>
        private int _releaseHandle = -1;

        public void Initialize()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public async Task<GameObject> GetPrefab(string assetID, Transform parent)
        {
            return await _assetProvider.InstantiateAsync(assetID, parent);
        }

        public async Task<T> GetPrefab<T>(string assetId, Transform parent)
        {
            // Returns the T component of the instantiated object, found with GetComponent on its
            // root.
            return (await GetPrefab(assetId, parent)).GetComponent<T>();
        }

        public async Task<Sprite> GetStickerSprite(string asseID)
        {
            return await _assetProvider.LoadAssetAsync<Sprite>(asseID);
        }

        public void ReleaseAsset(UnityEngine.Object asset)
        {
            _assetProvider.ReleaseAsset(asset);
        }

        public void ReleaseAssetInstance(GameObject asset)
        {
            _assetProvider.ReleaseInstance(asset);
        }

        public void Dispose()
        {
            if (_assetProvider != null && _releaseHandle != -1)
            {
                _assetProvider.ReleasePreloadedAssets(_releaseHandle);
            }
        }
    }
}
