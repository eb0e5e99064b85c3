// Stand-in for DOTween (DG.Tweening): TweenSettingsExtensions (setup, sequences) and TweenExtensions (control, waiting).
using System;
using System.Threading.Tasks;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Settings return the tween for chaining; on a null or killed tween they do nothing.</summary>
    public static class TweenSettingsExtensions
    {
        private static T Set<T>(T t, Action<T> apply) where T : Tween
        {
            if (t != null && t.Active)
            {
                apply(t);
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween => Set(t, x =>
        {
            x.EaseType = ease;
            x.EaseCurve = null;
        });

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween => Set(t, x =>
        {
            x.EaseType = Ease.INTERNAL_Custom;
            x.EaseCurve = animCurve;
        });

        /// <summary>-1 (any negative) loops forever; 0 and 1 play once.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween => Set(t, x => x.Loops = loops < 0 ? -1 : loops == 0 ? 1 : loops);

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween => Set(t, x => x.LoopKind = loopType).SetLoops(loops);

        public static T SetDelay<T>(this T t, float delay) where T : Tween => Set(t, x => x.Delay = Mathf.Max(0f, delay));

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween => Set(t, x => x.AutoKill = autoKillOnCompletion);

        /// <summary>Turns a To tween into a From tween: the target jumps to the given value now and animates back to where it was.</summary>
        public static T From<T>(this T t) where T : Tweener => Set(t, x => x.MakeFrom());

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.OnStartCallback = action);

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onPlay = action);

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.OnUpdateCallback = action);

        /// <summary>Replaces any earlier OnComplete callback.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween => Set(t, x => x.onComplete = action);

        /// <summary>Adds the tween at the end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t) => Set(s, x => x.DoAppend(t));

        /// <summary>Adds the tween at the start time of the last tween added.</summary>
        public static Sequence Join(this Sequence s, Tween t) => Set(s, x => x.DoJoin(t));

        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => Set(s, x => x.DoInsert(Mathf.Max(0f, atPosition), t));

        /// <summary>Adds the tween at the start, pushing everything else later.</summary>
        public static Sequence Prepend(this Sequence s, Tween t) => Set(s, x => x.DoPrepend(t));

        public static Sequence AppendInterval(this Sequence s, float interval) => Set(s, x => x.DoAppendInterval(Mathf.Max(0f, interval)));

        public static Sequence PrependInterval(this Sequence s, float interval) => Set(s, x => x.DoPrependInterval(Mathf.Max(0f, interval)));
    }

    /// <summary>Control calls; on a null, killed or nested tween they do nothing, as DOTween's safe mode does.</summary>
    public static class TweenExtensions
    {
        private static bool Controllable(Tween t) => t != null && t.Active && t.Parent == null;

        /// <summary>Kills the tween; with complete it first jumps to the end and fires OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t))
            {
                return;
            }
            if (complete)
            {
                t.CompleteNow();
            }
            t.Deactivate();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Controllable(t) && !t.Playing && (t.Backwards ? t.Position > 0f : !t.Complete))
            {
                t.Playing = true;
                t.PlayPending = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Controllable(t))
            {
                t.Playing = false;
            }
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!Controllable(t))
            {
                return;
            }
            t.Backwards = false;
            t.Play();
        }

        /// <summary>Plays towards the start; at the start the tween pauses (it does not complete).</summary>
        public static void PlayBackwards(this Tween t)
        {
            if (!Controllable(t))
            {
                return;
            }
            t.Backwards = true;
            t.Play();
        }

        /// <summary>Rewinds to the start (values included) and plays forward again.</summary>
        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!Controllable(t))
            {
                return;
            }
            if (changeDelayTo >= 0f)
            {
                t.Delay = changeDelayTo;
            }
            t.DelayElapsed = includeDelay ? 0f : t.Delay;
            t.Backwards = false;
            t.Complete = false;
            t.Position = 0f;
            if (t.StartupDone)
            {
                t.Render(0f);
            }
            t.StartFired = false;
            t.PlayPending = true;
            t.Playing = true;
        }

        /// <summary>A coroutine (run by the driver) that ends when the tween completes, is killed, or is rewound by PlayBackwards.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t) =>
            t == null ? null : TweenManager.EnsureDriver().StartCoroutine(TweenManager.WaitRoutine(t));

        /// <summary>A task that finishes when the tween completes, is killed, or is rewound by PlayBackwards.</summary>
        public static Task AsyncWaitForCompletion(this Tween t) => t == null || t.WaitOver ? Task.CompletedTask : TweenManager.AddWaiter(t);

        /// <summary>Duration without delay; with loops (infinite loops give infinity) or of one loop.</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.Active)
            {
                return 0f;
            }
            return includeLoops ? t.FullDuration : t.LoopDuration;
        }

        public static bool IsActive(this Tween t) => t != null && t.Active;

        public static bool IsPlaying(this Tween t) => t != null && t.Active && t.Playing;
    }
}
