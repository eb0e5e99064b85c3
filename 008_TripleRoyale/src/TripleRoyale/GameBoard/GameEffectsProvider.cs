/*
 * Preloads the "game_effect" group of GameObjects, then instantiates and releases effect instances
 * from it, and releases the preloaded group on dispose. Call Initialize first, then PreloadAssets,
 * then GetEffectObject and ReleaseAssetInstance, and Dispose last.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public class GameEffectsProvider : IDisposable
    {
        private const string GAME_EFFECT = "game_effect";
    
        private IAssetProvider _assetProvider;
        /// <summary>
        /// Holds the handle returned by the preload callback, which Dispose passes back to the
        /// provider; it stays 0 until the preload succeeds.
        /// </summary>
        private int releaseHandle;

        public void Initialize()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public void PreloadAssets(Action onComplete)
        {
            // The handle is stored before onComplete runs, so the caller can rely on Dispose
            // having it. Failures go to Debug.LogException instead of onComplete.
            _assetProvider.PreloadAssetsAsync<GameObject>(GAME_EFFECT, i =>
            {
                releaseHandle = i;
                onComplete.Invoke();
            }, Debug.LogException, null);
        }

        public async Task<GameObject> GetEffectObject(string assetId, Transform parent)
        {
            return await _assetProvider.InstantiateAsync(assetId, parent, false);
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
