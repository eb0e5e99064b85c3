/*
 * A pooled petal that appears at a point by playing its in-sequence, then flies along a Bézier
 * curve to a target. Both coroutines let callers yield until the step finishes. OnInitialize and
 * OnReset both restore half scale and half alpha.
 */
using System;
using TripleRoyale.Common.AnimationHelpers.BezierCurveMovement;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using ObsaRio.Pooling.PublicInterfaces;
using WELREREN;
using UnityEngine.UI;


namespace TripleRoyale.Streak.ZenGarden
{
    public class ZenPoint : MonoBehaviour, IMonoPoolable
    {
        [SerializeField] private BezierCurveMoveHelper bezierCurveMoveHelper;
        [SerializeField] private DoTweenAnimationSequencer inSequence;
        
        [SerializeField] private WELRERENImage pointImage;
        
        private bool _flyComplete;
        
        public void OnCreate()
        {
            
        }

        public void OnInitialize()
        {
            Reset();
        }

        public void InitialiseBezierCurve(BezierCurveMode bezierCurveMode)
        {
            bezierCurveMoveHelper.Initialize(bezierCurveMode);
        }

        public void OnReset()
        {
            Reset();
        }

        /// <summary>
        /// The pool id is the object's hash code.
        /// </summary>
        public int PoolId { get => GetHashCode(); }

        public void SetParent(Transform target)
        {
            
        }

        void Reset()
        {
            transform.localScale = Vector3.one * 0.5f;
            var color = pointImage.color;
            color.a = 0.5f;
            pointImage.color = color;
        }

        public IEnumerator SpawnPetal(Vector3 spawnPosition)
        {
            transform.position = spawnPosition;
            var sequenceRoutine = inSequence.Play();
            yield return sequenceRoutine;
        }
        
        public IEnumerator CollectPetal(Vector3 spawnPosition, Vector3 targetPosition, Action onPetalFlyComplete = null)
        {
            // Cleared before each flight so a reused petal waits for this flight, not an earlier
            // finished one.
            _flyComplete = false;
            bezierCurveMoveHelper.SetUpEffect(spawnPosition ,targetPosition, Vector3.one * 3f, Vector3.one, Vector3.zero, Vector3.zero, transform);
            bezierCurveMoveHelper.PlayFx(() =>
            {
                // The caller's callback runs before the flag is set, so it fires before the
                // coroutine resumes.
                onPetalFlyComplete?.Invoke();
                OnFlyComplete();
            });
            yield return new WaitUntil(() => _flyComplete);
        }
        
        private void OnFlyComplete()
        {
            _flyComplete = true;
        }

        public void FadeOutPetal()
        {
            // Fades alpha to zero over 0.1 s; Reset brings it back to 0.5 the next time the pool
            // initializes or resets the petal.
            pointImage.DOFade(0, 0.1f);
        }
    }
}
