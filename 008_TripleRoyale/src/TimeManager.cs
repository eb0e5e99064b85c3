/*
 * Keeps an in-game clock in whole seconds that runs from a server-supplied time, is saved on pause
 * and, on resume, is pushed forward by the time spent away, measured by an Android native call or
 * by the local clock. Each frame's Update adds up elapsed seconds, and each full second runs
 * scheduled one-shot callbacks in time order and then the per-second listeners. Repeating
 * callbacks are built on the one-shot queue: each firing schedules the next. The same pause and
 * resume path also sends session tracking, and CheckForDayChange separately keeps a day-of-year
 * and consecutive-login count in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using common_infra.Unity;
using UnityEngine;

public class TimeManager : MonoBehaviour
{

    public delegate void OnSecondComplete();
    public delegate void OnTimeComplete();
    /// <summary>
    /// Supplies an extra string for session tracking calls; an unset provider is sent as an empty
    /// string.
    /// </summary>
    public delegate string TrackingProvider();

    private const string PLAYERPREF_CONS_LOGIN_DAYS = "cons_login_days";
    private const string PLAYERPREF_LAST_PAUSE_TIME = "last_pause_time";
    private const string PLAYERPREF_LAST_PAUSE_LOCAL_TIME = "last_pause_local_time";
    private const string PLAYERPREF_LAST_SYNC_DAY = "LAST_SYNC_DAY";
    private const string GET_PAUSE_SPAN_FROM_REAL_TIME_METHOD_NAME = "GetPauseSpanFromElapsedRealTime";

    public static TimeManager Instance;
    private const string PLAYERPREF_USE_MOCK = "use_mock_time";

    /// <summary>
    /// Stored in PlayerPrefs so it survives restarts; while set, UpdateServerTime is ignored.
    /// </summary>
    public bool UseMockTime
    {
        get
        {
            return PlayerPrefs.GetInt(PLAYERPREF_USE_MOCK) != 0;
        }
        private set
        {
            PlayerPrefs.SetInt(PLAYERPREF_USE_MOCK, (value) ? 1 : 0);
        }
    }

    /// <summary>
    /// The clock in seconds: set from the server, advanced by Update, saved on pause and moved
    /// forward on load by the measured pause span.
    /// </summary>
    private long _curTime;
    /// <summary>
    /// Fraction of a second built up from frame deltas, waiting for the next tick.
    /// </summary>
    private double _curMsTime;
    /// <summary>
    /// Clock value when the current session began; zero means no session has started since launch,
    /// which is how resume is told apart from launch.
    /// </summary>
    private long _sessionStartTime;

    private bool _pause;
    private bool _useLocalTime;

    private TrackingProvider _trackFProvider;
    private TrackingProvider _trackGProvider;
    private TrackingProvider _trackSProvider;

    private OnSecondComplete _onSecondComplete;
    /// <summary>
    /// Kept sorted by time so CheckAndFireTimeEvents only ever has to look at the first entry.
    /// </summary>
    private SortedDictionary<long, OnTimeComplete> _timeEventDictionary;
    private Dictionary<int, bool> _repeatInvokes;
    /// <summary>
    /// Bumped on each cancel so that a one-shot scheduled under an older registration can tell it
    /// is stale.
    /// </summary>
    private Dictionary<int, int> _repeatInvokeGenerations = new Dictionary<int, int>();
    private bool _dayChangeFlag;
    private int _daysLapsed;
    public void SetTrackFProvider(TrackingProvider trackingProvider)
    {
        _trackFProvider = trackingProvider;
    }

    public void SetTrackGProvider(TrackingProvider trackingProvider)
    {
        _trackGProvider = trackingProvider;
    }

    public void SetTrackSProvider(TrackingProvider trackingProvider)
    {
        _trackSProvider = trackingProvider;
    }

    /// <summary>
    /// Sets the static Instance and builds the collections before LoadPersistedTime; the resume
    /// path of OnApplicationPauseSendTracking loads the persisted time again.
    /// </summary>
    public void Awake()
    {
        TimeManager.Instance = this;
        _curMsTime = 0;
        _timeEventDictionary = new SortedDictionary<long, OnTimeComplete>();
        _repeatInvokes = new Dictionary<int, bool>();
        _useLocalTime = PlayerPrefs.GetInt("UseLocalTime", 0) != 0;
        LoadPersistedTime();
    }

    public long GetCurrentTime()
    {
        return _curTime;
    }
    /// <summary>
    /// At most one tick per frame: for example 0.6 s then 0.5 s gives 1.1, so one tick fires and
    /// 0.1 carries over.
    /// </summary>
    void Update()
    {
        if (_pause)
            return;
        _curMsTime += Time.deltaTime;
        if(_curMsTime>1)
        {
            _curMsTime -= 1;
            _curTime += 1;
            TickComplete();
        }
    }

    void TickComplete()
    {
        CheckAndFireTimeEvents();
        RaiseSecondComplete();
    }

    /// <summary>
    /// Saves the clock and the local timestamp together; the loaders use both to work out how long
    /// the app was away.
    /// </summary>
    void SaveTime()
    {
        PlayerPrefs.SetString(PLAYERPREF_LAST_PAUSE_TIME, _curTime.ToString());
        PlayerPrefs.SetString(PLAYERPREF_LAST_PAUSE_LOCAL_TIME, PSUtil.GetCurrentLocalTimestamp().ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// When nothing has been saved the default is the current clock, so the result is 0.
    /// </summary>
    public long GetAppPauseTimeLength()
    {
        long lastTime = long.Parse(PlayerPrefs.GetString(PLAYERPREF_LAST_PAUSE_TIME, _curTime.ToString()));
        return _curTime - lastTime;
    }
    /// <summary>
    /// Pausing only acts when not already paused, so a repeated pause does not save or track twice.
    /// Unpausing always reloads the persisted time before tracking, so the resume or start event
    /// carries the adjusted clock.
    /// </summary>
    public void OnApplicationPauseSendTracking(bool pause)
    {
        if (pause && !_pause)
        {
            SaveTime();
            Track.TrackCounter("session", "end", _curTime.ToString(), (ConnectionWrapper.IsInternetConnected(false)) ? "online" : "offline", _trackFProvider?.Invoke() ?? string.Empty, _trackGProvider?.Invoke() ?? string.Empty, _trackSProvider?.Invoke() ?? string.Empty);
            Track.TrackCounter("session", "length", (_curTime - _sessionStartTime).ToString(), UserWrapper.Instance.RefId, PSUtil.ConvertTimestampToDateTime(PSUtil.GetCurrentLocalTimestamp()).ToString(CultureInfo.InvariantCulture));
            Track.RaiseForceSave();
        }
        else if (!pause)
        {
            LoadPersistedTime();
            if (_sessionStartTime != 0)
            {
                //resume
                Track.TrackCounter("session", "resume", _curTime.ToString(), (ConnectionWrapper.IsInternetConnected(false)) ? "online" : "offline", _trackFProvider?.Invoke() ?? string.Empty);
            }
            else
            {
                //launch
                Debug.Log("Internet status at app start: " + ConnectionWrapper.IsInternetConnected(false).ToString());
                Track.TrackCounter("session", "start", _curTime.ToString(), (ConnectionWrapper.IsInternetConnected(false)) ? "online" : "offline", _trackFProvider?.Invoke() ?? string.Empty);
            }
            // Restarts the session measure on every unpause; the pause branch uses it to report
            // the session length.
            _sessionStartTime = _curTime;
        }
        _pause = pause;
    }

    private void LoadPersistedTime()
    {
        Debug.Log("Test : Loading persisted time");
        // If the value is missing or unreadable, TryParse leaves the clock at 0.
        long.TryParse(PlayerPrefs.GetString(PLAYERPREF_LAST_PAUSE_TIME), out _curTime);
        if (GetUseLocalTime())
        {
            AdjustTimeFromLocalTime();
        }
        else
        {
            AdjustTimeFromRealElapsedTime();
        }
    }

    private void AdjustTimeFromRealElapsedTime()
    {
        
        GetPauseSpanFromElapsedRealTime();
    }

    /// <summary>
    /// A synchronous call into a static Java method; a span of zero or less hands over to the
    /// local-clock difference.
    /// </summary>
    private void GetPauseSpanFromElapsedRealTime()
    {
        
        Debug.Log("Test : Firing bridge call to native");
        AndroidJavaClass androidJavaClass = new AndroidJavaClass("in.obsario.common.PSUtil");
        long pauseSpan = androidJavaClass.CallStatic<long>(GET_PAUSE_SPAN_FROM_REAL_TIME_METHOD_NAME);
        Debug.Log("Test : Pause Span received " + pauseSpan.ToString());
        OnPauseSpanReceived(pauseSpan);
        
    }

    private void OnPauseSpanReceived(long pauseSpan)
    {
        if (pauseSpan > 0)
        {
            Debug.Log("Test : time adjusted from system elapsed time" + pauseSpan.ToString());
            _curTime += pauseSpan;
        }
        else
        {
            AdjustTimeFromLocalTime();
        }
    }

    private void AdjustTimeFromLocalTime()
    {
        long pauseSpan = GetPausedTimeSpan();
        if (pauseSpan > 0)
        {
            Debug.Log("Test : time adjusted from local system time" + pauseSpan.ToString());
            _curTime += pauseSpan;
        }
    }

    /// <summary>
    /// Current local timestamp minus the one saved by SaveTime.
    /// </summary>
    private long GetPausedTimeSpan()
    {
        long.TryParse(PlayerPrefs.GetString(PLAYERPREF_LAST_PAUSE_LOCAL_TIME), out long lastTime);
        return (PSUtil.GetCurrentLocalTimestamp() - lastTime);
    }
    public void UpdateServerTime(long time)
    {
        if (UseMockTime)
            return;
        UpdateTime(time, false);
    }

    /// <summary>
    /// Keeps the current session length across a clock jump: with a start of 1000 and a clock of
    /// 1300, setting 5000 moves the start to 4700.
    /// </summary>
    public void UpdateTime(long time, bool useMock)
    {
        UseMockTime = useMock;
        long sessionLength = _curTime - _sessionStartTime;
        _curTime = time;
        _sessionStartTime = _curTime - sessionLength;
        SaveTime();
    }

    public void RegisterForSecondComplete(OnSecondComplete onSecondComplete)
    {
        _onSecondComplete += onSecondComplete;
    }

    public void UnregisterFromSecondComplete(OnSecondComplete onSecondComplete)
    {
        _onSecondComplete -= onSecondComplete;
    }

    void RaiseSecondComplete()
    {
        if (_onSecondComplete != null)
            _onSecondComplete();
    }

    /// <summary>
    /// Times already in the past are refused. A time equal to the current clock is accepted and
    /// fires on the next tick, because events are checked only after the clock has advanced.
    /// </summary>
    public void RegisterForTimeComplete(long time, OnTimeComplete onTimeComplete)
    {
        if(time<_curTime)
        {
            Debug.LogError("Registering for an old time, rejected");
            return;
        }
        // Callbacks for the same second are combined into one multicast delegate.
        if (_timeEventDictionary.ContainsKey(time))
            _timeEventDictionary[time] += onTimeComplete;
        else
        {
            _timeEventDictionary.Add(time, onTimeComplete);
        }
    }
    /// <summary>
    /// Removing the last handler can leave a null value under the key; the fire loop invokes with
    /// ?. and then drops the key anyway.
    /// </summary>
    public void UnregisterForTimeComplete(long time, OnTimeComplete onTimeComplete)
    {
        if (_timeEventDictionary.ContainsKey(time))
            _timeEventDictionary[time] -= onTimeComplete;
    }

    /// <summary>
    /// Fires every due entry, earliest first, removing each after it runs, until the first entry is
    /// in the future or the queue is empty.
    /// </summary>
    void CheckAndFireTimeEvents()
    {
        if (_timeEventDictionary.Count == 0)
            return;
        KeyValuePair<long, OnTimeComplete> nextTimeEvent = _timeEventDictionary.First();
        while (nextTimeEvent.Key<=_curTime)
        {
            nextTimeEvent.Value?.Invoke();
            _timeEventDictionary.Remove(nextTimeEvent.Key);
            if (_timeEventDictionary.Count == 0)
                break;
            nextTimeEvent = _timeEventDictionary.First();
        }
    }

    /// <summary>
    /// The identifier comes from the delegate and the duration, so the same pair gives the same id
    /// and a second registration is refused. A duration of zero or less still returns the id but
    /// schedules nothing.
    /// </summary>
    public int RegisterForRepeatInvoke(long duration, OnTimeComplete onTimeComplete)
    {
        int identifier = onTimeComplete.GetHashCode() ^ duration.GetHashCode();
        if(duration<=0)
        {
            Debug.LogError("Registering with an invalid duration");
            return identifier;
        }
        if(_repeatInvokes.ContainsKey(identifier)==false)
        {
            _repeatInvokes.Add(identifier, true);
            RegisterRepeatInvokeInternal(identifier, duration, onTimeComplete);
        }
        else
        {
            Debug.LogError("Repeat Invokes already registered with identifier=" + identifier);
        }
        return identifier;
    }

    /// <summary>
    /// Captures the generation current at scheduling time; when the one-shot fires, it only runs
    /// and reschedules if the flag is still present and the generation has not changed. This stops
    /// an old pending one-shot from running after a cancel followed by a new registration under the
    /// same id.
    /// </summary>
    private void RegisterRepeatInvokeInternal(int identifier, long duration, OnTimeComplete onTimeComplete)
    {
        _repeatInvokeGenerations.TryGetValue(identifier, out int generation);
        RegisterForTimeComplete(_curTime + duration, () => {
            // Cancelling removes the flag and advances the generation; the pending one-shot still
            // fires once, finds no matching flag and stops rescheduling.
            if (_repeatInvokes.ContainsKey(identifier) && _repeatInvokes[identifier] == true
                && (_repeatInvokeGenerations.TryGetValue(identifier, out int current) ? current : 0) == generation)
            {
                onTimeComplete?.Invoke();
                RegisterRepeatInvokeInternal(identifier, duration, onTimeComplete);
            }
        });
    }

    public void UnregisterForRepeatInvoke(int identifier)
    {
        if (_repeatInvokes.ContainsKey(identifier))
        {
            _repeatInvokes.Remove(identifier);
            _repeatInvokeGenerations.TryGetValue(identifier, out int generation);
            // A missing generation counts as 0, so the first cancel stores 1.
            _repeatInvokeGenerations[identifier] = generation + 1;
        }
        else
            Debug.LogError("Trying to unregister for an unknown identifier=" + identifier);
    }

    /// <summary>
    /// Compares the stored day-of-year with today's, taken from PSUtil's current timestamp, and
    /// sets the flag read by HasDayChanged.
    /// </summary>
    public void CheckForDayChange()
    {

        int lastSyncDayTime = PlayerPrefs.GetInt(PLAYERPREF_LAST_SYNC_DAY, 0);
        int serverTime = PSUtil.ConvertTimestampToDateTime(PSUtil.GetCurrentTimestamp()).DayOfYear;

        if (lastSyncDayTime != serverTime)
        {
            _dayChangeFlag = true;

            // When the stored day is larger the year has wrapped: last 360 and today 3 gives 3 −
            // 360 + 365 = 8, or + 366 when the previous year is divisible by 4.
            if (lastSyncDayTime < serverTime)          
                _daysLapsed = serverTime - lastSyncDayTime;
            else
            {
                if ((System.DateTime.Now.Year - 1) % 4 == 0)
                    _daysLapsed = serverTime - lastSyncDayTime + 366;
                else
                    _daysLapsed = serverTime - lastSyncDayTime + 365;
            }
            

            PlayerPrefs.SetInt(PLAYERPREF_LAST_SYNC_DAY, serverTime);

            int consecutiveLoginDays = PlayerPrefs.GetInt(PLAYERPREF_CONS_LOGIN_DAYS, 0);

            // The streak grows when exactly one day has passed, or when there is no earlier day or
            // count; any other gap starts it again at 1.
            if (_daysLapsed == 1 || lastSyncDayTime == 0 || consecutiveLoginDays == 0)
                consecutiveLoginDays = consecutiveLoginDays + 1;
            else
                consecutiveLoginDays = 1;

            PlayerPrefs.SetInt(PLAYERPREF_CONS_LOGIN_DAYS, consecutiveLoginDays);
            PlayerPrefs.Save();

            // Copies the new day and streak to the native side, then tells listeners how many days
            // passed.
            NativeCallbackHandler.FireBridgeCall("in.obsario.common.PSUtil", "SaveDayLoginData", true, serverTime.ToString(), consecutiveLoginDays.ToString());

            PrireBexEvents.RaiseDayChange(_daysLapsed);

        }
        else
            _dayChangeFlag = false;

    }

    public bool GetUseLocalTime()
    {
        return _useLocalTime;
    }

    /// <summary>
    /// Only updates the flag; the new source is used on the next LoadPersistedTime.
    /// </summary>
    public void UpdateUseLocalTime(int updatedVal)
    {
        PlayerPrefs.SetInt("UseLocalTime", updatedVal);
        _useLocalTime = (updatedVal != 0) ? true : false;
    }

    private void TrackDayChange()
    {
    }

    public bool HasDayChanged()
    {
        return _dayChangeFlag;
    }

    /// <summary>
    /// Seconds from PSUtil's current timestamp until targetTime, formatted; a target in the past
    /// shows as zero.
    /// </summary>
    public static string GetTimeRemainingAsString(long targetTime, TimeFormat format = TimeFormat.DEFAULT)
    {
        return GetTimerStringWithFormat(targetTime - PSUtil.GetCurrentTimestamp(), format);
    }

    /// <summary>
    /// Splits a second count into days, hours, minutes and seconds. A count of zero or less gives
    /// all zeros, so DEFAULT shows "00:00:00".
    /// </summary>
    public static string GetTimerStringWithFormat(long secondDiff, TimeFormat format = TimeFormat.DEFAULT)
    {
        long secDayCount, secHourCount, secMinuteCount, secSecondCount;

        if (secondDiff > 0)
        {
            secDayCount = secondDiff / PSUtil.DAY_IN_SECONDS;
            // HM and HMS leave the days in the count, so the hours carry the whole duration
            // instead of wrapping at a day.
            if (format != TimeFormat.HM && format != TimeFormat.HMS)
                secondDiff -= secDayCount * PSUtil.DAY_IN_SECONDS;
            secHourCount = secondDiff / PSUtil.SECOND_IN_HOUR;
            secondDiff -= secHourCount * PSUtil.SECOND_IN_HOUR;
            secMinuteCount = secondDiff / 60;
            secSecondCount = secondDiff % 60;
        }
        else
        {
            secDayCount = secHourCount = secMinuteCount = secSecondCount = 0;
        }

        switch (format)
        {
            case TimeFormat.HM:
                return string.Format(FORMAT_HM, secHourCount, secMinuteCount);
            case TimeFormat.HMS:
                return string.Format(FORMAT_HMS, secHourCount, secMinuteCount, secSecondCount);
            case TimeFormat.DHMS:
                return string.Format(FORMAT_DHMS, secDayCount, secHourCount, secMinuteCount, secSecondCount);
            case TimeFormat.DH:
                return string.Format(FORMAT_DH, secDayCount, secHourCount);
            case TimeFormat.MS:
                return string.Format(FORMAT_MS, secMinuteCount, secSecondCount);
            case TimeFormat.DHM:
                return string.Format(FORMAT_DHM, secDayCount, secHourCount, secMinuteCount);
            // DEFAULT switches to day, hour and minute once at least one whole day remains, and
            // otherwise shows hours, minutes and seconds.
            default:
                if (secDayCount > 0)
                {
                    return string.Format(FORMAT_DHM, secDayCount, secHourCount, secMinuteCount);
                }
                else
                {
                    return string.Format(FORMAT_HMS, secHourCount, secMinuteCount, secSecondCount);
                }
        }
    }

    private const string FORMAT_DH = "{0}d {1:00}h";
    private const string FORMAT_DEFAULT_HMS = "{0:00}:{1:00}:{2:00}";
    private const string FORMAT_MS = "{0:00}:{1:00}";
    private const string FORMAT_HM = "{0:00}h {1:00}m";
    private const string FORMAT_HMS = "{0:00}:{1:00}:{2:00}";
    private const string FORMAT_DHMS = "{0:00}d {1:00}h {2:00}m {3:00}s";
    private const string FORMAT_DHM = "{0}d {1:00}h {2:00}m";

    public enum TimeFormat
    {
        DEFAULT,
        HM,
        HMS,
        DHMS,
        DH,
        MS,
        DHM
    }
}
