/*
 * Runs the zen points feature for one level. Initialize turns it on only for streak variants 2 or
 * 3 in normal gameplay on a level not yet won; GrantZenPoints, GrantZenPointsOnLevelComplete,
 * InstantiateAssets and Dispose return at once while it is off. GrantZenPoints adds a streak's
 * points to a level total, sends tracking and plays a petal flying from the match to the holder,
 * while level completion adds that total to the stored attribute. InstantiateAssets must finish
 * before any animation, since both animations use the holder and pools it creates.
 */
using System;
using System.Collections;
using Core;
using DG.Tweening;
using Managers;
using ObsaRio.DependencyManagement;
using ObsaRio.Pooling.PublicInterfaces;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Streak.ZenGarden
{
    public class ZenGardenManager : IDisposable
    {
        // Dependencies
        private StreakAssetProvider _streakAssetProvider;
        /// <summary>
        /// Created in InstantiateAssets, with sizes MAX_PETALS for petals and 1 for the count
        /// label.
        /// </summary>
        private IMonoPool<ZenPoint> _pointPool;
        private IMonoPool<ZenPointCount> _pointCountPool;
        private GameplayScreen _gameplayScreen;
        private GameplayModes _gameplayModes;
  
        // Zen points holder
        private ZenPointHolder _zenPointHolder;
        
        // Const
        private const int BASE_ZEN_POINT = 1;
        private const int MIN_PETALS = 3;
        private const int MAX_PETALS = 15;
        
        // Local Tracking Fields
        private bool _isActive;
        /// <summary>
        /// Points earned this level; added to the stored ZenPoints only in
        /// GrantZenPointsOnLevelComplete.
        /// </summary>
        private int _zenPointsScored;

        public ZenGardenManager(GameplayScreen gameplayScreen, GameplayModes gameplayModes)
        {
            _gameplayScreen = gameplayScreen;
            _gameplayModes = gameplayModes;
        }

        public bool IsZenGardenActive()
        {
            return _isActive;
        }

        public void Initialize(StreakAssetProvider streakAssetProvider, int streakExperimentVariant)
        {
            _streakAssetProvider = streakAssetProvider;

            // Only experiment variants 2 and 3 can enable the feature.
            if (streakExperimentVariant != 2 &&
                streakExperimentVariant != 3)
                return;

            if (_gameplayModes != GameplayModes.NormalGamePlay)
                return;

            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            
            int level = levelManager.GetCurrentLevel();
            int group = levelManager.GetCurrentGroup();

            // A level already won leaves the feature off.
            if (levelManager.IsLevelWon(group, level))
                return;
            
            _isActive = true;
        }
        
        public void GrantZenPoints(int streakCount, Vector3 matchPosition)
        {
            if (!_isActive) return;
            
            // Points equal the streak count one for one; a zero or negative count still changes
            // the total but sends no tracking and plays no animation.
            var scored = streakCount;
            _zenPointsScored += scored;
            
            // Track zen points granted in level
            if (scored > 0)
            {
                SendZenPointsGrantedInLevelTracking(scored.ToString(), _zenPointsScored.ToString());
                PlayZenPointGrantAnimation(scored, matchPosition);
            }
        }

        public void GrantZenPointsOnLevelComplete()
        {
            if (!_isActive) return;
            
            var attributeManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
            // Each call adds the whole level total again.
            attributeManager.ZenPoints += _zenPointsScored;

            // Track zen points granted on outro
            SendZenPointsGrantedOnOutroTracking(_zenPointsScored.ToString(), attributeManager.ZenPoints.ToString());
        }

        public int GetZenPointsScored() => _zenPointsScored;

        /// <summary>
        /// The method returns at the first await, so callers cannot wait on it; the pools exist
        /// only after the holder has loaded.
        /// </summary>
        public async void InstantiateAssets(Transform parentTransform)
        {
            if (!_isActive) return;
            
            _zenPointHolder = await _streakAssetProvider.Instantiate<ZenPointHolder>("ZenPointHolder", parentTransform);
            _zenPointHolder.Initialize(_zenPointsScored);

            var zenPointPrefab = _streakAssetProvider.GetPrefab<ZenPoint>("ZenPoint");
            // Sized to MAX_PETALS, the most petals the outro requests at once.
            _pointPool = GenericPoolFactory.Create<ZenPoint>(zenPointPrefab, MAX_PETALS, true);
            _pointPool.SetTransform(_zenPointHolder.transform.parent);

            var zenPointCountPrefab = _streakAssetProvider.GetPrefab<ZenPointCount>("ZenPointCount");
            _pointCountPool = GenericPoolFactory.Create<ZenPointCount>(zenPointCountPrefab, 1, true);
            _pointCountPool.SetTransform(_zenPointHolder.transform.parent);
        }

        private void PlayZenPointGrantAnimation(int points, Vector3 matchPosition)
        {
            // Coroutines run on the gameplay screen because this class is not a MonoBehaviour.
            _gameplayScreen.StartCoroutine(PlayZenPointGrantAnimationCoroutine(points, matchPosition));
        }

        private IEnumerator PlayZenPointGrantAnimationCoroutine(int points, Vector3 matchPosition)
        {
            // The match's world point becomes a screen point, then serves as a local position
            // offset 150 up for the petal and 100 right for the count label.
            var screenSpacePosition = Camera.main.WorldToScreenPoint(matchPosition);
            
            PlayZenPointHolderInAnimation();
            
            var zenPoint = _pointPool.Get();
            zenPoint.InitialiseBezierCurve(BezierCurveMode.NormalQuadraticCurve);
            zenPoint.transform.localPosition = screenSpacePosition + new Vector3(0, 150, 0);
            var zenPointPosition = zenPoint.transform.position;

            var zenPointCount = _pointCountPool.Get();
            zenPointCount.SetPointCount(points);
            zenPointCount.transform.localPosition = screenSpacePosition + new Vector3(100, 150, 0);
            var zenPointCountPosition = zenPointCount.transform.position;
            zenPointCount.PlayInSequence(zenPointCountPosition);

            // Order: petal spawns, 0.3 s pause, the label fades out while the petal flies to the
            // holder, the holder shows the new total, 0.5 s later both objects return to their
            // pools, then the holder slides out.
            yield return zenPoint.StartCoroutine(zenPoint.SpawnPetal(zenPointPosition));
            
            yield return new WaitForSeconds(0.3f);
            zenPointCount.PlayOutSequence();
            yield return zenPoint.StartCoroutine(zenPoint.CollectPetal(zenPointPosition, _zenPointHolder.GetPetalTransform().position));

            _zenPointHolder.PlayPetalCollectedAnimation();
            _zenPointHolder.GrantZenPoints(points);

            yield return new WaitForSeconds(0.5f);
            _pointPool.Return(zenPoint);
            _pointCountPool.Return(zenPointCount);
            
            yield return _zenPointHolder.StartCoroutine(_zenPointHolder.PlayOutAnimation());
        }

        public IEnumerator StartOutroAnimationCoroutine(Vector3 zenGardenPosition, 
                                                        Action<bool> onEachPetalFlyAnimation, Action onFullAnimationComplete)
        {
            PlayZenPointHolderInAnimation();
            yield return new WaitForSeconds(0.5f);
            
            // Each petal removes an equal share from the holder text and the last also removes the
            // remainder: 23 points give 5 petals removing 4, 4, 4, 4 and 7. With fewer points than
            // petals, early shares are 0.
            int petalsToSpawn = GetNumberOfPetalsToAnimate();
            
            var zenPoints = new ZenPoint[petalsToSpawn];
            int zenPointsToReduce = _zenPointsScored / petalsToSpawn;
            
            for (int i = 0; i < petalsToSpawn; i++)
            {
                zenPoints[i] = _pointPool.Get();
                var currentZenPoint = zenPoints[i];
                currentZenPoint.InitialiseBezierCurve(BezierCurveMode.NormalCubicCurve);
                currentZenPoint.StartCoroutine(currentZenPoint.SpawnPetal(_zenPointHolder.GetPetalTransform().position));
                if (i == petalsToSpawn - 1)
                    zenPointsToReduce += _zenPointsScored % petalsToSpawn;
                _zenPointHolder.ReduceZenPointText(zenPointsToReduce);
                // The loop does not wait for the flight, so petals overlap with a 0.08 s stagger;
                // each fades out on arrival at the garden.
                currentZenPoint.StartCoroutine(currentZenPoint.CollectPetal(_zenPointHolder.GetPetalTransform().position, zenGardenPosition,
                    onPetalFlyComplete: () =>{  currentZenPoint.FadeOutPetal();}));
                yield return new WaitForSeconds(0.08f);
                
                // The callback gets true only for the final petal.
                onEachPetalFlyAnimation?.Invoke(i == petalsToSpawn - 1);
            }
            
            yield return new WaitForSeconds(0.5f);
            // Petals return to the pool only after the completion callback, 0.5 s after the last
            // launch.
            onFullAnimationComplete?.Invoke();

            for (int i = 0; i < petalsToSpawn; i++)
            {
                _pointPool.Return(zenPoints[i]);
            }
            
            yield return _zenPointHolder.StartCoroutine(_zenPointHolder.PlayOutAnimation());
        }

        /// <summary>
        /// At least 3 and at most 15 petals: 0 points give 3, 40 give 8, 100 give 15.
        /// </summary>
        public int GetNumberOfPetalsToAnimate() =>
            Math.Clamp((int)Math.Ceiling(_zenPointsScored / 5f), MIN_PETALS, MAX_PETALS);

        private void PlayZenPointHolderInAnimation() =>
            _zenPointHolder.StartCoroutine(_zenPointHolder.PlayInAnimation());

        // --- LOCAL TRACKING HELPERS ---
        private void SendZenPointsGrantedInLevelTracking(string trackF, string trackG)
        {
            // Sends the points just granted and the level's running total.
            Track.TrackCounter("puzzle", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(),
                Constants.TRACK_ZEN_POINTS, trackF, trackG, "", "", "", "");
        }

        private void SendZenPointsGrantedOnOutroTracking(string trackG, string trackS)
        {
            // Sends the level total and the attribute's new stored total.
            Track.TrackCounter("outro", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), 
                Constants.TRACK_ZEN_TREE, "view", trackG, trackS, "", "", "");
        }
        // --- LOCAL TRACKING HELPERS ---

        public void Dispose()
        {
            // Pools exist only when the feature is active and InstantiateAssets has run.
            if (!_isActive) return;
            
            _pointPool.Dispose();
            _pointCountPool.Dispose();
        }
    }
}
