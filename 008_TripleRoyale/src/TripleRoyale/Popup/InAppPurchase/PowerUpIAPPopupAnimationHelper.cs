/*
 * Plays the celebration after a power-up purchase. It shows the unlock panel, spawns a burst of
 * icons for each bought power-up, scatters them around this transform and flies each one to that
 * power-up's slot on the view manager. StartPurchaseSuccessAnimation drives the sequence as a
 * coroutine, and SpawnAndFly and Fly are chained through tween and flight callbacks. The shared
 * counters _powerUpsFlown and _powerUpsAnimated decide when the last icon has landed. At that
 * point the outro runs and receives the caller's callback.
 */
using System;
using WellaLor;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TripleRoyale.Common.AnimationHelpers;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using TripleRoyale.Powerup;
using UnityEngine;

namespace TripleRoyale.Popup.InAppPurchase
{
    public class PowerUpIAPPopupAnimationHelper : MonoBehaviour
    {
        [SerializeField] private PowerUpUnlockViewHandler powerUpUnlockViewHandler;
        [SerializeField] private PrefabFlyAnimator prefabFlyAnimator;
    
        /// <summary>
        /// Minimum and maximum local X offset from this transform where a spawned icon first
        /// scatters to; the Y pair below works the same way.
        /// </summary>
        private int[] SPAWN_RANGE_POS_X = new int[] { -300, 300 };
        private int[] SPAWN_RANGE_POS_Y = new int[] { -200, 300 };

        /// <summary>
        /// Bounds on how many icons spawn per power-up, whatever quantity was bought.
        /// </summary>
        private const int MAX_POWERUPS_TO_FLY = 20;
        private const int MIN_POWERUPS_TO_FLY = 7;

        /// <summary>
        /// Counts landed icons across all power-ups of one purchase and is compared with
        /// _powerUpsAnimated, the expected total.
        /// </summary>
        private int _powerUpsFlown;
        private int _powerUpsAnimated;
        private PowerupViewManager _powerUpViewManager;

        public IEnumerator StartPurchaseSuccessAnimation(
            PowerupViewManager powerUpViewManager,
            string assetId, int quantity, List<PowerUpType> powerUpsBought,
            System.Action callback)
        {
            powerUpUnlockViewHandler.gameObject.SetActive(true);
            _powerUpViewManager = powerUpViewManager;
            powerUpUnlockViewHandler.Initialize(powerUpsBought, quantity, "x" + quantity);
            _powerUpViewManager.HighlightPowerUpsOnPopups(powerUpsBought);
            powerUpUnlockViewHandler.PlayPowerUpIn(null);
            yield return new WaitForSeconds(1f);
        
            // Quantity 3 clamps up to 7 and 50 clamps down to 20; with two power-ups bought and
            // quantity 3, 7 × 2 = 14 icons must land before completion fires.
            var quantityToFly = Math.Clamp(quantity, MIN_POWERUPS_TO_FLY, MAX_POWERUPS_TO_FLY);
            _powerUpsAnimated = quantityToFly * powerUpsBought.Count;
            
            foreach (var powerUp in powerUpsBought)
            {
                SpawnAndFly(assetId, quantityToFly,
                    _powerUpViewManager.GetPowerUpSprite(powerUp), 
                    _powerUpViewManager.GetPowerUpTransform(powerUp),
                    powerUp, () =>
                    {
                        // Every landed icon reports here, and only the one that brings the count
                        // to the expected total starts the outro, so the callback is passed on
                        // once.
                        _powerUpsFlown++;
                        if (_powerUpsFlown == _powerUpsAnimated)
                        {
                            StartCoroutine(TriggerAnimationComplete(callback));
                        }
                    });
                // Staggers each power-up's burst by 0.2 s.
                yield return new WaitForSeconds(.2f);
            }
            
            // Runs once every burst has been started, without waiting for the flights to land.
            powerUpUnlockViewHandler.PlayHolderOutAnimation();
        }

        private IEnumerator TriggerAnimationComplete(Action callback)
        {
            yield return new WaitForSeconds(.2f);
            // The caller's callback goes to the unlock view's outro, which decides when to invoke
            // it.
            powerUpUnlockViewHandler.PlayOutroAnimation(callback);
        }
    
        private void SpawnAndFly(string assetId, int count, Sprite powerUpSprite, Transform endPosition, 
            PowerUpType powerUp, Action onComplete)
        {
            // One generator per call, seeded from the timestamp divided by the icon count,
            // supplies the scatter positions for this burst.
            var psRandom = new common_infra.Unity.lib.PSRandom((int) PSUtil.GetCurrentTimestamp()/ count);
            while (count-- > 0)
            {
                // Copies the already-decremented counter so each callback keeps its own value; for
                // count 7 the icons get indices 6 down to 0.
                var index = count;
                StartCoroutine(prefabFlyAnimator.Spawn(assetId,
                    transform, spawnedGameObject =>
                    {
                        var iconController = spawnedGameObject.GetComponent<PowerUpIconController>();
                        iconController.Setup(powerUpSprite);
                        var posX = psRandom.GetNextInt(SPAWN_RANGE_POS_X[0], SPAWN_RANGE_POS_X[1]);
                        var posY = psRandom.GetNextInt(SPAWN_RANGE_POS_Y[0], SPAWN_RANGE_POS_Y[1]);
                    
                        // Grow and scatter both take 0.6 s, and the icon starts its flight only
                        // when the move ends.
                        spawnedGameObject.transform.DOScale(new Vector3(1, 1, 0), .6f).SetEase(Ease.OutCubic);
                        spawnedGameObject.transform.DOLocalMove(new Vector3(posX, posY, 0), 0.6f).SetEase(Ease.OutCubic)
                            .OnComplete(() =>
                            {
                                StartCoroutine(Fly(spawnedGameObject, endPosition, index, powerUp, onComplete));
                            });
                    }));
            }
        }

        private IEnumerator Fly(GameObject spawnedGameObject,Transform endPosition,int count, PowerUpType powerUpType, Action onComplete)
        {
            // The delay grows with the index, so index 6 waits 0.12 s and the icons leave one
            // after another.
            yield return new WaitForSeconds(count * .02f);
            prefabFlyAnimator.FlyPrefab(spawnedGameObject.transform.position, 
                endPosition.position, Vector2.one,
                new Vector2(.1f, .1f), Vector3.zero, Vector3.zero, spawnedGameObject.transform,
                2.0f, 2.5f, null, () =>
                {
                    // Each landing refreshes the power-up view and punches the target slot before
                    // reporting to the counter in StartPurchaseSuccessAnimation.
                    _powerUpViewManager.RefreshPowerUpView();
                    _powerUpViewManager.PlayPunchScaleOnPowerUp(powerUpType);
                    onComplete?.Invoke();
                }, BezierCurveMode.NormalQuadraticCurve, true);
        }
    }
}
