/*
 * Routes JSON requests to registered game data managers over HTTP and tracks whether the network
 * is reachable, on one persistent Unity object. Managers register through an event hooked in
 * Awake, keyed by controller and action. SendRequest finds the manager from the request's "c" and
 * "a" fields, falling back to the controller alone, and marks that manager busy. It can add a hash
 * and encrypt the payload, then posts it in a coroutine, and the decoded reply goes to the
 * manager's HandleServerResponse. Other coroutines handle plain GETs, form uploads and downloads
 * to memory or to storage, and report through callbacks. Reachability is re-checked by pinging a
 * server, and native network-change events can force a re-check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using common_infra.Unity;
using DG.Tweening;
using static PSGameManager;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class ConnectionWrapper : MonoBehaviour
{
    /// <summary>
    /// Both flags are reset at the start of each PostRequest, and requestErrorOccurred decides
    /// whether the response body is decoded and dispatched.
    /// </summary>
    private bool requestErrorOccurred;
    private bool requestFinished;
    /// <summary>
    /// Singleton set in Awake and exposed through Conn; static helpers such as IsInternetConnected
    /// dereference it, so Awake must have run first.
    /// </summary>
    private static ConnectionWrapper conn = null;
    /// <summary>
    /// Holds the decoded body of the most recent successful GET.
    /// </summary>
    private string results;

    /// <summary>
    /// Compares mappings by value, so a freshly built ControllerMapping finds the entry registered
    /// with the same controller and action strings; with default reference equality a lookup key
    /// would never match. Null on either side is never equal, and the hash joins both strings with
    /// a colon, e.g. "shop" and "buy" hash as "shop:buy".
    /// </summary>
    private class ControllerMappingComparer : IEqualityComparer<ControllerMapping>
    {
        public bool Equals(ControllerMapping x, ControllerMapping y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            return x.Controller == y.Controller && x.ActionController == y.ActionController;
        }

        public int GetHashCode(ControllerMapping obj)
        {
            return (obj.Controller + ":" + obj.ActionController).GetHashCode();
        }
    }

    /// <summary>
    /// Routing key pairing a controller name with an action name; a manager registered with action
    /// "none" receives every action of that controller that has no mapping of its own (see
    /// GetManagerForRequest).
    /// </summary>
    public class ControllerMapping
    {
        private string _controller;
        private string _actionController;

        public ControllerMapping(string controller, string actionController)
        {
            _controller = controller;
            _actionController = actionController;
        }

        public string Controller { get => _controller; set => _controller = value; }
        public string ActionController { get => _actionController; set => _actionController = value; }
    }

    /// <summary>
    /// Static routing table from controller/action to the manager that handles responses; it is
    /// rebuilt with the value comparer on each Awake.
    /// </summary>
    public static Dictionary<ControllerMapping, IGameDataManager> ConnectionHandlers;
    /// <summary>
    /// Busy flag for each manager: true from SendRequest until PostRequest gets any reply, success
    /// or failure.
    /// </summary>
    public Dictionary<IGameDataManager, bool> ConnStatus;
    /// <summary>
    /// Last known reachability; it starts true and only the CheckInternet callback in
    /// RefreshInternetStatus changes it.
    /// </summary>
    [SerializeField] private bool isInternetConnected = true;
    public static Action<bool> OnInternetConnectivityChange;
    /// <summary>
    /// Timestamp of the last check started, compared with PSUtil.GetCurrentTimestamp against a
    /// window of 60.
    /// </summary>
    private long lastInternetChecked = 0;

    /// <summary>
    /// Both tables are created before RegisterConnection is subscribed, so any registration
    /// arriving through the event finds them ready. A forced reachability check starts at once, and
    /// the object survives scene loads.
    /// </summary>
    public void Awake()
    {
        conn = this;
        ConnectionHandlers = new Dictionary<ControllerMapping, IGameDataManager>(new ControllerMappingComparer());
        ConnStatus = new Dictionary<IGameDataManager, bool>();
        PrireBexEvents.registerConnection += RegisterConnection;
        RefreshInternetStatus(true);
        DontDestroyOnLoad(conn);
    }

    public void Start()
    {
        // The native layer reports network changes under "NetworkChange"; OnNativeNetworkRefresh
        // handles them.
        NativeCallbackHandler.RegisterForNativeCallback("NetworkChange", OnNativeNetworkRefresh);
    }

    /// <summary>
    /// The first registration for a mapping wins: a later manager with the same controller and
    /// action is not used for routing, though it still gets a ConnStatus entry that starts false.
    /// </summary>
    public void RegisterConnection(string controller, string actionController, IGameDataManager manager)
    {
        ControllerMapping controllerMapping = new ControllerMapping(controller, actionController);
        if (!ConnectionHandlers.ContainsKey(controllerMapping))
        {
            ConnectionHandlers.Add(controllerMapping, manager);
        }

        if (!ConnStatus.ContainsKey(manager))
        {
            ConnStatus.Add(manager, false);
        }
    }

    /// <summary>
    /// An unregistered manager reports false rather than throwing.
    /// </summary>
    public bool GetConnectionStatus(IGameDataManager connManager)
    {
        if (!ConnStatus.ContainsKey(connManager))
        {
            return false;
        }

        return ConnStatus[connManager];
    }

    /// <summary>
    /// Adds the entry when missing, otherwise overwrites it.
    /// </summary>
    public void SetConnectionStatus(IGameDataManager connManager, bool status)
    {
        if (!ConnStatus.ContainsKey(connManager))
        {
            ConnStatus.Add(connManager, status);
            return;
        }

        ConnStatus[connManager] = status;
    }

    /// <summary>
    /// Linear scan that returns the first mapping whose manager is the same reference, or null when
    /// none is. If a manager has several mappings, dictionary enumeration order decides which one
    /// comes back.
    /// </summary>
    public ControllerMapping GetControllerMapping(IGameDataManager connManager)
    {
        foreach (KeyValuePair<ControllerMapping, IGameDataManager> pair in ConnectionHandlers)
        {
            if (pair.Value == connManager)
            {
                return pair.Key;
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan as GetControllerMapping, but returns only the controller name, or "none" when the
    /// manager is not registered.
    /// </summary>
    public string GetConnectionType(IGameDataManager connManager)
    {
        foreach (KeyValuePair<ControllerMapping, IGameDataManager> pair in ConnectionHandlers)
        {
            if (pair.Value == connManager)
                return pair.Key.Controller;
        }

        return "none";
    }

    public static ConnectionWrapper Conn
    {
        get { return conn;}
    }

    public void SendGetRequest(string url, Action<string> onComplete)
    {
        Debug.Log("Sending GET request : " + url);
        StartCoroutine(GET(url, onComplete));
    }

    /// <summary>
    /// On success the body is decoded as UTF-8, kept in results and passed to onComplete; on error
    /// it is only logged and onComplete is never called.
    /// </summary>
    public IEnumerator GET(string url, Action<string> onComplete)
    {
        var www = UnityWebRequest.Get(url);
        yield return www.Send();

        if (www.error == null)
        {
            var data = www.downloadHandler.data;
            results = Encoding.UTF8.GetString(data);
            Debug.Log(results);
            if (onComplete != null)
            {
                onComplete.Invoke(results);
            }
        }
        else
        {
            Debug.Log(www.error);
        }

        www.Dispose();
    }

    /// <summary>
    /// Wraps the data, with user info merged in, into the envelope fields "d" (data), "c"
    /// (controller) and "a" (action), then hands the envelope to the overload below.
    /// </summary>
    public void SendRequest(string url, string action, string controller, JSONObject data, bool canShowError = true, bool encrypt = false)
    {
        JSONObject jObj = new JSONObject();
        data = UserWrapper.Instance.GetUserInfo(data);
        jObj.AddField("d", data);
        jObj.AddField("c", controller);
        jObj.AddField("a", action);
        SendRequest(url, jObj, canShowError, encrypt);
    }

    /// <summary>
    /// When no manager matches, GetManagerForRequest logs it and nothing is sent. With encrypt, the
    /// data first gets hash fields, then the whole envelope is encrypted into msg. Without it, msg
    /// stays empty and PostRequest form-encodes the plain JSON. The manager is marked busy before
    /// the coroutine starts.
    /// </summary>
    public void SendRequest(string url, JSONObject request, bool canShowError, bool encrypt = false)
    {
        IGameDataManager manager = GetManagerForRequest(request);
        if (manager == null)
        {
            return;
        }

        JSONObject data = request.GetField("d");
        long timestamp = PSUtil.GetCurrentTimestamp();

        // User info is merged only when UserWrapper reports it isn't already in the data for this
        // url, so the overload above doesn't add it twice.
        if (!UserWrapper.Instance.DoesRequestContainUserInfo(url, data))
        {
            data = UserWrapper.Instance.GetUserInfo(data);
        }

        // "d" is removed and added again so the envelope holds the data object that may have been
        // replaced above.
        request.RemoveField("d");
        // The one timestamp feeds the hash, the encryption and, inside PostRequest, the decryption
        // of the reply, so all three must use the same value.
        request.AddField("d", encrypt ? AddHashInfoToRequest(data, timestamp) : data);

        Debug.Log("Sending request " + request.Print());
        string msg = string.Empty;
        if (encrypt)
        {
            msg = GetEncryptedBodyForRequest(url, request, timestamp);
            Debug.LogWarning("Sending request " + msg);
        }
        
        SetConnectionStatus(manager, true);
        StartCoroutine(PostRequest(url, request, canShowError, manager, timestamp, msg));
    }

    /// <summary>
    /// The body is either the prepared "msg=...&amp;ts=...&amp;e=2" string or "data=" plus the
    /// URL-escaped JSON. The encrypted flag records which one was sent and chooses how the reply is
    /// decoded. The manager's busy flag is cleared as soon as the request completes, whatever the
    /// outcome.
    /// </summary>
    public IEnumerator PostRequest(string url, JSONObject jObj, bool canShowError, IGameDataManager gameDataManager, long currentTs, string encryptedBody)
    {
        requestFinished = false;
        requestErrorOccurred = false;
        UnityWebRequest request = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
        bool encrypted = true;
        // An empty body also covers failed encryption, because GetEncryptedBodyForRequest returns
        // "" then, so the request falls back to plain form data.
        if (string.IsNullOrEmpty(encryptedBody))
        {
            encryptedBody = "data=" + WWW.EscapeURL(jObj.Print());
            encrypted = false;
        }

        byte[] bodyRaw = new System.Text.UTF8Encoding().GetBytes(encryptedBody);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        yield return request.SendWebRequest();
        requestFinished = true;
        SetConnectionStatus(gameDataManager, false);
        var profilerExists = PSProfiler.Instance != null;
        if (profilerExists)
        {
            PSProfiler.Instance.IncrementRequests(request.uploadedBytes, request.downloadedBytes);
        }
        
        // Network and HTTP errors are counted and tracked, but the manager gets no callback.
        if (request.isNetworkError || request.isHttpError)
        {
            PSGameUtil.LoggerError("ConnectionWrapper", "Network/HTTP error");
            SendNetworkErrorTracking(jObj, request.responseCode, request.error);

            if (profilerExists)
            {
                PSProfiler.Instance.IncrementErrors();
            }
        }
        else
        {
            Debug.LogWarning("Response: " + request.downloadHandler.@text);
            // Any code that IsHTTPResponseSuccessful rejects also keeps the response from reaching
            // the manager.
            if (!IsHTTPResponseSuccessful(request.responseCode))
            {
                PSGameUtil.LoggerError("ConnectionWrapper", "HTTP Error, responseCode:" + request.responseCode);
                requestErrorOccurred = true;
                SendNetworkErrorTracking(jObj, request.responseCode, request.error);
                if (profilerExists)
                {
                    PSProfiler.Instance.IncrementErrors();
                }
            }

            if (!requestErrorOccurred)
            {
                // Waits one frame before reading and dispatching the response.
                yield return null;
                if (request.downloadHandler.data != null)
                {
                    Debug.Log("request callback abc: " + request.downloadHandler.data);
                    var data = Encoding.UTF8.GetString(request.downloadHandler.data);
                    Debug.LogWarning("Response for request (" + jObj.GetField("c").str + "," + jObj.GetField("a").str + "): " + data);
                    string result = string.Empty;
                    if (!encrypted)
                    {
                        result = Encoding.UTF8.GetString(request.downloadHandler.data);
                    }
                    else
                    {
                        // Encrypted replies are base64 text, decrypted with the same timestamp
                        // that was used to send the request.
                        result = EncryptionUtil.DecryptWebRequests(Convert.FromBase64String(request.downloadHandler.text), currentTs);
                    }
                    Debug.Log("Decoded Response for request (" + jObj.GetField("c").str + "," + jObj.GetField("a").str + "): " + result);
                    HandleResult(gameDataManager, result);
                }
            }
        }

        request.Dispose();
    }

    /// <summary>
    /// Parses the reply and syncs server time from "ts" when the field and TimeManager both exist.
    /// It then passes the raw string, not the parsed object, to the manager.
    /// </summary>
    private void HandleResult(IGameDataManager gameDataManager, string data)
    {
        var jObj = new JSONObject(data);

        if (jObj.HasField("ts") && TimeManager.Instance != null)
        {
            TimeManager.Instance.UpdateServerTime(jObj.GetField("ts").i);
        }

        if (gameDataManager != null)
        {
            gameDataManager.HandleServerResponse(data);
        }
        else
        {
            PSGameUtil.LoggerError("HandleResult", "ConnectionManager instance not set");
        }
    }

    /// <summary>
    /// Builds lookup keys: a missing "c" gives ("none","none"), and emptyActionType or a missing
    /// "a" gives (controller,"none"). For example, {"c":"shop","a":"buy"} yields ("shop","buy"), or
    /// ("shop","none") with emptyActionType.
    /// </summary>
    private ControllerMapping GetControllerType(JSONObject jObj, bool emptyActionType = false)
    {
        if (!jObj.HasField("c"))
        {
            return new ControllerMapping("none", "none");
        }

        string controller = jObj.GetField("c").str;
        if (emptyActionType == true || !jObj.HasField("a"))
        {
            return new ControllerMapping(controller, "none");
        }

        string actionController = jObj.GetField("a").str;
        return new ControllerMapping(controller, actionController);
    }

    /// <summary>
    /// Accepts 201 and every code up to 200, so 200 and 201 pass while 204 and 404 fail.
    /// </summary>
    private bool IsHTTPResponseSuccessful(long statusCode)
    {
        return (statusCode == (long) 201 || statusCode <= 200);
    }

    /// <summary>
    /// The exact controller/action pair is tried first and controller plus "none" second, so an
    /// action-specific handler takes priority over a controller-wide one. Returns null, after
    /// logging, when neither is registered.
    /// </summary>
    private IGameDataManager GetManagerForRequest(JSONObject jObj)
    {
        ControllerMapping first = GetControllerType(jObj);
        ControllerMapping second = GetControllerType(jObj, true);
        IGameDataManager handler = null;
        if (ConnectionHandlers.ContainsKey(first))
        {
            handler = ConnectionHandlers[first];
        }
        else if (ConnectionHandlers.ContainsKey(second))
        {
            handler = ConnectionHandlers[second];
        }
        else
        {
            PSGameUtil.LoggerError("ConnectionWrapper",
                "Appropriate connection handler not present for c=" + first.Controller);
        }

        return handler;
    }

    private void SendErrorTracking(JSONObject requestData, string responseData, long responseCode, string error)
    {
    }

    /// <summary>
    /// Encrypts the printed envelope with the timestamp, base64-encodes and URL-escapes the result,
    /// and builds a form body with fields msg, ts and e. Returns "" when encryption yields null.
    /// </summary>
    private string GetEncryptedBodyForRequest(string url, JSONObject jObj, long currentTs)
    {
        StringBuilder sb = new StringBuilder();
        var encryptBytes = EncryptionUtil.EncryptWebRequests(jObj.Print(), currentTs);
        if (encryptBytes == null)
        {
            PSGameUtil.LoggerError("GetEncryptedBodyForRequest", "Encryption Failed for request " + url + jObj.Print());
            return "";
        }

        var encryptedData = Convert.ToBase64String(encryptBytes);
        sb.Append("msg=");
        sb.Append(WWW.EscapeURL(encryptedData));
        sb.Append("&ts=");
        sb.Append(currentTs.ToString());
        sb.Append("&e=");
        sb.Append("2");
        return sb.ToString();
    }

    /// <summary>
    /// Adds the identity fields and hashes the PrintHash output with the timestamp. hInfo, hTs and
    /// hEngine are added after hashing, so they are not part of the hashed content. The same object
    /// is changed and returned.
    /// </summary>
    private JSONObject AddHashInfoToRequest(JSONObject request, long curTime)
    {
        request.AddField("pi", UserWrapper.Instance.PsId);
        request.AddField("g", "26");
        request.AddField("tr", UserWrapper.Instance.TrackingId);
        var hashInfo = PSUtil.HashHMACHex(request.PrintHash(), curTime);
        request.AddField("hInfo", hashInfo);
        request.AddField("hTs", curTime.ToString());
        request.AddField("hEngine", "2");
        return request;
    }
    public void UploadTextFileToS3(string url, string content, string filename, string foldername)
    {
        StartCoroutine(UploadTextFileToS3Internal(url, content, filename, foldername));
    }

    /// <summary>
    /// Sends the content as ASCII bytes in the multipart field "upload", together with folder and
    /// filename. The outcome is only logged and no callback is made.
    /// </summary>
    public IEnumerator UploadTextFileToS3Internal(string url, string content, string filename, string foldername)
    {
        WWWForm form = new WWWForm();
        form.AddBinaryData("upload", Encoding.ASCII.GetBytes(content));
        form.AddField("folder", foldername);
        form.AddField("filename", filename);
        WWW w = new WWW(url, form);
        yield return w;
        if (w.error != null)
        {
            Debug.LogError("Error while uploading " + filename + ":" + w.error);
        }
        else if (w.uploadProgress == 1.0f && w.isDone)
        {
            Debug.Log(filename + " successfully uploaded to S3");
        }
    }

    public void UploadPhotoToS3(string url, string filename, string foldername)
    {
        StartCoroutine(UploadPhoto(url, filename, foldername));
    }

    public IEnumerator UploadPhoto(string url, string filename, string foldername)
    {
        yield return null;
    }

    public void downloadDataFile(string url, string fileName, int version, Action<string, byte[], int> downloadCompleteCallback, Action<string, long, string> failureCallback = null)
    {
        StartCoroutine(downloadDataFileInternal(url, fileName, version, downloadCompleteCallback, failureCallback));
    }

    /// <summary>
    /// Requests url plus fileName. Only 200 and 201 count as success, which passes the raw bytes
    /// and echoes the version back. failureCallback is optional, but successCallback is invoked
    /// without a null check.
    /// </summary>
    IEnumerator downloadDataFileInternal(string url, string fileName, int version, Action<string, byte[], int> successCallback, Action<string, long, string> failureCallback)
    {
        UnityWebRequest request = new UnityWebRequest(url + fileName, UnityWebRequest.kHttpVerbGET);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        yield return request.Send();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log("Something went wrong, and returned error: {request.error} for url " + request.url);
            failureCallback?.Invoke(fileName, request.responseCode, request.error);
        }
        else
        {
            Debug.Log("Response: " + request.downloadHandler.text);
            if (request.responseCode == (long) 201 || request.responseCode == (long) 200)
            {
                successCallback.Invoke(fileName, request.downloadHandler.data, version);
            }
            else
            {
                failureCallback?.Invoke(fileName, request.responseCode, request.error);
            }
        }
    }

    public void downloadNormalFile(string url, string fileName, int version, Action<string, string, int> downloadCompleteCallback, Action<string, long, string> failureCallback = null)
    {
        StartCoroutine(downloadNormalFileInternal(url, fileName, version, downloadCompleteCallback, failureCallback));
    }

    /// <summary>
    /// Works like downloadDataFileInternal, but decodes the body as UTF-8 text before calling back.
    /// </summary>
    IEnumerator downloadNormalFileInternal(string url, string fileName, int version, Action<string, string, int> successCallback, Action<string, long, string> failureCallback)
    {
        UnityWebRequest request = new UnityWebRequest(url + fileName, UnityWebRequest.kHttpVerbGET);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        yield return request.Send();
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log("Something went wrong, and returned error: {request.error} for url " + request.url);
            failureCallback?.Invoke(fileName, request.responseCode, request.error);
        }
        else
        {
            Debug.Log("Response: " + request.downloadHandler.text);
            if (request.responseCode == (long) 201 || request.responseCode == (long) 200)
            {
                string data = Encoding.UTF8.GetString(request.downloadHandler.data);
                successCallback.Invoke(fileName, data, version);
            }
            else
            {
                failureCallback?.Invoke(fileName, request.responseCode, request.error);
            }
        }
    }

    public void DownloadSmallFile(string url, Action<string> onSuccessfulFileDownload = null,
        Action<string> onFileDownloadFailure = null)
    {
        StartCoroutine(DownloadFile(url, onSuccessfulFileDownload, onFileDownloadFailure));
    }

    public void DownloadLargeFile(string url, string fileName, Action onSuccessfulFileDownload)
    {
        StartCoroutine(DownloadFile(url, fileName, onSuccessfulFileDownload));
    }

    /// <summary>
    /// Connection, processing and protocol errors pass the error text to the failure callback; any
    /// other result decodes the body as UTF-8 for the success callback. Both callbacks are
    /// optional, and the using block disposes the request.
    /// </summary>
    private IEnumerator DownloadFile(string url, Action<string> onSuccessfulFileDownload = null,
        Action<string> onFileDownloadFailure = null)
    {
        using (UnityWebRequest www = new UnityWebRequest(url))
        {
            www.downloadHandler = new DownloadHandlerBuffer();
            yield return www.SendWebRequest();

            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError :
                case UnityWebRequest.Result.DataProcessingError :
                case UnityWebRequest.Result.ProtocolError :
                    Debug.Log(www.error);
                    onFileDownloadFailure?.Invoke(www.error);
                    break;
                default :
                {
                    Debug.Log(www.downloadHandler.text);
                    string data = System.Text.Encoding.UTF8.GetString(www.downloadHandler.data);
                    onSuccessfulFileDownload?.Invoke(data);
                    break;
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// DownloadHandlerFile streams the body straight to the internal storage path instead of
    /// holding it in memory. Failures are only logged, because this overload takes no failure
    /// callback.
    /// </summary>
    private IEnumerator DownloadFile(string url, string fileName, Action onSuccessfulFileDownload = null)
    {
        using (UnityWebRequest uwr = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET))
        {
            uwr.downloadHandler = new DownloadHandlerFile(
                PSUtil.GetInternalFilePathForStorage(fileName));
            yield return uwr.SendWebRequest();

            switch (uwr.result)
            {
                case UnityWebRequest.Result.ConnectionError :
                case UnityWebRequest.Result.DataProcessingError :
                case UnityWebRequest.Result.ProtocolError :
                    Debug.LogError(uwr.error);
                    break;
                default :
                    onSuccessfulFileDownload?.Invoke();
                    Debug.Log("File successfully downloaded and saved to ");
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the cached value. The check that RefreshInternetStatus starts finishes later in a
    /// coroutine, so the result reflects an earlier check, not this call's.
    /// </summary>
    public static bool IsInternetConnected(bool force = false)
    {
        conn.RefreshInternetStatus(force);
        return conn.isInternetConnected;
    }

    /// <summary>
    /// Re-checks when forced, while offline, or when more than 60 has passed since the last check.
    /// For example, with lastInternetChecked at 1000, a call at 1061 checks, while a call at 1050
    /// while online is skipped. The timestamp is recorded when the check starts, not when it ends.
    /// </summary>
    void RefreshInternetStatus(bool force = false)
    {
        var currentTimestamp = PSUtil.GetCurrentTimestamp();
        if (force || !isInternetConnected || (currentTimestamp - lastInternetChecked > 60))
        {
            StartCoroutine(CheckInternet(abc =>
            {
                var sendCallback = isInternetConnected;
                if (abc)
                {
                    Debug.Log("Internet connected now");
                    isInternetConnected = true;
                }
                else
                {
                    Debug.Log("Internet disconnected now");
                    isInternetConnected = false;
                }

                // Tracking and listeners fire only when the state actually changes from its value
                // before this check.
                if (sendCallback != isInternetConnected)
                {
                    Track.TrackCounter("debug", "", "network", isInternetConnected.ToString(), "", "", "");
                    OnInternetConnectivityChange.Invoke(isInternetConnected);
                }
            }));
            lastInternetChecked = currentTimestamp;
        }
    }

    /// <summary>
    /// Any error from the ping counts as offline and any completed response as online.
    /// </summary>
    IEnumerator CheckInternet(Action<bool> done)
    {
        WWW www = new WWW("https://obsario.co/ps_core_web/ping");

        yield return www;
        if (www.error != null)
        {
            Debug.LogWarning("NO internet" + www.error);
            done(false);
        }
        else
        {
            done(true);
        }
    }

    /// <summary>
    /// The native payload's "data" boolean only triggers a forced ping when it disagrees with the
    /// cached state; the ping result, not the native flag, sets the new state.
    /// </summary>
    void OnNativeNetworkRefresh(string data)
    {
        var jObj = new JSONObject(data);
        if (jObj.GetField("data").b != isInternetConnected)
        {
            RefreshInternetStatus(true);
        }
    }

    /// <summary>
    /// Does nothing while believed offline. Controller and action come from the request envelope
    /// and default to empty strings.
    /// </summary>
    void SendNetworkErrorTracking(JSONObject requestData, long responseCode = -1, string error = "")
    {
        if (!isInternetConnected)
        {
            return;
        }

        var action = "";
        var controller = "";
        if (requestData != null)
        {
            action = requestData.HasField("a") ? requestData.GetField("a").str : "";
            controller = requestData.HasField("c") ? requestData.GetField("c").str : "";
        }

        Track.TrackCounter("network_error", controller, error, action, responseCode.ToString(), PSUtil.GetInternetSource());
    }
}
