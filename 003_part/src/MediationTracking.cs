/*
 * Queues counter events on the device, persists them and syncs them in batches to a tracking
 * endpoint. A Tracking record has three encodings: a JSON object without TrackId used as a dedupe
 * key, a colon-separated compressed string with TrackId last used for saving, and the colon- and
 * caret-separated payload built in SyncPendingTracking. MediationTrack keeps the queue in static
 * state. TrackCounter sanitizes fields, stamps the record and appends it, and SyncToServer sends
 * up to 500 of the oldest records. HandleServerResponse removes the acknowledged count from the
 * front when the echoed trackId matches the first record. Init must run first to restore the
 * queue, origin and index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Tracking
{
    public string Rid { get; set; }
    public string K { get; set; } //KIND
    public string P { get; set; } //AD_platform
    public string C { get; set; } //CATEGORY
    public string O { get; set; } //ACTION
    public string F { get; set; } //FIRST_UNIT
    public string G { get; set; } //SECOND_UNIT
    public string S { get; set; } //SCREEN
    public string B { get; set; } //Build Version Code
    public string Cc { get; set; } // Timestamp
    public string Oid { get; set; } // OppId
    public string Co { get; set; } // CountryCode
    public int TrackId { get; set; } // running tracking index assigned when the track call is made
    // Named views of the counter slots, in TrackCounter's positional order: category is K, the event
    // is P and details 1 to 5 are C, O, F, G and S (e.g. "experiment", name, version, variant, action).
    public string TrackingCategory { get => K; set => K = value; }
    public string TrackingEvent { get => P; set => P = value; }
    public string TrackingEventDetail1 { get => C; set => C = value; }
    public string TrackingEventDetail2 { get => O; set => O = value; }
    public string TrackingEventDetail3 { get => F; set => F = value; }
    public string TrackingEventDetail4 { get => G; set => G = value; }
    public string TrackingEventDetail5 { get => S; set => S = value; }

    public Tracking()
    {
    }

    /// <summary>
    /// Reads only the ten lettered fields; Rid, B and TrackId stay at their defaults.
    /// </summary>
    public Tracking(JSONObject j)
    {
        K = j.GetField("k").str;
        P = j.GetField("p").str;
        C = j.GetField("c").str;
        O = j.GetField("o").str;
        F = j.GetField("f").str;
        G = j.GetField("g").str;
        S = j.GetField("s").str;
        Co = j.GetField("co").str;
        Oid = j.GetField("oid").str;
        Cc = j.GetField("cc").str;
    }

    /// <summary>
    /// The print of this object is the identity used by CleanupTrackingData and
    /// CheckIfTrackingScheduled; TrackId is not included, so records differing only in TrackId
    /// count as equal.
    /// </summary>
    public JSONObject GetJsonObj()
    {
        JSONObject d = new JSONObject();
        d.AddField("k", K);
        d.AddField("p", P);
        d.AddField("c", C);
        d.AddField("o", O);
        d.AddField("f", F);
        d.AddField("g", G);
        d.AddField("s", S);
        d.AddField("co", Co);
        d.AddField("oid", Oid);
        d.AddField("cc", Cc);
        d.AddField("b", B);
        d.AddField("rid", Rid);
        return d;
    }

    /// <summary>
    /// Thirteen fields are joined by ':' in the order the string constructor reads them back; e.g.
    /// Rid "a-b", K "install", other text fields empty, B "12", Cc "1000" and TrackId 7 give
    /// "a-b:install:::::::12:1000:::7".
    /// </summary>
    public string GetCompressedString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(Rid);
        sb.Append(':');
        sb.Append(K);
        sb.Append(':');
        sb.Append(P);
        sb.Append(':');
        sb.Append(C);
        sb.Append(':');
        sb.Append(O);
        sb.Append(':');
        sb.Append(F);
        sb.Append(':');
        sb.Append(G);
        sb.Append(':');
        sb.Append(S);
        sb.Append(':');
        sb.Append(B);
        sb.Append(':');
        sb.Append(Cc);
        sb.Append(':');
        sb.Append(Oid);
        sb.Append(':');
        sb.Append(Co);
        sb.Append(':');
        sb.Append(TrackId);
        return sb.ToString();
    }

    public Tracking(string compressedString)
    {
        // Depends on no field containing ':'. The field sanitizer maps ':' to '-' and the id,
        // build and timestamp values hold none, so the split yields the thirteen parts read below.
        string[] splitValues = compressedString.Split(MediationTrack.TRACK_FIELD_SEPARATOR);

        Rid = splitValues[0];
        K = splitValues[1];
        P = splitValues[2];
        C = splitValues[3];
        O = splitValues[4];
        F = splitValues[5];
        G = splitValues[6];
        S = splitValues[7];
        B = splitValues[8];
        Cc = splitValues[9];
        Oid = splitValues[10];
        Co = splitValues[11];
        TrackId = Convert.ToInt32(splitValues[12]);
    }
}

public class MediationTrack
{
    #region Instance

    private const char TrackingSeparator = '^'; // separator between tracking records in a sync payload

    public const char TRACK_FIELD_SEPARATOR = ':';

    private const int MaxTrackingLength = 600; // max allowed length of each tracking record
    private const int MaxTrackingOneShot = 500; // max allowed tracking records in one sync call
    private const int MaxTrackingCountLoad = 5000; // max tracking count in local storage
    private const int TrackModValue = 10000; // track value rollover counter
    
    // upper bound of the random origin id of this device
    private const int TrackOriginMax = 99999;
    
    
    // regex patterns for runtime string sanitization
    private const string RegexPatternSanitizeTrackingField = @"[^a-zA-Z0-9_.@]";
    /// <summary>
    /// Same as the field pattern but also keeps ':' and '^', because it runs over the whole joined
    /// payload where those characters are the separators.
    /// </summary>
    private const string RegexPatternSanitizeTrackingData = @"[^a-zA-Z0-9_:^.@]";

    /// <summary>
    /// Random per-device id chosen once and persisted; it is sent as "ori" with each sync.
    /// </summary>
    private static int _origin;

    private static int _versionCode = 0;

    /// <summary>
    /// Last TrackId handed out, persisted so numbering continues across launches.
    /// </summary>
    private static int _trackingIndex;
    /// <summary>
    /// Set from the server's lastSync reply and passed to PassesBasicSyncChecks to gate automatic
    /// syncs.
    /// </summary>
    private static long _lastUpdate;

    /// <summary>
    /// Pending records, oldest first: sync sends from the front and acknowledgements remove from
    /// the front, so order must be kept.
    /// </summary>
    private static List<Tracking> _trackingData = new List<Tracking>();

    private static MediationTrack _instance;

    public static MediationTrack Instance
    {
        get
        {
            return _instance ?? (_instance = new MediationTrack());
        }
    }

    #endregion

    #region Sync Request Setup

    /// <summary>
    /// Blocks a second sync request while one is awaiting a reply.
    /// </summary>
    private bool _syncInProgress;

    private static readonly StringBuilder SendPendingTrackingStringBuilder = new StringBuilder();

    #endregion

    public void Init()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        Load();
    }

    #region Saving and Loading

    private void Load()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        string saveString = AdUtils.LoadTextFromFile("mediationTracking.dat");
        
        if (AdUtils.IsStagingEnvironment())
        {
            Debug.Log("Mediation: Tracking load: " + saveString);
        }

        JSONObject savedTracking = new JSONObject(saveString);

        if (!AdUtils.IsJsonObjectNull(savedTracking))
        {
            try
            {
                // The saved "data" holds the compressed strings joined with "[*]", as written by
                // GetTrackingObj.
                List<string> tds = AdUtils.ConvertStringToStringList(savedTracking.GetField("data").str, "[*]");

                // store only X latest tracking
                if (tds.Count > MaxTrackingCountLoad)
                {
                    // Keeps the newest 5000; e.g. 5200 saved records give GetRange(200, 5000),
                    // which drops the oldest 200.
                    tds = tds.GetRange(tds.Count - MaxTrackingCountLoad, MaxTrackingCountLoad);
                }
                
                foreach (string td in tds)
                {
                    _trackingData.Add(new Tracking(td));
                }
                _lastUpdate = Convert.ToInt64(savedTracking.GetField("lastUpdate").str);
                if (savedTracking.HasField("origin"))
                {
                    _origin = Convert.ToInt32(savedTracking.GetField("origin").str);
                }
                else
                {
                    // A save without an origin field gets a new random origin here, and the next
                    // Save writes it.
                    _origin = AdUtils.GetRandomIntInRange(1, TrackOriginMax);
                }
                _trackingIndex = Convert.ToInt32(savedTracking.GetField("trackingIndex").str);
            }
            catch (Exception e)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(savedTracking.Print(false));
                sb.Append("||");
                sb.Append(e.Message);
                sb.Append("||");
                sb.Append(e.StackTrace);
                sb.Append("||");
            }
        }
        else
        {
            _origin = AdUtils.GetRandomIntInRange(1, TrackOriginMax);
        }
    }

    private void Save()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        JSONObject tracking = GetTrackingObj();
        AdUtils.WriteTextToFile("mediationTracking.dat", tracking.Print(false));

        if (AdUtils.IsStagingEnvironment())
        {
            Debug.Log("Mediation: Tracking save: " + _lastUpdate + " " + _trackingData);
        }
    }

    #endregion

    #region Helpers

    private static int GetNextTrackingIndex()
    {
        // Wraps at 10000: from 9999 the next index is 0, and from 0 it is 1.
        _trackingIndex++;
        _trackingIndex %= TrackModValue;
        return _trackingIndex;
    }

    private JSONObject GetTrackingObj()
    {
        List<string> trackingDataStringList = new List<string>();
        foreach (Tracking trackingEntry in _trackingData)
        {
            trackingDataStringList.Add(trackingEntry.GetCompressedString());
        }

        JSONObject tracking = new JSONObject();
        tracking.AddField("data", AdUtils.ConvertStringListToString(trackingDataStringList, "[*]"));
        // Numbers are stored as strings because Load reads them back through .str and Convert.
        tracking.AddField("lastUpdate", _lastUpdate + "");
        tracking.AddField("origin", _origin + "");
        tracking.AddField("trackingIndex", _trackingIndex + "");
        return tracking;
    }

    /// <summary>
    /// Removes duplicate records by their JSON print, keeping the first and preserving order; two
    /// events with the same fields and the same Cc timestamp collapse to one even though their
    /// TrackIds differ.
    /// </summary>
    private static void CleanupTrackingData()
    {
        // Cleanup tracking duplicates
        HashSet<string> trackingDataSet = new HashSet<string>();
        List<Tracking> newTrackingData = new List<Tracking>();
        for (int i = 0, lt = _trackingData.Count; i < lt; i++)
        {
            Tracking t = _trackingData[i];
            string d = t.GetJsonObj().Print(false);
            if (trackingDataSet.Contains(d))
            {
                continue;
            }

            trackingDataSet.Add(d);
            newTrackingData.Add(t);
        }

        _trackingData = new List<Tracking>(newTrackingData);
    }

    private void SyncPendingTracking(bool fromServerAck = false, bool force = false)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        // Reading TrackingId generates the id on first use, which also queues an install record.
        if (string.IsNullOrEmpty(UserCreation.TrackingId) == true)
        {
            return; // not created yet, wait for generation
        }

        if (_syncInProgress)
        {
            return;
        }

        MediationConnection conn = MediationConnection.Conn;

        if (conn == null)
        {
            return;
        }

        // Deduplicates before the batch is built, so repeats are neither sent nor included in the
        // range the acknowledgement removes.
        CleanupTrackingData();
        // 1. Data is available in the Tracking Data Array
        // 2. Sync request is coming from server ack (server will send some tracking related data on new sessions)
        // 3. Sync lock (command execution once per 120 seconds, ignored if forced sync)
        bool syncTime = AdUtils.PassesBasicSyncChecks(_lastUpdate, 120L);
        if (_trackingData.Count > 0 && (syncTime || fromServerAck || force))
        {
            // Cleared again in HandleServerResponse or HandleServerResponseFailed; a request that
            // gets no response leaves syncing blocked.
            _syncInProgress = true;
            int size = _trackingData.Count;
            SendPendingTrackingStringBuilder.Clear();

            StringBuilder current = new StringBuilder();
            // Takes at most the first 500 records; the rest wait for a later sync, after the
            // acknowledged ones are removed.
            for (int i = 0; i < MaxTrackingOneShot && i < size; i++)
            {
                Tracking tracking = _trackingData[i];
                string trackingRid = tracking.Rid;
                // An empty Rid is replaced by the current TrackingId in the payload only; the
                // queued record is not changed.
                if (trackingRid == "")
                {
                    trackingRid = UserCreation.TrackingId;
                }

                current.Clear();
                current.Append(trackingRid);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.K);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.P);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.C);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.O);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.F);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.G);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.S);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.B);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.Cc);
                current.Append(TRACK_FIELD_SEPARATOR);

                current.Append(tracking.Oid);

                current.Append(TRACK_FIELD_SEPARATOR);
                current.Append(tracking.Co);
                current.Append(TRACK_FIELD_SEPARATOR);

                // Each record ends with ':' and then '^' and, unlike the compressed string,
                // carries no TrackId, e.g. "id:install:::::::12:1000:::^".
                current.Append(TrackingSeparator);

                SendPendingTrackingStringBuilder.Append(current);
            }

            // Every character outside letters, digits, '_', ':', '^', '.' and '@' becomes '-'.
            string sanitizedString = SanitizeTrackingData(SendPendingTrackingStringBuilder.ToString());

            JSONObject tdata = new JSONObject();

            tdata.AddField("rid", UserCreation.TrackingId + "_" + MediationHandler.Instance.UserId);
            tdata.AddField("org_id", UserCreation.OrgId);
            tdata.AddField("gid", UserCreation.GameId);
            tdata.AddField("cli", AdUtils.GetClient() + "");
            tdata.AddField("ads_sdk", "v1.2.3");
            tdata.AddField("ori", _origin + "");
            tdata.AddField("b", _trackingData[0].B);
            tdata.AddField("cc_tz", AdUtils.GetTimeDifferenceFromUtc().ToString(CultureInfo.InvariantCulture));
            tdata.AddField("country", MediationHandler.Instance.UserCountry);
            tdata.AddField("tr", sanitizedString);
            // The first record's TrackId is sent as "tid"; the server echoes it as trackId, and
            // HandleServerResponse trims the queue only when it still matches the head.
            tdata.AddField("tid", _trackingData[0].TrackId + "");

            conn.SendRequest("https://track.config-host.example/tracking/pipeline", "sync", "renvator_admon_coe", tdata);
        }
    }

    private static string SanitizeTrackingField(string f)
    {
        if (string.IsNullOrEmpty(f))
        {
            f = ""; // avoid null exception of sanitization
        }

        // Each character outside letters, digits, '_', '.' and '@' becomes '-', e.g. "level 3:win"
        // gives "level-3-win"; this keeps ':' and '^' out of fields.
        f = Regex.Replace(f, RegexPatternSanitizeTrackingField, "-");
        return f;
    }

    private static string SanitizeTrackingData(string f)
    {
        f = Regex.Replace(f, RegexPatternSanitizeTrackingData, "-");
        return f;
    }

    // Helper to call from outside world
    public void TrackCounter(Tracking t)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        // Only the nine descriptive fields are taken from t; Rid, build, timestamp and TrackId are
        // regenerated, and the queue is saved right after.
        TrackCounter(t.K, t.P, t.C, t.O, t.F, t.G, t.S, t.Co, t.Oid);
        Save();
    }

    /**
    * Central Counter Track, everything unified using this call
    * Anything new comes up, simply add dimensions for that specific(new) event 
    */
    private void TrackCounter(string k = "", string p = "", string c = "", string o = "", string f = "",
        string g = "", string s = "", string co = "", string oppId = "")
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        if (_trackingData == null && Instance != null)
        {
            return;
        }

        // running index to check for lost or out of order tracking
        int ti = GetNextTrackingIndex();

        // The build version is read once and cached; a zero result is read again on the next call.
        if (_versionCode == 0)
        {
            _versionCode = AdUtils.GetVersionCode();
        }

        Tracking t = new Tracking();
        t.K = SanitizeTrackingField(k);
        t.P = SanitizeTrackingField(p);
        t.C = SanitizeTrackingField(c);
        t.O = SanitizeTrackingField(o);
        t.F = SanitizeTrackingField(f);
        t.G = SanitizeTrackingField(g);
        t.S = SanitizeTrackingField(s);
        t.Co = SanitizeTrackingField(co);
        t.Oid = SanitizeTrackingField(oppId);
        t.Cc = AdUtils.GetCurrentTimestamp().ToString();
        t.Rid = UserCreation.TrackingId;
        t.B = _versionCode + "";
        t.TrackId = ti;

        if (AdUtils.IsStagingEnvironment())
        {
            Debug.Log("mediation log: Tracking fired: " + JsonConvert.SerializeObject(t));
        }

        string compressedString = t.GetCompressedString();
        if (string.IsNullOrEmpty(compressedString))
        {
            return;
        }

        if (!CheckIfTrackingScheduled(t))
        {
            // Records whose compressed form is 600 characters or longer are dropped without any
            // log.
            if (compressedString.Length < MaxTrackingLength)
            {
                if (_trackingData != null)
                {
                    _trackingData.Add(t);
                }
                // The compressed string holds the Cc timestamp, which ClearOldScheduledTracking
                // later parses to expire the entry.
                ScheduledTracking.Add(compressedString);
            }
        }
    }

    private static bool CheckIfTrackingScheduled(Tracking t)
    {
        return ScheduledTracking.Contains(t.GetJsonObj().Print(false));
    }

    /// <summary>
    /// Recently queued records as compressed strings; not saved, so it starts empty on each launch.
    /// </summary>
    private static readonly List<string> ScheduledTracking = new List<string>();

    private static void ClearOldScheduledTracking()
    {
        // Entries whose Cc is more than 120 below the current timestamp are removed; e.g. at 1000,
        // a Cc of 879 goes and 880 stays.
        long past = AdUtils.GetCurrentTimestamp() - 120;
        int cc = ScheduledTracking.Count;
        List<string> inValidTds = new List<string>();
        for (int i = 0; i < cc; i++)
        {
            Tracking t = new Tracking(ScheduledTracking[i]);
            long cct = Convert.ToInt64(t.Cc);
            bool invalid = cct < past;
            if (invalid)
            {
                inValidTds.Add(ScheduledTracking[i]);
            }
        }

        foreach (var s in inValidTds)
        {
            ScheduledTracking.Remove(s);
        }
    }

    #endregion

    /**** SOCKET COMMUNICATION SECTION ****/

    public void SyncToServer(bool forceSync = false)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        SyncPendingTracking(false,forceSync);
        // Pruning runs on every call, even when the sync sends no request.
        ClearOldScheduledTracking();
    }

    public void HandleServerResponse(string data)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        JSONObject serverJo = new JSONObject(data);

        if (serverJo.IsNull || serverJo.Count <= 0)
        {
            // An empty or unparsable reply is queued as a debug record with the raw data, after
            // sanitizing, in the S slot, and the queue is not saved.
            TrackCounter("debug", "", "", "", "Track", "", data);
            return;
        }

        string action = serverJo.GetField("a").str;
        // Other replies are ignored here but still reach Save below.
        if (serverJo.GetField("c").str == "renvator_admon_coe" && action == "sync")
        {
            _syncInProgress = false;
            bool success = serverJo.GetField("s").b;

            JSONObject responseMessage = serverJo.GetField("d");
            // The server's lastSync becomes _lastUpdate, restarting the 120 window that
            // SyncPendingTracking checks.
            _lastUpdate = MediationParsingExtensions
                .TryParseToInt(responseMessage.GetField("lastSync").str, NumberStyles.Any);
            int trackId = Convert.ToInt32(responseMessage.GetField("trackId").str); // track id (sessionId) sent by the client
            // Without success one record is still removed when the trackId matches; e.g. 700
            // queued with head TrackId 42 and a successful reply of trackId 42 and savedCount 500
            // leave 200.
            int savedCount = 1;
            if (success) // fail means wrong argument format on server, server didn't wait for sync and has saved all previous data
            {
                savedCount = Convert.ToInt32(responseMessage.GetField("savedCount").str); // saved count is the no of counters sent to the server, use the same to remove from the array
            }

            // same track id is needed to make sure we don't mess with tracking count if multiple sync call is pending because of a failed call
            if (_trackingData.Count > 0 && trackId == _trackingData[0].TrackId)
            {
                if (savedCount >
                    _trackingData.Count) // hopefully server should never respond with value higher that what was sent :)
                {
                    savedCount = _trackingData.Count;
                }

                _trackingData.RemoveRange(0, savedCount);
            }
        }

        Save();
    }

    public void HandleServerResponseFailed(JSONObject requestData)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        // requestData is the request object carrying "a" and "c"; a failed sync clears the
        // in-progress flag so the next SyncToServer can resend the same head of the queue, and a
        // debug record is queued.
        string action = requestData.GetField("a").str;
        if (requestData.GetField("c").str == "renvator_admon_coe" && action == "sync")
        {
            _syncInProgress = false;
            // count error
            TrackCounter("debug","","","","Track");
        }

        Save();
    }
}
