/*
 * A static event hub. Each public delegate field holds the subscribers for one game-wide event,
 * and each Raise method invokes that field when it has any. Because the fields are public, callers
 * can add to them or replace a whole subscriber list directly. The day-change delegate is private
 * and can be reached only through the register and unregister methods. The job classes use it to
 * announce that all managers are inited, synced or read. Handlers run synchronously, in
 * subscription order, on the raising thread.
 */
using UnityEngine;

public class PrireBexEvents {
    public delegate void LoadContentOnAction(PSGameUtil.LoadContentActionType action);
    public delegate void RegisterConnection(string controller, string actionController, PSGameManager.IGameDataManager manager);
    public delegate void SyncToServer(PSGameManager.IGameDataManager manager, bool forceSave);
    public delegate void ForceSave(PSGameManager.IGameDataManager manager, bool forceSave);
    public delegate void DayChange(int dayChangeCount);
    public delegate void OnAllEntitiesInited(params object[] args);
    public delegate void OnStartEntitiesSync(params object[] args);
    public delegate void OnAllEntitiesSynced(params object[] args);
    public delegate void OnLoginFlowComplete(params object[] args);
    public delegate void OnAllEntititesRead(params object[] args);
    public delegate void OnAllEntitiesReset(params object[] args);
    public delegate void OnPeriodicUpdate(params object[] args);
    public delegate void OnBlockGameManagerEvents(params object[] args);

    /// <summary>
    /// These are public static fields rather than events, so assigning one with = drops every
    /// earlier subscriber.
    /// </summary>
    public static LoadContentOnAction loadContentOnAction;
    public static RegisterConnection registerConnection;
    public static SyncToServer OnSyncToServer;
    public static ForceSave OnForceSave;
    public static OnAllEntitiesInited onAllEntitiesInited;
    public static OnStartEntitiesSync onStartEntitiesSync;
    public static OnAllEntitiesSynced onAllEntitiesSynced;
    public static OnLoginFlowComplete onLoginFlowComplete;
    public static OnAllEntititesRead onAllEntititesRead;
    public static OnAllEntitiesSynced onAllEntitiesReset;
    public static OnPeriodicUpdate onPeriodicUpdate;
    public static OnBlockGameManagerEvents onBlockGameManagerEvents;
    /// <summary>
    /// Private, so outside code can only add or remove handlers and never overwrite the list.
    /// </summary>
    private static DayChange _onDayChange;

    public static void RaiseLoadContent(PSGameUtil.LoadContentActionType action) {
        if (loadContentOnAction != null) {
            loadContentOnAction(action);
        }
    }
    
    public static void RaiseAddConnection(string controller, string actionController, PSGameManager.IGameDataManager manager) {
        if (registerConnection != null) {
            registerConnection(controller, actionController, manager);
        }
    }

    /// <summary>
    /// Fires only when a manager is given or forceSave is set, and a call with neither does
    /// nothing. With forceSave and no manager, subscribers receive null.
    /// </summary>
    public static void RaiseSyncToServer(PSGameManager.IGameDataManager manager = null, bool forceSave=false) {
        if (manager != null || forceSave) {
            OnSyncToServer?.Invoke(manager, forceSave);
        }
    }

    /// <summary>
    /// Uses the same gate as RaiseSyncToServer: a null manager reaches subscribers only when
    /// forceSave is true.
    /// </summary>
    public static void RaiseForceSave(PSGameManager.IGameDataManager manager = null, bool forceSave=false) {
        if (manager != null || forceSave) {
            OnForceSave?.Invoke(manager, forceSave);
        }
    }

    /// <summary>
    /// The args array is passed through unchanged, so a call with no arguments sends a zero-length
    /// array, not null.
    /// </summary>
    public static void RaiseOnAllEntitiesInited(params object[] args) {
        if (onAllEntitiesInited != null) {
            onAllEntitiesInited(args);
        }
    }

    public static void RaiseOnStartEntitiesSync(params object[] args) {
        if (onStartEntitiesSync != null) {
            onStartEntitiesSync(args);
        }
    }

    public static void RaiseOnAllEntitiesSynced(params object[] args) {
        if (onAllEntitiesSynced != null) {
            onAllEntitiesSynced(args);
        }
    }

    public static void RaiseOnLoginFlowComplete(params object[] args) {
        if (onLoginFlowComplete != null) {
            onLoginFlowComplete(args);
        }
    }

    public static void RaiseOnAllEntitiesRead(params object[] args) {
        if (onAllEntititesRead != null) {
            onAllEntititesRead(args);
        }
    }

    public static void RaiseOnAllEntitiesReset(params object[] args) {
        if (onAllEntitiesReset != null) {
            onAllEntitiesReset(args);
        }
    }

    public static void RaiseOnPeriodicUpdate(params object[] args) {
        if (onPeriodicUpdate != null) {
            onPeriodicUpdate(args);
        }
    }

    public static void RaiseOnBlockGameManagerEvents(params object[] args) {
        if (onBlockGameManagerEvents != null) {
            onBlockGameManagerEvents(args);
        }
    }

    /// <summary>
    /// Does nothing when no handler is registered.
    /// </summary>
    public static void RaiseDayChange(int dayChange) {
        _onDayChange?.Invoke(dayChange);
    }
    /// <summary>
    /// Adding the same handler twice makes it run twice per raise, and removing it once leaves one
    /// copy.
    /// </summary>
    public static void RegisterForDayChange(DayChange dayChange) {
        _onDayChange += dayChange;
    }

    public static void UnregisterFromDayChange(DayChange dayChange) {
        _onDayChange -= dayChange;
    }
}
