/*
 * Wraps the shared asset provider for particle assets. Initialize must run first to fetch the
 * provider singleton. PreloadAssets loads the "common_particle" GameObjects, keeps the returned
 * handle and then calls onComplete; errors go to Debug.LogException. GetParticle instantiates an
 * asset by id under a parent and returns its ParticleSystem, and Dispose releases the preloaded
 * set through the stored handle.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.ParticleEffectSystem
{
    public class CommonParticleAssetProvider : IDisposable
    {
        private const string POPUP_PARTICLE = "common_particle";
        
        private IAssetProvider _assetProvider;
        /// <summary>
        /// Handle set by the preload callback; Dispose passes it back to release the preloaded
        /// assets.
        /// </summary>
        private int releaseHandle;

        public void Initialize()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public void PreloadAssets(Action onComplete)
        {
            _assetProvider.PreloadAssetsAsync<GameObject>(POPUP_PARTICLE, (i =>
            {
                releaseHandle = i;
                onComplete.Invoke();
            }), Debug.LogException);
        }
        
        public async Task<ParticleSystem> GetParticle(string assetId, Transform parent)
        {
            var particle = await _assetProvider.InstantiateAsync(assetId, parent);
            // Returns null when the instantiated object has no ParticleSystem component.
            return particle.GetComponent<ParticleSystem>();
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
