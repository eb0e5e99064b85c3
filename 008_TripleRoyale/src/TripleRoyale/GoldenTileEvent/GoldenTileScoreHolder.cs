/*
 * Shows golden-tile progress on a wallet counter. Once Initialize subscribes to the event manager,
 * each collected tile spawns a pooled trail effect at the tile, which flies to the icon holder. On
 * arrival the trail plays the collect animation, restarts the particle burst and rewrites the
 * "collected/target" label. Trails in flight are kept in a list, so
 * UpdateScoreAndCleanUpGoldenTileTrail can return them all to the pool at once and still play the
 * arrival feedback for each. SetTargetScore sets the target and resets the count, and Dispose
 * removes the subscription.
 */
using Core;

using DG.Tweening;

using ObsaRio.DependencyManagement;
using WELREREN;

using System.Collections.Generic;

using DG.Tweening.Core;

using TripleRoyale.Common.AnimationHelpers;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using TripleRoyale.GameBoard;
using TripleRoyale.ParticleEffectSystem;
using TripleRoyale.Tile;

using UnityEngine;

namespace TripleRoyale.GoldenTileEvent
{
    public class GoldenTileScoreHolder : MonoBehaviour
    {
        #region Serialize Fields

        [SerializeField]
        private DoTweenAnimationSequencer goldenTileCollectAnim;

        [SerializeField]
        private ParticleSystem goldenTileCollectionParticleEffect;

        [SerializeField]
        private Transform tileIconHolder;

        [SerializeField]
        private PrefabFlyAnimator prefabFlyAnimator;

        [SerializeField]
        private WELRERENText goldenTileCollectedText;

        [SerializeField]
        private AnimationCurve animationCurve;

        #endregion

        #region Data Members

        private PoolManager _poolManager;

        private int _totalGoldenTileTarget = 0;

        private int _totalGoldenTileCollected = 0;

        private TileRegistry _tileRegistry;

        private GoldenTileEventManager _goldenTileEventManager;

        private List<GoldenTileTrailParticleEffectSystem> _goldenTileTrailList;

        #endregion

        #region Unity Methods

        /// <summary>
        /// Must run before any collection event and before Dispose, since it creates the trail list
        /// and resolves the manager that both later use.
        /// </summary>
        public void Initialize()
        {
            _poolManager = DependencyProvider.GetInstanceAsSingle<PoolManager>();
            _goldenTileEventManager = DependencyProvider.GetInstanceAsSingle<GoldenTileEventManager>();
            _goldenTileEventManager.OnGoldenTileCollectedAction += OnGoldenTileSymbolCollected;

            _goldenTileTrailList = new List<GoldenTileTrailParticleEffectSystem>();
        }

        /// <summary>
        /// The manager passes the running total, so the count is overwritten rather than
        /// incremented; the tracked value joins collected and target, e.g. 3 of 10 gives "3_10".
        /// </summary>
        private void OnGoldenTileSymbolCollected(int totalGoldenTilesCollected, Tile.Tile tile)
        {
            _totalGoldenTileCollected = totalGoldenTilesCollected;

            Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "wallet",
            "update", _totalGoldenTileCollected + "_" + _totalGoldenTileTarget, TrackingUtils.GetGoldenTileEventNum());
            SpawnGoldenTile(tile);
        }

        private void SpawnGoldenTile(Tile.Tile tile)
        {
            Vector3 _startPosition = tile.transform.position;

            Vector3 _endPosition = new Vector3(_startPosition.x, _startPosition.y, _startPosition.z);

            var goldenTile = _poolManager.GetGoldenTileTrailParticleEffectFromPool() as GoldenTileTrailParticleEffectSystem;
            // The trail is registered before the flight starts so a flush during the flight can
            // find it and return it.
            _goldenTileTrailList.Add(goldenTile);
            goldenTile.SetParent(PSScreenManager.GetTopMostTweenedScreen().transform);
            goldenTile.transform.position = _endPosition;
            // Resetting scale first makes the doubled scale passed to the flight always (2,2,2),
            // whatever scale the pooled object had.
            goldenTile.transform.localScale = Vector3.one;

            prefabFlyAnimator.FlyPrefabWithoutReleaseAsset(_endPosition,
                                            tileIconHolder.transform.position,
                                            goldenTile.transform.localScale * 2,
                                            Vector2.one * 0.4f, 
                                            new Vector3(0f, 0f, 0f),
                                            new Vector3(0f, 0f, 0f),
                                            goldenTile.transform, 
                                            4,
                                            1.5f,
                                            animationCurve,
                                            () =>
                                                {
                                                    // The trail must leave the list before going back to
                                                    // the pool; if a flush already returned it, do nothing.
                                                    if (!_goldenTileTrailList.Remove(goldenTile))
                                                    {
                                                        return;
                                                    }
                                                    OnGoldenTilePrefabFlyComplete();
                                                    _poolManager.ReturnGoldenTileTrailParticleEffectToPool(goldenTile);
                                                },
                                            BezierCurveMode.NormalQuadraticCurve);
        }

        /// <summary>
        /// Both the arrival callback and the flush call this. The label shows the latest total, not
        /// the total when the trail was spawned: with three trails in flight and a total of 5 of
        /// 10, each arrival shows "5/10".
        /// </summary>
        private void OnGoldenTilePrefabFlyComplete()
        {
            goldenTileCollectAnim.Play();
            // Stopping before playing restarts the burst from its beginning even if an earlier
            // arrival's burst is still running.
            goldenTileCollectionParticleEffect.Stop();
            goldenTileCollectionParticleEffect.Play();
            goldenTileCollectedText.text = _totalGoldenTileCollected + "/" + _totalGoldenTileTarget;
        }

        public void OnWalletClick()
        {
            Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "wallet",
            "click", _totalGoldenTileCollected + "_" + _totalGoldenTileTarget, TrackingUtils.GetGoldenTileEventNum());
        }

        /// <summary>
        /// Starts a new round: the count drops to 0 and the label shows e.g. "0/10" for a target of
        /// 10.
        /// </summary>
        public void SetTargetScore(int target)
        {
            _totalGoldenTileCollected = 0;
            _totalGoldenTileTarget = target;

            goldenTileCollectedText.text = _totalGoldenTileCollected + "/" + _totalGoldenTileTarget;
        }

        /// <summary>
        /// Removes the handler added in Initialize so the manager no longer calls into this holder.
        /// </summary>
        public void Dispose()
        {
            _goldenTileEventManager.OnGoldenTileCollectedAction -= OnGoldenTileSymbolCollected;
        }

        /// <summary>
        /// Number of trails still flying, since each trail leaves the list on arrival or flush.
        /// </summary>
        public int TrailListCount()
        {
            return _goldenTileTrailList.Count;
        }

        public void UpdateScoreAndCleanUpGoldenTileTrail()
        {
            if (_goldenTileTrailList.Count > 0)
            {
                int _trailCount = _goldenTileTrailList.Count;
                // Walking from the end means RemoveAt never shifts an entry that has not been
                // visited yet.
                for (int i = _trailCount - 1; i >= 0; i--)
                {
                    var _goldenTile = _goldenTileTrailList[i];
                    // Removing the trail before returning it to the pool makes the pending fly
                    // callback's Remove fail, so that callback skips both the feedback and a
                    // second pool return.
                    _goldenTileTrailList.RemoveAt(i);
                    _poolManager.ReturnGoldenTileTrailParticleEffectToPool(_goldenTile);
                    // Plays the arrival feedback once per flushed trail, so the counter still ends
                    // on the current total.
                    OnGoldenTilePrefabFlyComplete();
                }
            }
        }
        #endregion
    }
}
