/*
 * Holds the start and end position, rotation and scale for one flight and plays it on this
 * MonoBehaviour. The required order is Initialize, then a SetUpEffect overload, then PlayFx.
 * PlayFx builds a fresh BezierCurveMover and RotationAndScaleAnimHelper, runs the mover as a
 * coroutine here, and on arrival invokes the caller's callback before raising OnReadyToUnload.
 */
using System;
using UnityEngine;

namespace TripleRoyale.Common.AnimationHelpers.BezierCurveMovement
{
    public class BezierCurveMoveHelper : MonoBehaviour, IDisposable
    {
        private Transform _flyHolder;
        private Vector3 _startPos;
        private Vector3 _controlPointVector;
        private Vector3 _endPos;
        private Vector3 _endRotation;
        private Vector3 _startRotation;
        private Vector3 _startScale;
        private Vector3 _endScale;

        private BezierCurveMover _bezierCurveMover;
        private BezierCurveMode _bezierCurveMode;
        private float _curve;
        private float _speedMultiplier;
        private AnimationCurve _animationCurve;
        
        public event Action OnReadyToUnload;
        
        /// <summary>
        /// Defaults are a curve multiplier of 2 and a speed multiplier of 2; a null animation curve
        /// leaves progress linear.
        /// </summary>
        public void Initialize(BezierCurveMode bezierCurveMode, float curve = 2f, float speedMultiplier = 2f, AnimationCurve animationCurve = null)
        {
            _bezierCurveMode = bezierCurveMode;
            _curve = curve;
            _speedMultiplier = speedMultiplier;
            _animationCurve = animationCurve;
        }

        /// <summary>
        /// Writes to _flyHolder, so the Transform-based overload needs a holder already assigned; z
        /// of the start position is forced to 0.
        /// </summary>
        public void SetUpEffect(Transform spawnPosition, Transform targetRect)
        {
            var startPosition = spawnPosition.position;
            startPosition.z = 0;
            _flyHolder.position = startPosition;
            _flyHolder.rotation = spawnPosition.rotation;
            _flyHolder.localScale = spawnPosition.localScale;
            
            _startPos = _flyHolder.position;
            _endPos = targetRect.transform.position;
            _startRotation = _flyHolder.transform.eulerAngles;
            _endRotation = targetRect.eulerAngles;
            _startScale = _flyHolder.localScale;
            _endScale = targetRect.localScale;
        }

        /// <summary>
        /// Positions the prefab at once, but its rotation and scale only change when the first
        /// frame's update is applied.
        /// </summary>
        public void SetUpEffect(Vector3 startPosition, Vector3 endPosition, Vector3 startScale, Vector3 endScale,
            Vector3 startRotation, Vector3 endRotation, Transform prefabToFly)
        {
            _flyHolder = prefabToFly;
            _flyHolder.position = startPosition;
            
            _startPos = startPosition;
            _endPos = endPosition;
            _startScale = startScale;
            _endScale = endScale;
            _startRotation = startRotation;
            _endRotation = endRotation;
        }
        
        /// <summary>
        /// Each call gets its own mover and captures the current fields, so a later SetUpEffect
        /// does not change a flight already started.
        /// </summary>
        public void PlayFx(Action onSequenceCompleted = null)
        {
            var mover = new BezierCurveMover();
            mover.Initialize(_curve, _speedMultiplier, _bezierCurveMode, _animationCurve);
            var rotationAndScaleAnimHelper =
                new RotationAndScaleAnimHelper(_flyHolder, _startRotation, _endRotation, _startScale, _endScale);
            
            mover.SetupBezierCurveMover(_startPos, _endPos, _flyHolder, rotationAndScaleAnimHelper.UpdateRotationAndScale, () =>
            {
                onSequenceCompleted?.Invoke();
                Unload();
            });
            
            StartCoroutine(mover.StartAnimation());
        }

        private void Unload()
        {
            OnReadyToUnload?.Invoke();
        }

        /// <summary>
        /// Stopping the coroutines halts any flight in progress, and its completion callbacks then
        /// never run.
        /// </summary>
        public void Dispose()
        {
            StopAllCoroutines();
        }
    }
}
