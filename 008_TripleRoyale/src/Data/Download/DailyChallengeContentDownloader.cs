/*
 * Keeps Daily Challenge week content current through the shared DownloadManager. When the manager
 * signals a content change, CheckForContentUpdate walks the weeks near the current one and then
 * every week. For each week, RequestForContentUpdate queues a download when the week's key reports
 * a positive size, and asks the level config manager to check that week's config. Week numbers
 * become string keys built from WEEK_FORMAT, and those keys index four dictionaries of per-week
 * callbacks. The manager's callbacks come back through the On* overrides, which fire the week's
 * own listeners first and then the base class broadcast.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Data.ConfigData.DailyChallengeConfigData;
using Data.Download.ObsaRio;
using Firebase;
using UnityEngine;

namespace Data.Download
{
    public class DailyChallengeContentDownloader : AbstractContentDownloader,IDisposable
    {
        private readonly DailyChallengeDataManager _dailyChallengeDataManager;
        private readonly DailyChallengeLevelConfigDataManager _dailyChallengeLevelConfigDataManager;
        /// <summary>
        /// Week 3 becomes the key "DCWeek3". GetWeekFromDownloadKey finds the number by the
        /// position of the placeholder in this format.
        /// </summary>
        private const string WEEK_FORMAT = "DCWeek{0}";
        /// <summary>
        /// Keys are week key strings held as object. They still match the keys the manager passes
        /// back, because string equality is by value. Each value is a multicast delegate that
        /// combines every listener for that week.
        /// </summary>
        private readonly Dictionary<object, DownloadManagerDelegates.OnDownloadSuccess> _weekToDownloadCompleteActions;
        private readonly Dictionary<object, DownloadManagerDelegates.OnDownloadFailure> _weekToDownloadFailActions;
        private readonly Dictionary<object, DownloadManagerDelegates.OnDownloadProgressChange> _weekToDownloadProgressActions;
        private readonly Dictionary<object, DownloadManagerDelegates.OnDownloadStateChange> _weekToDownloadStateChangeActions;

        public DailyChallengeContentDownloader(DailyChallengeDataManager dailyChallengeDataManager, DailyChallengeLevelConfigDataManager configDataManager)
        {
            _dailyChallengeDataManager = dailyChallengeDataManager;
            _dailyChallengeLevelConfigDataManager = configDataManager;
            
            _weekToDownloadCompleteActions = new Dictionary<object, DownloadManagerDelegates.OnDownloadSuccess>();
            _weekToDownloadFailActions = new Dictionary<object, DownloadManagerDelegates.OnDownloadFailure>();
            _weekToDownloadProgressActions = new Dictionary<object, DownloadManagerDelegates.OnDownloadProgressChange>();
            _weekToDownloadStateChangeActions = new Dictionary<object, DownloadManagerDelegates.OnDownloadStateChange>();
        }

        /// <summary>
        /// Adds each non-null callback under the week's key. TryAdd creates the entry, or +=
        /// combines the callback with the existing listeners. Registering the same delegate twice
        /// makes it fire twice.
        /// </summary>
        public void RegisterForWeekContentDownload(int week
            ,DownloadManagerDelegates.OnDownloadSuccess downloadSuccess = null
            ,DownloadManagerDelegates.OnDownloadFailure downloadFailure = null
            ,DownloadManagerDelegates.OnDownloadProgressChange progressChange = null
            ,DownloadManagerDelegates.OnDownloadStateChange stateChange = null)
        {
            var weekString = GetDownloadKeyForWeek(week);
            if (downloadSuccess != null && !_weekToDownloadCompleteActions.TryAdd(weekString, downloadSuccess))
            {
                _weekToDownloadCompleteActions[weekString] += downloadSuccess;
            }
            
            if (downloadFailure != null && !_weekToDownloadFailActions.TryAdd(weekString, downloadFailure))
            {
                _weekToDownloadFailActions[weekString] += downloadFailure;
            }
            
            if (progressChange != null && !_weekToDownloadProgressActions.TryAdd(weekString, progressChange))
            {
                _weekToDownloadProgressActions[weekString] += progressChange;
            }
            
            if (stateChange != null && !_weekToDownloadStateChangeActions.TryAdd(weekString, stateChange))
            {
                _weekToDownloadStateChangeActions[weekString] += stateChange;
            }
        }
        
        /// <summary>
        /// Removes each non-null callback from the week's entry. The entry must already exist,
        /// because the dictionary indexer throws KeyNotFoundException for a week never registered
        /// with that callback kind. Removing the last listener leaves the key mapped to null.
        /// </summary>
        public void UnregisterForWeekContentDownload(int week
            ,DownloadManagerDelegates.OnDownloadSuccess downloadSuccess = null
            ,DownloadManagerDelegates.OnDownloadFailure downloadFailure = null
            ,DownloadManagerDelegates.OnDownloadProgressChange progressChange = null
            ,DownloadManagerDelegates.OnDownloadStateChange stateChange = null)
        {
            var weekString = GetDownloadKeyForWeek(week);
            
            if (downloadSuccess != null)
            {
                _weekToDownloadCompleteActions[weekString] -= downloadSuccess;
            }
            
            if (downloadFailure != null)
            {
                _weekToDownloadFailActions[weekString] -= downloadFailure;
            }
            
            if (progressChange != null)
            {
                _weekToDownloadProgressActions[weekString] -= progressChange;
            }
            
            if (stateChange != null)
            {
                _weekToDownloadStateChangeActions[weekString] -= stateChange;
            }
        }
        
        /// <summary>
        /// Runs as async void, so nothing awaits it. The first loop covers one week before the
        /// current week through two weeks after, skipping weeks outside 1..total. With week 5 of 10
        /// it checks 4, 5, 6 and 7, and with week 1 it checks 1, 2 and 3. The second loop then
        /// checks weeks 1..total in order. The manager drops a key already in its queue, and a key
        /// that has finished downloading reports a cached size of 0.
        /// </summary>
        protected override async void CheckForContentUpdate()
        {
            var currentWeek = _dailyChallengeDataManager.GetCurrentGroup();
            var totalWeekCount = _dailyChallengeDataManager.GetTotalGroups();

            for (var i = -1; i < 3; i++)
            {
                if (currentWeek + i < 1 || currentWeek + i > totalWeekCount)
                {
                    continue;
                }

                await RequestForContentUpdate(currentWeek + i);
            }

            for (int i = 1; i <= totalWeekCount; i++)
            {
                await RequestForContentUpdate(i);
            }
        }

        /// <summary>
        /// Expects week to be a boxed int, because the casts throw otherwise. A week above the
        /// total returns false without any lookup. Otherwise the result is true when the manager
        /// reports bytes still to fetch, or when the config manager's check returns true.
        /// </summary>
        public override async Task<bool> DoesContentRequireDownload(object week)
        {
            var totalWeekCount = _dailyChallengeDataManager.GetTotalGroups();
            
            if ((int)week > totalWeekCount)
            {
                return false;
            }
            
            string key = GetDownloadKeyForWeek(week);
            var downloadSize = await _downloadManager.GetDownloadSize(key);
            var doesConfigNeedDownload = _dailyChallengeLevelConfigDataManager.CheckAndTryGroupConfigDownload((int)week);
            return downloadSize > 0 || doesConfigNeedDownload;
        }
        
        /// <summary>
        /// The ?. is needed because removing the last callback leaves the key mapped to null. Week
        /// listeners run before the base broadcast.
        /// </summary>
        protected override void OnDownloadSuccess(object key)
        {
            if (_weekToDownloadCompleteActions.ContainsKey(key))
            {
                _weekToDownloadCompleteActions[key]?.Invoke(key);
            }
            base.OnDownloadSuccess(key);
        }
        
        /// <summary>
        /// Logs the failure and sends a content_download_error analytics event carrying the
        /// message. Then it notifies the week's listeners, and finally the base broadcast.
        /// </summary>
        protected override void OnDownloadFailure(object key, string message)
        {
            Debug.LogError("Download failure: " + message);

            var eventParameters = new Dictionary<string, string> { { "message", message } };
            FirebaseEvents.LogEvent( "content_download_error",eventParameters);
            if (_weekToDownloadFailActions.ContainsKey(key))
            {
                _weekToDownloadFailActions[key]?.Invoke(key, message);
            }
            
            base.OnDownloadFailure(key, message);
        }
        
        protected override void OnDownloadProgressChange(object key, float progress)
        {
            if (_weekToDownloadProgressActions.ContainsKey(key))
            {
                _weekToDownloadProgressActions[key]?.Invoke(key, progress);
            }
            
            base.OnDownloadProgressChange(key, progress);
        }
        
        protected override void OnDownloadStateChange(object key, DownloadState downloadState)
        {
            if (_weekToDownloadStateChangeActions.ContainsKey(key))
            {
                _weekToDownloadStateChangeActions[key]?.Invoke(key, downloadState);
            }
            
            base.OnDownloadStateChange(key, downloadState);
        }

        /// <summary>
        /// Queues a download only when the size is positive, and routes the manager's callbacks
        /// through this class's overrides. The config check runs even when the size is 0. Any
        /// exception, including one from the size lookup, is logged here, so the caller's loop
        /// moves on to the next week.
        /// </summary>
        private async Task RequestForContentUpdate(int week)
        {
            try
            {
                string downloadKeyForThisWeek = GetDownloadKeyForWeek(week);
                
                var downloadSize = await _downloadManager.GetDownloadSize(downloadKeyForThisWeek);
                
                Debug.Log($"Download size for DC Week {downloadKeyForThisWeek} is {downloadSize}");
                
                if (downloadSize > 0)
                {
                    _downloadManager.RequestDownload(downloadKeyForThisWeek
                        ,downloadKeyForThisWeek
                        ,OnDownloadSuccess
                        ,OnDownloadFailure
                        ,OnDownloadStateChange
                        ,OnDownloadProgressChange);
                }

                _dailyChallengeLevelConfigDataManager.CheckAndTryGroupConfigDownload(week);
            }
            catch (Exception e)
            {
                Debug.LogError($"Downloading failed for DC Week {week} error : "+e.Message);
            }
        }

        private string GetDownloadKeyForWeek(object week)
        {
            return string.Format(WEEK_FORMAT, week);
        }

        /// <summary>
        /// The placeholder sits at index 6 of the format, so "DCWeek12" gives the substring "12"
        /// and returns 12. A non-numeric tail returns 0, and a key shorter than six characters
        /// makes Substring throw.
        /// </summary>
        public int GetWeekFromDownloadKey(string key)
        {
            var index = WEEK_FORMAT.IndexOf("{", StringComparison.Ordinal);
            int.TryParse(key.Substring(index), out var week);
            return week;
        }
        

        public void Dispose()
        {
        }
    }
}
