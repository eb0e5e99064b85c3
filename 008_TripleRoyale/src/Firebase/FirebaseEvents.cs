/*
 * Forwards tracking events to Firebase Analytics. SendFirebaseTrackingEvent always sends the same
 * seven parameters, named k, p, c, o, f, g and s. Any argument not given is sent as an empty
 * string, and nothing is sent when the event name is empty. The dictionary overload of LogEvent
 * turns each key-value pair into one parameter.
 */
using System.Collections.Generic;
using Firebase.Analytics;
using Firebase.Extensions;
using UnityEngine;

namespace Firebase
{
    public static class FirebaseEvents
    {
        public static void SendFirebaseTrackingEvent(string k = "", string p = "", string c = "", string o = "",
            string f = "", string g = "", string s = "", string firebaseEventName = "")
        {
            if (firebaseEventName != "")
            {
                FirebaseAnalytics.LogEvent(firebaseEventName,
                    new Parameter("k", k),
                    new Parameter("p", p),
                    new Parameter("c", c),
                    new Parameter("o", o),
                    new Parameter("f", f),
                    new Parameter("g", g),
                    new Parameter("s", s));
            }
        }

        public static void LogEvent(string message)
        {
        }

        public static void LogEvent(string message, Dictionary<string, string> parameters)
        {
            // The array is sized to the key count, so each pair fills one slot in dictionary
            // enumeration order; an empty dictionary logs the event with no parameters.
            Parameter[] fbParams = new Parameter[parameters.Keys.Count];

            int index = 0;
            foreach (KeyValuePair<string, string> kvp in parameters)
            {
                fbParams[index] = new Parameter(kvp.Key, kvp.Value);
                ++index;
            }
            
            FirebaseAnalytics.LogEvent(message, fbParams);
        }
    }
}
