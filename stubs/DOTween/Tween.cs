// Stand-in for DOTween (DG.Tweening): the tween timeline (Tween, Tweener, Sequence, TweenerCore), easing, enums and the per-frame driver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Unlike DOTween's Ease, this enum has no Unset, elastic, circular or flash members and no
    /// INTERNAL_Zero, so its members have different numbers than DOTween's and only the eases
    /// listed here exist.
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InExpo,
        OutExpo,
        InOutExpo,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce,
        INTERNAL_Custom
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public enum PathType
    {
        Linear,
        CatmullRom,
        CubicBezier
    }

    public enum PathMode
    {
        Ignore,
        Full3D,
        TopDown2D,
        Sidescroller2D
    }

    public enum ScrambleMode
    {
        None,
        All,
        Uppercase,
        Lowercase,
        Numerals,
        Custom
    }

    /// <summary>
    /// A timeline: an optional delay, then Loops runs of LoopDuration seconds. Position is the time
    /// since the delay ended, across all loops. Root tweens are advanced by the driver; a tween put in
    /// a Sequence is driven by that sequence instead and ignores Play/Pause/Kill of its own.
    /// </summary>
    public abstract class Tween
    {
        internal object Target;
        internal bool Active = true;
        internal bool Playing = true;
        internal bool Backwards;
        internal bool Complete;
        internal bool StartupDone;
        internal bool StartFired;
        internal bool PlayPending = true;
        internal float Delay;
        internal float DelayElapsed;
        internal float Position;
        internal float LoopDuration;
        internal int Loops = 1;
        internal LoopType LoopKind = LoopType.Restart;
        internal Ease EaseType = Ease.OutQuad;
        internal AnimationCurve EaseCurve;
        internal bool AutoKill = true;
        internal Sequence Parent;
        internal TweenCallback OnStartCallback;
        public TweenCallback onPlay;
        internal TweenCallback OnUpdateCallback;
        public TweenCallback onComplete;

        internal bool Infinite => Loops < 0;

        internal float FullDuration => Infinite ? float.PositiveInfinity : LoopDuration * Loops;

        /// <summary>Time the tween takes inside a sequence: delay plus its loops.</summary>
        internal float Span => Delay + LoopDuration * (Infinite ? 1 : Loops);

        internal bool TargetDestroyed => Target is UnityEngine.Object unityObject && unityObject == null;

        /// <summary>What WaitForCompletion waits for: completed, killed, or rewound to the start by PlayBackwards.</summary>
        internal bool WaitOver => !Active || Complete || (Backwards && !Playing && Position <= 0f);

        /// <summary>Captures start values the first time the tween is applied.</summary>
        internal abstract void Startup();

        /// <summary>Applies the tween at the given fraction (0..1, already mirrored for yoyo) of the given loop.</summary>
        internal abstract void ApplyFraction(float fraction, int loop);

        internal void Update(float deltaTime)
        {
            if (!Playing)
            {
                return;
            }
            if (!Backwards && DelayElapsed < Delay)
            {
                DelayElapsed += deltaTime;
                if (DelayElapsed < Delay)
                {
                    return;
                }
                deltaTime = DelayElapsed - Delay;
                DelayElapsed = Delay;
            }
            GotoPosition(Backwards ? Position - deltaTime : Position + deltaTime);
            if (Active && Backwards && Position <= 0f)
            {
                Playing = false;
            }
        }

        /// <summary>Moves the tween to a position, applying values and firing its callbacks.</summary>
        internal void GotoPosition(float position)
        {
            if (!Active)
            {
                return;
            }
            if (!StartupDone)
            {
                StartupDone = true;
                Startup();
            }
            if (!StartFired)
            {
                StartFired = true;
                Fire(OnStartCallback);
            }
            if (PlayPending)
            {
                PlayPending = false;
                Fire(onPlay);
            }
            if (!Active)
            {
                return;
            }
            float full = FullDuration;
            Position = Mathf.Clamp(position, 0f, full);
            Render(Position);
            Fire(OnUpdateCallback);
            if (!Active)
            {
                return;
            }
            if (Position < full)
            {
                Complete = false;
                return;
            }
            if (Complete)
            {
                return;
            }
            Complete = true;
            if (Parent == null)
            {
                Playing = false;
            }
            Fire(onComplete);
            if (Complete && AutoKill && Parent == null && Active)
            {
                Deactivate();
            }
        }

        /// <summary>Applies the values at a position without callbacks.</summary>
        internal void Render(float position)
        {
            int loop;
            float fraction;
            if (LoopDuration <= 0f)
            {
                loop = Infinite ? 0 : Loops - 1;
                fraction = 1f;
            }
            else
            {
                loop = (int)Math.Floor(position / LoopDuration);
                float local = position - loop * LoopDuration;
                if (loop > 0 && local <= 0f)
                {
                    loop--;
                    local = LoopDuration;
                }
                if (!Infinite && loop >= Loops)
                {
                    loop = Loops - 1;
                    local = LoopDuration;
                }
                fraction = Mathf.Clamp01(local / LoopDuration);
            }
            if (LoopKind == LoopType.Yoyo && loop % 2 == 1)
            {
                fraction = 1f - fraction;
            }
            ApplyFraction(fraction, loop);
        }

        internal float Evaluate(float fraction) => Easing.Evaluate(EaseType, EaseCurve, fraction);

        /// <summary>Jumps to the end and fires OnComplete (not for infinite loops).</summary>
        internal void CompleteNow()
        {
            if (!Active || Infinite)
            {
                return;
            }
            Backwards = false;
            DelayElapsed = Delay;
            GotoPosition(FullDuration);
        }

        internal virtual void Deactivate()
        {
            Active = false;
            Playing = false;
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        /// <summary>
        /// Sets a new end value. With snapStartValue the tween restarts from the target's current value;
        /// otherwise it keeps its start and elapsed time, so it arrives at the new end on the same schedule.
        /// </summary>
        public Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false)
        {
            if (Active)
            {
                ChangeEnd(newEndValue, snapStartValue);
            }
            return this;
        }

        internal abstract void ChangeEnd(object newEndValue, bool snapStartValue);

        internal abstract void MakeFrom();
    }

    public sealed class Sequence : Tween
    {
        /// <summary>Float slack when matching sequence time to nested tweens' starts and ends.</summary>
        private const float TimeEpsilon = 1e-4f;

        private readonly List<(float Start, Tween Tween)> _items = new List<(float, Tween)>();
        private float _lastInsertTime;
        private float _lastTime;
        private int _renderedLoop;

        internal Sequence()
        {
            EaseType = Ease.Linear;
        }

        internal void DoInsert(float time, Tween tween)
        {
            if (tween == null || !tween.Active || tween.Parent != null)
            {
                return;
            }
            TweenManager.Remove(tween);
            tween.Parent = this;
            tween.Playing = false;
            if (tween.Loops < 0)
            {
                tween.Loops = 1;
            }
            int index = _items.Count;
            while (index > 0 && _items[index - 1].Start > time)
            {
                index--;
            }
            _items.Insert(index, (time, tween));
            _lastInsertTime = time;
            LoopDuration = Math.Max(LoopDuration, time + tween.Span);
        }

        internal void DoAppend(Tween tween) => DoInsert(LoopDuration, tween);

        internal void DoJoin(Tween tween) => DoInsert(_lastInsertTime, tween);

        internal void DoPrepend(Tween tween)
        {
            if (tween == null || !tween.Active || tween.Parent != null)
            {
                return;
            }
            Shift(tween.Span);
            DoInsert(0f, tween);
        }

        internal void DoAppendInterval(float interval)
        {
            _lastInsertTime = LoopDuration;
            LoopDuration += interval;
        }

        internal void DoPrependInterval(float interval)
        {
            Shift(interval);
            _lastInsertTime = 0f;
        }

        private void Shift(float amount)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i] = (_items[i].Start + amount, _items[i].Tween);
            }
            LoopDuration += amount;
        }

        internal override void Startup()
        {
        }

        internal override void ApplyFraction(float fraction, int loop)
        {
            float time = Mathf.Clamp(Evaluate(fraction) * LoopDuration, 0f, LoopDuration);
            bool wasMirrored = LoopKind == LoopType.Yoyo && _renderedLoop % 2 == 1;
            if (loop > _renderedLoop)
            {
                RenderTimeline(wasMirrored ? 0f : LoopDuration);
                if (LoopKind != LoopType.Yoyo)
                {
                    RenderTimeline(0f);
                }
            }
            else if (loop < _renderedLoop)
            {
                RenderTimeline(wasMirrored ? LoopDuration : 0f);
                if (LoopKind != LoopType.Yoyo)
                {
                    RenderTimeline(LoopDuration);
                }
            }
            _renderedLoop = loop;
            RenderTimeline(time);
        }

        /// <summary>
        /// Moves every nested tween to the sequence time: in start order going forward, in reverse going
        /// back, so chained tweens capture their start values from the one before. Tweens not reached yet
        /// are left alone unless they had started, in which case they are rewound.
        /// </summary>
        private void RenderTimeline(float time)
        {
            bool forward = time >= _lastTime;
            _lastTime = time;
            for (int k = 0; k < _items.Count && Active; k++)
            {
                (float start, Tween child) = _items[forward ? k : _items.Count - 1 - k];
                if (!child.Active)
                {
                    continue;
                }
                if (child.TargetDestroyed)
                {
                    child.Deactivate();
                    continue;
                }
                float childTime = time - start - child.Delay;
                float span = child.FullDuration;
                try
                {
                    if (childTime < -TimeEpsilon)
                    {
                        if (child.StartupDone && (child.Position > 0f || child.Complete))
                        {
                            child.GotoPosition(0f);
                        }
                        continue;
                    }
                    if (childTime >= span - TimeEpsilon)
                    {
                        if (child.Complete)
                        {
                            continue;
                        }
                        childTime = span;
                    }
                    child.GotoPosition(Math.Max(0f, childTime));
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"DOTween: a nested tween was killed because updating it failed: {e.Message}");
                    child.Deactivate();
                }
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach ((float _, Tween child) in _items)
            {
                child.Deactivate();
            }
        }
    }

    internal static class Easing
    {
        private const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, AnimationCurve curve, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2f);
                case Ease.OutQuad: return Out(t, 2f);
                case Ease.InOutQuad: return InOut(t, 2f);
                case Ease.InCubic: return In(t, 3f);
                case Ease.OutCubic: return Out(t, 3f);
                case Ease.InOutCubic: return InOut(t, 3f);
                case Ease.InQuart: return In(t, 4f);
                case Ease.OutQuart: return Out(t, 4f);
                case Ease.InOutQuart: return InOut(t, 4f);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InBack: return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
                case Ease.OutBack:
                    float u = t - 1f;
                    return 1f + (BackOvershoot + 1f) * u * u * u + BackOvershoot * u * u;
                case Ease.InOutBack:
                    float c = BackOvershoot * 1.525f;
                    return t < 0.5f
                        ? 4f * t * t * ((c + 1f) * 2f * t - c) / 2f
                        : (Mathf.Pow(2f * t - 2f, 2f) * ((c + 1f) * (2f * t - 2f) + c) + 2f) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                case Ease.INTERNAL_Custom:
                    if (curve == null || curve.length == 0) return t;
                    return curve.Evaluate(t * curve[curve.length - 1].time);
                default: return t;
            }
        }

        private static float In(float t, float power) => Mathf.Pow(t, power);

        private static float Out(float t, float power) => 1f - Mathf.Pow(1f - t, power);

        private static float InOut(float t, float power) =>
            t < 0.5f ? Mathf.Pow(2f, power - 1f) * Mathf.Pow(t, power) : 1f - Mathf.Pow(-2f * t + 2f, power) / 2f;

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }

    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Make<float, float, FloatOptions>(null, getter, setter, endValue, duration, Mathf.LerpUnclamped);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Make<Vector2, Vector2, VectorOptions>(null, getter, setter, endValue, duration, Vector2.LerpUnclamped);

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        /// <summary>Kills every running tween (nested ones go with their sequence); complete first jumps each to its end.</summary>
        public static int KillAll(bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.Snapshot())
            {
                if (!tween.Active)
                {
                    continue;
                }
                tween.Kill(complete);
                count++;
            }
            return count;
        }

        /// <summary>Kills the running tweens whose target is the given object.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenManager.Snapshot())
            {
                // Unlike DOTween, which kills tweens whose id or target matches the argument, this
                // stub has no tween ids and matches the target by reference only, so passing an id
                // string or number kills nothing.
                if (!tween.Active || tween.Target == null || !ReferenceEquals(tween.Target, targetOrId))
                {
                    continue;
                }
                tween.Kill(complete);
                count++;
            }
            return count;
        }

        /// <summary>No pool to size here: tweens are plain objects.</summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
        }

        internal static TweenerCore<T1, T2, TPlugOptions> Make<T1, T2, TPlugOptions>(object target, DOGetter<T1> getter, DOSetter<T1> setter,
            T1 endValue, float duration, Func<T1, T1, float, T1> interpolate) where TPlugOptions : struct
        {
            var tween = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, interpolate)
            {
                Target = target,
                LoopDuration = Math.Max(0f, duration)
            };
            TweenManager.Add(tween);
            return tween;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of one value read by a getter and written by a setter, interpolated from start to end.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> _getter;
        private readonly DOSetter<T1> _setter;
        private readonly Func<T1, T1, float, T1> _interpolate;
        private T1 _startValue;
        private T1 _endValue;
        private bool _isFrom;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T1 endValue, Func<T1, T1, float, T1> interpolate)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _interpolate = interpolate;
        }

        internal override void Startup()
        {
            if (!_isFrom)
            {
                _startValue = _getter();
            }
        }

        internal override void ApplyFraction(float fraction, int loop)
        {
            float t = Evaluate(fraction);
            if (LoopKind == LoopType.Incremental)
            {
                t += loop;
            }
            _setter(_interpolate(_startValue, _endValue, t));
        }

        internal override void ChangeEnd(object newEndValue, bool snapStartValue)
        {
            if (!(newEndValue is T1 endValue))
            {
                Debug.LogWarning($"DOTween: ChangeEndValue needs a {typeof(T1).Name}, got {newEndValue?.GetType().Name ?? "null"}; ignored.");
                return;
            }
            _endValue = endValue;
            if (snapStartValue)
            {
                _startValue = _getter();
                _isFrom = false;
                StartupDone = true;
                Position = 0f;
            }
            if (Position < FullDuration)
            {
                Complete = false;
            }
        }

        /// <summary>The current value becomes the end, and the target jumps to the old end value at once.</summary>
        internal override void MakeFrom()
        {
            if (StartupDone)
            {
                return;
            }
            try
            {
                T1 current = _getter();
                _startValue = _endValue;
                _endValue = current;
                _isFrom = true;
                StartupDone = true;
                _setter(_startValue);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"DOTween: From() could not read or write its target, tween killed: {e.Message}");
                Deactivate();
            }
        }
    }

    /// <summary>The hidden driver: advances every root tween once a frame by the scaled frame time.</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        /// <summary>
        /// Unlike DOTween, this driver has no global DOTween.timeScale, no per-tween timeScale, and
        /// no late, fixed or unscaled update types, so every root tween advances by the plain
        /// scaled frame time in Update.
        /// </summary>
        private void Update() => TweenManager.Update(Time.deltaTime);
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();
        private static readonly List<(Tween Tween, TaskCompletionSource<bool> Source)> Waiters = new List<(Tween, TaskCompletionSource<bool>)>();
        private static DOTweenComponent _driver;
        private static bool _hadDriver;

        internal static void Add(Tween tween)
        {
            EnsureDriver();
            Tweens.Add(tween);
        }

        internal static void Remove(Tween tween) => Tweens.Remove(tween);

        internal static Tween[] Snapshot() => Tweens.ToArray();

        /// <summary>
        /// Creates the driver on first use, and again when it was destroyed (PlayerLoop.Reset destroys
        /// every object); tweens of the destroyed world are dropped silently then.
        /// </summary>
        internal static DOTweenComponent EnsureDriver()
        {
            if (_driver != null)
            {
                return _driver;
            }
            if (_hadDriver)
            {
                foreach (Tween tween in Tweens)
                {
                    tween.Deactivate();
                }
                Tweens.Clear();
                Waiters.Clear();
            }
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _driver = go.AddComponent<DOTweenComponent>();
            _hadDriver = true;
            return _driver;
        }

        /// <summary>The coroutine behind WaitForCompletion, run on the driver until the tween is over.</summary>
        internal static IEnumerator WaitRoutine(Tween tween)
        {
            while (!tween.WaitOver)
            {
                yield return null;
            }
        }

        internal static Task AddWaiter(Tween tween)
        {
            EnsureDriver();
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Waiters.Add((tween, source));
            return source.Task;
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in Tweens.ToArray())
            {
                if (!tween.Active)
                {
                    continue;
                }
                if (tween.TargetDestroyed)
                {
                    tween.Deactivate();
                    continue;
                }
                try
                {
                    tween.Update(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"DOTween: a tween was killed because updating it failed: {e.Message}");
                    tween.Deactivate();
                }
            }
            Tweens.RemoveAll(t => !t.Active);
            Waiters.RemoveAll(w =>
            {
                if (!w.Tween.WaitOver)
                {
                    return false;
                }
                w.Source.TrySetResult(true);
                return true;
            });
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }
}
