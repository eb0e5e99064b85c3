/*
 * Shared static helpers for the mediation code. They cover Unix-second time math, delimiter-based
 * conversion between lists, dictionaries and strings, text files under
 * Application.persistentDataPath, JSON download with UnityWebRequest, and cached platform lookups.
 * ConvertAnyDictToString joins its entries through ConvertStringListToString, and
 * ConvertStringToStringDictionary splits them back through ConvertStringToStringList, so both
 * sides use the same "[*]" and "[:]" delimiters by default. The cached state is _versionCode,
 * _client and _pathPrefix, which are filled on first use. IsStagingEnvironment and FireInternalLog
 * read MediationHandler.Instance.AppSessionConfigInstance, so that instance must exist before
 * either is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IronSourceAdQualitySDK;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

// Contains common util functions
public static class AdUtils
{
    /// <summary>
    /// A single shared generator behind GetRandomIntInRange. It is public, so other code can draw
    /// from the same sequence.
    /// </summary>
    public static readonly System.Random RandomObj = new System.Random();
    /// <summary>
    /// Zero means not yet resolved, so on platforms other than Android or iOS the lookup runs again
    /// on every call and keeps returning 0.
    /// </summary>
    private static int _versionCode;
    /// <summary>
    /// Minus one marks the client id as not yet computed, because 0 is a valid value
    /// (CLIENT_ANDROID).
    /// </summary>
    private static int _client = -1;

    private static readonly System.DateTime Epoch = new System.DateTime(
        1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

    // Gets whether current environment is a production environment
    public static bool IsProductionEnvironment()
    {
        return true;
    }

    // Gets whether current environment is a staging environment
    public static bool IsStagingEnvironment()
    {
        // True only when the session config's Env equals "staging".
        return MediationHandler.Instance.AppSessionConfigInstance.Env == MediationConstants.STAGING;
    }

    // Tells whether a log should be fired it internal log process
    public static bool FireInternalLog(bool testFlag)
    {
        // Both conditions must hold: a true testFlag outside staging still returns false.
        return IsStagingEnvironment() && testFlag;
    }

    // Gets current timestamp
    public static long GetCurrentTimestamp()
    {
        // Convert.ToInt64 on a double rounds to the nearest integer instead of truncating, so 10.6
        // elapsed seconds becomes 11.
        return System.Convert.ToInt64((System.DateTime.UtcNow - Epoch).TotalSeconds);
    }

    // Gets number of seconds current timezone is ahead/behind UTC
    public static double GetTimeDifferenceFromUtc()
    {
        // The offset includes daylight saving. For example, UTC+05:30 gives 19800.
        System.TimeSpan currentDateTimeOffset = System.DateTimeOffset.Now.Offset;
        return currentDateTimeOffset.TotalSeconds;
    }

    // Gets user cohort (age of app in days post first install)
    // userInstallTime = user's install time in UTC in seconds
    public static int GetUserCohort(long userInstallTime)
    {
        // FromUnixTimeSeconds yields offset zero, so both dates are cut to midnight UTC. The
        // cohort counts UTC calendar-day boundaries crossed, not full 24-hour spans. An install at
        // 23:00 UTC checked at 01:00 UTC the next day gives 1.
        System.DateTimeOffset installDateTime =
            System.DateTimeOffset.FromUnixTimeSeconds(userInstallTime);
        System.DateTimeOffset installDate = new System.DateTimeOffset(
            installDateTime.Year, installDateTime.Month, installDateTime.Day,
            0, 0, 0, installDateTime.Offset);
        System.DateTimeOffset currentDateTime = System.DateTimeOffset.FromUnixTimeSeconds(
            GetCurrentTimestamp());
        System.DateTimeOffset currentDate = new System.DateTimeOffset(
            currentDateTime.Year, currentDateTime.Month, currentDateTime.Day,
            0, 0, 0, currentDateTime.Offset);
        // The midnight difference is always a whole multiple of 86400, so Floor only turns the
        // double into a whole number. Abs makes an install time in the future count as positive
        // days too.
        return (int) System.Math.Abs(System.Math.Floor(
            (currentDate.ToUnixTimeSeconds() - installDate.ToUnixTimeSeconds()) / 86400.0));
    }

    // Gets random integer between range
    public static int GetRandomIntInRange(int min, int max)
    {
        // max is exclusive, so (0, 3) returns 0, 1 or 2. Equal bounds return min, and min greater
        // than max throws ArgumentOutOfRangeException.
        return RandomObj.Next(min, max);
    }

    // Checks whether JSON object is null or empty
    public static bool IsJsonObjectNull(JSONObject obj)
    {
        return (obj == null) || obj.IsNull;
    }

    // Converts list of strings into single string
    public static string ConvertStringListToString(List<string> list, string delimiter = "[*]")
    {
        if (list == null)
        {
            return "";
        }

        var count = list.Count;
        StringBuilder sb = new StringBuilder();
        // A delimiter follows every item, and the final one is trimmed below. For example,
        // ["a","b"] becomes "a[*]b[*]" and then "a[*]b".
        for (int i = 0; i < count; i++)
        {
            sb.Append(list[i]);
            sb.Append(delimiter);
        }

        // An empty list leaves the builder shorter than the delimiter, so nothing is trimmed and
        // "" is returned. A list holding one empty string also gives "", and that reads back as an
        // empty list.
        if (sb.Length >= delimiter.Length)
        {
            sb.Length -= delimiter.Length;
        }
        
        return sb.ToString();
    }

    // Converts string with delimiter to list of string
    public static List<string> ConvertStringToStringList(string str, string delimiter = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new List<string>();
        }

        // StringSplitOptions.None keeps empty pieces, so "a[*]" gives ["a", ""].
        return str.Split(new string[] { delimiter }, System.StringSplitOptions.None).ToList();
    }

    // Converts dictionary into string
    public static string ConvertAnyDictToString<TKey, TValue>(IDictionary<TKey, TValue> dict,
        string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (dict == null)
        {
            return "";
        }

        List<string> strList = new List<string>();
        foreach (KeyValuePair<TKey, TValue> entry in dict)
        {
            // Keys and values go through string concatenation, so each uses its ToString, and a
            // null value adds nothing after the delimiter.
            strList.Add(entry.Key + keyValDelim + entry.Value);
        }

        return ConvertStringListToString(strList, entryDelim);
    }

    // Converts string with delimiter to dictionary
    public static Dictionary<string, string> ConvertStringToStringDictionary(string str,
        string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new Dictionary<string, string>();
        }

        Dictionary<string, string> dict = new Dictionary<string, string>();
        List<string> list = ConvertStringToStringList(str, entryDelim);
        for (int i = 0; i < list.Count; i++)
        {
            var entryKeyValDelim = keyValDelim;
            // The check looks for the literal "[:]", not the keyValDelim argument. An entry
            // without "[:]" is split on ":" instead.
            if (!list[i].Contains("[:]"))
            {
                entryKeyValDelim = ":";
            }
            // Every occurrence splits, but only the first two pieces are read, so "a:b:c" stores
            // key "a" with value "b".
            var keyVal = list[i].Split(new string[] { entryKeyValDelim }, System.StringSplitOptions.None);
            string key = keyVal[0];
            // This skips the empty trailing piece from input such as "k[:]v[*]". That piece has no
            // delimiter, so it becomes [""] and is dropped before keyVal[1] is read.
            if (string.IsNullOrEmpty(key))
            {
                continue;
            }

            // A non-empty entry with no delimiter gives a one-element array, and this index throws
            // IndexOutOfRangeException.
            string val = keyVal[1];
            // Indexer assignment means a duplicate key keeps the last value seen.
            dict[key] = val;
        }

        return dict;
    }

    // Performs basic checks for syncing
    public static bool PassesBasicSyncChecks(long lastSyncStart, long syncInterval)
    {
        // If last sync happened within interval
        long currentTimestamp = GetCurrentTimestamp();
        // With lastSyncStart 1000 and an interval of 120, a check at 1100 fails (100 < 120) and
        // one at 1120 passes. A lastSyncStart of 0 passes at any realistic time.
        if (currentTimestamp - lastSyncStart < syncInterval)
        {
            return false;
        }

        return true;
    }

    // Gets internal file path for storage
    private static string _pathPrefix = "";

    private static string GetInternalFilePathForStorage(string fileName)
    {
        // The persistent data path is read once, on first use, and then reused for every file
        // name.
        if(string.IsNullOrEmpty(_pathPrefix))
            _pathPrefix = Application.persistentDataPath;
        
        return Path.Combine(_pathPrefix, fileName);
    }

    // Loads string from filename
    public static string LoadTextFromFile(string filename)
    {
        string dataString = System.String.Empty;
        string filePath = GetInternalFilePathForStorage(filename);
        // A missing file returns an empty string, but read errors are not caught and reach the
        // caller, unlike in WriteTextToFile.
        if (File.Exists(filePath))
        {
            dataString = File.ReadAllText(filePath);
        }

        return dataString;
    }

    // Writes dataString to file
    public static void WriteTextToFile(string filename, string dataString)
    {
        string filePath = GetInternalFilePathForStorage(filename);
        try
        {
            // WriteAllText replaces the whole file. Failures are logged as an exception and not
            // rethrown, so the caller gets no signal.
            File.WriteAllText(filePath, dataString);
        }
        catch (System.Exception e)
        {
            Debug.LogException(new System.Exception("Cannot write to internal storage: " + filePath + ". Exception : " + e));
        }
    }

    // Downloads JSON from URL
    public static async Task<T> DownloadJsonTask<T>(string url)
    {
        UnityWebRequest webReq = new UnityWebRequest(url);
        webReq.downloadHandler = new DownloadHandlerBuffer();
        webReq.SetRequestHeader("Content-Type", "application/json");
        webReq.SendWebRequest();

        // The request runs without blocking, and the method polls isDone while yielding between
        // checks.
        while (!webReq.isDone)
        {
            await Task.Yield();
        }

        // The body is read whatever the request's result, so an error response goes to
        // deserialization like any other text.
        var jsonResponse = webReq.downloadHandler.text;
        
        try
        {
            return JsonConvert.DeserializeObject<T>(jsonResponse);
        }
        catch (System.Exception e)
        {
            // A parse failure logs the URL, the raw body and the message through
            // MediationHandler.RunOnMainThread, then falls through to default.
            MediationHandler.RunOnMainThread(() =>
            {
                Debug.LogWarning($"Downloaded failed {url} \n {jsonResponse} \n {e.Message}");
            });
        }

        // For reference types the default is null, so callers must check for it.
        return default;
    }

    // Gets version code
    public static int GetVersionCode()
    {
        if (_versionCode != 0)
        {
            return _versionCode;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            // Through JNI, the code takes the current Unity activity, gets its PackageManager,
            // fetches its own package info with flags 0 and reads the versionCode field.
            var activityObj = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                .GetStatic<AndroidJavaObject>("currentActivity");
            var packageManagerObj = activityObj.Call<AndroidJavaObject>("getPackageManager");
            var packageNameStr = activityObj.Call<string>("getPackageName");
            _versionCode = packageManagerObj.Call<AndroidJavaObject>(
                "getPackageInfo", packageNameStr, 0).Get<int>("versionCode");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iOS the second dot-separated part of Application.version is used, so "1.42.0"
            // gives 42. A version with no dot makes the [1] index throw.
            _versionCode = (int) System.Convert.ToDouble(
                Application.version.Split('.')[1]);
        }

        return _versionCode;
    }
    
    // Gets client as OS
    public static int GetClient()
    {
        if (_client != -1)
        {
            return _client;
        }
        // Platforms other than Android and iOS, such as the editor, fall through to
        // CLIENT_ANDROID.
        if (Application.platform == RuntimePlatform.Android)
        {
            _client = MediationConstants.CLIENT_ANDROID;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _client = MediationConstants.CLIENT_IOS;
        }
        else
        {
            _client = MediationConstants.CLIENT_ANDROID;
        }

        return _client;
    }
    
    private static float DeviceDiagonalSizeInInches()
    {
        // Pixels divided by dpi give inches. If Screen.dpi reports 0, the float division gives
        // infinity instead of throwing.
        float screenWidth = Screen.width / Screen.dpi;
        float screenHeight = Screen.height / Screen.dpi;
        // For example, 1080x2400 at 400 dpi gives 2.7 by 6.0 inches, which is a diagonal of about
        // 6.58.
        float diagonalInches = Mathf.Sqrt(Mathf.Pow(screenWidth, 2) + Mathf.Pow(screenHeight, 2));
    
        return diagonalInches;
    }
    
    public static bool IsTablet() 
    {
        if (Application.platform == RuntimePlatform.Android) {
            // The long side is divided by the short side, so orientation does not matter.
            // 2400x1080 gives about 2.22.
            float aspectRatio = Mathf.Max(Screen.width, Screen.height) / (float)Mathf.Min(Screen.width, Screen.height);
            // Both conditions are needed. The 6.58-inch 2.22 phone above fails on aspect ratio,
            // while 1600x2560 at 320 dpi (9.43 inches, 1.6) counts as a tablet.
            return DeviceDiagonalSizeInInches () > 6.5f && aspectRatio < 2f;
        }
        // Only Android can be classed as a tablet; every other platform returns false.
        return false;
    }
}
