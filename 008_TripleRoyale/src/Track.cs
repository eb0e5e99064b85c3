/*
 * Collects analytics events in a static queue, saves that queue through the save system and
 * uploads it in batches, dropping entries only after the server acknowledges them. TrackCounter
 * sanitizes the fields and stamps each event with a wrapping index, a timestamp and the version
 * code, rejecting duplicates and oversized records. SyncPendingTracking packs up to 500 queued
 * events into one request, and HandleServerResponse trims the acknowledged events from the front
 * of the queue. SaveContent and RestoreContent carry the queue, origin, index and last-sync time
 * across sessions, and events raised before the restore are merged in afterwards. Start schedules
 * the periodic sync and save, and Initialize hooks Firebase forwarding and exception reporting.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Newtonsoft.Json;

public class Track:BaseMonoGameDataManager {

	private static int trackClient =-1;
	private static int versionCode = 0;
	private static int origin = 0;
	/// <summary>
	/// Last index handed out; it is saved and restored so indexes continue across sessions.
	/// </summary>
	private static int trackingIndex = 0;
	private static long lastUpdate = 0;
	/// <summary>
	/// Events waiting for upload; the server acknowledgment removes events from the front, so their
	/// order matters.
	/// </summary>
	private static List<Tracking> trackingData = new List<Tracking>();    
	/// <summary>
	/// Compressed strings of recently queued events, checked for duplicates and pruned by
	/// ClearOldScheduledTracking.
	/// </summary>
	private static List<string> scheduledTracking  = new List<string>();
    /// <summary>
    /// Holds events raised while trackingData is null; RestoreContent appends them after loading
    /// saved data.
    /// </summary>
    private static List<Tracking> tempTracking = new List<Tracking>();
    //to optimize GC
	private const char _TRACKING_SEPERATOR = '^';
	private const int _MAX_TRACKING_LENGTH = 600;
	private const int _MAX_TRACKING_ONE_SHOT = 500;

	private const int _MAX_TRACKING_COUNT_LOAD = 5000;
    /// <summary>
    /// "Sampling_Limit will ensure that 1 in 100 device will send this data which will reduce the volume by 100X and get the same effect."
    /// </summary>
    private const int _SAMPLING_LIMIT = 100;
    private const int _TRACK_MOD_VALUE = 10000;
	private const int _TRACK_ORIGIN_MAX = 99999;
	private const int _TRACK_SYNC_INTERVAL = 10;//in seconds
	private const int _TRACK_SAVE_INTERVAL = 10;//in seconds
    /// <summary>
    /// Reused across calls to SyncPendingTracking and cleared at the start of each batch.
    /// </summary>
    private static StringBuilder sendPendingTrackingStringBuilder = new StringBuilder();

    public const char TRACK_FIELD_SEPERATOR =':';
    private delegate void TrackAction(params object[] args);

    private static Track instance;

    /// <summary>
    /// Fields may keep only letters, digits, '_' and '.'; the data pattern also allows ':' and '^'
    /// so that whole joined records survive sanitizing.
    /// </summary>
    private const string _REGEX_PATTERN_SANATIZE_TRACKING_FIELD = "[^a-zA-Z0-9_.]";
    private const string _REGEX_PATTERN_SANATIZE_TRACKING_DATA = "[^a-zA-Z0-9_:^.]";
    
    /// <summary>
    /// Also used as the request channel, and HandleServerResponse only processes responses on this
    /// channel with action sync.
    /// </summary>
    private const string _S3_UPLOAD_FILE_PREFIX = "track";

    TrackAction _onTrackEvent;
	public override void Start()
	{
		// instance is set first because static helpers such as RaiseForceSave and the TrackCounter
		// callback reach the component through it.
		instance = this;
		base.Start();
		SyncDuration = _TRACK_SYNC_INTERVAL;
		// Sync fires at once and then every 10 seconds; saving starts after 10 seconds and repeats
		// every 10 seconds.
		InvokeRepeating("TriggerNormalSync", 0, _TRACK_SYNC_INTERVAL);
		InvokeRepeating("Save", _TRACK_SAVE_INTERVAL, _TRACK_SAVE_INTERVAL);
		ConnectionWrapper.Conn.RegisterConnection ("dau_mapping", "sync", instance);
        SendDauMappingRequest();
	}

	void OnApplicationPause(bool pause)
	{
        if (pause)
            {
			//This is done to ensure that entry of idfa gets to server in case of single session for player
			SendUpdateToDauMapping();        
			// Forced, so the upload goes out on pause even if CheckForSync would not allow it yet.
			SyncPendingTracking(false, true);
		}
	}

    public static void RaiseForceSave()
    {
        // Needs Start to have run, since it goes through the static instance.
        instance.Save();
    }
    void Save()
    {
		PrireBexEvents.RaiseForceSave(this,true);
    }
	void SendDauMappingRequest()
	{
		// Sends the identifier mapping 45 seconds after start.
		Invoke("SendUpdateToDauMapping",45.0f);
	}

    /// <summary>
    /// Wraps at 10000, so after 9999 the next index is 10000 % 10000 = 0, and the index after that
    /// is 1.
    /// </summary>
    public static int GetNextTrackingIndex()
	{
		trackingIndex ++;
		trackingIndex = trackingIndex % _TRACK_MOD_VALUE;
		return trackingIndex;
    }


    JSONObject GetTrackingObj(JSONObject jObj)
    {
        List<string> l = new List<string>();
        foreach(Tracking t in trackingData)
        {
            l.Add(t.GetCompressedString());
        }
        // Events are stored as compressed strings joined with "[*]", the same separator
        // RestoreContent splits on.
        jObj.AddField("data", PSUtil.ConvertStringListToString(l,"[*]"));
        jObj.AddField("lastUpdate", lastUpdate.ToString());
        jObj.AddField("origin", origin.ToString());
        jObj.AddField("trackingIndex", trackingIndex.ToString());
        return jObj;
    }

    public void TriggerNormalSync()
	{
		PrireBexEvents.RaiseSyncToServer(this,true);
    }

    static void CleanupTrackingData()
    {
        // Keeps the first occurrence of each event, compared by printed JSON, and preserves queue
        // order so that the front still matches the server acknowledgment.
        HashSet<string> hashTrackingData = new HashSet<string>();
        List<Tracking> list = new List<Tracking>();
        for (int i =0;i < trackingData.Count;i++)
        {
            Tracking td = trackingData[i];
            string tdStr = td.GetJsonObj().Print(false);
            if (!hashTrackingData.Contains(tdStr))
            {
                hashTrackingData.Add(tdStr);
                list.Add(td);
            }
        }
        trackingData = new List<Tracking>(list);
    }

    public bool SyncPendingTracking(bool fromServerAck = false, bool force = false)
    {
	// Nothing is sent until all entities are read and a tracking id exists, because records with
	// an empty Rid fall back to that id.
	if (!PSGameManager.gameManager.AllEntitiesRead || UserWrapper.Instance.TrackingId == "")
		return false;
        ConnectionWrapper conn = ConnectionWrapper.Conn;
		if (conn == null)
			return false;
		CleanupTrackingData();
        long timestamp = PSUtil.GetCurrentTimestamp();
        bool canSyncNow = CheckForSync();
        // A server acknowledgment or a forced call sends even when CheckForSync reports that it is
        // not time yet.
        if (trackingData.Count > 0 && (canSyncNow || fromServerAck || force))
        {
			int count = trackingData.Count;

            sendPendingTrackingStringBuilder.Clear();
            var builder = new StringBuilder();
            
            int i = 0;
            // At most 500 events go in one request; the rest wait for a later sync.
            for(;i< _MAX_TRACKING_ONE_SHOT && i < count;i++)
            {
                Tracking td = null;
                td = trackingData[i];
                string rid = td.Rid;
                if (rid == "")
                    rid = UserWrapper.Instance.TrackingId;
                builder.Clear();
                // Each record is the twelve fields joined by ':' with a trailing ':' and then '^',
                // so records are separated by ":^".
                builder.Append(rid);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.K);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.P);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.C);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.O);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.F);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.G);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.S);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.B);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.Cc);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.Oid);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(td.Co);
                builder.Append(TRACK_FIELD_SEPERATOR);
                builder.Append(_TRACKING_SEPERATOR);
                sendPendingTrackingStringBuilder.Append(builder);
            }

            // Sanitizing after joining keeps the separators but turns any other character, such as
            // a space, into '-'.
            string trackData = SanitizeTrackingData(sendPendingTrackingStringBuilder.ToString());
            JSONObject jObjTra = new JSONObject();
            jObjTra.AddField("rid", UserWrapper.Instance.TrackingId);
            jObjTra.AddField("gps", UserWrapper.Instance.PsId);
            jObjTra.AddField("gid", 26.ToString());
            jObjTra.AddField("cli", PSUtil.GetTrackingClient().ToString());
            jObjTra.AddField("ori",origin.ToString());
            jObjTra.AddField("b",trackingData[0].B);
            jObjTra.AddField("tr", trackData);
            jObjTra.AddField("cc_tz", TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalSeconds.ToString());
            // tid carries the first queued event's TrackId; HandleServerResponse removes events
            // only if the queue still starts with that id.
            jObjTra.AddField("tid", trackingData[0].TrackId.ToString());
            conn.SendRequest("https://track.game-studio.example/tracking/rest", "sync", _S3_UPLOAD_FILE_PREFIX, jObjTra, false, false);
            return true;
        }
        return false;
    }

    public static string SanitizeTrackingField(string f)
    {
        // A null field becomes empty, and any other disallowed character becomes '-', so "a:b c"
        // yields "a-b-c", which keeps ':' and '^' free for the record format.
        if (string.IsNullOrEmpty(f))
            f = "";
        return Regex.Replace(f, _REGEX_PATTERN_SANATIZE_TRACKING_FIELD, "-");
    }


    public static string SanitizeTrackingData(string f)
    {
        return Regex.Replace(f, _REGEX_PATTERN_SANATIZE_TRACKING_DATA, "-");
    }
	public static void TrackCounter(Tracking t, string eventName="")
	{
		TrackCounter(t.K, t.P,t.C,t.O,t.F,t.G,t.S,t.Co,t.Oid, eventName);
	}
    public static void TrackCounter(string k = "", string p = "", string c = "", string o = "", string f = "", string g = "", string s = "", string co="", string oppId = "", string eventName="")
    {	
        // When trackingData is null and no instance exists, the event continues and is parked in
        // tempTracking below.
        if(trackingData == null && instance != null)
            return;
        
        // The index is consumed even if the event is later rejected as a duplicate or as too long.
        int value = GetNextTrackingIndex();
        
		// The version code is fetched once and then cached in the static field.
		if(versionCode == 0)
			versionCode = PSUtil.GetVersionCode();
        Tracking td = new Tracking();

        td.K = SanitizeTrackingField(k);
        td.P = SanitizeTrackingField(p);
        td.C = SanitizeTrackingField(c);
        td.O = SanitizeTrackingField(o);
        td.F = SanitizeTrackingField(f);
        td.G = SanitizeTrackingField(g);
        td.S = SanitizeTrackingField(s);
        td.Co = SanitizeTrackingField(co);
        td.Oid = SanitizeTrackingField(oppId);
        td.Cc = PSUtil.GetCurrentTimestamp().ToString();
        td.Rid = UserWrapper.Instance.TrackingId;
        td.B = versionCode.ToString();
        td.TrackId = value;
        string trackingStr = td.GetCompressedString();
        if(string.IsNullOrEmpty(trackingStr))            
            return;
        if(CheckIfTrackingScheduled(td))
        {
            Debug.Log("<color=red>not sending duplicate tracking: " + td.GetJsonObj().Print(false) + "</color>");
            return;
        }    
        // Records of 600 characters or more are dropped with a warning.
        if(trackingStr.Length < _MAX_TRACKING_LENGTH)
        {
            if(trackingData != null)
                trackingData.Add(td);
            else
                tempTracking.Add(td);
            scheduledTracking.Add(trackingStr);
            // The callback is only attached in Initialize, so events raised before that are not
            // forwarded.
            if(instance != null && instance._onTrackEvent != null)
                instance._onTrackEvent(new object[]{td, eventName});
        }
        else
        {
            Debug.LogWarning("Tracking rejected coz it's too long");
        }
    }

    public static void TrackCounterSampled(string k, string p, string c, string o,
		string f, string g, string s, string co, string oppId)
    {
        // Integer Random.Range excludes the upper bound, so it draws 0..99 and only 1 passes: one
        // call in 100.
        if (UnityEngine.Random.Range(0, _SAMPLING_LIMIT) == 1)
        {
            TrackCounter(k, p, c, o, f, g, s, co, oppId);
        }
    }
    public static void TrackDialog(string o, string f, string g, string s, string co, string oppId)
    {
        TrackCounter("dialog", "", "", o, f, g, s, co, oppId);
    }
    public static bool CheckIfTrackingScheduled(Tracking t)
    {
        if(scheduledTracking.Contains(t.GetJsonObj().Print(false)))
            return true;
        return false;
    }
	public static void ClearOldScheduledTracking()
	{
		// Entries whose Cc timestamp is more than 120 below the current timestamp are dropped;
		// each string is parsed back into a Tracking to read it.
		long ts = PSUtil.GetCurrentTimestamp() - 120;//2 minutes
		List<string> removeList = new List<string>();
		int count = scheduledTracking.Count;
		for(int i = 0;i<count;i++)
		{
			Tracking td = new Tracking(scheduledTracking[i]);
			if(System.Convert.ToInt64 (td.Cc) < ts)
			removeList.Add(scheduledTracking[i]);
		}
		// Removal happens after the scan so the indexed loop over the original count is not
		// disturbed.
		foreach(string t in removeList)
			scheduledTracking.Remove(t);
	}

    public void SendTracking(string trackData)
    {
        // Splits on "[*]" into up to seven positional fields: missing ones stay empty, extra ones
        // are ignored, and an empty first field sends nothing.
        string[] separatedData = trackData.Split(new string[] { "[*]" }, System.StringSplitOptions.None);
        if (string.IsNullOrEmpty(separatedData[0]))
            return;

        string k, p, c, o, f, g, s;
        k = "";
        p = "";
        c = "";
        o = "";
        f = "";
        g = "";
        s = "";
        k = separatedData[0];
        if (separatedData.Length > 1)
            p = separatedData[1];
        if (separatedData.Length > 2)
            c = separatedData[2];
        if (separatedData.Length > 3)
            o = separatedData[3];
        if (separatedData.Length > 4)
            f = separatedData[4];
        if (separatedData.Length > 5)
            g = separatedData[5];
        if (separatedData.Length > 6)
            s = separatedData[6];

        TrackCounter(k, p, c, o, f, g, s);
    }

	public void SendUpdateToDauMapping()
	{
		if (string.IsNullOrEmpty(UserWrapper.Instance.PsId))
			return;
		int trackingClient = PSUtil.GetTrackingClient();
		JSONObject jObjData = new JSONObject();
		jObjData.AddField ("gid", 26.ToString ());
		jObjData.AddField ("cli", PSUtil.GetTrackingClient().ToString());
		jObjData.AddField("ps_id", UserWrapper.Instance.PsId);
		jObjData.AddField("tracking_id", UserWrapper.Instance.TrackingId);
		jObjData.AddField("gpsid", UserWrapper.Instance.Gpsid);
		jObjData.AddField("sync_id", UserWrapper.Instance.SyncId);
		jObjData.AddField("xpromo_id", UserWrapper.Instance.XpromoId);
		jObjData.AddField("adid", UserWrapper.Instance.AdjustDeviceId);
		// The advertiser id goes under adv_id on Android and idfa on iOS; other clients send
		// neither.
		if (trackingClient == (int)TrackingClients.Android)
			jObjData.AddField("adv_id", UserWrapper.Instance.AdvertiserId);
		else if (trackingClient == (int)TrackingClients.iOS)
			jObjData.AddField("idfa", UserWrapper.Instance.AdvertiserId);	
		jObjData.AddField("device_id", UserWrapper.Instance.DeviceId);
		jObjData.AddField("fbbid", UserWrapper.Instance.Fbbid);
		jObjData.AddField("appleid", UserWrapper.Instance.Appleid);
		jObjData.AddField("googleid", UserWrapper.Instance.Googleid);
		jObjData.AddField("firebase_app_ins_id", UserWrapper.Instance.FirebaseAppInstanceId);
		ConnectionWrapper.Conn.SendRequest ("https://track.game-studio.example/tracking/pipeline","sync","dau_mapping", jObjData, true, false);
	}

    public override JSONObject SaveContent(int index)
    {
        JSONObject jObj = base.SaveContent(index);
        jObj = GetTrackingObj(jObj);
        return jObj;
    }

    public override void RestoreContent(JSONObject obj, int index)
    {
        base.RestoreContent(obj,index);
        if(!PSUtil.IsJsonObjectNull(obj))
        {
            try
            {
                List<string> l = PSUtil.ConvertStringToStringList(obj.GetField("data").str, "[*]");
                // Keeps only the newest 5000 saved events, so with 5200 entries GetRange(200,
                // 5000) drops the oldest 200.
                if (l.Count > _MAX_TRACKING_COUNT_LOAD)
                    l = l.GetRange(l.Count - _MAX_TRACKING_COUNT_LOAD, _MAX_TRACKING_COUNT_LOAD);
                foreach(string s in l)
                {
                    trackingData.Add(new Tracking(s));
                }
                // Reads "lastUpdate", as GetTrackingObj writes it. If parsing throws,
                // origin and trackingIndex keep their current values, and events already added
                // remain.
                lastUpdate = System.Convert.ToInt64(obj.GetField("lastUpdate").str);
				if(obj.HasField("origin"))
				    origin = System.Convert.ToInt32(obj.GetField("origin").str);
				else
				    origin = UnityEngine.Random.Range (1, _TRACK_ORIGIN_MAX);					
				trackingIndex = System.Convert.ToInt32(obj.GetField("trackingIndex").str);
			}
            catch(Exception e)
            {
                StringBuilder errorLog = new StringBuilder();
                errorLog.Append(obj.Print(false));
                errorLog.Append("||");
                errorLog.Append(e.Message);
                errorLog.Append("||");
                errorLog.Append(e.StackTrace);
                errorLog.Append("||");
            }

        }
        else
             origin = UnityEngine.Random.Range (1, _TRACK_ORIGIN_MAX);						
		// Events queued in tempTracking before the restore go after the restored ones, and then
		// the buffer is emptied.
		foreach(Tracking td in tempTracking)
		{
			trackingData.Add(td);
		}
		tempTracking.Clear();
    }

	public override void SyncToServer(bool forceSync = false)
	{
		bool requestSent = SyncPendingTracking(false, forceSync);
		// Runs on every sync attempt, so the duplicate window is pruned even when nothing is sent.
		ClearOldScheduledTracking ();
		// The base sync runs only when a tracking request was actually sent.
		if(requestSent)
			base.SyncToServer(forceSync);
	}
	

    public override void HandleServerResponse(string data)
    {
        JSONObject jObj = new JSONObject(data);
        if(jObj == null || jObj.IsNull || jObj.Count <= 0)
        {
            // An empty or unparsable response is itself queued as a debug event that carries the
            // raw data.
            TrackCounter("debug", "", "","response_error","Track","",data);
        }
        else
        {
            string action = jObj.GetField("a").str;
            string channel = jObj.GetField("c").str;
            bool success = jObj.GetField("s").b;
            if(channel == _S3_UPLOAD_FILE_PREFIX && action == "sync")
            {
                base.HandleServerResponse(data);
                JSONObject res = jObj.GetField("d");
                lastUpdate = res.GetField("lastSync").i;
                int trackId = System.Convert.ToInt32(res.GetField("trackId").str);
                // On failure one event is removed, and on success savedCount are removed, clamped
                // to the queue length: savedCount 500 with 320 queued removes 320.
                int removeCount = 1;
                if(success)
                    removeCount = System.Convert.ToInt32(res.GetField("savedCount").str);
                // A different trackId means the queue front changed since the request was sent, so
                // nothing is removed.
                if(trackingData.Count > 0 && trackId == trackingData[0].TrackId)
                {
                    if(removeCount > trackingData.Count)
                        removeCount = trackingData.Count;
                    trackingData.RemoveRange(0,removeCount);
                }
                PSJobManager.RaiseManagerSyncComplete(this);
            }
        }
    }

    public override JSONObject ResetContent()
    {
        JSONObject jObj = new JSONObject();
        base.ResetContent();
        return jObj;
    }

    public override void Initialize(){
        _onTrackEvent += OnTrackingEventReceived;
        Application.logMessageReceived += OnTrackingExceptionReceived;
        base.Initialize();
    }

    void OnTrackingExceptionReceived(string condition, string stacktrace, UnityEngine.LogType type)
    {
        if (type == LogType.Exception)
        {
            // The condition is cut to 250 characters and the stack trace to 60, which keeps these
            // records closer to the 600-character limit.
            Track.TrackCounter("debug", "exception", condition.Substring(0, Math.Min(250, condition.Length)), stacktrace.Substring(0, Math.Min(60, stacktrace.Length)));
        }
    }

    void OnTrackingEventReceived(params object[] args)
    {
        Tracking t = (Tracking)args[0];
        String eventName = (string)args[1];
        // Forwards each accepted event to Firebase together with the event name that was given to
        // TrackCounter.
        Firebase.FirebaseEvents.SendFirebaseTrackingEvent(t.K, t.P, t.C, t.O, t.F, t.G, t.S, eventName);
        
    }
}
