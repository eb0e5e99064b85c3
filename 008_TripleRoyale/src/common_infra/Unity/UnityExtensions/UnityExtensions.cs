/*
 * Adds number parsing that ignores the device locale, and a pivot change that keeps a
 * RectTransform in the same place on screen.
 */
using System.Globalization;
using UnityEngine;

namespace common_infra.Unity.UnityExtensions
{
    public static class ParsingExtensions
    {
        /// <summary>
        /// Because the culture is invariant, 1.5 parses the same under any locale.
        /// </summary>
        public static bool TryParseToFloat(this string s, out float result, NumberStyles numberStyle = NumberStyles.Any)
        {
            return float.TryParse(s, numberStyle, CultureInfo.InvariantCulture, out result);
        }

        public static bool TryParseToDouble(this string s, out double result, NumberStyles numberStyle = NumberStyles.Any)
        {
            return double.TryParse(s, numberStyle, CultureInfo.InvariantCulture, out result);
        }
    }

    public static class RectTransformExtensions
    {
        /// <summary>
        /// Moves localPosition back by the pivot change scaled by size and local scale and then
        /// rotated; with size 100x50, a pivot going from (0.5,0.5) to (0,0), unit scale and no
        /// rotation, localPosition moves by (-50,-25).
        /// </summary>
        public static void SetPivot(this RectTransform rectTransform, Vector2 pivot)
        {
            Vector3 deltaPosition = rectTransform.pivot - pivot;
            deltaPosition.Scale(rectTransform.rect.size);
            deltaPosition.Scale(rectTransform.localScale);
            deltaPosition = rectTransform.rotation * deltaPosition;
            rectTransform.pivot = pivot;
            rectTransform.localPosition -= deltaPosition;
        }
    }
}
