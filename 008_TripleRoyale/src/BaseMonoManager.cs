/*
 * Gives a MonoBehaviour the manager state that the job classes use: an ID, init flags and a
 * dependency list, with the same once-only Initialize as BaseManager. It does not carry the save
 * or sync members of the data manager bases.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


public class BaseMonoManager : MonoBehaviour, PSJobManager.IManager {
    /// <summary>
    /// Stays -1 until SetId is called, and must be set to the manager's key before a job looks it
    /// up in its dependency map.
    /// </summary>
    private int _id = -1;
    private bool _isInitComplete;
    private bool _isInitInProgress;
    private List<PSJobManager.IManager> _dependencySet;

    public bool IsInitInProgress {
        get => _isInitInProgress;
        set => _isInitInProgress = value;
    }

    public bool IsInitComplete {
        get => _isInitComplete;
        set => _isInitComplete = value;
    }

    public int GetId() {
        return _id;
    }

    public void SetId(int id) {
        _id = id;
    }

    public bool GetIsInitComplete() {
        return _isInitComplete;
    }

    public bool GetIsInitInProgress() {
        return _isInitInProgress;
    }

    public void SetIsInitInProgress(bool isInitInProgress) {
        _isInitInProgress = isInitInProgress;
    }

    /// <summary>
    /// Because the in-progress flag is cleared before the guard, a repeated call logs an error but
    /// still leaves the manager out of progress.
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

    public List<PSJobManager.IManager> GetDependency() {
        return _dependencySet;
    }

    public void SetDependency(List<PSJobManager.IManager> dependencies) {
        _dependencySet = dependencies;
    }
}
