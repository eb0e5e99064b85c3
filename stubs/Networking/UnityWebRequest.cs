// Stand-in for UnityEngine.Networking: the game's server is not rebuilt and no request leaves the machine.
// Every request ends, a frame later, with the connection error "Cannot connect to destination host".
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        internal const string ConnectionErrorText = "Cannot connect to destination host";

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly string _method;
        private UnityWebRequestAsyncOperation _operation;

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            _method = method;
        }

        public string url { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public bool isDone { get; private set; }

        [Obsolete("UnityWebRequest.isNetworkError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ConnectionError) instead.")]
        public bool isNetworkError => result == Result.ConnectionError;

        [Obsolete("UnityWebRequest.isHttpError is deprecated. Use (UnityWebRequest.result == UnityWebRequest.Result.ProtocolError) instead.")]
        public bool isHttpError => result == Result.ProtocolError;

        /// <summary>Nothing leaves the machine.</summary>
        public ulong uploadedBytes => 0;

        /// <summary>Nothing arrives.</summary>
        public ulong downloadedBytes => 0;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
        }

        /// <summary>URL-encodes as UTF-8, spaces as '+'.</summary>
        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        /// <summary>
        /// Starts the request. It fails with a connection error when the SynchronizationContext
        /// current here (the main thread's) runs the posted completion, the next frame; with no
        /// context it fails at once. A request can be sent only once.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its properties cannot be changed");
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => Fail(), null);
            }
            else
            {
                Fail();
            }
            return _operation;
        }

        [Obsolete("Use SendWebRequest. It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.")]
        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        private void Fail()
        {
            result = Result.ConnectionError;
            error = ConnectionErrorText;
            responseCode = 0;
            isDone = true;
            _operation.Complete();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
        {
            WebRequest = webRequest;
        }

        internal UnityWebRequest WebRequest { get; }
    }

    public class DownloadHandler
    {
        internal DownloadHandler()
        {
        }

        /// <summary>Null: nothing was received.</summary>
        public byte[] data => null;

        /// <summary>Empty: nothing was received.</summary>
        public string text => string.Empty;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Would stream the body to a file; nothing arrives, so no file is written.</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        public DownloadHandlerFile(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public class UploadHandler
    {
        internal UploadHandler()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }
    }
}
