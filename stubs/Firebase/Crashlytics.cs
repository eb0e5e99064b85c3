// Stand-in for the Firebase Unity SDK (Firebase.Crashlytics): reports are written to the log, nothing is sent.
using System;
using UnityEngine;

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message)
        {
            Debug.Log("Crashlytics.Log " + message);
        }

        public static void LogException(Exception exception)
        {
            Debug.Log("Crashlytics.LogException " + exception);
        }

        public static void SetCustomKey(string key, string value)
        {
            Debug.Log("Crashlytics.SetCustomKey " + key + "=" + value);
        }

        public static void SetUserId(string identifier)
        {
            Debug.Log("Crashlytics.SetUserId " + identifier);
        }
    }
}
