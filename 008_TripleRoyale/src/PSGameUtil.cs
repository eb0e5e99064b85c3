/*
 * Holds the static registry that links each data manager to its save files and load timing, plus
 * the queues of pending save and sync requests. Managers register through MapComponentToContent
 * under their type name. RequestSaveContent and RequestedSyncToServer enqueue those names, and
 * PSGameManager later drains them through CompleteSaveContent and CompleteSyncContent. Forced
 * requests skip the queues and raise PrireBexEvents that PSGameManager handles directly.
 * Initialize must run before any registration, and PSGameManager.Awake calls it.
 */
using common_infra.Unity;
using Google.Play.Common;
using ObsaRio;
using ObsaRio.AssetManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static PSGameManager;
using Random = UnityEngine.Random;

public class PSGameUtil
{
    public enum LoadContentActionType
    {
        OnGameLoad, //Onload of the screen
        OnClick, // When the button is clicked
        OnAnimationComplete //When animation is complete
    }

    public enum ProfileType
    {
        LoadOnStart, //Onload of the screen
        LoadOnClick //on Click of icon
    }

    /// <summary>
    /// One entry per registered manager, holding its file list and load timing. FirstReadComplete
    /// starts false, and SavePlayerContent leaves the manager out of saves until it becomes true.
    /// </summary>
    public class ComponentTypeRegistry
    {
        private IGameDataManager _gameDataManager;
        private LoadContentActionType _actionType;
        private List<string> _fileNames;
        private bool _firstReadComplete;

        public LoadContentActionType ActionType
        {
            get
            {
                return _actionType;
            }
            set
            {
                _actionType = value;
            }
        }

        public IGameDataManager GameDataManager
        {
            get
            {
                return _gameDataManager;
            }
            set
            {
                _gameDataManager = value;
            }
        }

        public List<string> FileNames
        {
            get
            {
                return _fileNames;
            }
            set
            {
                _fileNames = value;
            }
        }

        public bool FirstReadComplete
        {
            get
            {
                return _firstReadComplete;
            }
            set
            {
                _firstReadComplete = value;
            }
        }

        public ComponentTypeRegistry(IGameDataManager _manager,
                                    List<string> fileNames,
                                    LoadContentActionType actionType = LoadContentActionType.OnGameLoad)
        {
            _fileNames = fileNames;
            _gameDataManager = _manager;
            _actionType = actionType;
            _firstReadComplete = false;
        }
    }
    /// <summary>
    /// Keyed by the manager's type name, so only the first manager of a given class is kept.
    /// </summary>
    public static Dictionary<string, ComponentTypeRegistry> RegisteredManagers;

    /// <summary>
    /// The union of every registered manager's file names, with each name listed once.
    /// </summary>
    public static List<string> registeredFilesToRead;

    /// <summary>
    /// Both queues hold type names and never contain the same name twice, because enqueuing checks
    /// Contains first.
    /// </summary>
    public static Queue<string> RequestedSaves;
    public static Queue<string> RequestedSyncs;

    /// <summary>
    /// Set to true by RequestForceSaveAll; in this class only Initialize sets it back to false.
    /// </summary>
    public static bool forceSaveAll;

    public static void LoggerUtil(string LogType, string LogMessage)
    {
    }

    /// <summary>
    /// Wraps the message in Unity rich-text color tags so it shows red in the console.
    /// </summary>
    public static void LoggerError(string LogType, string LogMessage)
    {
        Debug.Log("<color=red>" + LogType + ":" + LogMessage + "</color>");
    }


    /// <summary>
    /// Replaces all collections, so calling it again drops every registration and pending request.
    /// </summary>
    public static void Initialize()
    {
        RegisteredManagers = new Dictionary<string, ComponentTypeRegistry>();

        registeredFilesToRead = new List<string>();

        RequestedSaves = new Queue<string>();
        RequestedSyncs = new Queue<string>();

        forceSaveAll = false;
    }

    /// <summary>
    /// Registers the connection mapping, adds the files to registeredFilesToRead, then records the
    /// manager. A repeated type name is only logged. Its connection registration and file names
    /// from that call still stay added.
    /// </summary>
    public static void MapComponentToContent(IGameDataManager manager, List<string> fileNames,
                                                LoadContentActionType actionType = LoadContentActionType.OnGameLoad,
                                                string controller = "none",
                                                string actionController = "none")
    {
        string compString = manager.GetType().Name;

        if (ConnectionWrapper.Conn != null)
        {
            ConnectionWrapper.Conn.RegisterConnection(controller, actionController, manager);
        }

        foreach (string fileName in fileNames)
        {
            if (!registeredFilesToRead.Contains(fileName))
            {
                registeredFilesToRead.Add(fileName);
            }
        }
        ComponentTypeRegistry registeredManager = new ComponentTypeRegistry(manager, fileNames, actionType);

        if (!RegisteredManagers.ContainsKey(compString))
        {
            RegisteredManagers.Add(compString, registeredManager);
        }
        else
        {
            LoggerUtil("MapComponentToContent", "Trying to add managers again?");
        }
    }

    /// <summary>
    /// Finds an entry by reference equality through a linear scan, returning null for an
    /// unregistered manager.
    /// </summary>
    public static ComponentTypeRegistry GetRegisteredManager(IGameDataManager manager)
    {
        foreach (KeyValuePair<string, ComponentTypeRegistry> pair in RegisteredManagers)
        {
            if (pair.Value.GameDataManager == manager)
            {
                return pair.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Ignores unregistered managers and names already queued.
    /// </summary>
    public static void RequestedSyncToServer(IGameDataManager gameDataManager)
    {
        if (GetRegisteredManager(gameDataManager) != null && !RequestedSyncs.Contains(gameDataManager.GetType().Name))
        {
            RequestedSyncs.Enqueue(gameDataManager.GetType().Name);
        }
    }

    /// <summary>
    /// Raises the sync event without a manager. PSGameManager.DoForceCloudSync then drains the sync
    /// queue and does not force every manager.
    /// </summary>
    public static void RequestForceSyncAll()
    {
        PrireBexEvents.RaiseSyncToServer(forceSave: true);
    }

    /// <summary>
    /// Throws InvalidOperationException on an empty queue; the draining loops check Count first.
    /// </summary>
    public static string CompleteSyncContent()
    {
        return RequestedSyncs.Dequeue();
    }

    /// <summary>
    /// With the force flag, the queue is bypassed and this manager is saved immediately through the
    /// force-save event.
    /// </summary>
    public static void RequestSaveContent(IGameDataManager gameDataManager, bool forceSave = false)
    {
        if (forceSave)
        {
            PrireBexEvents.RaiseForceSave(gameDataManager, true);
        }
        else
        {
            if (GetRegisteredManager(gameDataManager) != null && !RequestedSaves.Contains(gameDataManager.GetType().Name))
            {
                RequestedSaves.Enqueue(gameDataManager.GetType().Name);
            }
        }
    }

    /// <summary>
    /// With no manager and the force flag, DoForceLocalSync saves every registered manager with
    /// synchronous writes.
    /// </summary>
    public static void RequestForceSaveAll()
    {
        forceSaveAll = true;
        PrireBexEvents.RaiseForceSave(forceSave: true);
    }

    public static string CompleteSaveContent()
    {
        return RequestedSaves.Dequeue();
    }

    /// <summary>
    /// Builds names from zero upward. For example, 3 and "save_" give save_0.dat, save_1.dat and
    /// save_2.dat; zero or a negative count gives an empty list.
    /// </summary>
    public static List<string> BuildFileListPerScript(int maxNoOfFiles, string filePrefixName)
    {
        List<string> fileIndex = new List<string>();

        for (int noOfFiles = 0; noOfFiles < maxNoOfFiles; noOfFiles++)
        {
            fileIndex.Add(filePrefixName + noOfFiles + ".dat");
        }
        return fileIndex;
    }

    /// <summary>
    /// The counter in the key selector groups consecutive entries in enumeration order. For
    /// example, 5 entries with maxGrouping 2 get keys 0,0,1,1,2, giving groups of 2, 2 and 1. A
    /// maxGrouping of zero throws DivideByZeroException.
    /// </summary>
    public static List<Dictionary<string, string>> GetImageDictionarySplit(Dictionary<string, string> imageDictionary, int maxGrouping)
    {
        int count = 0;
        return imageDictionary.GroupBy(x => count++ / maxGrouping).Select(g => g.ToDictionary(h => h.Key, h => h.Value)).ToList();
    }

    /// <summary>
    /// Removes keys from the passed dictionary in place and returns that same instance.
    /// </summary>
    public static Dictionary<string, string> RemoveOldRefIds(Dictionary<string, string> currentMap)
    {
        HashSet<string> keysToRemove = new HashSet<string>();
        foreach (KeyValuePair<string, string> pair in currentMap)
        {
        }

        foreach (string key in keysToRemove)
        {
            currentMap.Remove(key);
        }
        return currentMap;
    }
}
