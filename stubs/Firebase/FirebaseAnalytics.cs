// Stand-in for the Firebase Unity SDK (Firebase.Analytics): events are written to the log, nothing is sent.
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        internal string Name { get; }

        internal string Value { get; }
    }

    public static class FirebaseAnalytics
    {
        private static readonly Lazy<string> _instanceId = new Lazy<string>(() => Guid.NewGuid().ToString("N"));

        public static void LogEvent(string name)
        {
            Debug.Log("FirebaseAnalytics.LogEvent " + name);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            string text = parameters == null
                ? string.Empty
                : string.Join(", ", parameters.Select(p => p == null ? "null" : p.Name + "=" + p.Value));
            Debug.Log("FirebaseAnalytics.LogEvent " + name + " {" + text + "}");
        }

        /// <summary>An id made on this machine, the same for the whole process.</summary>
        public static Task<string> GetAnalyticsInstanceIdAsync()
        {
            return Task.Run(() => _instanceId.Value);
        }
    }
}
