// Stand-in for DOTween (DG.Tweening): the shortcut extensions (Transform/Light/Material, UI, Sprite and TextMesh Pro modules).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Value helpers shared by the shortcuts: interpolation, snapping, punch and shake offsets, paths.</summary>
    internal static class TweenMath
    {
        internal static readonly Func<Vector3, Vector3, float, Vector3> Lerp3 = Vector3.LerpUnclamped;
        internal static readonly Func<Vector2, Vector2, float, Vector2> Lerp2 = Vector2.LerpUnclamped;
        internal static readonly Func<Color, Color, float, Color> LerpColor = Color.LerpUnclamped;
        internal static readonly Func<float, float, float, float> LerpFloat = Mathf.LerpUnclamped;

        internal static DOSetter<Vector3> Snap3(bool snapping, DOSetter<Vector3> setter) =>
            snapping ? v => setter(new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z))) : setter;

        internal static DOSetter<Vector2> Snap2(bool snapping, DOSetter<Vector2> setter) =>
            snapping ? v => setter(new Vector2(Mathf.Round(v.x), Mathf.Round(v.y))) : setter;

        /// <summary>Writes only the alpha of the colour the setter receives.</summary>
        internal static DOSetter<Color> AlphaOnly(DOGetter<Color> getter, DOSetter<Color> setter) => c =>
        {
            Color current = getter();
            current.a = c.a;
            setter(current);
        };

        /// <summary>A decaying swing for punches: 0 at both ends, swings back by elasticity (0..1).</summary>
        internal static float PunchWave(float t, int vibrato, float elasticity)
        {
            if (t <= 0f || t >= 1f)
            {
                return 0f;
            }
            float wave = Mathf.Sin(t * Mathf.PI * Math.Max(1, vibrato)) * (1f - t);
            return wave < 0f ? wave * Mathf.Clamp01(elasticity) : wave;
        }

        /// <summary>A deterministic jitter per axis for shakes: 0 at the end, fading out if asked.</summary>
        internal static Vector3 ShakeWave(float t, Vector3 strength, int vibrato, bool fadeOut)
        {
            if (t <= 0f || t >= 1f)
            {
                return Vector3.zero;
            }
            float a = t * Mathf.PI * 2f * Math.Max(1, vibrato);
            float fade = fadeOut ? 1f - t : 1f;
            return new Vector3(strength.x * Mathf.Sin(a), strength.y * Mathf.Sin(a * 1.3f + 1f), strength.z * Mathf.Sin(a * 0.7f + 2f)) * fade;
        }

        internal static Tweener Punch(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, getter, setter, Vector3.zero, duration,
                (start, end, t) => start + punch * PunchWave(t, vibrato, elasticity));

        internal static Tweener Shake(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 strength, float duration, int vibrato, bool fadeOut) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, getter, setter, Vector3.zero, duration,
                (start, end, t) => start + ShakeWave(t, strength, vibrato, fadeOut));

        /// <summary>Euler rotation: Fast takes the shortest way per axis, FastBeyond360 the literal one, the Add modes add the value.</summary>
        internal static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            DOGetter<Vector3> getter = local ? () => target.localEulerAngles : (DOGetter<Vector3>)(() => target.eulerAngles);
            DOSetter<Vector3> setter = local ? v => target.localEulerAngles = v : (DOSetter<Vector3>)(v => target.eulerAngles = v);
            Func<Vector3, Vector3, float, Vector3> interpolate;
            switch (mode)
            {
                case RotateMode.Fast:
                    interpolate = (a, b, t) => a + new Vector3(Mathf.DeltaAngle(a.x, b.x), Mathf.DeltaAngle(a.y, b.y), Mathf.DeltaAngle(a.z, b.z)) * t;
                    break;
                case RotateMode.FastBeyond360:
                    interpolate = Lerp3;
                    break;
                default:
                    // Both Add modes here add the value to the Euler angles. DOTween instead turns
                    // the transform about its world or local axes using quaternions.
                    interpolate = (a, b, t) => a + b * t;
                    break;
            }
            return DOTween.Make<Vector3, Vector3, VectorOptions>(target, getter, setter, endValue, duration, interpolate);
        }

        /// <summary>A point along the path from the start through the waypoints, at constant speed by chord length.</summary>
        internal static Vector3 PathPoint(Vector3[] points, float t, PathType pathType)
        {
            if (points.Length == 1)
            {
                return points[0];
            }
            float total = 0f;
            for (int i = 1; i < points.Length; i++)
            {
                total += Vector3.Distance(points[i - 1], points[i]);
            }
            float distance = Mathf.Clamp01(t) * total;
            for (int i = 1; i < points.Length; i++)
            {
                float length = Vector3.Distance(points[i - 1], points[i]);
                if (distance > length && i < points.Length - 1)
                {
                    distance -= length;
                    continue;
                }
                float u = length > 0f ? Mathf.Clamp01(distance / length) : 1f;
                if (pathType != PathType.CatmullRom)
                {
                    return Vector3.LerpUnclamped(points[i - 1], points[i], u);
                }
                Vector3 p0 = points[Math.Max(0, i - 2)], p1 = points[i - 1], p2 = points[i], p3 = points[Math.Min(points.Length - 1, i + 1)];
                return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
            }
            return points[points.Length - 1];
        }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.position, TweenMath.Snap3(snapping, v => target.position = v),
                endValue, duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.position,
                TweenMath.Snap3(snapping, v => target.position = new Vector3(v.x, target.position.y, target.position.z)),
                new Vector3(endValue, 0f, 0f), duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.position,
                TweenMath.Snap3(snapping, v => target.position = new Vector3(target.position.x, v.y, target.position.z)),
                new Vector3(0f, endValue, 0f), duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.position,
                TweenMath.Snap3(snapping, v => target.position = new Vector3(target.position.x, target.position.y, v.z)),
                new Vector3(0f, 0f, endValue), duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.localPosition, TweenMath.Snap3(snapping, v => target.localPosition = v),
                endValue, duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.localPosition,
                TweenMath.Snap3(snapping, v => target.localPosition = new Vector3(v.x, target.localPosition.y, target.localPosition.z)),
                new Vector3(endValue, 0f, 0f), duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.localPosition,
                TweenMath.Snap3(snapping, v => target.localPosition = new Vector3(target.localPosition.x, v.y, target.localPosition.z)),
                new Vector3(0f, endValue, 0f), duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, endValue, duration, TweenMath.Lerp3);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            TweenMath.Rotate(target, mode == RotateMode.LocalAxisAdd, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            TweenMath.Rotate(target, mode != RotateMode.WorldAxisAdd, endValue, duration, mode);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            TweenMath.Punch(target, () => target.localPosition, TweenMath.Snap3(snapping, v => target.localPosition = v), punch, duration, vibrato, elasticity);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            TweenMath.Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            TweenMath.Punch(target, () => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato, elasticity);

        /// <summary>
        /// randomness is ignored in this stub, so the shake follows the same fixed path every time.
        /// DOTween picks random shake directions, spread by up to that many degrees.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true) =>
            TweenMath.Shake(target, () => target.localPosition, TweenMath.Snap3(snapping, v => target.localPosition = v), strength, duration, vibrato, fadeOut);

        /// <summary>
        /// As in DOShakePosition, randomness is ignored here.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            TweenMath.Shake(target, () => target.localEulerAngles, v => target.localEulerAngles = v, strength, duration, vibrato, fadeOut);

        /// <summary>
        /// randomness is ignored here as well.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true) =>
            TweenMath.Shake(target, () => target.localScale, v => target.localScale = v, strength, duration, vibrato, fadeOut);

        /// <summary>Moves the world position from where it is through the waypoints (CubicBezier is followed as straight lines).</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            Vector3[] waypoints = path ?? Array.Empty<Vector3>();
            Vector3[] points = null;
            return DOTween.Make<Vector3, Vector3, VectorOptions>(target, () => target.position, v => target.position = v,
                waypoints.Length > 0 ? waypoints[waypoints.Length - 1] : Vector3.zero, duration, (start, end, t) =>
                {
                    if (points == null)
                    {
                        points = new Vector3[waypoints.Length + 1];
                        points[0] = start;
                        Array.Copy(waypoints, 0, points, 1, waypoints.Length);
                    }
                    return TweenMath.PathPoint(points, t, pathType);
                });
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light target, Color endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, TweenMath.LerpColor);

        public static TweenerCore<float, float, FloatOptions> DOIntensity(this Light target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(target, () => target.intensity, v => target.intensity = v, endValue, duration, TweenMath.LerpFloat);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, TweenMath.LerpColor);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, TweenMath.AlphaOnly(() => target.color, c => target.color = c),
                new Color(0f, 0f, 0f, endValue), duration, TweenMath.LerpColor);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration, TweenMath.LerpFloat);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, TweenMath.AlphaOnly(() => target.color, c => target.color = c),
                new Color(0f, 0f, 0f, endValue), duration, TweenMath.LerpColor);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, TweenMath.LerpColor);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration,
                TweenMath.LerpFloat);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition, TweenMath.Snap2(snapping, v => target.anchoredPosition = v),
                endValue, duration, TweenMath.Lerp2);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
                TweenMath.Snap2(snapping, v => target.anchoredPosition = new Vector2(v.x, target.anchoredPosition.y)),
                new Vector2(endValue, 0f), duration, TweenMath.Lerp2);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
                TweenMath.Snap2(snapping, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v.y)),
                new Vector2(0f, endValue), duration, TweenMath.Lerp2);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOPivot(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Make<Vector2, Vector2, VectorOptions>(target, () => target.pivot, v => target.pivot = v, endValue, duration, TweenMath.Lerp2);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            DOTween.Make<Vector2, Vector2, VectorOptions>(target, () => target.sizeDelta, TweenMath.Snap2(snapping, v => target.sizeDelta = v),
                endValue, duration, TweenMath.Lerp2);

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f,
            bool snapping = false) =>
            TweenMath.Punch(target, () => target.anchoredPosition, TweenMath.Snap3(snapping, v => target.anchoredPosition = v),
                punch, duration, vibrato, elasticity);

        /// <summary>
        /// randomness is ignored here as well, so the shake repeats the same path each time.
        /// </summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true) =>
            TweenMath.Shake(target, () => target.anchoredPosition, TweenMath.Snap3(snapping, v => target.anchoredPosition = v),
                strength, duration, vibrato, fadeOut);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, TweenMath.LerpColor);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, TweenMath.AlphaOnly(() => target.color, c => target.color = c),
                new Color(0f, 0f, 0f, endValue), duration, TweenMath.LerpColor);
    }

    public static class ShortcutExtensionsTMPText
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, TweenMath.LerpColor);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration) =>
            DOTween.Make<Color, Color, ColorOptions>(target, () => target.color, TweenMath.AlphaOnly(() => target.color, c => target.color = c),
                new Color(0f, 0f, 0f, endValue), duration, TweenMath.LerpColor);
    }
}
