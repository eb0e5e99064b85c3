/*
 * Loads saved player content into registered game data managers in dependency order, starting from
 * the manager keyed 0. Each manager's entry in PSGameUtil.RegisteredManagers, found by class name,
 * gives its file names, the action type it loads on and whether its first read is done. A manager
 * is read only if it is a data manager, is registered for this job's action type and has not been
 * read yet. Any other manager is passed through. Dependents start once all their data-manager
 * dependencies have been read, and the all-read event fires once.
 */
using System.Collections.Generic;
using UnityEngine;


public class JobReadContent {
    private PSGameUtil.LoadContentActionType _actionType;

    private Dictionary<int, PSJobManager.IManager> _managers;
    private Dictionary<int, List<int>> _dependenciesFromTo;
    private bool _jobReadComplete;


    public JobReadContent(Dictionary<int, PSJobManager.IManager> managers,
        Dictionary<int, List<int>> dependenciesFromTo,
        PSGameUtil.LoadContentActionType actionType
    ) {
        _managers = managers;
        _dependenciesFromTo = dependenciesFromTo;
        _actionType = actionType;
    }

    public void ExecuteTask() {
        _jobReadComplete = false;
        PerformReadTask(0);
    }

    private async void PerformReadTask(int id, PSGameUtil.LoadContentActionType actionType = PSGameUtil.LoadContentActionType.OnGameLoad
    ) {
        var manager = _managers[id];
        bool skipContentLoad = false;

        // If any one of these conditions fails, the read is skipped, but the manager is still
        // reported so its dependents are not held up.
        if (!PSGameUtil.RegisteredManagers.TryGetValue(manager.GetType().Name, out var componentManager) ||
            !(manager is PSGameManager.IGameDataManager) || componentManager.ActionType != _actionType ||
            componentManager.FirstReadComplete) {
            skipContentLoad = true;
        }

        if (skipContentLoad) {
            ManagerReadComplete(manager);
        } else {
            // Files are fetched one at a time in list order, and the list index is passed to
            // RestoreContent so the manager can tell its files apart. In each file, the manager's
            // data is the field named after its class. A null file or a missing field skips that
            // index without calling RestoreContent.
            for (int i = 0; i < componentManager.FileNames.Count; i++) {
                var jObj = await PSGameManager.GetPlayerContent(componentManager.FileNames[i]);

                if (!PSUtil.IsJsonObjectNull(jObj)) {
                    JSONObject jObjInner = jObj.GetField(manager.GetType().Name);
                    if (!PSUtil.IsJsonObjectNull(jObjInner)) {
                        componentManager.GameDataManager.RestoreContent(jObjInner, i);
                    }
                }
            }

            // Set after all files are processed, even when none held data, so a later job does not
            // read this manager again.
            componentManager.FirstReadComplete = true;
            ManagerReadComplete(manager);
        }
    }

    public void ManagerReadComplete(PSJobManager.IManager manager) {
        if (_dependenciesFromTo[manager.GetId()].Count == 0) {
            bool readAllComplete = true;
            // Uses the registry indexer, so every data manager in the job must be registered. A
            // data manager registered for another action type counts only if an earlier job has
            // already read it.
            foreach (var entry in _managers) {
                if (readAllComplete && entry.Value is PSGameManager.IGameDataManager) {
                    readAllComplete = PSGameUtil.RegisteredManagers[entry.Value.GetType().Name].FirstReadComplete &&
                                      readAllComplete;
                } else if (!readAllComplete) {
                    break;
                }
            }

            if (readAllComplete && !_jobReadComplete) {
                _jobReadComplete = true;
                Debug.Log("Read complete");
                PrireBexEvents.RaiseOnAllEntitiesRead();
            }
        } else {
            foreach (var i in _dependenciesFromTo[manager.GetId()]) {
                bool runNewReadJob = true;
                foreach (var preReadDependency in _managers[i].GetDependency()) {
                    if (preReadDependency is PSGameManager.IGameDataManager &&
                        !PSGameUtil.RegisteredManagers[preReadDependency.GetType().Name].FirstReadComplete) {
                        runNewReadJob = false;
                        break;
                    }
                }

                if (runNewReadJob) {
                    Debug.Log("Read " + _managers[i].GetType().Name);
                    PerformReadTask(i, PSGameUtil.LoadContentActionType.OnGameLoad);
                }
            }
        }
    }
}
