/*
 * Collects periodic performance counters for FPS, memory and network, plus one-off load-time
 * milestones, and reports each through Track.TrackCounter under the "perf" category. Update drives
 * the three interval samplers every frame using unscaled time, and each sampler keeps its own
 * accumulator and cycle count and resets when it reports. Load-time milestones are timestamped
 * against "load_start", which is recorded in Awake. The first screen opened marks "load_complete",
 * which also sends early reports from the FPS, memory and network samplers. A single instance is
 * exposed through Instance and survives scene loads, and network stats depend on callers feeding
 * IncrementRequests and IncrementErrors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Profiling;

namespace UnityEngine
{
    public class PSProfiler : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the most recent instance, so outside code can reach TrackLoadMilestone,
        /// IncrementRequests and IncrementErrors through it.
        /// </summary>
        public static PSProfiler Instance;

        [HeaderAttribute("FPS")]
        [SerializeField, Tooltip("If enabled, FPS Profiling is turned on")]
        private bool _FPSProfilingEnabled = true;
        [SerializeField, Range(30, 900), Tooltip("Interval at which FPS is captured (in seconds)")]
        private int _FPSCaptureInterval = 120;
        /// <summary>
        /// A frame whose unscaled delta is at or above this many seconds counts as one lag; with
        /// the default of 1, a 1.2 s hitch adds one lag.
        /// </summary>
        [SerializeField, Range(0.1f, 15f), Tooltip("Time taken for a single frame beyond which it is counted as a lag (in seconds)")]
        private double _lagThreshold = 1;

        /// <summary>
        /// Running mean of per-frame FPS since the last FPS report, not frames divided by elapsed
        /// time.
        /// </summary>
        private double _fpsAverage;
        private double _fpsDeltaTime;
        private int _frames;
        private int _lags;
        /// <summary>
        /// Number of completed FPS intervals; multiplied by the interval to give the nominal
        /// elapsed seconds sent with each report.
        /// </summary>
        private int _fpsCycles;

        [SerializeField, Header("Memory"), Tooltip("If enabled, Memory Profiling is turned on")]
        private bool _memoryProfilingEnabled = false;
        [SerializeField, Range(30, 900), Tooltip("Interval at which Memory is captured (in seconds)")]
        private int _memoryCaptureInterval = 120;

        private double _memoryDeltaTime;
        private int _memoryCycles;

        [SerializeField, Header("LoadTime"), Tooltip("If enabled, LoadTime Profiling is turned on")]
        private bool _loadtimeProfilingEnabled = false;
        /// <summary>
        /// Maps a milestone name to a local timestamp in ms. It is created only when load-time
        /// profiling is enabled at Awake and stays null otherwise, so every use checks the enabled
        /// flag first.
        /// </summary>
        private Dictionary<string, long> _loadMilestonesMap;

        [Header("Network")]
        [SerializeField, Tooltip("If enabled, Network Profiling is turned on")]
        private bool _networkProfilingEnabled = false;
        [SerializeField, Range(30, 900), Tooltip("Interval at which Network stats are captured (in seconds)")]
        private int _networkCaptureInterval = 120;
        private int _networkRequests;
        private int _networkErrors;
        private ulong _bytesSent;
        private ulong _bytesReceived;

        private double _networkDeltaTime;
        private int _networkCycles;

        public double AvgFPS => _fpsAverage;

        private void Awake()
        {
            Instance = this;
            GameObject.DontDestroyOnLoad(gameObject);
            // Runs in Awake so "load_start" is stamped as early as this component exists, before
            // Start subscribes to the loading events.
            InitializeLoadtimeProfiling();
        }

        private void Start()
        {
            PrireBexEvents.onAllEntititesRead += OnEntitiesRead;
            PrireBexEvents.onAllEntitiesInited += OnEntitiesInited;
            PSScreenManager.OnScreenManagerScreenOpened += OnFirstScreenOpened;
        }

        private void OnFirstScreenOpened(WellaLor.BaseScreen baseScreen, object[] args)
        {
            // Unsubscribes at once so only the first opened screen records load_complete.
            PSScreenManager.OnScreenManagerScreenOpened -= OnFirstScreenOpened;
            TrackLoadMilestone("load_complete", true);
        }

        private void Update()
        {
            UpdateFPS();
            UpdateMemory();
            UpdateNetwork();
        }

        private bool IsFPSProfilingEnabled()
        {
            return _FPSProfilingEnabled && _FPSCaptureInterval > 0;
        }

        private void UpdateFPS()
        {
            if (IsFPSProfilingEnabled())
            {
                // Unscaled delta ignores Time.timeScale, so the interval keeps advancing even when
                // the game is paused through the time scale.
                _fpsDeltaTime += Time.unscaledDeltaTime;
                if (Time.unscaledDeltaTime >= _lagThreshold)
                {
                    _lags++;
                }

                double fps = 1f / Time.unscaledDeltaTime;
                // Incremental mean: with an average of 60 over 2 frames and a new 30 FPS frame,
                // (60*2 + 30) / 3 gives 50.
                _fpsAverage = (_fpsAverage * _frames + fps) / (_frames + 1);
                _frames++;

                // The check comes after the frame is counted, so a report fires on the first frame
                // that reaches the interval and includes that frame.
                if (_fpsDeltaTime >= _FPSCaptureInterval)
                {
                    _fpsCycles++;
                    TrackFPS();
                }
            }
        }

        private void TrackFPS()
        {
            if (IsFPSProfilingEnabled())
            {
                // Values are sent in this order: the average FPS rounded to two decimals with
                // invariant culture (dot separator), the lag count, the frame count, and the
                // interval times cycles, e.g. 120 * 3 = 360 on the third report.
                Track.TrackCounter("perf", "fps", "", Math.Round(_fpsAverage, 2).ToString(CultureInfo.InvariantCulture), _lags.ToString(), _frames.ToString(), (_FPSCaptureInterval * _fpsCycles).ToString(), "", "", "");

                // Clearing the accumulators starts the next window from zero; the cycle count is
                // kept, so the reported elapsed time keeps growing.
                _frames = 0;
                _fpsAverage = 0;
                _lags = 0;
                _fpsDeltaTime = 0;
            }
        }

        private bool IsMemoryProfilingEnabled()
        {
            return _memoryProfilingEnabled && _memoryCaptureInterval > 0;
        }

        private void UpdateMemory()
        {
            if (IsMemoryProfilingEnabled())
            {
                _memoryDeltaTime += Time.unscaledDeltaTime;

                if (_memoryDeltaTime >= _memoryCaptureInterval)
                {
                    _memoryCycles++;
                    TrackMemory();
                }
            }
        }

        private void TrackMemory()
        {
            if (IsMemoryProfilingEnabled())
            {
                // Bytes are divided by 1024 twice and rounded to two decimals, e.g. 157286400
                // bytes gives 150.
                double allocatedMemory = Math.Round(Profiler.GetTotalAllocatedMemoryLong() / 1024.0 / 1024.0, 2);
                double reservedMemory = Math.Round(Profiler.GetTotalReservedMemoryLong() / 1024.0 / 1024.0, 2);

                // Reserved memory is sent before allocated memory.
                Track.TrackCounter("perf", "memory", "", reservedMemory.ToString(CultureInfo.InvariantCulture), allocatedMemory.ToString(CultureInfo.InvariantCulture), "", (_memoryCaptureInterval * _memoryCycles).ToString(), "", "", "");

                _memoryDeltaTime = 0;
            }
        }

        private bool IsLoadTimeProfilingEnabled()
        {
            return _loadtimeProfilingEnabled;
        }

        private void InitializeLoadtimeProfiling()
        {
            if (IsLoadTimeProfilingEnabled())
            {
                _loadMilestonesMap = new Dictionary<string, long>();
                _loadMilestonesMap.Add("load_start", PSUtil.GetCurrentLocalTimestampInMs());
            }
        }

        #region Initialization Events
        private void OnEntitiesInited(params object[] args)
        {
            TrackLoadMilestone("entities_init");
        }

        private void OnEntitiesRead(params object[] args)
        {
            TrackLoadMilestone("entities_read");
        }
        #endregion

        public void TrackLoadMilestone(string milestone, bool track = true, string trackFrom = "load_start")
        {
            // Each milestone is recorded only once, so a repeated name, such as a second
            // entities_read event, is ignored entirely.
            if (IsLoadTimeProfilingEnabled() && !_loadMilestonesMap.ContainsKey(milestone))
            {
                long currentTimestampInMs = PSUtil.GetCurrentLocalTimestampInMs();
                _loadMilestonesMap.Add(milestone, currentTimestampInMs);
                // The timestamp is stored even when the milestone is not tracked or trackFrom has
                // no entry, so it can still serve as a trackFrom for later milestones.
                if (track && _loadMilestonesMap.ContainsKey(trackFrom))
                {
                    // Milliseconds become seconds: a start at 1000 ms and a milestone at 4500 ms
                    // report 3.5.
                    double timeTaken = (currentTimestampInMs - _loadMilestonesMap[trackFrom]) / 1000.0;
                    Track.TrackCounter("perf", "loadtime", milestone, timeTaken.ToString(CultureInfo.InvariantCulture), "", "", "", "", "", "");
                }
                // Only load_complete triggers the early reports, and the once-only check above
                // means this runs at most once.
                if (milestone == "load_complete")
                {
                    HandleLoadComplete();
                }
            }
        }

        private void TrackAppLaunchTime()
        {
            long appLoadCompleteTimestamp = PSUtil.GetCurrentLocalTimestampInMs();
            // The current timestamp is passed as the default value, so off Android or on any
            // native failure the launch time equals now and the reported time is 0.
            long appLaunchTimestamp = common_infra.Unity.NativeCallbackHandler.AndroidJavaCallWithReturnType("getAppLaunchTime", appLoadCompleteTimestamp, "in.obsario.common.PSUtil", true);
            double timeTaken = (appLoadCompleteTimestamp - appLaunchTimestamp) / 1000.0;
            Track.TrackCounter("perf", "loadtime", "native_load_complete", timeTaken.ToString(CultureInfo.InvariantCulture), "", "", "", "1", "", "");
        }

        private void HandleLoadComplete()
        {
            if (IsLoadTimeProfilingEnabled())
            {
                TrackAppLaunchTime();

                // These reports are sent without incrementing the cycle counts, so their elapsed
                // value covers only completed intervals, possibly 0.
                TrackFPS();
                TrackMemory();
                TrackNetwork();
            }
        }

        #region Network Profiling

        private bool IsNetworkProfilingEnabled()
        {
            return _networkProfilingEnabled && _networkCaptureInterval > 0;
        }

        private void UpdateNetwork()
        {
            if (IsNetworkProfilingEnabled())
            {
                _networkDeltaTime += Time.unscaledDeltaTime;
                if (_networkDeltaTime >= _networkCaptureInterval)
                {
                    _networkCycles++;
                    TrackNetwork();
                }
            }
        }

        private void TrackNetwork()
        {
            if (IsNetworkProfilingEnabled())
            {
                // Byte totals in KB rounded to two decimals, e.g. 3072 bytes gives 3.
                double sentInKB = Math.Round(_bytesSent / 1024.0, 2);
                double receivedInKB = Math.Round(_bytesReceived / 1024.0, 2);

                // Values are sent in this order: KB sent, request count, KB received, error count,
                // then interval times cycles.
                Track.TrackCounter("perf", "network", sentInKB.ToString(CultureInfo.InvariantCulture), _networkRequests.ToString(), receivedInKB.ToString(CultureInfo.InvariantCulture), _networkErrors.ToString(), (_networkCaptureInterval * _networkCycles).ToString(), "", "", "");

                _networkDeltaTime = 0;

                // Request and error counts and byte totals belong to one window and are cleared
                // after each report.
                _networkRequests = 0;
                _networkErrors = 0;
                _bytesSent = 0;
                _bytesReceived = 0;
            }
        }

        public void IncrementErrors()
        {
            // Calls made while network profiling is disabled are not counted.
            if (IsNetworkProfilingEnabled())
            {
                _networkErrors++;
            }
        }

        public void IncrementRequests(ulong bytesSent, ulong bytesReceived)
        {
            // Adds one request and the byte sizes given by the caller to the current window.
            if (IsNetworkProfilingEnabled())
            {
                _networkRequests++;
                _bytesSent += bytesSent;
                _bytesReceived += bytesReceived;
            }
        }
        #endregion
    }
}
