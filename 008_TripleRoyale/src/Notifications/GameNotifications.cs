/*
 * Builds local Android notifications and schedules them each time the app is paused. The
 * constructor subscribes to GameEvents' pause callback and clears displayed notifications. On
 * every pause or resume, ids 1 to 4 are cancelled. On pause, the shared list is rebuilt with three
 * daily repeating reminders, plus a one-off reminder for players near the end of level group 1,
 * and the whole list goes to NotificationWrapper. Each notification carries a JSON intent payload.
 * The payload combines tracking keys, a handler name and snapshots of game state: latest level,
 * daily challenge, login reward and leaderboard.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.ConfigData.NormalChallengeConfigData;
using Data.Persistence.PersistenceManagers;
using Extensions;
using Managers;
using Newtonsoft.Json.Linq;
using ObsaRio.DependencyManagement;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.Leaderboard;
using UnityEngine;

namespace Notifications
{
    public class GameNotifications : IDisposable
    {
        private NotificationPackage.NotificationWrapper _notificationWrapper;
        /// <summary>
        /// Shared across calls. RegisterForDailyNotifications clears it first, so the early-session
        /// entry must be added after that call, as OnApplicationPause does.
        /// </summary>
        private List<NotificationPackage.AndroidNotification> _androidNotifications;
        private readonly LevelManager _levelManager;

        /// <summary>
        /// Hour offsets added to the start of the current day.
        /// </summary>
        private const int MORNING_NOTIF_START_HOUR = 8;
        private const int AFTERNOON_NOTIF_START_HOUR = 14;
        private const int EVENING_NOTIF_START_HOUR = 19;

        private const string KEY_LAST_LOGIN_DAY = "last_login_day";
        private const string KEY_LAST_LOGIN_ABSOLUTE_DAY = "last_login_absolute_day";
        private const string KEY_DID_PLAY_DAILY_CHALLENGE_TODAY = "did_play_daily_challenge_today";
        private const string KEY_DAILY_CHALLENGE_STICKER_AVAILABLE = "daily_challenge_sticker_available";
        private const string KEY_DAILY_CHALLENGE_LATEST_LEVEL_NUM = "daily_challenge_latest_level_num";
        private const string KEY_DID_OPEN_DAILY_CHALLENGE = "daily_challenge_opened";
        private const string KEY_DAILY_CHALLENGE_EXPERIMENT_VAR = "exp_daily_challenge_variant";
        private const string KEY_DAILY_LOGIN_CLAIM_DAY = "daily_login_claim_day";
        private const string KEY_LATEST_LEVEL = "latest_level";
        private const string KEY_LEADERBOARD_RANK = "leaderboard_rank";
        private const string KEY_LEADERBOARD_ACTIVE = "leaderboard_active";
        private const string KEY_LEADERBOARD_END_TIME = "leaderboard_end_time";
        private const string KEY_EARLY_SESSION_END_NOTIF_SUBTYPE = "early_session_end_notif_type";
        
        public GameNotifications()
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // The constructor immediately calls into this instance through
            // CancelDisplayedNotification, so the wrapper must already exist.
            _notificationWrapper = NotificationPackage.NotificationWrapper.instance;
            _androidNotifications = new List<NotificationPackage.AndroidNotification>();

            GameEvents.RegisterForApplicationPause(OnApplicationPause);
            CancelDisplayedNotification();
        }

        /// <summary>
        /// Cancels ids 1 to 4, the same ids used when the morning, evening, afternoon and
        /// early-levels notifications are added.
        /// </summary>
        private void CancelDisplayedNotification()
        {
            _notificationWrapper.CancelDisplayedNotification(1);
            _notificationWrapper.CancelDisplayedNotification(3);
            _notificationWrapper.CancelDisplayedNotification(2); 
            _notificationWrapper.CancelDisplayedNotification(4);
        }
        
        /// <summary>
        /// Displayed notifications are cleared both on pause and on resume. Scheduling happens only
        /// on pause.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            CancelDisplayedNotification();
            if(pause)
            {
                RegisterForDailyNotifications();
                RegisterForEarlySessionEndNotifications();
                _notificationWrapper.SendNotification(_androidNotifications);
            }
        }

        #region Test Notification Code
        /// <summary>
        /// Only empties the pending list and schedules nothing.
        /// </summary>
        public void TriggerAllNotification()
        {
            _androidNotifications.Clear();
        }
        #endregion

        #region adding notifications
        /// <summary>
        /// Every notification gets a BigText style, auto-cancel, fixed icons and one color. The id
        /// is not checked, so repeated calls without a clear can queue duplicate ids.
        /// repeatInterval defaults to Int64.MinValue when not given.
        /// </summary>
        public void AddNotificationToList(string title, string text, DateTime firetime, long windowSize, int id,
            string intentData = "", long repeatInterval = Int64.MinValue,
            string channelId = "notification_channel_0", bool sendDefaultTracking = true)
        {
            var notification = new NotificationPackage.AndroidNotification(id, channelId, title, 
                text, firetime, windowSize, repeatInterval);
            notification.Style = NotificationPackage.NotificationStyle.BigText;
            notification.IntentData = intentData;
            notification.SendDefaultTracking = sendDefaultTracking;
            notification.ShouldAutoCancel = true;
            notification.LargeIcon = "app_icon_large";
            notification.SmallIcon = "app_icon_small";
            notification.Color = "#E43B57";
            _androidNotifications.Add(notification);
        }

        /// <summary>
        /// Returns the live list, so changes made by callers affect what the next pause sends.
        /// </summary>
        public List<NotificationPackage.AndroidNotification> GetAndroidNotificationList()
        {
            return _androidNotifications;
        }
        #endregion

        public void Dispose()
        {
        }

        

        private void RegisterForDailyNotifications()
        {
            _androidNotifications.Clear();
            // Current time, used both as the base day and as the "already passed" reference for
            // each slot.
            DateTime date = PSUtil.ConvertTimestampToDateTime(PSUtil.GetCurrentTimestamp());
            //Morning Notif
            DateTime firetime = date.GetCurrentDay().AddHours(MORNING_NOTIF_START_HOUR);
            // A slot whose time has already passed today is moved to tomorrow.
            if (firetime < date)
            {
                // Example: at 09:30 the 08:00 morning slot has passed and moves to 08:00 tomorrow,
                // while the 14:00 afternoon slot stays today.
                firetime = firetime.AddDays(1);
            }

            // Delivery window of one hour, in seconds.
            long windowSize = PSUtil.SECOND_IN_HOUR;
            // Day of the year.
            int doy = PSUtil.GetDayOfYear(PSUtil.GetCurrentTimestamp());
            // Days between now and timestamp 0, an absolute day count that does not reset each
            // year.
            long absoluteCohortDay = PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0);

            JObject jsonParamForMorningNotif = new JObject();
            // The type and the trackF value are both the slot id as a string.
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_TYPE, Constants.NOTIF_DAILY_MORNING.ToString());
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_F, Constants.NOTIF_DAILY_MORNING.ToString());
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_G, Constants.TRACK_TEXT);
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_O, Constants.TRACK_NOTIF_NAME_GENERIC);
            jsonParamForMorningNotif.Add(KEY_LAST_LOGIN_DAY, doy);
            jsonParamForMorningNotif.Add(KEY_LAST_LOGIN_ABSOLUTE_DAY, absoluteCohortDay);
            AddCommonParams(jsonParamForMorningNotif);
            AddDailyChallengeParams(jsonParamForMorningNotif);
            AddDailyLoginRewardParams(jsonParamForMorningNotif);
            AddLeaderboardParams(jsonParamForMorningNotif);
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_FUNCTION,
                "in.obsario.LocalNotifications.GameNotifications.HandleMorningNotification");

            Debug.Log("Notifs: displayed at: Morning Notif - " + firetime.ToString());
            var channelId = _notificationWrapper.GetNotificationChannelIdFromName("Default");
            // Serialized to a string here, so reusing the same JObject for the next slots does not
            // change this payload. DAY_IN_SECONDS makes the notification repeat daily.
            AddNotificationToList("Tile Match", string.Empty, firetime, windowSize, Constants.NOTIF_DAILY_MORNING,
                ((object)jsonParamForMorningNotif).ToString(),
                PSUtil.DAY_IN_SECONDS, channelId);

            //Afternoon Notif
            firetime = date.GetCurrentDay().AddHours(AFTERNOON_NOTIF_START_HOUR);
            if (firetime < date)
            {
                firetime = firetime.AddDays(1);
            }

            windowSize = PSUtil.SECOND_IN_HOUR;

            // Clears the reused object. JObject.Add throws on an existing property name, so
            // refilling without this would fail.
            jsonParamForMorningNotif.RemoveAll();
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_TYPE, Constants.NOTIF_DAILY_AFTERNOON.ToString());
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_F, Constants.NOTIF_DAILY_AFTERNOON.ToString());
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_G, Constants.TRACK_TEXT);
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_O, Constants.TRACK_NOTIF_NAME_GENERIC);
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_FUNCTION,
                "in.obsario.LocalNotifications.GameNotifications.HandleAfternoonNotification");
            jsonParamForMorningNotif.Add(KEY_LAST_LOGIN_DAY, doy);
            jsonParamForMorningNotif.Add(KEY_LAST_LOGIN_ABSOLUTE_DAY, absoluteCohortDay);
            AddCommonParams(jsonParamForMorningNotif);
            AddDailyChallengeParams(jsonParamForMorningNotif);
            AddDailyLoginRewardParams(jsonParamForMorningNotif);
            AddLeaderboardParams(jsonParamForMorningNotif);

            Debug.Log("Notifs: displayed at: Afternoon Notif - " + firetime.ToString());
            channelId = _notificationWrapper.GetNotificationChannelIdFromName("Default");
            AddNotificationToList("Tile Match", string.Empty, firetime, windowSize, Constants.NOTIF_DAILY_AFTERNOON,
                ((object)jsonParamForMorningNotif).ToString(),
                PSUtil.DAY_IN_SECONDS, channelId);

            //Evening Notif
            firetime = date.GetCurrentDay().AddHours(EVENING_NOTIF_START_HOUR);
            // Adds a random minute offset before the past-time check. Example: offset 25 gives
            // 19:25, so at 19:10 it still fires today.
            firetime = firetime.AddMinutes(PSUtil.GetRandomIntInRange(0, 60));
            if (firetime < date)
            {
                firetime = firetime.AddDays(1);
            }

            windowSize = PSUtil.SECOND_IN_HOUR;

            jsonParamForMorningNotif.RemoveAll();
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_TYPE, Constants.NOTIF_DAILY_EVENING.ToString());
            // Only the evening payload carries an empty trackC.
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_C, "");
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_F, Constants.NOTIF_DAILY_EVENING.ToString());
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_G, Constants.TRACK_TEXT);
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_O, Constants.TRACK_NOTIF_NAME_GENERIC);
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_FUNCTION,
                "in.obsario.LocalNotifications.GameNotifications.HandleEveningNotification");
            jsonParamForMorningNotif.Add(KEY_LAST_LOGIN_DAY, doy);
            jsonParamForMorningNotif.Add(KEY_LAST_LOGIN_ABSOLUTE_DAY, absoluteCohortDay);
            AddCommonParams(jsonParamForMorningNotif);
            AddDailyChallengeParams(jsonParamForMorningNotif);
            AddDailyLoginRewardParams(jsonParamForMorningNotif);
            AddLeaderboardParams(jsonParamForMorningNotif);

            Debug.Log("Notifs: displayed at: Evening Notif - " + firetime.ToString());
            channelId = _notificationWrapper.GetNotificationChannelIdFromName("Default");
            AddNotificationToList("Tile Match", string.Empty, firetime, windowSize, Constants.NOTIF_DAILY_EVENING,
                ((object)jsonParamForMorningNotif).ToString(),
                PSUtil.DAY_IN_SECONDS, channelId);
        }

        private void AddCommonParams(JObject jsonObject)
        {
            jsonObject.Add(KEY_LATEST_LEVEL, _levelManager.GetLatestLevelForNormalChallenge());
        }

        /// <summary>
        /// Leaderboard keys are added only when a leaderboard is live and Active. Otherwise the
        /// payload has no leaderboard keys at all.
        /// </summary>
        private void AddLeaderboardParams(JObject jsonObject)
        {
            LeaderboardManager leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();

            if (leaderboardManager.IsAnyLeaderboardLive())
            {
                var liveLeaderboardManager = leaderboardManager.GetLiveLeaderboardManager();
                if (liveLeaderboardManager.GetLeaderboardState() == LeaderboardState.Active)
                {
                    jsonObject.Add(KEY_LEADERBOARD_ACTIVE, true);
                    jsonObject.Add(KEY_LEADERBOARD_RANK, liveLeaderboardManager.CurrentRank);
                    jsonObject.Add(KEY_LEADERBOARD_END_TIME, liveLeaderboardManager.GetEventEndTime());
                }
            }
        }

        private void AddDailyChallengeParams(JObject jsonObject)
        {
            var normalChallengeDataManager = DependencyProvider.GetInstanceAsSingle<DailyChallengeProgressionManager>();
            // Despite the name, this is the absolute day count since timestamp 0, not the day of
            // the year. It is compared with the last day a daily challenge was played.
            int doy = (int)PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0);
            jsonObject.Add(KEY_DID_PLAY_DAILY_CHALLENGE_TODAY,
                doy == normalChallengeDataManager.GetLastDailyChallengePlayed());
            // The sticker counts as available while today's daily challenge is not completed.
            jsonObject.Add(KEY_DAILY_CHALLENGE_STICKER_AVAILABLE, !_levelManager.GetIsTodaysDailyChallengeCompleted());
            jsonObject.Add(KEY_DAILY_CHALLENGE_LATEST_LEVEL_NUM,
                _levelManager.GetLatestLevelForDailyChallenge());
            // A nonzero first-opened value means the daily challenge has been opened.
            jsonObject.Add(KEY_DID_OPEN_DAILY_CHALLENGE,
                normalChallengeDataManager.GetDailyChallengeFirstOpened() != 0);
            jsonObject.Add(KEY_DAILY_CHALLENGE_EXPERIMENT_VAR,
                ExperimentWrapper.Instance.GetChosenVariant(global::Constants.EXP_DAILY_CHALLENGE));
        }

        private void AddDailyLoginRewardParams(JObject jsonObject)
        {
            var dailyLoginRewardManager = DependencyProvider.GetInstanceAsSingle<DailyLoginRewardManager>();
            if (dailyLoginRewardManager.IsFeatureEnabled() &&
                dailyLoginRewardManager.IsFeatureUnlocked())
            {
                // Added only when the feature is both enabled and unlocked.
                jsonObject.Add(KEY_DAILY_LOGIN_CLAIM_DAY, dailyLoginRewardManager.GetDailyLoginRewardLastClaimDay());
            }
        }

        private void RegisterForEarlySessionEndNotifications()
        {

            var normalChallengeDataManager = DependencyProvider.GetInstanceAsSingle<NormalChallengeDataManager>();
            int levelsCleared = normalChallengeDataManager.GetTotalLevelsCleared();
            int endLevelOfGroup1 = normalChallengeDataManager.GetEndLevelForGroup(1);
            // Example: if group 1 ends at level 20, only 15 to 23 levels cleared qualify. 15 to 19
            // gives pre_milestone, 20 gives milestone and 21 to 23 gives post_milestone.
            if(levelsCleared < endLevelOfGroup1 - 5 ||
               levelsCleared > endLevelOfGroup1 + 3)
            {
                return;
            }

            string subtype;
            if (levelsCleared < endLevelOfGroup1)
            {
                subtype = "pre_milestone";
            }
            else if (levelsCleared == endLevelOfGroup1)
            {
                subtype = "milestone";
            }
            else
            {
                subtype = "post_milestone";
            }
           
            DateTime firetime = PSUtil.ConvertTimestampToDateTime(PSUtil.GetCurrentTimestamp());
            // Fires three minutes after the pause, with an eleven-minute delivery window.
            firetime = firetime.AddMinutes(3);
            long windowSize = PSUtil.MINUTE_IN_SECONDS * 11;
            
            JObject jsonParamForMorningNotif = new JObject();
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_TYPE, Constants.NOTIF_EARLY_LEVELS.ToString());
            jsonParamForMorningNotif.Add(KEY_EARLY_SESSION_END_NOTIF_SUBTYPE, subtype);
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_C, "D0_D1");
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_F, normalChallengeDataManager.GetLatestLevel().ToString());
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_G, Constants.TRACK_TEXT);
            jsonParamForMorningNotif.Add(Constants.KEY_TRACK_O, subtype);
            jsonParamForMorningNotif.Add(Constants.KEY_NOTIF_FUNCTION,
                "in.obsario.LocalNotifications.GameNotifications.HandleEarlySessionEndNotification");

            var channelId = _notificationWrapper.GetNotificationChannelIdFromName("EarlySession");
            // Passes -1 instead of a daily interval and uses the EarlySession channel instead of
            // Default.
            AddNotificationToList("Tile Match", string.Empty, firetime, windowSize, Constants.NOTIF_EARLY_LEVELS,
                ((object)jsonParamForMorningNotif).ToString(),
                -1, channelId);
        }
    }
}
