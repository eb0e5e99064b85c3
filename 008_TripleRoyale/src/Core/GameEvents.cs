/*
 * Routes game-wide signals through one static class: pause and resume reach whatever listeners
 * registered, crash breadcrumbs and keys go to FirebaseCrashlyticsManager, and retention and
 * puzzle-complete events go to AdjustGameUtils. Every raise of pause, resume or quit also leaves a
 * breadcrumb through Log.
 */
using System;
using AdjustGame;

namespace Core
{
    /// <summary>
    /// Game-wide hooks: application pause/quit listeners, crash-report breadcrumbs and keys, and the
    /// retention and puzzle-complete attribution events.
    /// </summary>
    public static class GameEvents
    {
        private static event Action<bool> ApplicationPaused;

        public static void RegisterForApplicationPause(Action<bool> onPause)
        {
            ApplicationPaused += onPause;
        }

        public static void UnregisterFromApplicationPause(Action<bool> onPause)
        {
            ApplicationPaused -= onPause;
        }

        public static void RaiseOnApplicationPause(bool pause)
        {
            Log(pause ? "OnApplicationPause" : "OnApplicationResume");
            // The breadcrumb is written before the listeners run, so it is recorded even if one of
            // them throws. With no listener registered the event is null and nothing is invoked.
            ApplicationPaused?.Invoke(pause);
        }

        public static void RaiseOnApplicationQuit()
        {
            Log("OnApplicationQuit");
        }

        /// <summary>
        /// A breadcrumb that crash reports carry.
        /// </summary>
        public static void Log(string message)
        {
            FirebaseCrashlyticsManager.Log(message);
        }

        public static void TrackCustomKey(string key, string value)
        {
            FirebaseCrashlyticsManager.SetCustomKey(key, value);
        }

        public static void FireRetentionEvents(int daysPassed)
        {
            AdjustGameUtils.FireRetentionEvents(daysPassed);
        }

        public static void FirePuzzleCompleteEvent(int contentId)
        {
            AdjustGameUtils.FirePuzzleCompleteEvent(contentId);
        }
    }
}
