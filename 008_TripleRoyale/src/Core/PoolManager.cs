/*
 * Keeps Unity object pools for tiles and tile effects. Each pool is created through
 * GenericPoolFactory from an asset fetched via the IAssetProvider resolved at construction. The
 * tile, match and tap pools are built synchronously when the object is created. The
 * leaderboard-match and golden-tile-trail pools are built on demand by async loaders, which set a
 * flag once loaded so later calls skip the load. Each pool pairs a Get, returning a Tile or a base
 * ParticleEffectSystem, with a Return that takes the concrete type.
 */
using System;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using ObsaRio.Pooling.PublicInterfaces;
using TripleRoyale.ParticleEffectSystem;
using TripleRoyale.ParticleEffectSystem.BaseClasses;
using TripleRoyale.Tile;
using UnityEngine;


namespace Core
{
    /// <summary>
    /// Owns the tile and effect pools. The base pools load in the constructor, so they are ready
    /// for the first Get call.
    /// </summary>
    public class PoolManager : IDisposable
    {
        /// <summary>
        /// Resolved in the constructor, so IAssetProvider must be bound before a PoolManager is
        /// created; GameManager binds it in InitializeDependencies and creates PoolManager later.
        /// </summary>
        private readonly IAssetProvider _assetProvider;
        private IMonoPool<Tile> _tilePool;
        private IMonoPool<MatchParticleEffectSystem> _tileMatchParticleEffectPool;
        private IMonoPool<TileTapParticleEffectSystem> _tileTapParticleEffectPool; 
        private IMonoPool<LeaderboardTileMatchParticleEffectSystem> _eventTileMatchParticleEffectPool;
        private IMonoPool<GoldenTileTrailParticleEffectSystem> _goldenTileTrailParticleEffectPool; 
        private bool _isLeaderboardPoolLoaded;
        private bool _isGoldenTilePoolLoaded;


        public PoolManager()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            LoadPools();
        }

        #region PoolCreation

        /// <summary>
        /// Loads each asset before its pool is built. Tiles start with 10 instances, and each effect
        /// starts with 1.
        /// </summary>
        private void LoadPools()
        {
            // LoadAsset is the synchronous call, which lets the constructor build these pools
            // without awaiting.
            var tileAsset = _assetProvider.LoadAsset<GameObject>("pf_Tile");
            _tilePool = GenericPoolFactory.Create<Tile>(tileAsset, 10, true, true);

            var tileMatchpfParticle= _assetProvider.LoadAsset<GameObject>("PowerupGlow");
            _tileMatchParticleEffectPool = GenericPoolFactory.Create<MatchParticleEffectSystem>(tileMatchpfParticle, 1, true, true);
            var tileTapParticle= _assetProvider.LoadAsset<GameObject>("TileTap_FX");
            _tileTapParticleEffectPool = GenericPoolFactory.Create<TileTapParticleEffectSystem>(tileTapParticle, 1, true, true);
        }
        #endregion

        #region Tiles
        

        public Tile GetTileFromPool()
        {
            return _tilePool.Get();
        }

        public void ReturnTileToPool(Tile tile)
        {
            _tilePool.Return(tile);
        }
        #endregion
        #region TileMatchParticles
        /// <summary>
        /// Get returns the base ParticleEffectSystem, while the matching Return needs the concrete
        /// MatchParticleEffectSystem, so callers must cast or keep the concrete reference.
        /// </summary>
        public ParticleEffectSystem GetTileMatchParticleEffectPool()
        {
            return _tileMatchParticleEffectPool.Get();
        }

        
        public ParticleEffectSystem GetTileTapParticleEffectPool()
        {
            return _tileTapParticleEffectPool.Get();
        }

        public void ReturnTileMatchParticleEffectToPool(MatchParticleEffectSystem particle)
        {
            _tileMatchParticleEffectPool.Return(particle);
        }

        public void ReturnTileTapParticleEffectToPool(TileTapParticleEffectSystem particleEffectSystem)
        {
            _tileTapParticleEffectPool.Return(particleEffectSystem);
        }

        #endregion

        #region LeaderboardTileMatchParticles

        /// <summary>
        /// The flag is set only after the load and pool creation finish, and the pool field stays
        /// null until then. Because the method is async void, callers cannot await that point.
        /// </summary>
        public async void CreateLeaderboardTileMatchParticlePool()
        {
            if (!_isLeaderboardPoolLoaded)
            {
                var eventTileMatchpfParticle =
                    await _assetProvider.LoadAssetAsync<GameObject>("Events_LB_Particle");
                _eventTileMatchParticleEffectPool =
                    GenericPoolFactory.Create<LeaderboardTileMatchParticleEffectSystem>(eventTileMatchpfParticle, 1, true, true);
                _isLeaderboardPoolLoaded = true;
            }
        }

        /// <summary>
        /// Works only after CreateLeaderboardTileMatchParticlePool has completed and assigned the
        /// pool.
        /// </summary>
        public ParticleEffectSystem
            GetLeaderboardTileMatchParticleEffectFromPool()
        {
            return _eventTileMatchParticleEffectPool.Get();
        }

        public void ReturnLeaderboardTileMatchParticleEffectToPool(
            LeaderboardTileMatchParticleEffectSystem particle)
        {
            _eventTileMatchParticleEffectPool.Return(particle);
        }

        #endregion

        #region GoldenTileParticles

        /// <summary>
        /// Same pattern as the leaderboard loader: the pool and the flag are set only once the
        /// asset has loaded.
        /// </summary>
        public async void CreateGoldenTileParticlePool()
        {
            if (!_isGoldenTilePoolLoaded)
            {
                var goldenTileParticle =
                    await _assetProvider.LoadAssetAsync<GameObject>("pf_GoldenTile");
                _goldenTileTrailParticleEffectPool =
                    GenericPoolFactory.Create<GoldenTileTrailParticleEffectSystem>(goldenTileParticle, 1, true, true);
                _isGoldenTilePoolLoaded = true;
            }
        }

        /// <summary>
        /// A non-null parent is applied to the pool through SetTransform before Get; with null, the
        /// pool keeps the transform it already has. Requires CreateGoldenTileParticlePool to have
        /// completed.
        /// </summary>
        public ParticleEffectSystem
            GetGoldenTileTrailParticleEffectFromPool(Transform parent = null)
        {
            if (parent != null)
            {
                _goldenTileTrailParticleEffectPool.SetTransform(parent);
            }

            return _goldenTileTrailParticleEffectPool.Get();
        }

        public void ReturnGoldenTileTrailParticleEffectToPool(
            GoldenTileTrailParticleEffectSystem particle)
        {
            _goldenTileTrailParticleEffectPool.Return(particle);
        }

        #endregion

        public void Dispose()
        {
            // Return the base pools or particle systems to the base cache to avoid gameObjects leaks.
            _tilePool.Dispose();
            _tileMatchParticleEffectPool.Dispose();
        }
    }
}
