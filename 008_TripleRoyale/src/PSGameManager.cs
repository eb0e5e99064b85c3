/*
 * Loads, saves and cloud-syncs the data of every manager registered in PSGameUtil. Awake publishes
 * the instance, resets the PSGameUtil registry, adds the job components and subscribes to
 * PrireBexEvents. Those events drive the lifecycle. When entities are inited, the read job runs.
 * Once all entities are read, saving is allowed and a local save repeats every 30 seconds. When
 * entity sync starts, restore, cloud sync and periodic-update timers begin. Save and sync requests
 * are queued by type name in PSGameUtil and drained here. Each manager's files are written as JSON
 * wrapped under "scriptsData". The fields _saveInProgress, _cloudSyncInProgress and _blockAllSaves
 * gate re-entry and blocking.
 */
using commonInfra.Unity;
using common_infra.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using static PSJobManager;

public class PSGameManager : MonoBehaviour
{
    /// <summary>
    /// SaveContent and RestoreContent take an index. DoLocalSyncManager passes the position of the
    /// file within the manager's registered file list.
    /// </summary>
    public interface IGameDataManager : IManager
    {
        bool GetIsReadComplete();
        bool GetIsSyncComplete();
        bool GetIsSyncInProgress();

        JSONObject SaveContent(int index);
        void RestoreContent(JSONObject obj, int index);

        void SyncToServer(bool forceSync = false);
        void HandleServerResponse(string data);

        void PreSave();
        void PostLoad();

        void ResetSyncComplete();
        JSONObject ResetContent();
        void RegisterComponent(List<string> fileNames,
            PSGameUtil.LoadContentActionType type,
            string controller, string action);
    }

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static PSGameManager gameManager;
    private bool _allEntitiesRead;

    /// <summary>
    /// Set to true only by OnAllEntitiesRead. Until then, SavePlayerContent, DoForceLocalSync,
    /// DoLocalSync and the cloud-sync methods all return without acting.
    /// </summary>
    public bool AllEntitiesRead
    {
        get
        {
            return _allEntitiesRead;
        }
        set
        {
            _allEntitiesRead = value;
        }
    }

    /// <summary>
    /// True while the application is paused. It makes SavePlayerContent write with the synchronous
    /// call instead of awaiting the async one.
    /// </summary>
    private bool _switchToForceSaves;
    /// <summary>
    /// Set while DoLocalSync drains the save queue. DoForceLocalSync and DoLocalSync refuse to
    /// start while it is true.
    /// </summary>
    private bool _saveInProgress;
    private bool _cloudSyncInProgress;

    /// <summary>
    /// Set from the first argument of onBlockGameManagerEvents. DoForceLocalSync, DoForceCloudSync
    /// and DoCloudSync check it; DoLocalSync does not.
    /// </summary>
    private bool _blockAllSaves;

    /// <summary>
    /// Holds the names of files with a write underway, so a second save to the same file is
    /// rejected until the first finishes.
    /// </summary>
    private HashSet<string> _localSaveInProgress;

    private void LogSetup()
    {
        Debug.unityLogger.logEnabled = true;
    }

    // Use this for initialization
    void Awake()
    {
        PSGameManager.gameManager = this;
        _localSaveInProgress = new HashSet<string>();
        LogSetup();
        // Initialize creates fresh registry dictionaries and queues, so any registration made
        // before this call would be discarded.
        PSGameUtil.Initialize();
        gameObject.AddComponent<PSJobManager>();
        gameObject.AddComponent<PrireBexSpecificScripts>();
        PSThreadDispatcher.CreateInstance();

        // onAllEntitiesInited runs the read job, and onAllEntititesRead then opens saving.
        // onStartEntitiesSync starts the sync timers, and onAllEntitiesSynced stops the restore
        // retries.
        PrireBexEvents.onAllEntitiesInited += LoadPlayerContent;
        PrireBexEvents.onAllEntititesRead += OnAllEntitiesRead;
        PrireBexEvents.onStartEntitiesSync += InitializeGame;
        PrireBexEvents.onAllEntitiesSynced += CancelRepeatingRestoreProgress;
        PrireBexEvents.onBlockGameManagerEvents += ToggleGameManagerEvents;

        // Counts a device daily-active event each time the day changes.
        PrireBexEvents.RegisterForDayChange(TrackDeviceDau);
    }

    private void Start()
    {
        // The save and sync request events raised through PSGameUtil are handled by the DoForce
        // methods below.
        PrireBexEvents.OnSyncToServer += DoForceCloudSync;
        PrireBexEvents.OnForceSave += DoForceLocalSync;
        PrireBexEvents.onAllEntitiesReset += OnAllEntitiesReset;
    }


    /// <summary>
    /// Raised every 60 seconds once InitializeGame has started the timer.
    /// </summary>
    private void DoPeriodicUpdate()
    {
        PrireBexEvents.RaiseOnPeriodicUpdate();
    }

    /// <summary>
    /// Overwrites every registered file with its manager's reset content, calling ResetContent once
    /// per file. Each written file holds only one manager's key. For example, manager "X" with
    /// files a0.dat and a1.dat leaves both files as {"scriptsData":{"X":…}}. If two managers share
    /// a file, whichever is enumerated last decides its content.
    /// </summary>
    private void OnAllEntitiesReset(params object[] args)
    {
        try
        {
            foreach (KeyValuePair<string, PSGameUtil.ComponentTypeRegistry> current in PSGameUtil.RegisteredManagers)
            {
                for (int index = 0; index < current.Value.FileNames.Count; index++)
                {
                    JSONObject scriptsDataJSON = new JSONObject();
                    JSONObject masterJSON = new JSONObject();
                    string fileName = current.Value.FileNames[index];
                    masterJSON.AddField(current.Key, current.Value.GameDataManager.ResetContent());
                    scriptsDataJSON.AddField("scriptsData", masterJSON);
                    PSUtil.WriteTextToFile(fileName, scriptsDataJSON.Print());
                }
            }
        }
        catch (Exception ex)
        {
            PSGameUtil.LoggerUtil("LoadPlayerContent", "Error while loading player content" + ex);
        }
    }

    #region SAVE CODE LOGIC

    /// <summary>
    /// Builds one file from every manager whose file list contains fileName and whose first read
    /// has finished, using each manager's SaveContent(index) under its type-name key. Because the
    /// method is async void, callers continue before the write ends. The _localSaveInProgress set
    /// is the only guard against overlapping writes.
    /// </summary>
    private async void SavePlayerContent(string fileName, int index, bool forceOnMainThread = false)
    {
        try
        {
            if (!AllEntitiesRead)
            {
                PSGameUtil.LoggerUtil("SavePlayerContent", "Allow save only after all reads are completed");
                return;
            }

            // A pause upgrades every save to a synchronous write, whatever the caller asked for.
            forceOnMainThread = forceOnMainThread || _switchToForceSaves;

            if (_localSaveInProgress.Contains(fileName))
            {
                PSGameUtil.LoggerUtil("SavePlayerContent", "Rejecting duplicate save to the file while save in progress");
                return;
            }

            JSONObject scriptsDataJSON = new JSONObject();
            JSONObject masterJSON = new JSONObject();
            foreach (KeyValuePair<string, PSGameUtil.ComponentTypeRegistry> current in PSGameUtil.RegisteredManagers)
            {
                // Managers still waiting for their first read are left out, so their data does not
                // replace the file with empty state.
                if (current.Value.FirstReadComplete == false)
                {
                    PSGameUtil.LoggerUtil("SavePlayerContent", "First read not yet complete for this script" + current.Key);
                }
                else if (current.Value.GameDataManager != null && current.Value.FileNames != null && current.Value.FileNames.Contains(fileName))
                {
                    masterJSON.AddField(current.Key, current.Value.GameDataManager.SaveContent(index));
                }
            }

            // Writes only when at least one manager contributed, as judged by
            // PSUtil.IsJsonObjectNull.
            if (!PSUtil.IsJsonObjectNull(masterJSON))
            {
                _localSaveInProgress.Add(fileName);

                scriptsDataJSON.AddField("scriptsData", masterJSON);
                if (forceOnMainThread)
                {
                    PSUtil.WriteTextToFile(fileName, scriptsDataJSON.Print());
                }
                else
                {
                    await PSUtil.WriteTextToFileAsync(fileName, scriptsDataJSON.Print());
                }

                _localSaveInProgress.Remove(fileName);
            }
        }
        catch (Exception ex)
        {
            PSGameUtil.LoggerUtil("SavePlayerContent", "Error while Saving player content" + ex);
        }
    }

    /// <summary>
    /// Returns the "scriptsData" object of a saved file. It returns null when the file is empty or
    /// lacks that field, and JSONObject.nullJO when reading or parsing throws, so callers must
    /// handle both.
    /// </summary>
    public static async Task<JSONObject> GetPlayerContent(string fileName)
    {
        try
        {
            string data = await PSUtil.LoadTextFromFileAsync<string>(fileName);
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            JSONObject jsonData = new JSONObject(data);
            if (jsonData.HasField("scriptsData"))
            {
                return jsonData.GetField("scriptsData");
            }
            Debug.LogError("ScriptsData missing for file: " + fileName + ": content: " + data);
            return null;
        }
        catch (Exception ex)
        {
            PSGameUtil.LoggerUtil("GetPlayerContent", "Error in getting content" + ex);
            return JSONObject.nullJO;
        }
    }

    #endregion


    #region LOAD_CONTENT

    /// <summary>
    /// The first event argument, when present, must be a LoadContentActionType; otherwise
    /// OnGameLoad is used.
    /// </summary>
    private void LoadPlayerContent(params object[] args)
    {
        PSGameUtil.LoadContentActionType loadAction = PSGameUtil.LoadContentActionType.OnGameLoad;
        if (args.Length > 0)
        {
            loadAction = (PSGameUtil.LoadContentActionType)args[0];
        }
        PSJobManager.RunJobLoadContent(loadAction);
    }

    #endregion

    #region SAVE TO DISK

    /// <summary>
    /// The entry point for save requests. With a manager and no force flag, it does nothing, and
    /// queued saves wait for the periodic DoLocalSync. With a manager and the force flag, only that
    /// manager's files are saved, asynchronously. With no manager and the force flag, every
    /// registered manager is saved with synchronous writes. With neither, the queue is drained.
    /// </summary>
    private void DoForceLocalSync(IGameDataManager manager = null, bool forceSave = false)
    {
        if (_blockAllSaves) return;
        if (!AllEntitiesRead || _saveInProgress)
        {
            PSGameUtil.LoggerUtil("DoLocalSync",
                "Allow save & Sync only after all reads are completed, and if current save is not already in progress");
            return;
        }

        if (manager != null)
        {
            if (!forceSave) return;
            PSGameUtil.ComponentTypeRegistry registeredManager = PSGameUtil.GetRegisteredManager(manager);
            DoLocalSyncManager(registeredManager);
        }
        else
        {
            if (forceSave)
            {
                foreach (KeyValuePair<string, PSGameUtil.ComponentTypeRegistry> pair in PSGameUtil.RegisteredManagers)
                {
                    DoLocalSyncManager(pair.Value, forceSave);
                }
            }
            else
            {
                DoLocalSync();
            }
        }
    }

    /// <summary>
    /// Drains PSGameUtil.RequestedSaves, saving every file of each dequeued manager. It is invoked
    /// by name through InvokeRepeating, so renaming it stops the 30-second timer. It also runs when
    /// the application pauses.
    /// </summary>
    private void DoLocalSync()
    {
        if (!AllEntitiesRead || _saveInProgress)
        {
            PSGameUtil.LoggerUtil("DoLocalSync",
                "Allow save & Sync only after all reads are completed, and if current save is not already in progress");
            return;
        }
        // This is the same queue object that CompleteSaveContent dequeues from, so Count drops
        // with each iteration.
        Queue<string> actionSaveQueue = PSGameUtil.RequestedSaves;
        try
        {
            _saveInProgress = true;
            while (actionSaveQueue.Count > 0)
            {
                string componentName = PSGameUtil.CompleteSaveContent();
                // Names reach the queue only through RequestSaveContent, which checks
                // registration, so the lookup finds an entry.
                PSGameUtil.ComponentTypeRegistry registeredManager = PSGameUtil.RegisteredManagers[componentName];
                DoLocalSyncManager(registeredManager);
            }
            _saveInProgress = false;
        }
        catch (Exception e)
        {
            PSGameUtil.LoggerUtil("DoLocalSync", "Error while saving content locally");
        }
    }

    /// <summary>
    /// Saves each file in list order, with its position as the index. For example, files
    /// ["p0.dat","p1.dat"] give SaveContent(0) for p0.dat and SaveContent(1) for p1.dat.
    /// </summary>
    private void DoLocalSyncManager(PSGameUtil.ComponentTypeRegistry registeredManager, bool forceOnMainThread = false)
    {
        if (registeredManager != null)
        {
            List<string> fileList = registeredManager.FileNames;
            for (int index = 0; index < fileList.Count; index++)
            {
                SavePlayerContent(fileList[index], index, forceOnMainThread);
            }
        }
    }

    #endregion

    #region CLOUD SYNC

    /// <summary>
    /// With a manager and no force flag, the manager is queued for the next DoCloudSync. With the
    /// force flag and a connection, it syncs at once. With the force flag but no connection, it
    /// falls back to the queue. Without a manager, the force flag is ignored and the whole queue is
    /// drained.
    /// </summary>
    private void DoForceCloudSync(IGameDataManager managerToSync = null, bool forceSave = false)
    {
        if (_blockAllSaves) return;
        if (!AllEntitiesRead || _cloudSyncInProgress)
        {
            PSGameUtil.LoggerUtil("DoCloudSync",
                "Local save in progress, dont try to sync when local progress in progress");
            return;
        }

        if (managerToSync != null)
        {
            if (!forceSave) PSGameUtil.RequestedSyncToServer(managerToSync);
            else
            {
                if (ConnectionWrapper.IsInternetConnected(false))
                {
                    PSGameUtil.ComponentTypeRegistry registeredManager = PSGameUtil.GetRegisteredManager(managerToSync);
                    DoCloudSyncManager(registeredManager, forceSave);
                }
                else PSGameUtil.RequestedSyncToServer(managerToSync);
            }
        }
        else DoCloudSync();
    }
    
    /// <summary>
    /// Drains PSGameUtil.RequestedSyncs only when online, and resets the in-progress flag on both
    /// success and error. InvokeRepeating calls it by name every 10 seconds after a 5-second delay.
    /// </summary>
    private void DoCloudSync()
    {
        if (_blockAllSaves) return;
        if (!AllEntitiesRead || _cloudSyncInProgress)
        {
            PSGameUtil.LoggerUtil("DoCloudSync",
                "Local save in progress, dont try to sync when local progress in progress");
            return;
        }

        if (!ConnectionWrapper.IsInternetConnected(false))
        {
            PSGameUtil.LoggerUtil("DoCloudSync",
                "No internet");
            return;
        }

        Queue<string> actionSyncQueue = PSGameUtil.RequestedSyncs;
        try
        {
            _cloudSyncInProgress = true;
            while (actionSyncQueue.Count > 0)
            {
                string componentName = PSGameUtil.CompleteSyncContent();
                PSGameUtil.ComponentTypeRegistry registeredManager = PSGameUtil.RegisteredManagers[componentName];
                DoCloudSyncManager(registeredManager);
            }
            _cloudSyncInProgress = false;
        }
        catch (Exception e)
        {
            _cloudSyncInProgress = false;
            PSGameUtil.LoggerUtil("DoCloudSync", "Error while uploading content to server" + e);
        }
    }
    
    /// <summary>
    /// Calls SyncToServer only when the manager's connection type is not "none" and its connection
    /// status is false. The force flag clears the status, so forced syncs skip that check.
    /// </summary>
    private void DoCloudSyncManager(PSGameUtil.ComponentTypeRegistry manager, bool forceSave = false)
    {
        ConnectionWrapper connectionWrapper = ConnectionWrapper.Conn;
        if (manager != null && manager.GameDataManager != null)
        {
            string connectionType = connectionWrapper.GetConnectionType(manager.GameDataManager);
            ConnectionWrapper.ControllerMapping controllerMapping = connectionWrapper.GetControllerMapping(manager.GameDataManager);
            bool connectionStatus = connectionWrapper.GetConnectionStatus(manager.GameDataManager);
            if (forceSave) connectionStatus = false;

            if (connectionWrapper != null && !connectionStatus && connectionType != "none")
            {
                manager.GameDataManager.SyncToServer(forceSave);
            }
        }
    }

    #endregion

    /// <summary>
    /// Opens saving and starts DoLocalSync after 1 second, then every 30 seconds.
    /// </summary>
    private void OnAllEntitiesRead(params object[] args)
    {
        _allEntitiesRead = true;
        InvokeRepeating("DoLocalSync", 1f, 30f);
    }

    /// <summary>
    /// Starts three timers. Restore runs at once and then every 60 seconds, cloud sync runs every
    /// 10 seconds after 5, and the periodic update runs every 60 seconds.
    /// </summary>
    private void InitializeGame(params object[] args)
    {
        InvokeRepeating("DoRestoreProgress", 0, 60);
        InvokeRepeating("DoCloudSync", 5f, 10f);
        InvokeRepeating("DoPeriodicUpdate", 0, 60f);
    }

    /// <summary>
    /// Tries a restore only while the user has no SyncId. Retries continue until
    /// onAllEntitiesSynced cancels the timer.
    /// </summary>
    private void DoRestoreProgress()
    {
        if (UserWrapper.Instance.SyncId == string.Empty)
        {
            PSJobManager.RunJobRestoreProgress(UserWrapper.Instance.LoginType);
        }
    }

    private void CancelRepeatingRestoreProgress(params object[] args)
    {
        CancelInvoke("DoRestoreProgress");
    }

    /// <summary>
    /// The first argument must be a bool; true blocks the guarded save and sync paths.
    /// </summary>
    private void ToggleGameManagerEvents(object[] args)
    {
        _blockAllSaves = (bool)args[0];
    }

    /// <summary>
    /// On pause, writes are made synchronous and pending saves are drained at once. Resuming
    /// restores async writes.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            _switchToForceSaves = true;
            DoLocalSync();
        }
        else
        {
            _switchToForceSaves = false;
        }
    }

    /// <summary>
    /// The changed-day argument is not used. The counter records the OS, screen width and height,
    /// country and device model.
    /// </summary>
    private void TrackDeviceDau(int dayChanged)
    {
        Track.TrackCounter("device_dau", SystemInfo.operatingSystem, Screen.width.ToString(),
            Screen.height.ToString(), PSUtil.GetCountry(), SystemInfo.deviceModel);
    }
}
