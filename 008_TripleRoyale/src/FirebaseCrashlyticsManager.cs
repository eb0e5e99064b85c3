/*
 * Wraps Crashlytics calls so each one runs only when FirebaseManager reports that Firebase is
 * initialised; a call made earlier does nothing and is not queued. SetUserId tags reports with the
 * user's sync id and tracking id. SetCustomKey also copies each key into Unity's crash report
 * metadata.
 */
using UnityEngine;
using Firebase.Crashlytics;
using UnityEngine.CrashReportHandler;
using System;
using Firebase;

public class FirebaseCrashlyticsManager
{
    public const string KEY_USER_REFID = "USER_REFID";
    public const string KEY_TRACKING_ID = "tracking_id";

    public static void Initialize()
    {
        // Removing the handler before adding it keeps a single subscription when Initialize runs
        // more than once.
        Application.logMessageReceivedThreaded -= PopuplateCustomKeys;
        Application.logMessageReceivedThreaded += PopuplateCustomKeys;
    }

    public static void PopuplateCustomKeys(string condition, string stacktrace, LogType type)
    {
    }

    public static void SetUserId()
    {
        if (FirebaseManager.Instance.FirebaseInitialized)
        {
            Firebase.Crashlytics.Crashlytics.SetUserId(UserWrapper.Instance.SyncId);
            CrashReportHandler.SetUserMetadata(KEY_USER_REFID, UserWrapper.Instance.SyncId);
            SetCustomKey(KEY_TRACKING_ID, UserWrapper.Instance.TrackingId);
        }
    }


    public static void Log(string message)
    {
        if (FirebaseManager.Instance.FirebaseInitialized)
        {
            Firebase.Crashlytics.Crashlytics.Log(message);
        }
    }

    public static void LogException(Exception e)
    {
        if (FirebaseManager.Instance.FirebaseInitialized)
        {
            Firebase.Crashlytics.Crashlytics.LogException(e);
        }
    }

    public static void SetCustomKey(string key, string value)
    {
        if (FirebaseManager.Instance.FirebaseInitialized)
        {
            Firebase.Crashlytics.Crashlytics.SetCustomKey(key, value);
        }
        // This runs whether or not Firebase is ready, so the key still reaches Unity crash reports
        // before Firebase initialises.
        CrashReportHandler.SetUserMetadata(key, value);
    }
}
