/*
 * Static hooks for logging, custom tags and user tracking; every method body is empty, so calls
 * have no effect.
 */
using UnityEngine;

namespace Core
{
    public static class SentryManager
    {
        public static void LogMessage(string message)
        {
        }

        public static void SetCustomTags(string key, string value)
        {
        }

        public static void TrackUser()
        {
        }
    }
}
