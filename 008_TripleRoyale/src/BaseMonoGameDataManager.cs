/*
 * Gives a manager that lives on a Unity GameObject the same save, load and sync bookkeeping as
 * BaseGameDataManager. The component has no constructor here, so the Manager property creates the
 * inner BaseManager lazily, and the write-only SyncDuration setter supplies the sync interval.
 * Init flags, ID and dependencies are forwarded to that BaseManager. The read, load and sync flags
 * and the two sync timestamps stay on this component. PSDummyManager derives from it and calls
 * each base method before adding its own integer field.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class BaseMonoGameDataManager : MonoBehaviour, PSGameManager.IGameDataManager {
    private bool _isSyncInProgress;
    private bool _isSyncComplete;
    private bool _isRead;
    private bool _isLoaded;

    private long _lastSync;
    private long _lastSyncStart;
    /// <summary>
    /// Stays 0 until SyncDuration is assigned, and is read only by CheckForSync.
    /// </summary>
    private long _syncDuration;

    private UserWrapper.LoginTypeEnum _loginUserType;
    private BaseManager _baseManager;

    /// <summary>
    /// Virtual and empty, so a subclass can override Unity's Start hook.
    /// </summary>
    public virtual void Start() { }

    public long SyncDuration {
        set => _syncDuration = value;
    }

    public bool IsSyncInProgress {
        get => _isSyncInProgress;
        set => _isSyncInProgress = value;
    }

    public bool IsSyncComplete {
        get => _isSyncComplete;
        set => _isSyncComplete = value;
    }

    public bool IsRead {
        get => _isRead;
        set => _isRead = value;
    }

    public bool IsLoaded {
        get => _isLoaded;
        set => _isLoaded = value;
    }

    public bool IsInitInProgress {
        get {
            return Manager.IsInitInProgress;
        }
        set {
            Manager.IsInitInProgress = value;
        }
    }

    /// <summary>
    /// Both getter and setter go through the lazy Manager property, so the flag can be set
    /// before any getter has run.
    /// </summary>
    public bool IsInitComplete {
        get {
            return Manager.IsInitComplete;
        }
        set {
            Manager.IsInitComplete = value;
        }
    }

    /// <summary>
    /// Every access to the inner manager goes through this property, so the manager exists on first
    /// use, whether that use is a getter, a setter or a job call.
    /// </summary>
    private BaseManager Manager => _baseManager ??= new BaseManager();

    public int GetId() {
        return Manager.GetId();
    }

    public void SetId(int id) {
        Manager.SetId(id);
    }

    public bool GetIsReadComplete() {
        return _isRead;
    }

    public bool GetIsSyncComplete() {
        return _isSyncComplete;
    }

    public bool GetIsSyncInProgress() {
        return _isSyncInProgress;
    }

    public virtual JSONObject SaveContent(int index) {
        JSONObject objContent = new JSONObject();
        objContent.AddField("lastSyncStart", _lastSyncStart.ToString());
        objContent.AddField("lastSync", _lastSync.ToString());
        return objContent;
    }

    /// <summary>
    /// A null object still sets IsRead, so the read job counts the manager as handled. Timestamps
    /// that do not parse become 0.
    /// </summary>
    public virtual void RestoreContent(JSONObject obj, int index) {
        if (!PSUtil.IsJsonObjectNull(obj)) {
            long.TryParse(obj.GetField("lastSyncStart").str, out _lastSyncStart);
            long.TryParse(obj.GetField("lastSync").str, out _lastSync);
            _isLoaded = true;
        }

        _isRead = true;
    }

    /// <summary>
    /// Records the start time and login type that HandleServerResponse and CheckForSync depend on.
    /// </summary>
    public virtual void SyncToServer(bool forceSync = false) {
        _isSyncInProgress = true;
        _lastSyncStart = PSUtil.GetCurrentTimestamp();
        _loginUserType = PSJobManager.GetLoginTypeForUser();
    }

    /// <summary>
    /// Marks the sync complete only when the login type still matches the one captured in
    /// SyncToServer, so a response that arrives after the login changed does not count.
    /// </summary>
    public virtual void HandleServerResponse(string data) {
        _isSyncInProgress = false;

        if (_loginUserType == PSJobManager.GetLoginTypeForUser()) {
            _isSyncComplete = true;
        }

        _lastSync = PSUtil.GetCurrentTimestamp();
        _isLoaded = true;
    }

    public virtual void PreSave() { }

    public virtual void PostLoad() { }

    public virtual void ResetSyncComplete() {
        _isSyncComplete = false;
    }

    /// <summary>
    /// Clears all per-session state but leaves the init state and ID on the inner manager
    /// untouched.
    /// </summary>
    public virtual JSONObject ResetContent() {
        _isLoaded = false;
        _isRead = false;

        _isSyncComplete = false;
        _isSyncInProgress = false;

        _lastSync = 0;
        _lastSyncStart = 0;

        return null;
    }

    public bool GetIsInitComplete() {
        return Manager.GetIsInitComplete();
    }

    public bool GetIsInitInProgress() {
        return Manager.GetIsInitInProgress();
    }

    public void SetIsInitInProgress(bool isInitInProgress) {
        Manager.SetIsInitInProgress(isInitInProgress);
    }

    /// <summary>
    /// Follows the same once-only rule as the other bases. The in-progress flag is cleared before
    /// the check, and only the first call notifies PSJobManager.
    /// </summary>
    public virtual void Initialize() {
        IsInitInProgress = false;
        if (IsInitComplete) {
            PSGameUtil.LoggerError("InitializeManager", "Call to reinitialize manager");
            return;
        }

        PSGameUtil.LoggerUtil("InitializeManager",
            "Inside Initialize of" + GetType());
        IsInitComplete = true;
        PSJobManager.RaiseManagerInitComplete(this);
    }

    public virtual List<PSJobManager.IManager> GetDependency() {
        return Manager.GetDependency();
    }

    public virtual void SetDependency(List<PSJobManager.IManager> dependencies) {
        Manager.SetDependency(dependencies);
    }

    /// <summary>
    /// Passes the start time of the last sync and the configured duration. Until a sync has run and
    /// SyncDuration is set, both are 0.
    /// </summary>
    public bool CheckForSync() {
        if (PSUtil.PassesBasicSyncChecks(_lastSyncStart, _syncDuration)) {
            return true;
        }

        return false;
    }

    public virtual void RegisterComponent(List<string> fileNames,
        PSGameUtil.LoadContentActionType type, string controller, string actionController = "none") {
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, actionController);
    }
}
