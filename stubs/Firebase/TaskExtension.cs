// Stand-in for the Firebase Unity SDK (Firebase.Extensions): continuations posted back to the main thread.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>
        /// Runs the continuation through the SynchronizationContext current at the call (the main
        /// thread's); with no context it runs on the thread pool.
        /// </summary>
        public static Task<TResult> ContinueWithOnMainThread<T, TResult>(this Task<T> task, Func<Task<T>, TResult> continuation)
        {
            if (SynchronizationContext.Current != null)
            {
                return task.ContinueWith(continuation, TaskScheduler.FromCurrentSynchronizationContext());
            }
            return task.ContinueWith(continuation, TaskScheduler.Default);
        }

        /// <summary>The same, for a continuation that returns nothing.</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            if (SynchronizationContext.Current != null)
            {
                return task.ContinueWith(continuation, TaskScheduler.FromCurrentSynchronizationContext());
            }
            return task.ContinueWith(continuation, TaskScheduler.Default);
        }
    }
}
