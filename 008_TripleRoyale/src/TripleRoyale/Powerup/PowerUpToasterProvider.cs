/*
 * Loads a toaster prefab asynchronously and keeps a pool of ToasterViewHandler instances built
 * from it. The pool hands instances out and takes them back until Dispose releases the pool.
 */
using System;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;

namespace TripleRoyale.Powerup
{
    public class PowerUpToasterProvider : IDisposable
    {
        #region Private Variables

        private readonly IAssetProvider _assetProvider;
        
        private IMonoPool<ToasterViewHandler> _toasterPool;

        #endregion
        
        #region Public Methods
        public PowerUpToasterProvider()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            LoadPools();
        }

        /// <summary>
        /// Async void, so the constructor returns before the prefab has loaded. Get and Return need
        /// the pool, which is only assigned once this await finishes.
        /// </summary>
        private async void LoadPools()
        {
            GameObject prefab = await _assetProvider.LoadAssetAsync<GameObject>("PowerUpToster");
            _toasterPool = GenericPoolFactory.Create<ToasterViewHandler>(prefab, 3, true, true);
        }
        
        public ToasterViewHandler GetToasterFromPool()
        {
            ToasterViewHandler tile = _toasterPool.Get();
            return tile;
        }

        /// <summary>
        /// Instances taken with GetToasterFromPool go back through here rather than being
        /// destroyed, so the pool can reuse them.
        /// </summary>
        public void ReturnToasterToPool(ToasterViewHandler tile)
        {
            _toasterPool.Return(tile);
        }

        #endregion

        public void Dispose()
        {
            _toasterPool.Dispose();
        }
    }
}
