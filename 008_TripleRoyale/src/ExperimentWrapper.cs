/*
 * Keeps the player's experiment (A/B variant) allocations as a singleton data manager. It saves
 * and restores them locally, fetches experiment configs from the server, and merges those with the
 * server-stored user variants and the local state. Control enters at three points: RestoreContent,
 * which loads saved data and then applies the hard-coded list; the repeating timer, which raises a
 * sync; and HandleServerResponse, which handles the "sync" and "update" actions. _experimentsMap,
 * keyed by experiment name, is the shared state. _expAllocations queues the names whose variant
 * was newly chosen, so they can be tracked once a sync settles. When a sync finds differences, the
 * whole map is pushed back as name:version:variant entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class ExperimentWrapper : BaseGameDataManager
{
    /// <summary>
    /// The signature used for the post-read, post-sync and post-load callbacks; the code here
    /// always invokes them with no arguments.
    /// </summary>
    public delegate void ExperimentAction(params object[] args);

    ExperimentAction PostExpRead = null;
    ExperimentAction PostExpSync = null;
    ExperimentAction PostExpLoad = null;


    /// <summary>
    /// This value is passed to the base manager and to the repeating timer. It is also the minimum
    /// gap checked before UpdateUserObject pushes allocations without force.
    /// </summary>
    private const int _EXPERIMENT_SYNC_INTERVAL = 60;
    private int _syncInterval;

    /// <summary>
    /// Sets how the userExp field of a sync response is parsed. Initialize sets Delimited, so the
    /// Json path runs only if this value is changed afterwards.
    /// </summary>
    private enum FetchUserExpFormat
    {
        Json,
        Delimited
    };

    /// <summary>
    /// _lastUpdate holds the server's lastUpdate value, which is sent back on each fetch.
    /// _userExpUpdate is the local time of the last accepted sync. _lastUserExperimentsSync is the
    /// time of the last push of allocations.
    /// </summary>
    private long _lastUpdate = 0L;
    private long _userExpUpdate = 0L;
    private long _lastUserExperimentsSync = 0L;
    private FetchUserExpFormat _fetchUserExpFormat;

    private static ExperimentWrapper _instance;
    /// <summary>
    /// The instance is created lazily on first access. Its constructor registers the timer and the
    /// event handler.
    /// </summary>
    public static ExperimentWrapper Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ExperimentWrapper(_EXPERIMENT_SYNC_INTERVAL);
            }

            return _instance;
        }
    }

    /// <summary>
    /// The subscription to the all-entities-read event lets hard-coded allocations happen even when
    /// RestoreContent never runs. The finalizer below unregisters the timer.
    /// </summary>
    private ExperimentWrapper(long syncDuration) : base(syncDuration)
    {
        _syncInterval = TimeManager.Instance.RegisterForRepeatInvoke(syncDuration, new TimeManager.OnTimeComplete(TriggerNormalSync));
        PrireBexEvents.onAllEntititesRead += new PrireBexEvents.OnAllEntititesRead(PerformHardCodedAllocations);
    }

    Dictionary<string,Experiment> _experimentsMap = new Dictionary<string, Experiment>();
    /// <summary>
    /// Holds the SyncId of the user whose sync was last applied. A sync for a different user counts
    /// every experiment as changed.
    /// </summary>
    string _lastSyncedUser = "";
    List<string> _expAllocations = new List<string>();
    string _hardCodedExps;
    string _hardCodedExpsIos;
    /// <summary>
    /// Guards PerformHardCodedAllocations so the hard-coded list is applied at most once per
    /// instance.
    /// </summary>
    bool _hardCodedAllocationsDone;    
    ~ExperimentWrapper()
    {
        TimeManager.Instance.UnregisterForRepeatInvoke(_syncInterval);
    }

    /// <summary>
    /// Reached both from the event and from RestoreContent; whichever comes first does the work,
    /// and later calls return at once. On iPhone the iOS string is used instead, and an empty or
    /// null string decodes to no experiments. An experiment is replaced only when it is missing
    /// locally or held at a different version. A missing one gets a fresh variant, a different
    /// version is reallocated from the old one, and a matching version keeps its existing
    /// allocation.
    /// </summary>
    private void PerformHardCodedAllocations(params object[] args)
    {
        if (_hardCodedAllocationsDone)
        {
            return;
        }
        _hardCodedAllocationsDone = true;
        string hardcodedStr = _hardCodedExps;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            hardcodedStr = _hardCodedExpsIos;
        }

        var hardcodedExps = DecodeExperimentConfig(hardcodedStr);
        for (int i = 0; i < hardcodedExps.Count; i++)
        {
            Experiment expObj = hardcodedExps[i];
            string expName = expObj.ExpName;
            int version = expObj.Version;
            int gaDim = expObj.GaDim;

            // GetExperiment also returns null for a stored experiment that fails CheckAllowed, so
            // such an experiment is treated as missing and allocated again.
            Experiment currentVersion = GetExperiment(expName);
            if (currentVersion == null || currentVersion.Version != version)
            {
                if (currentVersion == null)
                {
                    expObj.AllocateVariant();
                }
                else
                {
                    expObj.ReallocateVariant(currentVersion);
                }
                
                _experimentsMap[expName] = expObj;
                SaveExpAllocationForTracking(expName);
            }
        }

        // Tracks every experiment in the map, not only the ones just added, and then asks for the
        // data to be saved.
        TrackExpAllocation();
        PSGameUtil.RequestSaveContent(_instance);
    }
    /// <summary>
    /// Does nothing until the user has a SyncId. Unless forced, it sends only when
    /// PassesBasicSyncChecks accepts the gap since the last push. The send time is recorded at once
    /// and is recorded again when the server answers "update".
    /// </summary>
    void UpdateUserObject(bool forceUpdate)
    {
        if (string.IsNullOrEmpty(UserWrapper.Instance.SyncId))
        {
            return;
        }
        long currentTimestamp = PSUtil.GetCurrentTimestamp();
        bool syncAllowed = PSUtil.PassesBasicSyncChecks(_lastUserExperimentsSync, _EXPERIMENT_SYNC_INTERVAL);
        
        if (forceUpdate || syncAllowed)
        {
            JSONObject param = new JSONObject();
            param.AddField("userExp", EncodeUserExperiment(_experimentsMap));
            _lastUserExperimentsSync = currentTimestamp;
            ConnectionWrapper.Conn.SendRequest("https://staging.gamebackend.example/ttr/rest", "update", "exp", param);
        }
    }

    private void Reset()
    {
        _lastUpdate = 0L;
        _userExpUpdate = 0L;
        _lastUserExperimentsSync = 0L;
    }

    /// <summary>
    /// Turns each experiment into its own string, keyed by name. SaveContent then joins the pairs
    /// using "[:]" and "[*]" as separators, and Deserialise reverses this on restore.
    /// </summary>
    private static Dictionary<string,string> Serialise(Dictionary<string,Experiment> experimentsMap)
    {
        Dictionary<string, string> saveMap = new Dictionary<string, string>();
        foreach (var pair in experimentsMap)
        {
            saveMap.Add(pair.Key, pair.Value.Serialise());
        }

        return saveMap;
    }

    private static Dictionary<string, Experiment> Deserialise(Dictionary<string,string> dict)
    {
        Dictionary<string, Experiment> experimentsMap = new Dictionary<string, Experiment>();
        foreach (var pair in dict)
        {
            Experiment exp = Experiment.Deserialise(pair.Value);
            experimentsMap.Add(pair.Key, exp);
        }

        return experimentsMap;
    }

    /// <summary>
    /// Returns null until data is loaded or the hard-coded allocations are done, for unknown names,
    /// and for experiments that fail CheckAllowed. Callers treat null as "not in the experiment".
    /// </summary>
    private Experiment GetExperiment(string expName)
    {
        if (ExperimentWrapper.Instance == null)
        {
            return null;
        }
        
        if (!ExperimentWrapper.Instance.IsLoaded && !_hardCodedAllocationsDone)
        {
            Debug.LogError("No experiment data is loaded, returning");
            return null;
        }
        
        if (_experimentsMap.ContainsKey(expName))
        {
            Experiment exp = _experimentsMap[expName];
            if (!exp.CheckAllowed())
            {
                return null;
            }

            // Return null for void experiments - users who have been added to a variant
            // but are not allowed to be a part of experiment (maybe because of user country)
            return exp;
        }

        return null;
    }

    private void SaveExpAllocationForTracking(string expName)
    {
        _expAllocations.Add(expName);
    }

    /// <summary>
    /// Tracks each queued name that still resolves through GetExperiment. A name queued twice is
    /// tracked twice, because the list allows duplicates.
    /// </summary>
    private void TrackExperimentsSaved()
    {
        foreach(string expName in _expAllocations)
        {
            Experiment exp = GetExperiment(expName);
            exp?.TrackExperiment();
        }
    }

    private void TrackExpAllocation()
    {
        foreach (var exp in _experimentsMap)
        {
            exp.Value?.TrackExperiment();
        }
    }

    /// <summary>
    /// Returns 0 whenever GetExperiment gives null, so 0 doubles as the fallback variant.
    /// </summary>
    public int GetChosenVariant(string expName)
    {
        Experiment expObj = GetExperiment(expName);
        int toRet = 0;
        if(expObj != null)
        {
            toRet = expObj.GetChosenVariant();
        }
        
        return toRet;
    }

    /// <summary>
    /// Reads comma-separated user entries. Empty pieces, such as those from a trailing comma, are
    /// skipped, and entries that DecodeFromUser rejects are dropped.
    /// </summary>
    private static List<Experiment> DecodeUserExperiment(string encodedStr)
    {
        var expList = new List<Experiment>();
        if (!string.IsNullOrEmpty(encodedStr))
        {
            var expArr = encodedStr.Split(',');
            foreach (string expStr in expArr)
            {
                if (expStr == "")
                {
                    continue;
                }
                Experiment exp = Experiment.DecodeFromUser(expStr);
                if (exp != null)
                {
                    expList.Add(exp);
                }
            }
        }

        return expList;
    }

    /// <summary>
    /// For example, experiment a at version 3 with variant 1 and experiment b at version 2 with
    /// variant 0 encode as "a:3:1,b:2:0". An empty map returns null, not an empty string.
    /// </summary>
    private static string EncodeUserExperiment(Dictionary<string, Experiment> map)
    {
        string expStr = null;
        foreach (var pair in map)
        {
            Experiment exp = pair.Value;
            string currentEntry = exp.ExpName + ":" + Convert.ToString(exp.Version) + ":" + Convert.ToString(exp.GetChosenVariant());
            if (expStr == null)
            {
                expStr = currentEntry;
            }
            else
            {
                expStr += "," + currentEntry;
            }
        }

        return expStr;
    }

    /// <summary>
    /// Config entries are separated by ';' and each is parsed by DecodeFromConfig; empty and
    /// rejected entries are skipped.
    /// </summary>
    private static List<Experiment> DecodeExperimentConfig(string encodedStr)
    {
        var expList = new List<Experiment>();
        if (!string.IsNullOrEmpty(encodedStr))
        {
            var expArr = encodedStr.Split(';');
            foreach (string expStr in expArr)
            {
                if (expStr == "")
                {
                    continue;
                }
                Experiment exp = Experiment.DecodeFromConfig(expStr);
                if (exp != null)
                {
                    expList.Add(exp);
                }
            }
        }

        return expList;
    }

    /// <summary>
    /// Runs on every timer tick and only raises the sync event. Whether a fetch is sent is then
    /// decided in SyncToServer.
    /// </summary>
    private void TriggerNormalSync()
    {
        PrireBexEvents.RaiseSyncToServer(this);
    }

    /// <summary>
    /// PreSave runs first, and the base fields are written before this manager's own fields.
    /// </summary>
    public override JSONObject SaveContent(int index = 0)
    {
        PreSave();
        JSONObject param = base.SaveContent(index);
        param.AddField("arr", PSUtil.ConvertAnyDictToString(Serialise(_experimentsMap), "[:]", "[*]"));
        param.AddField("lastUpdate", _lastUpdate.ToString());
        param.AddField("userExpUpdate", _userExpUpdate.ToString());
        param.AddField("lastSyncedUser", _lastSyncedUser);
        param.AddField("lastUserExperimentsSync", _lastUserExperimentsSync.ToString());
        return param;
    }

    /// <summary>
    /// The saved map is restored before PerformHardCodedAllocations runs, so hard-coded entries are
    /// compared with the stored versions. PostExpLoad fires only when saved data exists, while
    /// PostExpRead always fires after PostLoad.
    /// </summary>
    public override void RestoreContent(JSONObject obj, int index = 0)
    {
        base.RestoreContent(obj, index);

        if (!PSUtil.IsJsonObjectNull(obj))
        {
            string expListStr = obj.GetField("arr").str;
            _experimentsMap = Deserialise(PSUtil.ConvertStringToStringDictionary(expListStr, "[:]", "[*]"));


            PerformHardCodedAllocations();

            long.TryParse(obj.GetField("lastUserExperimentsSync").str, out _lastUserExperimentsSync);
            _lastSyncedUser = obj.GetField("lastSyncedUser").str;
            long.TryParse(obj.GetField("lastUpdate").str, out _lastUpdate);
            PostExpLoad?.Invoke();
        }
        PostLoad();
        PostExpRead?.Invoke();
    }

    /// <summary>
    /// Clears the three timestamps but leaves _experimentsMap unchanged, and returns an empty JSON
    /// object.
    /// </summary>
    public override JSONObject ResetContent()
    {
        JSONObject param = new JSONObject();
        base.ResetContent();
        Reset();
        return param;
    }

    /// <summary>
    /// Skips the sync when there is no SyncId or a login is in progress. Otherwise the base
    /// CheckForSync decides, unless forceSync is set.
    /// </summary>
    public override void SyncToServer(bool forceSync = false)
    {
        if (UserWrapper.Instance.SyncId == "")
        {
            Debug.LogError("Cannot sync to server with empty refid");
            return;
        }

        if (UserWrapper.Instance.LoginInProgress)
        {
            return;
        }

        bool syncAllowed = CheckForSync();

        if (syncAllowed || forceSync)
        {
            long currentTs = PSUtil.GetCurrentTimestamp();
            JSONObject param = new JSONObject();

            param.AddField("lastUpdate", _lastUpdate.ToString() ?? "");
            param.AddField("userExpUpdate", _userExpUpdate.ToString() ?? "");
            base.SyncToServer(forceSync);
            ConnectionWrapper.Conn.SendRequest("https://staging.gamebackend.example/ttr/rest", "fetch", "exp", param);
        }
        else
        {
            Debug.Log("Not syncing experiment, synced recently and not foce sync");
        }
    }

    /// <summary>
    /// Responses that are empty or fail to parse are recorded as a debug counter and otherwise
    /// ignored.
    /// </summary>
    public override void HandleServerResponse(string data)
    {
        JSONObject response = new JSONObject(data);
        if (response == null || response.IsNull || response.Count <= 0)
        {
            Track.TrackCounter("debug", "", "", "response_error", "Experiment", "", data);
            return;
        }
        string action = response.GetField("a").str;
        bool success = response.GetField("s").b;

        if (action == "sync")
        {
            if (!success)
            {
                return;
            }

            // Captured before the base handler runs, so PostExpLoad can still fire on the very
            // first successful sync.
            bool wasAlreadyLoaded = IsLoaded;
            base.HandleServerResponse(data);
            JSONObject respObject = response.GetField("d");
            string refId = respObject.GetField("refId").str;
            // Drops a response meant for a user other than the current SyncId, for example one
            // sent before the player switched accounts.
            if (refId != UserWrapper.Instance.SyncId)
            {
                Debug.Log("Response received for an old request, rejecting");
                return;
            }

            // Convert.ToInt32 throws when lastUpdate is missing, non-numeric or outside the int
            // range.
            _lastUpdate = Convert.ToInt32(respObject.GetField("lastUpdate").str);
            _userExpUpdate = PSUtil.GetCurrentTimestamp();
            string userExpStr = respObject.GetField("userExp").str;

            if (_fetchUserExpFormat == FetchUserExpFormat.Json)
            {
                // Backslashes are stripped so that escaped JSON parses. The delimited user string
                // is then read from its "Experiment" field.
                userExpStr = userExpStr.Replace("\\","");
                
                JSONObject userExpObj = new JSONObject(userExpStr);

                if (!PSUtil.IsJsonObjectNull(userExpObj))
                {
                    userExpStr = userExpObj.GetField("Experiment").str;
                }
            }

            // Maps "name_version" to the variant the server holds for this user; for example, a at
            // version 3 becomes key "a_3". A duplicate name and version in the user string makes
            // Add throw.
            var userExperimentMap = new Dictionary<string, int>();
            if (!string.IsNullOrEmpty(userExpStr))
            {
                List<Experiment> expList = DecodeUserExperiment(userExpStr);
                for(int i=0; i< expList.Count; i++)
                {
                    Experiment expObj = expList[i];
                    string key = expObj.ExpName + "_" + expObj.Version;
                    userExperimentMap.Add(key, expObj.ChosenVariant);
                }
            }

            bool expSyncFailed = false;

            List<string> synedExpNames = new List<string>();
            
            // Each server config is resolved in this order. A stored user variant for the same
            // name and version wins. Next, a local copy at the same version keeps its variant. A
            // local copy with a negative version is kept as it is. An older local version is
            // reallocated. Anything else, including a local version newer than the server's, gets
            // a fresh allocation.
            var expList2 = DecodeExperimentConfig(respObject.GetField("exp").str);
            for(int i=0;i< expList2.Count; i++)
            {
                Experiment expObj = expList2[i];
                string expName = expObj.ExpName;
                int version = expObj.Version;
                int gaDim = expObj.GaDim;
                
                synedExpNames.Add(expName);
                Experiment currentVersion = GetExperiment(expName);
                
                bool newVariantAlloced = false;
                
                string key = expName + "_" + Convert.ToString(version);
                if (userExperimentMap.ContainsKey(key))
                {
                    expObj.AssignVariant(userExperimentMap[key]);
                }
                else if (currentVersion != null && currentVersion.Version == version)
                {
                    expObj.AssignVariant(currentVersion.GetChosenVariant());
                    newVariantAlloced = true;
                }
                else if (currentVersion != null && currentVersion.Version < 0)
                {
                    expObj = currentVersion;
                }
                else if (currentVersion != null && currentVersion.Version < version)
                {
                    expObj.ReallocateVariant(currentVersion);
                    newVariantAlloced = true;
                }
                else
                {
                    expObj.AllocateVariant();
                    newVariantAlloced = true;
                }
                
                if (newVariantAlloced)
                {
                    SaveExpAllocationForTracking(expName);
                }

                // diffExp stays false only when three things hold: the user is the same as at the
                // last sync, the local copy has the same version, and the server already stored a
                // variant for name_version. Any other experiment marks the whole sync as needing a
                // push.
                bool diffExp = true;

                if (refId == _lastSyncedUser && _experimentsMap.ContainsKey(expName))
                {
                    if(_experimentsMap[expName].Version == version)
                    {
                        diffExp = false;
                    }
                    if(!userExperimentMap.ContainsKey(key))
                    {
                        Debug.Log("not found key " + key);
                        diffExp = true;
                    }
                }
                
                expSyncFailed |= diffExp;
                _experimentsMap[expName] = expObj;
            }

            // The keys are copied first because removing from a Dictionary while enumerating it
            // throws. Experiments missing from the server config, including hard-coded ones, are
            // dropped.
            List<string> expKeys = new List<string>();
            foreach (var expPair in _experimentsMap)
            {
                expKeys.Add(expPair.Key);
            }
            foreach(string key in expKeys)
            {
                if (!synedExpNames.Contains(key))
                {
                    _experimentsMap.Remove(key);
                }
            }

            // On any difference, every experiment is tracked and the allocations are pushed with
            // force; the queue is left as it is. Otherwise only the queued names are tracked, and
            // the queue is cleared.
            if (expSyncFailed)
            {
                TrackExpAllocation();
                UpdateUserObject(true);
            }
            else
            {
                TrackExperimentsSaved();
                _expAllocations.Clear();
            }
            
            if (expSyncFailed || !wasAlreadyLoaded)
            {
                PostExpLoad?.Invoke();
            }

            // Records which user this sync applied to, saves, and then notifies the job manager
            // and the sync listeners.
            _lastSyncedUser = UserWrapper.Instance.SyncId;
            PSGameUtil.RequestSaveContent(this);
            PSJobManager.RaiseManagerSyncComplete(this);
            PostExpSync?.Invoke();
        }
        else if (action == "update")
        {
            // The server has accepted a pushed update, so the push time is refreshed and saved.
            _lastUserExperimentsSync = PSUtil.GetCurrentTimestamp();
            PSGameUtil.RequestSaveContent(this);
        }
    }

    public void RegisterForExperimentSyncCallback(ExperimentAction action)
    {
        PostExpSync += action;
    }

    /// <summary>
    /// Sets the parsing format and the hard-coded config strings, and subscribes
    /// OnExperimentsSynced, all before the base initialization runs.
    /// </summary>
    public override void Initialize()
    {
        _fetchUserExpFormat = FetchUserExpFormat.Delimited;
        _hardCodedExps = "hint_system:-6:100:1:1:[0.00,1.00];level1_ftue:-6:100:1:1:[1.00,0.00,0.00];auto_play:-6:100:1:1:[0.50,0.50,0.00];tile_rack_pos:-4:100:1:1:[1.00,0.00];game_bg_tint:-3:100:1:1:[0.00,0.00,1.00];level_outro:-2:100:1:1:[0.00,1.00];chapter_content:-2:100:1:1:[1.00,0.00]";
        _hardCodedExpsIos = string.Empty;
        PostExpSync += OnExperimentsSynced;
        base.Initialize();
    }

    /// <summary>
    /// After each sync, tags the crash reporter with every experiment name and the variant chosen
    /// for it.
    /// </summary>
    void OnExperimentsSynced(params object[] args)
    {
        foreach (KeyValuePair<string, Experiment> expPair in _experimentsMap)
        {
            Core.SentryManager.SetCustomTags(expPair.Key, expPair.Value.ChosenVariant.ToString());
        }
    }
}
