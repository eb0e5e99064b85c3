/*
 * Brings up Firebase for the app through a single lazily created manager. Initialize starts
 * Crashlytics and then runs the asynchronous dependency check. Only when that check reports
 * Available does the subscribed handler set FirebaseInitialized, start remote config and call
 * base.Initialize. FetchFirebaseAppInstanceId depends on that flag. It asks Analytics for the
 * instance ID only when UserWrapper holds none yet, and writes the result back there.
 */
using System;
using Firebase;
using Firebase.Analytics;
using Firebase.Extensions;
using UnityEngine;

// Manages firebase services loaded remotely

namespace Firebase
{
    public class FirebaseManager : BaseManager
    {
        private static FirebaseManager _instance;

        /// <summary>
        /// Created on first access; the private constructor makes this the only way to get an
        /// instance.
        /// </summary>
        public static FirebaseManager Instance => _instance ?? (_instance = new FirebaseManager());

        private Action _onFirebaseInitComplete;
        public bool FirebaseInitialized { get; set; }

        private FirebaseManager()
        {
        }

        public override void Initialize()
        {
            // Subscribed before the async check starts, so the handler is already in place when
            // the check completes.
            _onFirebaseInitComplete += FirebaseInitComplete;

            FirebaseCrashlyticsManager.Initialize();

            // The completion callback and base.Initialize run on the main thread, as the job
            // manager's other completions do.
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
            {
                DependencyStatus dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available)
                {
                    Debug.Log("Firebase initialization successful");

                    _onFirebaseInitComplete.Invoke();

                    FirebaseApp app = FirebaseApp.DefaultInstance;
                }
                else
                {
                    // On any status other than Available the handler is not invoked, so
                    // FirebaseInitialized stays false and base.Initialize is not reached.
                    Debug.LogError($"Could not resolve all Firebase dependencies: {dependencyStatus}");
                }
            });
        }

        private void FirebaseInitComplete()
        {
            FirebaseInitialized = true;

            FirebaseRemoteConfigManager.Initialize();

            base.Initialize();
        }

        /// <summary>
        /// Returns early until Firebase is ready or when an ID is already stored; a cancel or fault
        /// is only logged and leaves the stored ID unchanged.
        /// </summary>
        public void FetchFirebaseAppInstanceId()
        {
            if (!FirebaseInitialized)
            {
                return;
            }

            if (!string.IsNullOrEmpty(UserWrapper.Instance.FirebaseAppInstanceId))
            {
                return;
            }


            FirebaseAnalytics.GetAnalyticsInstanceIdAsync().ContinueWithOnMainThread(
                task =>
                {
                    if (task.IsCanceled)
                    {
                        Debug.LogError("App instance ID fetch was canceled.");
                    }
                    else if (task.IsFaulted)
                    {
                        Debug.LogError("Encounted an error fetching app instance ID " + task.Exception);
                    }
                    else if (task.IsCompleted)
                    {
                        UserWrapper.Instance.FirebaseAppInstanceId = task.Result;
                    }

                    return task;
                });
        }
    }
}
