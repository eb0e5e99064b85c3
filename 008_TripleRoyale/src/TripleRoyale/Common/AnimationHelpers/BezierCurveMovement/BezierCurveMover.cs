/*
 * Moves a Transform along a quadratic or cubic Bezier curve, one sample per frame, inside a
 * coroutine that the caller starts. Initialize stores the parameters and creates an empty
 * control-point list. SetupBezierCurveMover appends the start point, the mode's middle points and
 * the end point, and StartAnimation reads them by index. Progress advances by speedMultiplier
 * times deltaTime, so a multiplier of 2 finishes in about half a second. When progress reaches 1
 * the completion callback runs once, the handlers are cleared and the object snaps to the end
 * point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace TripleRoyale.Common.AnimationHelpers.BezierCurveMovement
{
    using UnityEngine;

    public class BezierCurveMover
    {
        #region Private Member Variables

        /// <summary>
        /// Quadratic Curve Multiplier is used to control the arc height in Quadratic Curve. 
        /// </summary>
        private float _quadraticCurveMultiplier;

        /// <summary>
        /// _animationTime is how much percentage of animation has completed. This value is used for evaluation and calculation
        /// of speed. 1f means completion. 
        /// </summary>
        private float _animationTime;

        /// <summary>
        /// Start Position from where MovingObject will start movement.
        /// </summary>
        private Vector3 _startPos;
        
        /// <summary>
        /// End Position where MovingObject will reach.
        /// </summary>
        private Vector3 _endPos;

        /// <summary>
        /// Object to Move along the Curve.
        /// </summary>
        private Transform _moveObject;

        /// <summary>
        /// If Callback has been called or not. To avoid multiple calls.
        /// </summary>
        private bool _flyCompleted;

        private TaskCompletionSource<bool> _animationCompletionTCS;
        
        /// <summary>
        /// Speed Multiplier to speed up curve movement.
        /// </summary>
        private float _speedMultiplier;

        private BezierCurveMode _bezierCurveMode;
        
        /// <summary>
        /// Vertical offsets added to the first and second cubic control points.
        /// </summary>
        private readonly float[] _cubicCurveMultiplier = {3f, -3f};
        
        private List<Vector3> _controlPoints;
        private AnimationCurve _animationCurve;

        #endregion

        #region Private Events

        private event Action<float> MoveUpdateCallBack;

        private event Action OnAnimationCompleted;

        #endregion

        #region Initialization

        /// <summary>
        /// Must precede SetupBezierCurveMover because it creates the control-point list; a second
        /// setup without Initialize would append more points and shift the indices.
        /// </summary>
        public void Initialize(float quadraticCurveMultiplier, float speedMultiplier, BezierCurveMode bezierCurveMode, AnimationCurve animationCurve)
        {
            _controlPoints = new List<Vector3>();
            _quadraticCurveMultiplier = quadraticCurveMultiplier;
            _speedMultiplier = speedMultiplier;
            _bezierCurveMode = bezierCurveMode;
            _animationCurve = animationCurve;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Set positions, object and other parameters for curve movement.
        /// </summary>
        public void SetupBezierCurveMover(Vector3 start, Vector3 end, Transform obj, Action<float> onUpdate = null, Action onComplete = null)
        {
            // The list order is start, middle points, end, which is the order the index-based
            // formulas in StartAnimation expect.
            _controlPoints.Add(start);
            _startPos = start;
            _endPos = end;
            _moveObject = obj;

            switch (_bezierCurveMode)
            {
                case BezierCurveMode.NormalQuadraticCurve:
                    // Quadratic control point: the midpoint raised by the multiplier; from (0,0,0)
                    // to (4,0,0) with 2 this gives (2,2,0).
                    _controlPoints.Add(_startPos + ((_endPos - _startPos) / 2) + (Vector3.up * _quadraticCurveMultiplier));
                    break;
                case BezierCurveMode.NormalCubicCurve:
                    // Cubic points cross the corners: (start.x, end.y) raised by 3 and (end.x,
                    // start.y) lowered by 3, with z set to 0.
                    _controlPoints.Add(new Vector3(_startPos.x, _endPos.y) + (Vector3.up * _cubicCurveMultiplier[0]));
                    _controlPoints.Add(new Vector3(_endPos.x, _startPos.y) + (Vector3.up * _cubicCurveMultiplier[1]));
                    break;
            }
          
            _controlPoints.Add(end);

            // Null arguments add nothing; the handlers are cleared after completion.
            MoveUpdateCallBack += onUpdate;
            OnAnimationCompleted += onComplete;

            _animationTime = 0f;
            _flyCompleted = false;
        }

        public IEnumerator StartAnimation()
        {
            // Each pass samples and then advances, so the last sampled progress is below 1 and the
            // exact end point is set after the loop.
            while (_animationTime < 1f)
            {
                var percentComplete = _animationTime;
                // The animation curve remaps linear time, and the remapped value is what both the
                // position formula and the update callback receive.
                if(_animationCurve != null) percentComplete = _animationCurve.Evaluate(_animationTime);
                
                switch (_bezierCurveMode)
                {
                    case BezierCurveMode.NormalQuadraticCurve:
                        // Quadratic Bezier; with the example points at progress 0.5 it gives
                        // 0.25·start + 0.5·control + 0.25·end = (2,1,0).
                        _moveObject.position = Mathf.Pow((1f - percentComplete), 2) * _controlPoints[0] 
                                               + 2 * (1f - percentComplete) * percentComplete * _controlPoints[1] 
                                               + percentComplete * percentComplete * _controlPoints[2];
                        break;
                    case BezierCurveMode.NormalCubicCurve:
                        _moveObject.position = Mathf.Pow((1f - percentComplete), 3) * _controlPoints[0] 
                                               + 3 * Mathf.Pow((1f - percentComplete), 2) * percentComplete * _controlPoints[1] 
                                               + 3 * (1 - percentComplete) * Mathf.Pow(percentComplete, 2) * _controlPoints[2]
                                               + Mathf.Pow(percentComplete, 3) * _controlPoints[3];
                        break;
                }
                
                MoveUpdateCallBack?.Invoke(percentComplete);

                // With speed 2 at 60 fps this adds about 0.033 per frame, so the loop runs about
                // 30 times.
                _animationTime += _speedMultiplier * Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            // Fires only once; the completion callback runs before the snap to _endPos, so it
            // still sees the last sampled position.
            if (_animationTime >= 1f && !_flyCompleted)
            {
                _flyCompleted = true;
                OnAnimationCompleted?.Invoke();
                _animationCompletionTCS?.SetResult(true);
                MoveUpdateCallBack = null;
                OnAnimationCompleted = null;
                _moveObject.position = _endPos;
            }
        }

        #endregion
    }
}
