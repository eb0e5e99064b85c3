/*
 * Orders the start-up, content-read and login-sync jobs of managers through a dependency graph.
 * AddDependency gives each manager a new id from 1 upward and records its dependencies.
 * InitializeManagers turns these into edges from each dependency to its dependents and hangs
 * managers with no dependencies under root id 0. It places a PSDummyManager at that root and
 * starts JobInitialize. The job classes receive the manager and edge maps and learn of completed
 * managers through the static JobComplete delegates raised by the Raise methods. Awake must run
 * before AddDependency, because it creates the shared dictionaries.
 */
using commonInfra.Unity;
using common_infra.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PSJobManager : MonoBehaviour
{
    /// <summary>
    /// Starts at 1 because 0 is reserved for JOB_ROOT.
    /// </summary>
    private static int _managerIndex = 1;

    public delegate void JobComplete(IManager manager);

    public static JobComplete OnManagerSyncComplete;
    public static JobComplete OnManagerInitComplete;
    public static JobComplete OnManagerReadComplete;

    /// <summary>
    /// Set in Awake; InitializeManagers adds the root dummy component to this object.
    /// </summary>
    public static PSJobManager JobManager = null;

    public interface IManager
    {
        int GetId();
        void SetId(int id);

        bool GetIsInitComplete();
        bool GetIsInitInProgress();
        void SetIsInitInProgress(bool isInitInProgress);
        void Initialize();
        List<IManager> GetDependency();
        void SetDependency(List<IManager> dependencies);
    }

    private static JobInitialize _jobInitialize;
    private static JobReadContent _jobReadContent;
    private static JobLoginSync _jobLoginSync;

    /// <summary>
    /// Does nothing when the manager is null or no handler is subscribed; the two methods below
    /// follow the same rule.
    /// </summary>
    public static void RaiseManagerInitComplete(IManager manager)
    {
        if (manager != null && OnManagerInitComplete != null)
            OnManagerInitComplete(manager);
    }

    public static void RaiseManagerSyncComplete(IManager manager)
    {
        if (manager != null && OnManagerSyncComplete != null)
            OnManagerSyncComplete(manager);
    }

    public static void RaiseManagerReadComplete(IManager manager)
    {
        if (manager != null && OnManagerReadComplete != null)
            OnManagerReadComplete(manager);
    }

    /// <summary>
    /// The dictionaries are static but created here, so a second instance would wipe every
    /// registration made so far.
    /// </summary>
    private void Awake()
    {
        JobManager = this;
        _managers = new Dictionary<int, IManager>();
        _dependenciesFromTo = new Dictionary<int, List<int>>();
    }

    /// <summary>
    /// Reading the property returns the current value and then increments it, giving ids 1, 2, 3
    /// and so on.
    /// </summary>
    private static int ManagerIndex
    {
        get
        {
            return _managerIndex++;
        }
    }

    /// <summary>
    /// Every call assigns a fresh id and an empty dependents list. Dependencies must themselves be
    /// added before InitializeManagers, which looks up their ids.
    /// </summary>
    public static void AddDependency(IManager manager, List<IManager> dependencies)
    {
        manager.SetId(ManagerIndex);
        manager.SetDependency(dependencies);
        _managers[manager.GetId()] = manager;
        _dependenciesFromTo[manager.GetId()] = new List<int>();
    }

    public const int JOB_ROOT = 0;

    private static Dictionary<int, IManager> _managers;
    private static Dictionary<int, List<int>> _dependenciesFromTo;

    /// <summary>
    /// For example, with A (id 1) having no dependencies and B (id 2) depending on A, the edges
    /// become root→[1], 1→[2] and 2→[]. A dependency that was never added throws
    /// KeyNotFoundException.
    /// </summary>
    public static void InitializeManagers()
    {
        _dependenciesFromTo[JOB_ROOT] = new List<int>();
        foreach (KeyValuePair<int, IManager> pair in _managers)
        {
            List<IManager> dependencies = pair.Value.GetDependency();
            foreach (IManager dependency in dependencies)
            {
                _dependenciesFromTo[dependency.GetId()].Add(pair.Key);
            }
            if (dependencies.Count == 0)
            {
                _dependenciesFromTo[JOB_ROOT].Add(pair.Key);
            }
        }

        // The dummy is added after the loop, so it gets no edges of its own and sits only as the
        // root node. It registers with no files.
        PSDummyManager dummyManager = JobManager.gameObject.AddComponent<PSDummyManager>();
        dummyManager.SetId(JOB_ROOT);
        _managers[JOB_ROOT] = dummyManager;
        dummyManager.RegisterComponent(new List<string>(),
            PSGameUtil.LoadContentActionType.OnGameLoad, "none", "none");

        Debug.Log("Starting Initialization");
        _jobInitialize = new JobInitialize(_managers, _dependenciesFromTo);
        OnManagerInitComplete += _jobInitialize.ManagerInitComplete;
        _jobInitialize.ExecuteTask();
    }

    /// <summary>
    /// Starts a read job for the given load timing on the main thread, wired to the read-complete
    /// delegate.
    /// </summary>
    public static void RunJobLoadContent(PSGameUtil.LoadContentActionType actionType)
    {
        _jobReadContent = new JobReadContent(_managers, _dependenciesFromTo, actionType);
        OnManagerReadComplete += _jobReadContent.ManagerReadComplete;
        PSThreadDispatcher.RunOnMainThread(_jobReadContent.ExecuteTask);
    }

    /// <summary>
    /// Returns silently when offline. When online, the job's handler is removed again by
    /// OnSyncComplete once all entities are synced.
    /// </summary>
    public static void RunJobRestoreProgress(
        UserWrapper.LoginTypeEnum loginType = UserWrapper.LoginTypeEnum.LOGIN_TYPE_GUEST)
    {
        if (!ConnectionWrapper.IsInternetConnected())
        {
            return;
        }

        _jobLoginSync = new JobLoginSync(_managers, _dependenciesFromTo, loginType);
        OnManagerSyncComplete += _jobLoginSync.ManagerSyncComplete;
        PrireBexEvents.onAllEntitiesSynced += OnSyncComplete;
        PSThreadDispatcher.RunOnMainThread(_jobLoginSync.ExecuteTask);
    }

    /// <summary>
    /// Takes no real arguments and is also called directly by CheckAndStopCurrentLoginJob.
    /// </summary>
    public static void OnSyncComplete(params object[] args)
    {
        OnManagerSyncComplete -= _jobLoginSync.ManagerSyncComplete;
    }

    /// <summary>
    /// Resets sync state only for managers that also implement IGameDataManager.
    /// </summary>
    public static void ResetSyncComplete()
    {
        foreach (KeyValuePair<int, IManager> pair in _managers)
        {
            if (pair.Value is PSGameManager.IGameDataManager)
            {
                (pair.Value as PSGameManager.IGameDataManager).ResetSyncComplete();
            }
        }
    }

    /// <summary>
    /// Depth-first topological sort in which each item follows its dependencies. For example,
    /// source [B] with B depending on A visits A first, giving [A, B]. A cycle throws
    /// ArgumentException. Items are dictionary keys, so their equality decides what counts as the
    /// same node.
    /// </summary>
    public static IList<T> Sort<T>(IEnumerable<T> source, Func<T, IEnumerable<T>> getDependencies)
    {
        List<T> sorted = new List<T>();
        Dictionary<T, bool> visited = new Dictionary<T, bool>();

        foreach (T item in source)
        {
            Visit(item, getDependencies, sorted, visited);
        }

        return sorted;
    }

    /// <summary>
    /// In visited, true marks an item on the current path and false marks one already placed.
    /// Meeting a true item means a cycle; a false one is skipped.
    /// </summary>
    public static void Visit<T>(T item, Func<T, IEnumerable<T>> getDependencies, List<T> sorted,
        Dictionary<T, bool> visited)
    {
        bool inProcess;
        var alreadyVisited = visited.TryGetValue(item, out inProcess);

        if (alreadyVisited)
        {
            if (inProcess)
            {
                throw new ArgumentException("Cyclic dependency found.");
            }
        }
        else
        {
            visited[item] = true;

            var dependencies = getDependencies(item);
            if (dependencies != null)
            {
                foreach (var dependency in dependencies)
                {
                    Visit(dependency, getDependencies, sorted, visited);
                }
            }

            visited[item] = false;
            sorted.Add(item);
        }
    }
    
    /// <summary>
    /// Detaches an unfinished login job from both the all-synced event and the sync-complete
    /// delegate.
    /// </summary>
    public static void CheckAndStopCurrentLoginJob()
    {
        if (_jobLoginSync != null && !_jobLoginSync.SyncComplete)
        {
            PrireBexEvents.onAllEntitiesSynced -= OnSyncComplete;
            OnSyncComplete();
        }
    }

    /// <summary>
    /// While a login sync job is unfinished, its login type takes precedence over the one stored
    /// for the user.
    /// </summary>
    public static UserWrapper.LoginTypeEnum GetLoginTypeForUser()
    {
        if (_jobLoginSync != null && !_jobLoginSync.SyncComplete)
        {
            return _jobLoginSync.LoginType;
        }
        else
        {
            return UserWrapper.Instance.LoginType;
        }
    }
}
