/*
 * Flies a reward view into the panel and plays a fixed celebration sequence, reporting back
 * through an optional callback. Initialize must be called first to configure the quadratic Bezier
 * helper. ShowGoldenTileReward is a coroutine: it reparents the view, moves it along the curve to
 * endTransform's position, scale and rotation, and waits for the helper's completion callback. It
 * then shows the particles for 1.5 seconds, stops them, waits 1 second, fades the view out and
 * waits 0.3 seconds before invoking the callback. This adds 2.8 seconds after the flight ends.
 */
using System.Collections;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
    public class GoldenTileRewardPanel : MonoBehaviour
    {
        private Transform _rewardObject;

        [SerializeField] private Transform endTransform;
        [SerializeField] private ParticleSystem rewardParticle;
        [SerializeField] private BezierCurveMoveHelper bezierCurveMoveHelper;

        private bool _flyComplete;

        public void Initialize()
        {
            bezierCurveMoveHelper.Initialize(BezierCurveMode.NormalQuadraticCurve, 8f, 2.5f, null);
        }

        public IEnumerator ShowGoldenTileReward(GoldenTileRewardViewHandler rewardObject, System.Action callBack = null)
        {
            _rewardObject = rewardObject.transform;
            // SetParent keeps the world position by default, so the flight starts from where the
            // view already is on screen.
            _rewardObject.SetParent(transform);
            // Resetting the flag makes the following wait track this flight rather than one that
            // finished earlier.
            _flyComplete = false;

            bezierCurveMoveHelper.SetUpEffect(_rewardObject.position, endTransform.position,
                _rewardObject.localScale, endTransform.localScale,
                _rewardObject.localEulerAngles, endTransform.localEulerAngles, _rewardObject);
            bezierCurveMoveHelper.PlayFx(OnFlyComplete);
            // The coroutine stays here until OnFlyComplete runs, so the particles never start
            // before the view arrives.
            yield return new WaitUntil(() => _flyComplete);

            rewardParticle.gameObject.SetActive(true);
            
            yield return new WaitForSeconds(1.5f);
            
            rewardParticle.Stop();

            yield return new WaitForSeconds(1f);

            rewardObject.FadeOutRewardView();

            yield return new WaitForSeconds(0.3f);

            callBack?.Invoke();
        }

        private void OnFlyComplete()
        {
            _flyComplete = true;
        }
    }
}
