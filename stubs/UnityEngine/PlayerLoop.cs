// Stand-in only (not a Unity API): the engine's frame loop. Steps simulated frames: Start, FixedUpdate
// (once a frame), Update,
// coroutines, Invoke timers, LateUpdate, end of frame, destroys; pumps the main-thread
// SynchronizationContext every frame so async continuations come back on the main thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>Simulated seconds each frame advances.</summary>
        public const float FrameStep = 1f / 30f;

        private static readonly List<GameObject> GameObjects = new List<GameObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        private static readonly List<(Object target, float time)> PendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> MethodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static MainThreadContext _context;

        private static readonly System.Diagnostics.Stopwatch RealClock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Simulated seconds per real second. At 1 frames keep pace with the clock, as on a device, so
        /// real-time timers and Task.Delay line up with simulated time; infinity runs frames unpaced.
        /// </summary>
        public static float Speed { get; set; } = 1f;

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }

        public static Thread MainThread { get; private set; }

        /// <summary>Makes the calling thread the main thread and installs its SynchronizationContext.</summary>
        public static void EnsureMainThread()
        {
            if (_context == null || MainThread != Thread.CurrentThread)
            {
                MainThread = Thread.CurrentThread;
                _context ??= new MainThreadContext();
                _context.Owner = MainThread;
            }
            if (SynchronizationContext.Current != _context) SynchronizationContext.SetSynchronizationContext(_context);
        }

        /// <summary>Destroys every object and clears the engine's state: a fresh process for the next start.</summary>
        public static void Reset()
        {
            EnsureMainThread();
            foreach (GameObject go in GameObjects.ToArray()) DestroyNow(go);
            GameObjects.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            PendingDestroys.Clear();
            _context.Clear();
            Time.Reset();
            QuitRequested = false;
            RealClock.Restart();
            Application.ResetEvents();
            PlayerPrefs.Reload();
            AddressableAssets.AddressablesContent.Clear();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            EnsureMainThread();
            if (!float.IsInfinity(Speed))
            {
                double wait = Time.unscaledTime / Speed * 1000.0 - RealClock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            }
            Time.Advance(FrameStep);
            // Behaviours made late in the last frame start before this frame's continuations run,
            // as the engine's early-update start precedes its update-phase tasks.
            RunStarts();
            _context.Pump();
            RunStarts();
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled) CallLifecycle(behaviour, "FixedUpdate");
            }
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled) CallLifecycle(behaviour, "Update");
            }
            RunInvokes();
            AdvanceCoroutines(Coroutine.Phase.Update);
            _context.Pump();
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.Started && behaviour.isActiveAndEnabled) CallLifecycle(behaviour, "LateUpdate");
            }
            AdvanceCoroutines(Coroutine.Phase.EndOfFrame);
            // Delayed destroys run after the end-of-frame coroutines here, whereas Unity carries
            // them out after the update loop and before rendering, so before WaitForEndOfFrame
            // resumes.
            RunPendingDestroys();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (!behaviour.Started && behaviour.Awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour.Started = true;
                    CallLifecycle(behaviour, "Start");
                }
            }
        }

        /// <summary>Runs frames for the given simulated time, or until Application.Quit.</summary>
        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !QuitRequested) Step();
        }

        /// <summary>Runs frames until the condition holds; false if the simulated time ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end || QuitRequested) return false;
                Step();
            }
            return true;
        }

        /// <summary>
        /// The player leaves the game: OnApplicationPause(true) then OnApplicationQuit on every
        /// started behaviour, as the engine does when the app goes to the background and closes.
        /// </summary>
        public static void Shutdown()
        {
            EnsureMainThread();
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.Awoken) CallLifecycle(behaviour, "OnApplicationPause", true);
            }
            foreach (MonoBehaviour behaviour in LiveBehaviours())
            {
                if (behaviour.Awoken) CallLifecycle(behaviour, "OnApplicationQuit");
            }
            _context.Pump();
        }

        private static MonoBehaviour[] LiveBehaviours() =>
            GameObjects.ToArray().SelectMany(g => g.ComponentList.OfType<MonoBehaviour>()).Where(b => !b.IsDestroyed).ToArray();

        internal static IEnumerable<GameObject> AllGameObjects() => GameObjects.Where(g => !g.IsDestroyed).ToArray();

        /// <summary>Queues work for the main thread's next pump.</summary>
        internal static void Post(Action action)
        {
            if (_context == null) EnsureMainThread();
            _context.Post(_ => action(), null);
        }

        /// <summary>Engine objects are made on the main thread, which always runs under the engine's context.</summary>
        internal static void Register(GameObject go)
        {
            if (_context == null || Thread.CurrentThread == MainThread) EnsureMainThread();
            GameObjects.Add(go);
        }

        internal static void Unregister(GameObject go) => GameObjects.Remove(go);

        internal static void Awaken(Component component)
        {
            if (!(component is Behaviour behaviour)) return;
            if (!behaviour.Awoken)
            {
                behaviour.Awoken = true;
                if (behaviour is MonoBehaviour) CallLifecycle(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.IsDestroyed && behaviour.gameObject.activeInHierarchy) CallLifecycle(behaviour, "OnEnable");
        }

        /// <summary>Finds a parameterless lifecycle method by name, private or not, most derived first; calls it once.</summary>
        internal static void CallLifecycle(object target, string methodName, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), methodName, args.Length);
            if (method == null) return;
            try
            {
                // The return value is dropped. A Start declared as IEnumerator therefore only
                // builds its iterator and never runs its body in this stub, whereas Unity runs
                // such a Start as a coroutine.
                method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static MethodInfo FindMethod(Type type, string methodName, int parameterCount)
        {
            var key = (type, methodName, parameterCount);
            if (MethodCache.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
            }
            MethodCache[key] = found;
            return found;
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target is null) return;
            PendingDestroys.Add((target, Time.time + delay));
        }

        private static void RunPendingDestroys()
        {
            foreach (var pending in PendingDestroys.ToArray())
            {
                if (pending.time > Time.time) continue;
                PendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target is null || target.IsDestroyed) return;
            if (target is Component component)
            {
                // Destroying a Transform here destroys its whole GameObject, whereas Unity refuses
                // to destroy a Transform and logs an error telling the caller to destroy the
                // GameObject instead.
                if (component is Transform && component.gameObject != null)
                {
                    DestroyNow(component.gameObject);
                    return;
                }
                if (component is Behaviour behaviour && behaviour.Awoken)
                {
                    if (behaviour.enabled && behaviour.gameObject.activeInHierarchy) CallLifecycle(behaviour, "OnDisable");
                    if (behaviour is MonoBehaviour mono)
                    {
                        CallLifecycle(mono, "OnDestroy");
                        StopCoroutines(mono, c => true);
                        CancelInvoke(mono, null);
                    }
                }
                component.IsDestroyed = true;
                if (!(component is Transform)) component.gameObject?.RemoveComponent(component);
                return;
            }
            if (target is GameObject go)
            {
                if (go.Destroying) return;
                go.Destroying = true;
                go.OnDestroyed();
                go.IsDestroyed = true;
                return;
            }
            target.OnDestroyed();
            target.IsDestroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            EnsureMainThread();
            var coroutine = new Coroutine(owner, routine, methodName);
            Coroutines.Add(coroutine);
            coroutine.MoveNext();
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in Coroutines.Where(c => c.Owner == (object)owner && which(c)).ToArray())
            {
                c.Finish();
                Coroutines.Remove(c);
            }
        }

        private static void AdvanceCoroutines(Coroutine.Phase phase)
        {
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.Done || c.Owner.IsDestroyed)
                {
                    Coroutines.Remove(c);
                    continue;
                }
                if (c.WaitingPhase == phase && c.ReadyToResume()) c.MoveNext();
                if (c.Done) Coroutines.Remove(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float delay, float repeatRate) =>
            Invokes.Add(new InvokeEntry { Owner = owner, MethodName = methodName, Time = Time.time + delay, RepeatRate = repeatRate });

        internal static void CancelInvoke(MonoBehaviour owner, string methodName) =>
            Invokes.RemoveAll(i => i.Owner == (object)owner && (methodName == null || i.MethodName == methodName));

        internal static bool IsInvoking(MonoBehaviour owner, string methodName) =>
            Invokes.Any(i => i.Owner == (object)owner && (methodName == null || i.MethodName == methodName));

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in Invokes.ToArray())
            {
                if (entry.Time > Time.time || !Invokes.Contains(entry)) continue;
                if (entry.Owner.IsDestroyed)
                {
                    Invokes.Remove(entry);
                    continue;
                }
                if (entry.RepeatRate > 0) entry.Time += entry.RepeatRate;
                else Invokes.Remove(entry);
                if (!entry.Owner.isActiveAndEnabled && entry.RepeatRate <= 0) continue;
                CallLifecycle(entry.Owner, entry.MethodName);
            }
        }

        private class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string MethodName;
            public float Time;
            public float RepeatRate;
        }

        /// <summary>The main thread's SynchronizationContext: posts queue up and run when the loop pumps.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public Thread Owner;

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == Owner)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before this pump; what those items queue runs next pump.</summary>
            public void Pump()
            {
                int count = _queue.Count;
                for (int i = 0; i < count && _queue.TryDequeue(out var item); i++)
                {
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            public void Clear()
            {
                while (_queue.TryDequeue(out _))
                {
                }
            }
        }
    }
}
