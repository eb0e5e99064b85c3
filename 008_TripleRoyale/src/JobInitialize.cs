/*
 * Initializes managers in dependency order, starting from the manager keyed 0. The dependency map
 * lists, for each manager ID, the IDs that depend on it. When a manager reports completion through
 * ManagerInitComplete, each dependent whose whole dependency list is complete, and which is not
 * already running, is started. When a manager with no dependents finishes and every manager is
 * complete, the all-inited event fires.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;


public class JobInitialize {
    private Dictionary<int, PSJobManager.IManager> _managers;
    private Dictionary<int, List<int>> _dependenciesFromTo;

    public JobInitialize(
        Dictionary<int, PSJobManager.IManager> managers,
        Dictionary<int, List<int>> dependenciesFromTo) {
        _managers = managers;
        _dependenciesFromTo = dependenciesFromTo;
    }

    public void ExecuteTask() {
        PerformInitTask(0);
    }

    /// <summary>
    /// Task.Yield returns to the caller before Initialize runs. Initialize, and any completion it
    /// triggers, therefore runs later instead of inside the caller's loop over dependents.
    /// </summary>
    private async void PerformInitTask(int id) {
        _managers[id].SetIsInitInProgress(true);
        await Task.Yield();
        _managers[id].Initialize();
    }

    public void ManagerInitComplete(PSJobManager.IManager manager) {
        if (!manager.GetIsInitComplete()) {
            return;
        }

        // Example: the map is 0→[1,2], 1→[2], 2→[], and 2 depends on both 0 and 1. When 0
        // finishes, 1 starts but 2 waits on 1. When 1 finishes, 2 starts. When 2 finishes it has
        // no dependents, so the full check runs and the event fires.
        if (_dependenciesFromTo[manager.GetId()].Count == 0) {
            bool allInitComplete = true;
            foreach (var entry in _managers) {
                allInitComplete = entry.Value.GetIsInitComplete() && allInitComplete;
            }

            if (allInitComplete) {
                Debug.Log("Init complete");
                PrireBexEvents.RaiseOnAllEntitiesInited();
            }
        } else {
            foreach (var i in _dependenciesFromTo[manager.GetId()]) {
                bool runNewInitJob = true;
                foreach (var preInitDependency in _managers[i].GetDependency()) {
                    if (!preInitDependency.GetIsInitComplete()) {
                        runNewInitJob = false;
                        break;
                    }
                }

                if (runNewInitJob && !_managers[i].GetIsInitInProgress()) {
                    Debug.Log("Running new job " + _managers[i].GetType().Name);
                    PerformInitTask(i);
                }
            }
        }
    }
}
