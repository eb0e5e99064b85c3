/*
 * Holds the device tracking id and the org and game identifiers, which have built-in defaults and
 * are persisted together in "userData.dat". Base62 converts between non-negative ints and strings
 * over its 62-character table. The TrackingId getter creates the id on first read from two random
 * base-62 parts, queues an install record through MediationTrack and saves. SetGameData replaces
 * the four identifiers and saves at once. Without the external setup, TrackingId is always empty
 * and loading and saving are skipped.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class Base62
{
    private const string Table = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public static int ToBase10(string num)
    {
        int len = num.Length;
        int res = 0;
        for (int i = 0; i < len; i++)
        {
            // Horner's rule: the total so far is multiplied by 62 and each digit's table index is
            // added; e.g. "21" gives 62*2 + 1 = 125.
            res = 62 * res + Table.IndexOf(num[i]);
        }

        return res;
    }

    public static string ToBase62(int num)
    {
        // Builds the digits from least significant upward, prepending each; e.g. 125 gives
        // remainder 1 ("1"), then n = 2 gives "21", and 0 gives "0".
        int rem = num % 62;
        string base62 = Table[rem] + "";
        int n = (int) Math.Floor((double) num / 62);
        while (n > 0)
        {
            rem = n % 62;
            n = (int) Math.Floor((double) n / 62);
            base62 = Table[rem] + base62;
        }

        return base62;
    }
}

public abstract class UserCreation
{
    private static string _trackingId = "";

    /// <summary>
    /// The defaults hold until Load or SetGameData replaces them.
    /// </summary>
    private static string _orgId = "13"; // default org id

    private static string _orgKey = "beltarix"; // default org name

    private static string _gameId = "13003"; // default game id

    private static string _gameKey = "igroc"; // default game key

    public static string TrackingId
    {
        get
        {
            if (!MediationHandler.Instance.UseExternalSetup)
            {
                return "";
            }
            CheckAndGenerateTrackingRefId();
            return _trackingId;
        }
    }

    public static string OrgId
    {
        get
        {
            return _orgId;
        }
    }

    public static string OrgKey
    {
        get
        {
            return _orgKey;
        }
    }

    public static string GameId
    {
        get
        {
            return _gameId;
        }
    }

    public static string GameKey
    {
        get
        {
            return _gameKey;
        }
    }

    public static void Init()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        Load();
    }

    #region Saving and Loading

    private static void Load()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        string saveString = AdUtils.LoadTextFromFile("userData.dat");

        if (string.IsNullOrEmpty(saveString))
        {
            return;
        }

        JSONObject j = new JSONObject(saveString);

        // A present save overwrites all five values, defaults included.
        _trackingId = j.GetField("tId").str;
        _orgId = j.GetField("oId").str;
        _orgKey = j.GetField("oKey").str;
        _gameId = j.GetField("gId").str;
        _gameKey = j.GetField("gKey").str;
        
        if (AdUtils.IsStagingEnvironment())
        {
            Debug.Log("Mediation: UserCreation load: " + _trackingId + " " + _orgId + " " + _orgKey + " " + _gameId + " " + _gameKey);
        }
    }

    private static void Save()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        JSONObject j = new JSONObject();
        j.AddField("tId", _trackingId);
        j.AddField("oId", _orgId);
        j.AddField("oKey", _orgKey);
        j.AddField("gId", _gameId);
        j.AddField("gKey", _gameKey);
        AdUtils.WriteTextToFile("userData.dat", j.Print(false));

        if (AdUtils.IsStagingEnvironment())
        {
            Debug.Log("Mediation: UserCreation save");
        }
    }

    #endregion

    /* TrackingId generation */
    private static void CheckAndGenerateTrackingRefId()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        if (!string.IsNullOrEmpty(_trackingId))
        {
            return;
        }

        // _trackingId is set before the install event is queued, so TrackCounter's read of
        // TrackingId returns this id instead of generating again; e.g. random parts 125 and 0 give
        // "21-0".
        _trackingId = Base62.ToBase62(AdUtils.GetRandomIntInRange(0, 916132831)) + "-" +
                      Base62.ToBase62(AdUtils.GetRandomIntInRange(0, 14776335));

        // fire a session based event to let server know, a new device is created
        Tracking t = new Tracking();
        t.K = "install";
        t.P = "";
        t.C = "";
        t.O = "";
        t.F = "";
        t.G = "";
        t.S = "";
        MediationTrack.Instance.TrackCounter(t);
        // Saves the new id together with the current org and game values.
        Save();
    }

    public static void SetGameData(string orgId, string orgKey, string gameId, string gameKey)
    {
        _orgId = orgId;
        _orgKey = orgKey;
        _gameId = gameId;
        _gameKey = gameKey;
        // The current tracking id is written alongside, whatever its value.
        Save();
    }
}
