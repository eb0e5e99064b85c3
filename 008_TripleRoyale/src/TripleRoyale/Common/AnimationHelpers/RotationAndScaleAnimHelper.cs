/*
 * Applies a progress value to an object's scale and Euler rotation, linearly from start to end;
 * BezierCurveMoveHelper passes its update method to the mover as the per-frame callback.
 */
using UnityEngine;

namespace TripleRoyale.Common.AnimationHelpers
{
    public class RotationAndScaleAnimHelper
    {
        private Vector3 _startRotation;
        private Vector3 _endRotation;
        private Vector3 _startScale;
        private Vector3 _endScale;
        private Transform _objToAnimate;
        
        public RotationAndScaleAnimHelper(Transform objToAnimate, Vector3 startRotation, Vector3 endRotation, Vector3 startScale, Vector3 endScale)
        {
            _objToAnimate = objToAnimate;
            _startRotation = startRotation;
            _endRotation = endRotation;
            _startScale = startScale;
            _endScale = endScale;
        }
        
        /// <summary>
        /// Vector3.Lerp clamps progress to 0–1, and rotation is interpolated per Euler component,
        /// so 350° to 10° sweeps through 180° rather than turning by 20°.
        /// </summary>
        public void UpdateRotationAndScale(float percent)
        {
            if (_objToAnimate != null && _objToAnimate.transform != null)
            {
                _objToAnimate.transform.localScale = Vector3.Lerp(_startScale, _endScale, percent);
                _objToAnimate.transform.eulerAngles = Vector3.Lerp(_startRotation, _endRotation, percent);
            }
        }
    }
}
