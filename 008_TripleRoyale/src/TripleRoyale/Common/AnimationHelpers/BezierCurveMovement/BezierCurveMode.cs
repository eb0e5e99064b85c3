/*
 * Selects a quadratic Bezier curve with one control point or a cubic curve with two.
 */
using UnityEngine;

namespace TripleRoyale.Common.AnimationHelpers.BezierCurveMovement
{
    public enum BezierCurveMode
    {
        NormalQuadraticCurve,
        NormalCubicCurve
    }
}
