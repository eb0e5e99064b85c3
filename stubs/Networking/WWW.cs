// Stand-in for the obsolete UnityEngine.WWW / WWWForm: no request leaves the machine; every request ends,
// a frame later, with the connection error "Cannot connect to destination host", unless a test lets the
// connectivity ping answer (NetworkStandIn).
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    [Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
    public class WWW : CustomYieldInstruction
    {
        private volatile bool _isDone;
        private volatile string _error;

        public WWW(string url) : this(url, null)
        {
        }

        /// <summary>Starts the request: it fails (an answered ping ends) when the SynchronizationContext current here runs the posted completion; with no context at once.</summary>
        public WWW(string url, WWWForm form)
        {
            Url = url;
            Form = form;
            SynchronizationContext context = SynchronizationContext.Current;
            Action end = form == null && NetworkStandIn.PingsAnswered ? Answer : Fail;
            if (context != null)
            {
                context.Post(_ => end(), null);
            }
            else
            {
                end();
            }
        }

        internal string Url { get; }

        internal WWWForm Form { get; }

        /// <summary>Null while the request runs, then the connection error.</summary>
        public string error => _error;

        public bool isDone => _isDone;

        /// <summary>Nothing is uploaded.</summary>
        public float uploadProgress => 0f;

        public override bool keepWaiting => !_isDone;

        /// <summary>URL-encodes as UTF-8, spaces as '+'.</summary>
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        private void Fail()
        {
            _error = UnityWebRequest.ConnectionErrorText;
            _isDone = true;
        }

        private void Answer()
        {
            _isDone = true;
        }
    }

    /// <summary>
    /// Stand-in only (not a Unity API), for tests: a device with a network. While PingsAnswered is
    /// on, a WWW request without a form (the game's connectivity ping) ends without an error and
    /// with nothing received; every other request still fails. Off unless a test turns it on.
    /// </summary>
    public static class NetworkStandIn
    {
        public static bool PingsAnswered { get; set; }
    }

    public class WWWForm
    {
        private readonly List<KeyValuePair<string, object>> _fields = new List<KeyValuePair<string, object>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, object>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents)
        {
            _fields.Add(new KeyValuePair<string, object>(fieldName, contents));
        }
    }
}
