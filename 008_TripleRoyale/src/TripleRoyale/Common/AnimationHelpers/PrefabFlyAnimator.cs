/*
 * Spawns prefabs through the asset provider and flies them with the single serialized
 * BezierCurveMoveHelper. Every public entry point first initializes the provider lazily. A trail
 * spawns several copies one after another with a delay, and flies each one as soon as it exists.
 * By default each instance is released back to the provider once its flight ends.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using UnityEngine;

namespace TripleRoyale.Common.AnimationHelpers
{
    public class PrefabFlyAnimator : MonoBehaviour, IDisposable
    {
        [SerializeField] private BezierCurveMoveHelper bezierCurveMoveHelper;
        
        private IAssetProvider _assetProvider;
        private bool _isInitialised;

        /// <summary>
        /// Runs only once; later calls return at once.
        /// </summary>
        private void Initialise()
        {
            if (_isInitialised)
                return;
            
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            
            _isInitialised = true;
        }

        /// <summary>
        /// Polls the instantiate task once per frame; if the task faults, reading Result throws an
        /// AggregateException inside the coroutine.
        /// </summary>
        public IEnumerator Spawn(string assetId, Transform prefabSpawnHolder, Action<GameObject> onGameObjectSpawn)
        {
            if (!_isInitialised)
                Initialise();
            
            Task<GameObject> spawnedGameObjectTask =  _assetProvider.InstantiateAsync(assetId, prefabSpawnHolder, false);
            yield return new WaitUntil(() => spawnedGameObjectTask.IsCompleted);
            onGameObjectSpawn?.Invoke(spawnedGameObjectTask.Result);
        }

        /// <summary>
        /// The Vector2 scales become Vector3 values with z set to 0 when passed to SetUpEffect.
        /// </summary>
        public void FlyPrefab(Vector3 startPosition, Vector3 endPosition, Vector2 startScale, Vector2 endScale, Vector3 startRotation, Vector3 endRotation, Transform prefabToFly, float curveMultiplier, float speedMultiplier, AnimationCurve animationCurve, Action onFlyComplete = null, BezierCurveMode bezierCurveMode = BezierCurveMode.NormalQuadraticCurve, bool releaseAsset = true)
        {
            if (!_isInitialised)
                Initialise();
            
            bezierCurveMoveHelper.Initialize(bezierCurveMode, curveMultiplier, speedMultiplier, animationCurve);
            bezierCurveMoveHelper.SetUpEffect(startPosition, endPosition, startScale, endScale, startRotation, endRotation, prefabToFly);
            bezierCurveMoveHelper.PlayFx(() =>
            {
                // The instance is released before onFlyComplete runs, so the callback comes after
                // the object has been handed back.
                if (releaseAsset)
                    _assetProvider.ReleaseAsset(prefabToFly.gameObject);
                onFlyComplete?.Invoke();
            });
        }
        
        /// <summary>
        /// Same flight as FlyPrefab, but the instance is never released, so the caller keeps it.
        /// </summary>
        public void FlyPrefabWithoutReleaseAsset(Vector3 startPosition, Vector3 endPosition, Vector2 startScale, Vector2 endScale, Vector3 startRotation, Vector3 endRotation, Transform prefabToFly, float curveMultiplier, float speedMultiplier, AnimationCurve animationCurve, Action onFlyComplete = null, BezierCurveMode bezierCurveMode = BezierCurveMode.NormalQuadraticCurve)
        {
            if (!_isInitialised)
                Initialise();
            
            bezierCurveMoveHelper.Initialize(bezierCurveMode, curveMultiplier, speedMultiplier, animationCurve);
            bezierCurveMoveHelper.SetUpEffect(startPosition, endPosition, startScale, endScale, startRotation, endRotation, prefabToFly);
            bezierCurveMoveHelper.PlayFx(() =>
            {
                onFlyComplete?.Invoke();
            });
        }

        public IEnumerator SpawnAndFlyPrefabInTrail(Transform startPosition, Transform endPosition, Vector2 startScale, Vector2 endScale, Vector3 startRotation, Vector3 endRotation, Transform prefabSpawnHolder, string assetId,
            int trail, float trailDelay, float curveMultiplier, float speedMultiplier, AnimationCurve animationCurve, Action<GameObject> onGameObjectSpawn = null, Action onFlyComplete = null, Action onTrailComplete = null, Action onSpawnComplete = null, BezierCurveMode bezierCurveMode = BezierCurveMode.NormalQuadraticCurve)
        {
            if (!_isInitialised)
                Initialise();
            
            // The post-decrement leaves trail holding the copies still to spawn, so a trail of 3
            // runs with 2, 1 and 0, and 0 marks the last copy.
            while (trail-- > 0)
            {
                GameObject spawnedGameObject = null;
                // Waits for the spawn to finish; the callback runs inside Spawn, so
                // onSpawnComplete fires once the last copy exists.
                yield return Spawn(assetId, prefabSpawnHolder, spawnedGameObjectParam =>
                {
                    spawnedGameObject = spawnedGameObjectParam;
                    onGameObjectSpawn?.Invoke(spawnedGameObjectParam);
                    if (trail == 0)
                        onSpawnComplete?.Invoke();
                });
                
                // onTrailComplete is added only for the last copy, so it runs after that copy's
                // flight ends.
                if(trail == 0)
                    onFlyComplete += onTrailComplete;
                
                // Every copy reuses the same helper; each PlayFx captures its values when called,
                // so overlapping flights keep their own paths.
                FlyPrefab(startPosition.position, endPosition.position, startScale, endScale, startRotation, endRotation, spawnedGameObject.transform, curveMultiplier, speedMultiplier, animationCurve, onFlyComplete, bezierCurveMode);
                
                // The delay comes after each launch, the last one included.
                yield return new WaitForSeconds(trailDelay);
            }
        }

        /// <summary>
        /// Stops every flight running on the helper.
        /// </summary>
        public void Dispose()
        {
            bezierCurveMoveHelper.Dispose();
        }
    }
}
