using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace commonInfra.Unity
{
    /// <summary>
    /// Static queues let any thread post work, and Update drains them on the main thread.
    /// </summary>
    public class PSThreadDispatcher : MonoBehaviour
    {
        private static PSThreadDispatcher _instance;
        private static volatile bool _queued = false;
        private static List<Action> _backlog = new List<Action>(8);
        private static List<Action> _actions = new List<Action>(8);
        private static readonly object _lock = new object();

        /// <summary>
        /// Execute a task in background thread
        /// </summary>
        /// <param name="action"></param>
        public static void RunAsync(Action action)
        {
            ThreadPool.QueueUserWorkItem(o => action());
        }

        /// <summary>
        /// Execute a task in background thread with a state
        /// </summary>
        /// <param name="action"></param>
        /// <param name="state"></param>
        public static void RunAsync(Action<object> action, object state)
        {
            ThreadPool.QueueUserWorkItem(o => action(o), state);
        }

        /// <summary>
        /// Run an action on main thread
        /// </summary>
        /// <param name="action"></param>
        public static void RunOnMainThread(Action action)
        {
            lock (_lock)
            {
                _backlog.Add(action);
                _queued = true;
            }
        }

        public static void RunOnMainThread(System.Collections.IEnumerator coroutineAction)
        {
            lock (_lock)
            {
                // Starting the coroutine depends on _instance being set when the queue is drained.
                _backlog.Add(()=>_instance.StartCoroutine(coroutineAction));
                _queued = true;
            }
        }

        /// <summary>
        /// Creates the object whose Update drains the queues; later calls keep the first one.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null)
            {
                return;
            }
            _instance = new GameObject(nameof(PSThreadDispatcher)).AddComponent<PSThreadDispatcher>();
            DontDestroyOnLoad(_instance.gameObject);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
        }

        private void Update()
        {
            if (_queued)
            {
                lock (_lock)
                {
                    // Swaps the lists under the lock and then runs the actions outside it, so
                    // callbacks that enqueue more work do not deadlock and run next frame.
                    var tmp = _actions;
                    _actions = _backlog;
                    _backlog = tmp;
                    _queued = false;
                }

                foreach (var action in _actions)
                    action();

                _actions.Clear();
            }
        }
    }
}
