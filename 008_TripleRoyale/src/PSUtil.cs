/*
 * Static helpers shared across the game. They turn lists, sets and dictionaries into delimited
 * strings and back, compute Unix-second timestamps and local-calendar day boundaries, and query
 * platform, device, advertiser and country data through Unity and Android bridges. They also read
 * and write files under a storage root, escape text for JSON and REST, format amounts, and sign
 * messages with HMAC-SHA512. Several lazily cached static fields avoid repeating native queries:
 * platform, version code, advertiser ID, internet source, internal path, country and SDK version.
 * Most time helpers go through GetCurrentTimestamp, so they follow TimeManager's synced clock when
 * it is available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using common_infra.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PSUtil
{
    private const string ANDROID_CLASS_NAME = "in.obsario.common.PSUtil";

    const string N0_FORMAT = "N0";

    /// <summary>
    /// One shared generator is used by Shuffle, ShuffleString, GetRandomIntInRange, GetRandomDouble
    /// and GenerateRandomString, so they all draw from one sequence.
    /// </summary>
    public static System.Random randomObj = new System.Random();
    /// <summary>
    /// UTC Unix epoch. ConvertToTimestamp subtracts it without looking at DateTime.Kind, so its
    /// callers pass values already converted to UTC.
    /// </summary>
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public const int MINUTE_IN_SECONDS = 60;
    public const int SECOND_IN_HOUR = 3600;
    public const int DAY_IN_SECONDS = 86400;

    /// <summary>
    /// -1 means not yet resolved. GetPlatform writes the cached value here.
    /// </summary>
    private static int platform = -1;
    /// <summary>
    /// 0 means not yet read. Platforms other than Android and iOS leave it at 0, so GetVersionCode
    /// re-checks on every call there.
    /// </summary>
    private static int _versionCode = 0;

    /// <summary>
    /// Filled by SetAdvertiserId when the native bridge answers. Empty means unknown, and
    /// GetAdvertiserId then asks the bridge again.
    /// </summary>
    private static string appAdvertiserId = "";
    private static bool isLimitEnabled = false;
    private static string internetSource = "";

    /// <summary>
    /// Captured once when the class is first initialised. It is the default storage root when no
    /// "INTERNAL_PATH" override exists.
    /// </summary>
    private static readonly string persistentDataPath = Application.persistentDataPath;
    /// <summary>
    /// Cache of the "INTERNAL_PATH" PlayerPrefs value. Once it is set, later path lookups skip
    /// PlayerPrefs.
    /// </summary>
    static string internalPath = null;
    private static string country = "";

    /// <summary>
    /// Key pool for HashHMACHex, which chooses an entry by time modulo the array length.
    /// </summary>
    static string[] hashKeys = new string[]{"HASH_KEY_PLACEHOLDER_1", "HASH_KEY_PLACEHOLDER_2", "HASH_KEY_PLACEHOLDER_3"  };

    //Utility stuff

    public static int Platform
    {
        get
        {
            // While the cache holds -1, GetPlatform runs again. On unsupported platforms it stores
            // -1 again, so that lookup repeats on every read.
            if (platform == -1)
            {
                return GetPlatform();
            }

            return platform;
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle in place. Each step swaps position n with a random index from 0 to n
    /// inclusive, so every order is equally likely under the generator. Lists of 0 or 1 items are
    /// left as they are.
    /// </summary>
    public static void Shuffle<T>(IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            var k = randomObj.Next(n + 1);
            var tempG = list[k];
            list[k] = list[n];
            list[n] = tempG;
        }
    }

    /// <summary>
    /// Same Fisher-Yates pass as Shuffle, run on a copy of the characters. A new string is returned
    /// and the input is left unchanged.
    /// </summary>
    public static string ShuffleString(string str)
    {
        char[] charList = str.ToCharArray();
        int n = charList.Length;

        while (n > 1)
        {
            n--;
            var k = randomObj.Next(n + 1);
            var tempG = charList[k];
            charList[k] = charList[n];
            charList[n] = tempG;
        }

        return (new string(charList));
    }

    /// <summary>
    /// "3,1,2" gives {3,1,2}, and null or "" give an empty array. Any element int.Parse rejects,
    /// such as the empty piece in "1,,2", throws FormatException.
    /// </summary>
    public static int[] StringToIntArray(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return new int[0];
        }

        return str.Split(',').Select(int.Parse).ToArray();
    }

    public static string IntArrayToString(int[] arr)
    {
        // Inverse of StringToIntArray: {3,1,2} gives "3,1,2".
        return string.Join(",", Array.ConvertAll(arr, x => x.ToString()));
    }

    public static List<int> ConvertStringToIntList(string str, string seperator = ",")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new List<int>();
        }
        // The separator is matched as a whole string. StringSplitOptions.None keeps empty pieces,
        // so a trailing separator makes int.Parse throw.
        return str.Split(new string[] { seperator }, StringSplitOptions.None).Select(int.Parse).ToList();
    }

    public static string ConvertIntListToString(List<int> list, string seperator = ",")
    {
        if (list == null || list.Count == 0)
        {
            return string.Empty;
        }
        return string.Join(seperator, list.Select(n => n.ToString()).ToArray());
    }

    public static List<float> ConvertStringToFloatList(string str, string seperator = ",")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new List<float>();
        }
        // Invariant culture means "1.5" is read the same way on every device locale, which matches
        // ConvertFloatListToString.
        return str.Split(new string[] { seperator }, StringSplitOptions.None).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();
    }

    public static string ConvertFloatListToString(List<float> list, string seperator = ",")
    {
        if (list == null || list.Count == 0)
        {
            return string.Empty;
        }
        return string.Join(seperator, list.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToArray());
    }

    /// <summary>
    /// Adds the delimiter after every item and then trims the last one: ["a","b"] gives "a[*]b". An
    /// empty list gives "". A list holding only "" also gives "", which ConvertStringToStringList
    /// reads back as an empty list.
    /// </summary>
    public static string ConvertStringListToString(List<string> list, string delimiter = "[*]")
    {
        if (list == null)
        {
            return "";
        }

        int count = list.Count;
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < count; ++i)
        {
            sb.Append(list[i]);
            sb.Append(delimiter);
        }

        // This guard keeps the trim from cutting into an empty builder when the list has no items.
        if (sb.Length >= delimiter.Length)
            sb.Length -= delimiter.Length;

        return sb.ToString();
    }

    public static List<string> ConvertStringToStringList(string str, string delimiter = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new List<string>();
        }
        return str.Split(new string[] { delimiter }, StringSplitOptions.None).ToList();
    }

    public static string ConvertStringHashsetToString(HashSet<string> set, string delimiter = "[*]")
    {
        if (set == null)
        {
            return "";
        }

        // Set order is not defined, so the joined string can list items in any order.
        return string.Join(delimiter, set.ToArray());
    }

    public static HashSet<string> ConvertStringToStringHashset(string str, string delimiter = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new HashSet<string>();
        }

        // Repeated pieces collapse: "a[*]a[*]b" gives a set of two.
        HashSet<string> set = new HashSet<string>();

        string[] splits = str.Split(new string[] { delimiter }, StringSplitOptions.None);
        for (int i = 0; i < splits.Length; ++i)
        {
            set.Add(splits[i]);
        }

        return set;
    }

    /// <summary>
    /// {"x":5,"y":7} gives "x[:]5[*]y[*]7"-style output, with each pair joined by keyValDelim and
    /// the pairs joined by entryDelim through ConvertStringListToString.
    /// </summary>
    public static string ConvertLongValDictionaryToString(Dictionary<string, long> dict, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (dict == null)
        {
            return "";
        }

        List<string> list = new List<string>();
        foreach(KeyValuePair<string, long> entry in dict)
        {
            list.Add(entry.Key + keyValDelim + entry.Value.ToString());
        }
        return ConvertStringListToString(list, entryDelim);
    }

    /// <summary>
    /// Inverse of ConvertLongValDictionaryToString. A repeated key keeps the value from its last
    /// entry. An entry with no separator throws IndexOutOfRange on splits[1].
    /// </summary>
    public static Dictionary<string, long> ConvertStringToLongValDictionary(string str, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new Dictionary<string, long>();
        }

        Dictionary<string, long> dict = new Dictionary<string, long>();
        List<string> list = PSUtil.ConvertStringToStringList(str, entryDelim);

        for (int i = 0; i < list.Count; ++i)
        {
            // The check looks for the literal "[:]", not the keyValDelim argument. When an entry
            // lacks it, keyValDelim becomes ":" and stays ":" for every later entry in this call.
            // This lets "a:1" parse as well as "a[:]1".
            if (!list[i].Contains("[:]"))
            {
                keyValDelim = ":";
            }
            string[] splits = list[i].Split(new string[] { keyValDelim }, StringSplitOptions.None);
            string key = splits[0];
            long val = Convert.ToInt64(splits[1]);
            dict[key] = val;
        }

        return dict;
    }

    public static Dictionary<string, int> ConvertStringToIntValDictionary(string str, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new Dictionary<string, int>();
        }

        Dictionary<string, int> dict = new Dictionary<string, int>();
        List<string> list = PSUtil.ConvertStringToStringList(str, entryDelim);

        for (int i = 0; i < list.Count; ++i)
        {
            // Same separator rule as the long version: an entry without "[:]" switches this call
            // to ":" from that entry on.
            if (!list[i].Contains("[:]"))
            {
                keyValDelim = ":";
            }
            string[] splits = list[i].Split(new string[] { keyValDelim }, StringSplitOptions.None);
            string key = splits[0];
            int val = Convert.ToInt32(splits[1]);
            dict[key] = val;
        }

        return dict;
    }

    public static Dictionary<int, string> ConvertStringToIntStringDictionary(string str, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new Dictionary<int, string>();
        }

        Dictionary<int, string> dict = new Dictionary<int, string>();
        List<string> list = PSUtil.ConvertStringToStringList(str, entryDelim);

        for (int i = 0; i < list.Count; ++i)
        {
            if (!list[i].Contains("[:]"))
            {
                keyValDelim = ":";
            }
            string[] splits = list[i].Split(new string[] { keyValDelim }, StringSplitOptions.None);
            int key;
            // TryParse failure leaves key at 0, so bad keys merge into entry 0, and a later one
            // overwrites an earlier one.
            int.TryParse(splits[0], out key);
            string val = splits[1];
            dict[key] = val;
        }

        return dict;
    }

    public static Dictionary<int, int> ConvertStringToIntIntDictionary(string str, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new Dictionary<int, int>();
        }

        Dictionary<int, int> dict = new Dictionary<int, int>();
        List<string> list = PSUtil.ConvertStringToStringList(str, entryDelim);

        for (int i = 0; i < list.Count; ++i)
        {
            if (!list[i].Contains("[:]"))
            {
                keyValDelim = ":";
            }
            string[] splits = list[i].Split(new string[] { keyValDelim }, StringSplitOptions.None);
            int key, val;
            // Unparsable keys or values become 0 instead of throwing. For example "a[:]b" stores 0
            // to 0.
            int.TryParse(splits[0], out key);
            int.TryParse(splits[1], out val);
            dict[key] = val;
        }

        return dict;
    }

    public static Dictionary<string, string> ConvertStringToStringDictionary(string str, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (string.IsNullOrEmpty(str))
        {
            return new Dictionary<string, string>();
        }

        Dictionary<string, string> dict = new Dictionary<string, string>();
        List<string> list = PSUtil.ConvertStringToStringList(str, entryDelim);

        for (int i = 0; i < list.Count; ++i)
        {
            if (!list[i].Contains("[:]"))
            {
                keyValDelim = ":";
            }

            string[] splits = list[i].Split(new string[] { keyValDelim }, StringSplitOptions.None);
            string key = splits[0];
            // Entries with an empty key, such as "[:]v", are skipped rather than stored under "".
            if(!string.IsNullOrEmpty(key))
            {
                string val = splits[1];
                dict[key] = val;
            }
        }

        return dict;
    }

    /// <summary>
    /// Generic form of ConvertLongValDictionaryToString. Keys and values are written with ToString,
    /// so the result only round-trips through the typed parsers above when their formats match.
    /// </summary>
    public static string ConvertAnyDictToString<TKey, TValue>(IDictionary<TKey, TValue> dict, string keyValDelim = "[:]", string entryDelim = "[*]")
    {
        if (dict == null)
        {
            return "";
        }

        List<string> list = new List<string>();
        foreach (KeyValuePair<TKey, TValue> entry in dict)
        {
            list.Add(entry.Key + keyValDelim + entry.Value.ToString());
        }
        return ConvertStringListToString(list, entryDelim);
    }

    //Date Time methods

    // this method gives time with server offset applied. only USE for time that needs to be synced across users
    public static long GetCurrentTimestamp()
    {
        // The server-synced clock is used only when TimeManager exists and is not set to local
        // time. Otherwise the device's UTC clock is used.
        if (TimeManager.Instance != null && TimeManager.Instance.GetUseLocalTime() == false)
        {
            // calculate unix time
            return TimeManager.Instance.GetCurrentTime();
        }
        else
        {
            return GetCurrentLocalTimestamp(); // if sever not available, take local.
        }
    }

    public static long GetCurrentLocalTimestamp()
    {
        // Whole seconds since the Unix epoch from the device clock. Convert.ToInt64 rounds the
        // fractional seconds to the nearest value instead of cutting them off.
        return Convert.ToInt64((DateTime.UtcNow - Epoch).TotalSeconds);
    }

    public static long GetCurrentLocalTimestampInMs()
    {
        return Convert.ToInt64((DateTime.UtcNow - Epoch).TotalMilliseconds);
    }

    public static long ConvertToTimestamp(DateTime dt)
    {
        // The cast cuts fractional seconds toward zero. This differs from
        // GetCurrentLocalTimestamp, which rounds.
        return (long)(dt - Epoch).TotalSeconds;
    }

    public static DateTime ConvertTimestampToDateTime(long ts)
    {
        // This DateTime has Unspecified kind, and ToLocalTime treats it as UTC. The result is
        // therefore the device-local wall time for the Unix seconds ts.
        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        dtDateTime = dtDateTime.AddSeconds(ts);
        return dtDateTime.ToLocalTime();
    }

    /// <summary>
    /// Counts local-calendar days between the epoch's local date and today's local date on the
    /// synced clock.
    /// </summary>
    public static long GetAbsoluteDayFromEpoch(bool absolute = true)
    {
        return GetDaysDiffBetweenTimestamps(GetCurrentTimestamp(), 0, absolute);
    }

    /// <summary>
    /// Both timestamps are reduced to device-local midnight, converted back to UTC seconds and
    /// compared, so the result counts calendar-day changes rather than elapsed 24-hour spans. At
    /// UTC+0, ts1 = 3*86400+100 and ts2 = 0 give 3. A negative diff means ts1 falls on an earlier
    /// local day, unless absolute is set.
    /// </summary>
    public static long GetDaysDiffBetweenTimestamps(long ts1, long ts2, bool absolute = false)
    {
        DateTime targetTs = ConvertTimestampToDateTime(ts1);
        DateTime fromTs = ConvertTimestampToDateTime(ts2);

        DateTime targetTime = new DateTime(targetTs.Year, targetTs.Month, targetTs.Day, 0, 0, 0).ToUniversalTime();
        DateTime fromTime = new DateTime(fromTs.Year, fromTs.Month, fromTs.Day, 0, 0, 0).ToUniversalTime();

        // On a DST-shift day the span between local midnights is not exactly 86400 seconds.
        // Rounding to the nearest whole day absorbs that shift.
        long diff = (long)Math.Round((PSUtil.ConvertToTimestamp(targetTime) - PSUtil.ConvertToTimestamp(fromTime)) / 86400.0);
        if (!absolute)
        {
            return diff;
        }

        return Math.Abs(diff);
    }

    public static int GetCurrentDayOfYear()
    {
        return GetDayOfYear(GetCurrentTimestamp());
    }

    /// <summary>
    /// Day of the year, 1 to 366, in the device's local time zone.
    /// </summary>
    public static int GetDayOfYear(long ts1)
    {
        return ConvertTimestampToDateTime(ts1).DayOfYear;
    }

    public static TimeSpan SubtractTimestamps(long lhsTimestamp, long rhsTimestamp)
    {
        // Positive when lhs is later. For example 1300 and 1000 give a span of 300 seconds.
        return TimeSpan.FromSeconds(lhsTimestamp - rhsTimestamp);
    }

    public static long AddDaysToTimestamp(long targetTimestamp, int day)
    {
        // Adds exactly 86400 seconds per day, with no daylight-saving adjustment. It can differ
        // from local-midnight math on days when the clocks shift.
        return targetTimestamp + day * DAY_IN_SECONDS;
    }

    public static long AddMinutesToTimeStamp(long targetTimestamp, int minutes)
    {
        return targetTimestamp + minutes * 60;
    }

    /// <summary>
    /// Returns the Unix seconds of local midnight on the day that contains ts. At a +2 hour offset,
    /// ts = 3600 is 03:00 local, and its local midnight is -7200.
    /// </summary>
    public static long GetTimestampAtDayStart(long ts)
    {
        DateTime targetTs = ConvertTimestampToDateTime(ts);

        return ConvertToTimestamp(new DateTime(targetTs.Year, targetTs.Month, targetTs.Day, 0, 0, 0).ToUniversalTime());
    }

    public static string StringifyInnerJson(JSONObject jObj)
    {
        // Prints compact JSON and backslash-escapes each quote, so the text can sit inside another
        // JSON string value. DestringifyInnerJsonString reverses it.
        return jObj.Print(false).Replace("\"", "\\\"");
    }

    public static string DestringifyInnerJsonString(string jString)
    {
        jString = jString.Replace("\\\"", "\"");
        return jString;
    }

    /// <summary>
    /// Same numeric mapping as GetPlatform (Android 0, iOS 1, Windows editor 3, other -1), but
    /// nothing is cached.
    /// </summary>
    public static int GetTrackingClient()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return 0;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return 1;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            return 3;
        }
        return -1;
    }

    /// <summary>
    /// Recomputes the value from Application.platform and stores it in the platform cache read by
    /// the Platform property.
    /// </summary>
    public static int GetPlatform()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = 0;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = 1;
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            platform = 3;
        }
        else
        {
            platform = -1;
        }
        return platform;
    }

    public static string GetTrackingClientName()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return "Android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "iOS";
        }

        return "UNKNOWN";
    }

    public static int GetVersionCode()
    {
        // The version is read only while the cache is 0. After a nonzero read, later calls return
        // the stored value.
        if (_versionCode == 0)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject packageManager = unityActivity.Call<AndroidJavaObject>("getPackageManager");
                string packageName = unityActivity.Call<string>("getPackageName");

                // Android versionCode is read from the PackageManager entry for this app's own
                // package, found through the current Unity activity.
                _versionCode = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0).Get<int>("versionCode");
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iOS the second dot-separated part of the app version is used: "1.45.2" gives
                // 45. A version with no dot throws IndexOutOfRange.
                _versionCode = (int)Convert.ToDouble(Application.version.Split('.')[1]);
            }
        }

        return _versionCode;
    }

    //Random logic

    public static int GetRandomIntInRange(int min, int max)
    {
        // Lower bound inclusive and upper bound exclusive: (0, 3) returns 0, 1 or 2.
        return randomObj.Next(min, max);
    }

    public static double GetRandomDouble()
    {
        return randomObj.NextDouble();
    }

    public static string GetAdvertiserId()
    {
        // With no cached ID, the callback is registered under "get_advertiser_id" and the native
        // getter is fired. SetAdvertiserId fills the cache when the answer arrives, so this call
        // can still return "".
        if (string.IsNullOrEmpty(appAdvertiserId))
        {
            NativeCallbackHandler.RegisterForNativeCallback("get_advertiser_id", SetAdvertiserId);
            NativeCallbackHandler.FireBridgeCall(ANDROID_CLASS_NAME, "getAdvertiserId", true);
        }

        // The all-zero ID is treated as no ID. Clearing it also makes the next call query the
        // bridge again.
        if (appAdvertiserId == "00000000-0000-0000-0000-000000000000")
        {
            appAdvertiserId = "";
        }

        return appAdvertiserId;
    }

    /// <summary>
    /// Expects JSON with a string "advertiserId" and a boolean "isLimitAdTracking". Both are stored
    /// in the static fields read by GetAdvertiserId and IsLimitTracking.
    /// </summary>
    public static void SetAdvertiserId(string data)
    {
        JSONObject idObject = new JSONObject(data);
        appAdvertiserId = idObject.GetField("advertiserId").str;
        isLimitEnabled = (bool)idObject.GetField("isLimitAdTracking");
    }

    /// <summary>
    /// Returns the Android secure-settings "android_id" on Android and "" on every other platform.
    /// The using blocks release each Java reference when done.
    /// </summary>
    public static string GetDeviceId()
    {
        string deviceId = "";
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver"))
                    {
                        using (AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure"))
                        {
                            deviceId = secure.CallStatic<string>("getString", contentResolver, "android_id");
                        }
                    }
                }
            }
        }

        return deviceId;
    }

    public static string GenerateRandomString(int len = 5)
    {
        string str = "";
        for (int i = 0; i < len; ++i)
        {
            // Adding 1 to 'z' makes 'z' reachable, because the upper bound is exclusive. The
            // result holds only lowercase a to z.
            char c = (char) GetRandomIntInRange('a', 'z' + 1);
            str += c.ToString();
        }
        return str;
    }

    /// <summary>
    /// The input is taken as milliseconds and shown as UTC hour and minute with no zero padding. 9
    /// hours plus 5 minutes in milliseconds gives "9:5".
    /// </summary>
    public static string epochToDateTime(long unixTime)
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0);
        epoch = epoch.AddMilliseconds(Convert.ToDouble(unixTime));

        StringBuilder sb = new StringBuilder();
        sb.Append(epoch.Hour);
        sb.Append(":");
        sb.Append(epoch.Minute);
        return sb.ToString();
    }

    public static string compressText(string txt)
    {
        return LZStringCSharp.LZString.CompressToUTF16(txt);
    }

    /// <summary>
    /// Returns null, not an exception, when LZString fails, and logs the message.
    /// </summary>
    public static string decompressText(string txt)
    {
        string res = null;
        try
        {
            res = LZStringCSharp.LZString.DecompressFromUTF16(txt);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
        return res;
    }

    //returns escaped string if reserved characters to avoid failure of uri
    public static string SanitizeStringForRest(string text)
    {
        // '%' comes first so it is escaped before any other character produces a '%' of its own.
        // If it were later, the escapes already made would be escaped again. '#' becomes "%23".
        string reservedCharsHashPath = "%!&',;=#@";
        string reservedCharsQuery = "$()*+:=/?[]\\";

        string reservedCharsToEscape = reservedCharsHashPath;
        for (int i = 0; i < reservedCharsToEscape.Length; ++i)
        {
            string escapedString = Uri.EscapeDataString(reservedCharsToEscape[i].ToString());
            text = text.Replace(reservedCharsToEscape[i].ToString(), escapedString);
        }

        // The second set does not include '%', so the escapes from the first pass are left alone.
        // '=' is in both sets but is already gone by this pass.
        reservedCharsToEscape = reservedCharsQuery;
        for (int i = 0; i < reservedCharsToEscape.Length; ++i)
        {
            string escapedString = Uri.EscapeDataString(reservedCharsToEscape[i].ToString());
            text = text.Replace(reservedCharsToEscape[i].ToString(), escapedString);
        }

        return text;
    }

    public static DateTime GetSystemDate()
    {
        return DateTime.Now;
    }

    public static string GetInternetSource()
    {
        // Only the first non-empty answer is cached. While the device is unreachable the field
        // stays "", so it is checked again on the next call.
        if (string.IsNullOrEmpty(internetSource))
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    internetSource = "mobile";
                    break;
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    internetSource = "wifi";
                    break;
            }
        }

        return internetSource;
    }

    /// <summary>
    /// Collapses only runs of equal neighbours, so unsorted input keeps separated repeats:
    /// [1,1,2,1] gives [1,2,1]. j is the write index and i skips to the last item of each run. The
    /// result is an array, and the input list is not changed.
    /// </summary>
    public static IList<T> RemoveDuplicates<T>(IList<T> dataArr)
    {
        List<T> arr = dataArr.ToList();
        int j = 0;
        for (int i = 0; i < arr.Count; ++i, ++j)
        {
            while (i < arr.Count - 1 && arr[i].Equals(arr[i + 1])) ++i;
            arr[j] = arr[i];
        }

        arr.RemoveRange(j, arr.Count - j);
        return arr.ToArray();
    }

    /// <summary>
    /// True for null or empty and false only when there is at least one item.
    /// </summary>
    public static bool CheckIfListIsNullAndEmpty<T>(List<T> list)
    {
        if ((list != null) && (list.Count > 0))
        {
            return false;
        }
        return true;
    }

    // https://en.wikipedia.org/wiki/Bezier_curve#Quadratic_curves
    public static Vector2 Bezier(float t, Vector2 a, Vector2 b, Vector2 c)
    {
        // De Casteljau form of a quadratic Bezier: it lerps each segment, then lerps between the
        // two results. t = 0 gives a, t = 1 gives c, and b pulls the curve without being on it.
        Vector2 ab = Vector2.Lerp(a, b, t);
        Vector2 bc = Vector2.Lerp(b, c, t);
        return Vector2.Lerp(ab, bc, t);
    }

    /// <summary>
    /// Returns the synced timestamp of 23:59:59 on the current local day. At 22:00:00 local the gap
    /// is 7199 seconds, so the result is now + 7199. The offset is worked out in local time and
    /// added to the synced seconds, which keeps the server offset.
    /// </summary>
    public static long GetEODTimestamp()
    {
        long currentTimestamp = GetCurrentTimestamp();
        DateTime dayCompleteDateTime;
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0); //Set the epoch time
        epoch = epoch.AddSeconds(currentTimestamp); //convert your unixtime the TimeSpan
        DateTime endOfDay = epoch.ToLocalTime();//Convert epoch from "Greenwich Mean Time" timezone to current timezone.

        epoch = endOfDay.Date;
        epoch = epoch.AddHours(23);
        epoch = epoch.AddMinutes(59);
        dayCompleteDateTime = epoch.AddSeconds(59);
        return currentTimestamp + (long)(dayCompleteDateTime - endOfDay).TotalSeconds;
    }

    /// <summary>
    /// Seconds left until 23:59:59 local. Each call reads GetCurrentTimestamp twice, so the value
    /// can be off by one if a second ticks over between the two reads.
    /// </summary>
    public static long GetTimeRemainingForDayComplete()
    {
        return GetEODTimestamp() - GetCurrentTimestamp();
    }

    public static string ConvertTimestampToDateString(long ts)
    {
        DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        dtDateTime = dtDateTime.AddSeconds(ts);
        DateTime localTime = dtDateTime.ToLocalTime();
        // Month abbreviation and year in local time, in the current culture's format.
        return localTime.ToString("MMM, yyyy");
    }

    public static float GetAspectRatio()
    {
        return ((float) Screen.width / (float) Screen.height);
    }

    public static bool IsJsonObjectNull(JSONObject obj)
    {
        if (obj == null || obj.IsNull)
        {
            return true;
        }
        return false;
    }

    //Returns a range of elements from starting index upto a limit
    public static IList<T> GetRange<T>(IList<T> list, int limit)
    {
        // Copies the first limit items, or every item if the list is shorter. A limit of 0 or
        // below gives an empty list.
        int j = 0;
        IList<T> newList = new List<T>();

        if (list.Count < limit) limit = list.Count;

        for (; j < limit; ++j)
        {
            newList.Add(list[j]);
        }
        return (newList);
    }

    // Returns if the user has opted to disable advertising tracking
    public static bool IsLimitTracking()
    {
        return isLimitEnabled;
    }
    /// <summary>
    /// Only logs the exception through Unity. Nothing is thrown, so the caller keeps running.
    /// </summary>
    public static void ThrowException(string message)
    {
        Debug.LogException(new Exception(message));
    }

    /// <summary>
    /// True once at least syncInterval seconds have passed on the synced clock. With lastSyncStart
    /// = 1000 and syncInterval = 300, now = 1200 gives false and now = 1300 gives true.
    /// </summary>
    public static bool PassesBasicSyncChecks(long lastSyncStart, long syncInterval)
    {
        if (GetCurrentTimestamp() - lastSyncStart < syncInterval)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds root + "/" + fileName. The root is the cached internalPath, then the "INTERNAL_PATH"
    /// PlayerPrefs value, then persistentDataPath. Every file helper below goes through this
    /// method.
    /// </summary>
    public static string GetInternalFilePathForStorage(string fileName)
    {
        StringBuilder sb = new StringBuilder();
        string path = persistentDataPath;
        
        if (!string.IsNullOrEmpty(internalPath))
        {
            path = internalPath;
        }
        else if (PlayerPrefs.HasKey("INTERNAL_PATH"))
        {
            internalPath = PlayerPrefs.GetString("INTERNAL_PATH");
            path = internalPath;
        }
        
        sb.Append(path);
        sb.Append("/");
        sb.Append(fileName);

        return sb.ToString();
    }

    public static string LoadTextFromFile(string filename)
    {
        Debug.LogWarning("Reading from file = " + filename);
        string data = string.Empty;

        string localFileName = GetInternalFilePathForStorage(filename);
        // A missing file returns string.Empty rather than throwing. Read errors are not caught
        // here.
        if (File.Exists(localFileName))
        {
            data = File.ReadAllText(localFileName);
        }

        return data;
    }

    /// <summary>
    /// T is meant to be string (decoded as UTF-8) or byte[]. Any other T fails the cast, and the
    /// general catch logs it. A missing file is only a warning. Any failure returns default(T).
    /// </summary>
    public static async Task<T> LoadTextFromFileAsync<T>(string filename)
    {
        T data = default;
        string localFileName = GetInternalFilePathForStorage(filename);
        
        try
        {
            byte[] result;
            using (FileStream sourceStream = File.Open(localFileName, FileMode.Open))
            {
                result = new byte[sourceStream.Length];
                await sourceStream.ReadAsync (result, 0, (int)sourceStream.Length);
            }

            // The typeof test sets the branch, and the cast through object lets a single generic
            // method return either type.
            if (typeof(T) == typeof(string))
            {
                data = (T)(object)Encoding.UTF8.GetString(result);
            }
            else
            {
                data = (T)(object)result;
            }
        }
        catch (FileNotFoundException ioEx)
        {
            Debug.LogWarning(ioEx.Message);
        }
        catch (Exception exception)
        {
            Debug.LogError(exception.Message);
        }

        return data;
    }

    public static void WriteTextToFile(string filename, string dataString)
    {
        Debug.LogWarning("Writing to file = " + filename);

        string localFileName = GetInternalFilePathForStorage(filename);
        try
        {
            File.WriteAllText(localFileName, dataString);
        }
        catch (Exception ex)
        {
            Debug.LogError("Cannot write to internal storage: " + localFileName + ". Exception : " + ex);
        }
    }

    /// <summary>
    /// Writes to filename.temp first and replaces the real file only after the write completes. A
    /// failure during the write therefore leaves the previous file in place. T must be string or
    /// byte[].
    /// </summary>
    public static async Task WriteTextToFileAsync<T>(string filename, T data)
    {
        Debug.LogWarning("Writing to file = " + filename);

        string localFileNameFinal = GetInternalFilePathForStorage(filename);
        string localTemporaryFileName = localFileNameFinal + ".temp";

        try
        {
            using (var stream = new FileStream(localTemporaryFileName, FileMode.Create, FileAccess.Write, FileShare.Write, 65536))
            {
                byte[] encodedData;
                if (typeof(T) == typeof(string))
                {
                    encodedData = Encoding.UTF8.GetBytes((string)(object) data);
                }
                else
                {
                    encodedData = (byte[])(object) data;
                }
                await stream.WriteAsync(encodedData, 0, encodedData.Length);
            }
            
            // File.Delete does nothing when the target does not exist. Move needs the target gone,
            // so the delete has to run first.
            File.Delete(localFileNameFinal);
            File.Move(localTemporaryFileName, localFileNameFinal);
        }
        catch (Exception e)
        {
            Debug.LogError("Cannot write to internal storage: " + localTemporaryFileName + ". Exception : " + e);
        }
    }

    /// <summary>
    /// Same temp-then-replace write as WriteTextToFileAsync, for raw bytes.
    /// </summary>
    public static async Task WriteByteDataToFileAsync(string filename, byte[] data)
    {
        Debug.LogWarning("Writing to file = " + filename);

        string localFileNameFinal = GetInternalFilePathForStorage(filename);
        string localTemporaryFileName = localFileNameFinal + ".temp";

        try
        {
            using (var stream = new FileStream(localTemporaryFileName, FileMode.Create, FileAccess.Write, FileShare.Write, 65536))
            {
                await stream.WriteAsync(data, 0, data.Length);
            }
            
            File.Delete(localFileNameFinal);
            File.Move(localTemporaryFileName, localFileNameFinal);
        }
        catch (Exception e)
        {
            Debug.LogError("Cannot write to internal storage: " + localTemporaryFileName + ". Exception : " + e);
        }
    }

    /// <summary>
    /// Backslash-escapes quotes for one level of nesting. UnescapeJsonString reverses it.
    /// </summary>
    public static string EscapeJsonString(string json)
    {
        return json.Replace("\"", "\\\"");
    }

    public static string UnescapeJsonString(string json)
    {
        return json.Replace("\\\"", "\"");
    }

    /// <summary>
    /// Writes two backslashes before each quote for a second level of nesting: a"b gives a\\"b.
    /// UnescapeJsonNestedString reverses it.
    /// </summary>
    public static string EscapeJsonNestedString(string json)
    {
        return json.Replace("\"", "\\\\\"");
    }

    public static string UnescapeJsonNestedString(string json)
    {
        return json.Replace("\\\\\"", "\"");
    }

    public static string GetAmountAsString(int amount)
    {
        // Fixed en-US culture gives comma grouping on every device: 1234567 gives "1,234,567".
        return amount.ToString(N0_FORMAT, EnUsCultureInfo);
    }

    /// <summary>
    /// Values below 1000, including negatives, use grouped digits. Thousands are cut, not rounded,
    /// to one decimal: 1234 gives 12.34, then 12, then "1.2K". Millions are not cut: 2500000 gives
    /// "2.5M". Billions keep the whole part only: 1500000000 gives "1B". The K and M strings use
    /// the device culture, not en-US.
    /// </summary>
    public static string GetAmountAsKMBString(int amount)
    {
        if (amount < 1000)
        {
            return GetAmountAsString(amount);
        }

        if (amount < 1000000)
        {
            return (Math.Truncate(amount/1000f*10)/10).ToString() + "K";
        }

        if (amount < 1000000000)
        {
            string str = (amount / 1000000f).ToString() + "M";
            return str;
        }

        string str2 = GetAmountAsString((int)(amount / 1000000000f))  + "B";
        return str2;
    }

    /// <summary>
    /// Static fields are initialised before any static member runs, so this is ready even though it
    /// is declared after GetAmountAsString.
    /// </summary>
    private static readonly CultureInfo EnUsCultureInfo = new CultureInfo("en-US");

    public static string GetDemoCountry()
    {
        string loadedCountry = "";
        try
        {
            // Reads from persistentDataPath directly, not through GetInternalFilePathForStorage.
            // Any read error is swallowed, and the result is "".
            string localFileName = Application.persistentDataPath + "/countryConfig.txt";
            if (File.Exists(localFileName))
            {
                loadedCountry = File.ReadAllText(localFileName);
                loadedCountry = loadedCountry.Trim();
            }
        }
        catch (Exception)
        {

        }
        return loadedCountry;
    }

    public static string GetCountry()
    {
        if (!string.IsNullOrEmpty(country))
        {
            return country;
        }

        // The result is cached after the first non-empty value. If the Android call fails, it is
        // logged and the field stays "", so the next call tries again. Platforms other than
        // Android always get "in".
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                using (var pluginClass = new AndroidJavaClass(ANDROID_CLASS_NAME))
                    country = pluginClass.CallStatic<string>("getCountry");
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
        else
        {
            country = "in";
        }

        return country;
    }

    static byte[] StringEncode(string text)
    {
        return new UTF8Encoding().GetBytes(text);
    }

    static string StringDecode(byte[] hash)
    {
        return new UTF8Encoding().GetString(hash);
    }

    static string HashEncode(byte[] hash)
    {
        // Lowercase hex with no separators: {0xAB, 0x01} gives "ab01".
        return BitConverter.ToString(hash).Replace("-", "").ToLower();
    }

    static byte[] HexDecode(string hex)
    {
        // Reads two hex digits per byte: "0aff" gives {0x0A, 0xFF}. An odd trailing character is
        // ignored, and a non-hex pair throws FormatException.
        byte[] raw = new byte[hex.Length / 2];
        for (int i = 0; i < raw.Length; i++)
        {
            raw[i] = byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
        }

        return raw;
    }

    static byte[] HashHMAC(byte[] key, byte[] message)
    {
        var hash = new HMACSHA512(key);
        return hash.ComputeHash(message);
    }

    public static string HashHMACHex(string message, long time)
    {
        // The key is chosen by time modulo the number of keys: time 7 with three keys uses index
        // 1. The result is the 64-byte HMAC-SHA512 of the UTF-8 message as 128 lowercase hex
        // characters.
        int index = (int)time % hashKeys.Length;
        if (index >= hashKeys.Length)
        {
            return "";
        }

        return HashEncode(HashHMAC(StringEncode(hashKeys[index]), StringEncode(message)));
    }

    public static bool CompareFloats(float num1, float num2, float tolerance = 0.01f)
    {
        // Strictly less than the tolerance, so a difference of exactly 0.01 counts as not equal.
        return Math.Abs(num1 - num2) < tolerance;
    }

    public static TimeSpan GetTimSpanForFutureTimestamp(long expiry)
    {
        // Uses the device clock, not the synced one. The span is negative once expiry has passed.
        return GetDiffBetweenTimestamps(GetCurrentLocalTimestamp(), expiry);
    }

    private static TimeSpan GetDiffBetweenTimestamps(long currentTime, long expiry)
    {
        DateTime dtDateTime = ConvertTimestampToDateTime(currentTime);
        DateTime expiresAt = ConvertTimestampToDateTime(expiry);

        return expiresAt - dtDateTime;
    }

    public static long GetDaySinceEpoch()
    {
        // Counts local calendar days from the epoch to today on the device clock. absolute removes
        // the negative sign that the argument order would produce.
        return GetDaysDiffBetweenTimestamps(0,GetCurrentLocalTimestamp(),true);
    }

    public static float FloatTruncate(float value, int digits)
    {
        // Cuts toward zero at the given number of decimals: 3.14159 with 2 gives 3.14, and -1.239
        // gives -1.23. Both are returned as the nearest float.
        double mult = Math.Pow(10.0, digits);
        double result = Math.Truncate(mult * value) / mult;
        return (float)result;
    }

    public static int AndroidSDKVersion()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return 0;
        }
        if (_sdkVersion == -1)
        {
            // Parses the three characters after the first '-' in the OS string. For text
            // containing "API-29 (", that is "29 ", which int.Parse accepts because trailing white
            // space is allowed. The value is cached in _sdkVersion.
            return _sdkVersion = int.Parse(SystemInfo.operatingSystem.Substring((SystemInfo.operatingSystem.IndexOf("-") + 1), 3));
        }
        return _sdkVersion;
    }

    /// <summary>
    /// -1 means not yet parsed.
    /// </summary>
    static int _sdkVersion = -1;
}
