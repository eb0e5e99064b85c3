/*
 * Runs each manager's server sync in dependency order, starting from the manager keyed 0, and
 * raises the all-synced event once per run. Managers that are not game data managers pass through
 * at once. A data manager starts a forced sync unless it is already synced or syncing.
 * ManagerSyncComplete starts each dependent whose data-manager dependencies have all synced. The
 * login type given to the constructor is only stored and exposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;


public class JobLoginSync {
    private Dictionary<int, PSJobManager.IManager> _managers;
    private Dictionary<int, List<int>> _dependenciesFromTo;
    private UserWrapper.LoginTypeEnum _loginType;
    private bool _syncTaskComplete;
    public bool SyncComplete => _syncTaskComplete;
    public UserWrapper.LoginTypeEnum LoginType => _loginType;

    public JobLoginSync(Dictionary<int, PSJobManager.IManager> managers,
        Dictionary<int, List<int>> dependenciesFromTo, UserWrapper.LoginTypeEnum loginType) {
        _managers = managers;
        _dependenciesFromTo = dependenciesFromTo;
        _loginType = loginType;
    }

    public void ExecuteTask() {
        _syncTaskComplete = false;
        PerformSyncTask(0);
    }

    /// <summary>
    /// A manager that is not a data manager reports completion synchronously without yielding, so a
    /// chain of such managers is walked in one call stack. A data manager that starts a sync is not
    /// reported here, and its completion has to reach ManagerSyncComplete later.
    /// </summary>
    private async void PerformSyncTask(int id) {
        var manager = _managers[id];
        if (!(manager is PSGameManager.IGameDataManager)) {
            Debug.Log("Skipping sync for " + manager.GetType().Name);
            ManagerSyncComplete(manager);
        } else {
            await Task.Yield();
            var gameDataManager = (manager as PSGameManager.IGameDataManager);
            if (!gameDataManager.GetIsSyncComplete() && !gameDataManager.GetIsSyncInProgress()) {
                gameDataManager.SyncToServer(true);
            } else {
                ManagerSyncComplete(manager);
            }
        }
    }

    /// <summary>
    /// The reporting manager's own state is not checked, and dependents are not filtered by an
    /// in-progress flag. PerformSyncTask's synced-or-syncing test keeps a data manager from
    /// starting twice.
    /// </summary>
    public void ManagerSyncComplete(PSJobManager.IManager manager) {
        if (_dependenciesFromTo[manager.GetId()].Count == 0) {
            bool syncAllComplete = true;
            foreach (var entry in _managers) {
                // Only data managers are counted, and the loop stops early once any of them is
                // found unsynced.
                if (syncAllComplete && entry.Value is PSGameManager.IGameDataManager) {
                    syncAllComplete = (entry.Value as PSGameManager.IGameDataManager).GetIsSyncComplete() &&
                                      syncAllComplete;
                } else if (!syncAllComplete) {
                    break;
                }
            }

            // This flag, reset in ExecuteTask, keeps a second manager with no dependents from
            // raising the event again in the same run.
            if (syncAllComplete && !_syncTaskComplete) {
                _syncTaskComplete = true;
                Debug.Log("Sync complete");
                PrireBexEvents.RaiseOnAllEntitiesSynced();
            }
        } else {
            foreach (var i in _dependenciesFromTo[manager.GetId()]) {
                bool runNewInitJob = true;
                // Dependencies that are not data managers never block a dependent.
                foreach (var preInitDependency in _managers[i].GetDependency()) {
                    if (preInitDependency is PSGameManager.IGameDataManager &&
                        !(preInitDependency as PSGameManager.IGameDataManager).GetIsSyncComplete()) {
                        runNewInitJob = false;
                        break;
                    }
                }

                if (runNewInitJob) {
                    Debug.Log("Syncing " + _managers[i].GetType().Name);
                    PerformSyncTask(i);
                }
            }
        }
    }
}
