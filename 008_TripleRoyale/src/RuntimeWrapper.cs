using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds remote runtime settings as string fields in one shared JSON object. It refreshes them on a
/// repeating timer and when the connection returns, and saves them with the other game data.
/// </summary>
public class RuntimeWrapper : BaseGameDataManager
{
	public delegate void RuntimeAction(params object[] args);

	private const int _RUNTIME_SYNC_INTERVAL = 60;

	private RuntimeAction PostRuntimeSync;

	private static long lastUpdate = 0;

    private static JSONObject runtimeJson = new JSONObject();

    private Action _onRuntimeRefresh;

    private int _syncInterval;

    private static RuntimeWrapper _instance;

    public static void RegisterForRuntimeRefresh(Action action)
    {
        Instance._onRuntimeRefresh += action;
    }

    public static void UnregisterForRuntimeRefresh(Action action)
    {
        Instance._onRuntimeRefresh -= action;
    }

    /// <summary>
    /// Created on first access. Creating it starts the repeating sync and the connectivity
    /// listener, so the first read of any runtime setting also starts syncing.
    /// </summary>
    public static RuntimeWrapper Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new RuntimeWrapper(_RUNTIME_SYNC_INTERVAL);
            }

            return _instance;
        }
    }

    private RuntimeWrapper(long syncDuration) : base(syncDuration)
    {
        // The returned handle is the only way to stop the repeat later.
        _syncInterval = TimeManager.Instance.RegisterForRepeatInvoke(syncDuration, TriggerNormalSync);
        ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChange;
    }

    ~RuntimeWrapper()
    {
        TimeManager.Instance.UnregisterForRepeatInvoke(_syncInterval);
    }

    public override JSONObject SaveContent(int index)
    {
        JSONObject json = base.SaveContent(index);
        json.AddField("runtime", runtimeJson);
        json.AddField("lastUpdate", lastUpdate);

        return json;
    }

    public override void RestoreContent(JSONObject obj, int index)
    {
        base.RestoreContent(obj, index);
        if (PSUtil.IsJsonObjectNull(obj))
        {
            return;
        }

        runtimeJson = obj.GetField("runtime");
        // When the stored timestamp cannot be parsed, lastUpdate becomes 0. That makes the next
        // connection gain start a sync.
        long.TryParse(obj.GetField("lastUpdate").str, out lastUpdate);
        PostLoad();
    }

    public override JSONObject ResetContent()
    {
        // Only lastUpdate is cleared here; runtimeJson keeps its values until the next download or
        // restore.
        base.ResetContent();
        JSONObject json = new JSONObject();
        lastUpdate = 0;
        return json;
    }

    public override void SyncToServer(bool forceSync = false)
    {
        // A forced sync skips the CheckForSync check. Timer and reconnect syncs always pass true.
        if (CheckForSync() || forceSync)
        {
            base.SyncToServer(forceSync);

            ConnectionWrapper.Conn.DownloadSmallFile("https://config.example/misc_web_server/configs/staging/runtimes/ts/current/config.json",
                HandleServerResponse, HandleServerResponseOnFailure);
        }
    }

    public override void HandleServerResponse(string data)
    {
        base.HandleServerResponse(data);
        RespHandler(data);

        PSJobManager.RaiseManagerSyncComplete(this);
    }

    private void HandleServerResponseOnFailure(string error)
    {
        Debug.LogError("Error in Runtime file download: " + error);
        // Only the base handler sees the empty data, so the stored settings and lastUpdate stay
        // unchanged after a failed download.
        base.HandleServerResponse(string.Empty);
        PSJobManager.RaiseManagerSyncComplete(this);
    }

    private void OnInternetConnectivityChange(bool internetConnected)
    {
        // A lastUpdate of 0 means no config has been received or restored yet. Only in that case
        // does a reconnect start an extra sync.
        if (lastUpdate == 0 && internetConnected)
        {
            TriggerNormalSync();
        }
    }

    private void TriggerNormalSync()
    {
        PrireBexEvents.RaiseSyncToServer(this, true);
    }

    void RespHandler(string dataStr)
    {
        if (string.IsNullOrEmpty(dataStr))
        {
            return;
        }
        var json = new JSONObject(dataStr, -2, false, false);
        // "lu" is stored as the new lastUpdate. A non-zero value stops the sync on reconnect.
        lastUpdate = json.GetField("lu").i;
        
        // "r" holds "key,value" pairs separated by ';'. For example, "a,1;b,2" sets a="1" and
        // b="2". Keys not in the download keep their old values.
        var entries = json.GetField("r").str.Split(new[]{";"}, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < entries.Length; i++)
        {
            if (!string.IsNullOrEmpty(entries[i]))
            {
                // Each entry must contain a comma, or reading pair[1] throws. Text after a second
                // comma is dropped.
                var pair = entries[i].Split(new[]{","}, StringSplitOptions.None);
                runtimeJson.SetField(pair[0], pair[1]);
            }
        }
        // The save comes before listeners are told, so the stored copy already matches what they
        // will read.
        PSGameUtil.RequestSaveContent(this, false);
        PostRuntimeSync?.Invoke(lastUpdate);
        _onRuntimeRefresh?.Invoke();
    }

    /// <summary>
    /// Returns the value of the runtime string
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetRuntimeString(string key)
    {
        if (runtimeJson.HasField(key))
        {
            // All values are stored as strings; the typed getters below convert from this.
            return runtimeJson.GetField(key).str;
        }

        return string.Empty;
    }

    /// <summary>
    /// Convert the Runtime string to the Data type specified and returns it
    /// </summary>
    /// <param name="key">Key of the Runtime to be retrieved</param>
    /// <param name="defaultValue">Default value if the key does not exist</param>
    /// <typeparam name="T">Data type to which it needs to be converted</typeparam>
    public static T GetRuntimeValue<T>(string key, T defaultValue = default)
    {
        T returnValue;
        var strVal = GetRuntimeString(key);
        // A missing key and an empty value both return defaultValue.
        if (string.IsNullOrEmpty(strVal))
        {
            returnValue = defaultValue;
        }
        else
        {
            try
            {
                // Conversion uses the current culture, so decimal separators in the downloaded
                // value must match it.
                returnValue = (T)Convert.ChangeType(strVal, typeof(T));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message+" key: "+key);
                returnValue = defaultValue;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Converts the Runtime string into a list of the specified data type and returns it. The Runtime string is split by a ':' character to convert it into a list
    /// </summary>
    /// <param name="key">Key of the Runtime to be retrieved</param>
    /// <param name="defaultValue">Default value if the key does not exist</param>
    /// <typeparam name="T">Data tye to which it needs to be converted</typeparam>
    public static List<T> GetRuntimeAsList<T>(string key, string defaultValue = "")
    {
        var resultList = new List<T>();
        var runtimeVal = GetRuntimeString(key);
        
        // defaultValue is used only when the key is missing or empty, never when an item fails to
        // parse.
        if (runtimeVal.Equals(string.Empty))
            runtimeVal = defaultValue;
        
        if (!string.IsNullOrEmpty(runtimeVal))
        {
            // For example, "3:5:8" as int gives [3,5,8]. Empty items from "3::8" are skipped.
            var arr = runtimeVal.Split(new[]{":"}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arr.Length; i++)
            {
                if (!string.IsNullOrEmpty(arr[i]))
                {
                    try
                    {
                        var val = (T)Convert.ChangeType(arr[i], typeof(T));
                        resultList.Add(val);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Error parsing runtime "+key+" as List e="+e.Message);
                        // A single bad item empties the whole list instead of returning a partial
                        // one.
                        resultList.Clear();
                        break;
                    }
                }
            }
        }
        return resultList;
    }

    /// <summary>
    /// Converts the Runtime sting into a Key Value converted of the specified data type and returns it. The Runtime string is split by a ':' character into entries, and each entry is split by a '-' character for the key-value pair
    /// </summary>
    /// <param name="key">Key of the Runtime to be retrieved</param>
    /// <typeparam name="TKey">Data type for Key</typeparam>
    /// <typeparam name="TValue">Data type for Value</typeparam>
    public static Dictionary<TKey, TValue> GetRuntimeAsKeyValue<TKey, TValue>(string key)
    {
        var resultDict = new Dictionary<TKey, TValue>();
        var runtimeVal = GetRuntimeString(key);

        if (!string.IsNullOrEmpty(runtimeVal))
        {
            var arr = runtimeVal.Split(new[]{":"}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arr.Length; i++)
            {
                if (!string.IsNullOrEmpty(arr[i]))
                {
                    // For example, "1-5:2-7" gives {1:5, 2:7}. An entry that does not split into
                    // exactly two parts, such as a negative number, is skipped silently. For a
                    // repeated key, the last entry wins.
                    var valueArray = arr[i].Split('-');
                    if (valueArray.Length == 2)
                    {
                        try
                        {
                            var valKey = (TKey)Convert.ChangeType(valueArray[0], typeof(TKey));
                            var valVal = (TValue)Convert.ChangeType(valueArray[1], typeof(TValue));
                            resultDict[valKey] = valVal;
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Error parsing runtime "+key+" as Dictionary e="+e.Message);
                            // A failed conversion discards every pair, including pairs parsed
                            // earlier.
                            resultDict.Clear();
                            break;
                        }
                    }
                }
            }
        }
        return resultDict;
    }

    /// <summary>
    /// overriden Initialize method.
    /// Registers the post runtime sync callback, then calls the base implementation
    /// </summary>
    public override void Initialize()
    {
        // The callback is added before base.Initialize so it is in place for any sync that starts
        // during initialization.
        PostRuntimeSync += OnPostRuntimeSync;
        base.Initialize();
    }

    #region Specific Event Registration

    private void OnPostRuntimeSync(params object[] arr)
    {
    }

    #endregion
}
