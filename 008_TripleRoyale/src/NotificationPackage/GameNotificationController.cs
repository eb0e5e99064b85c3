/*
 * Runs the Android notification setup and the notification-permission prompt for the game. Start
 * registers the singleton, loads the channel config from Resources, keeps the object alive across
 * scene loads and initializes a NotificationWrapper with those channels. Initialize fetches
 * GameStateManager and runs the permission flow. That flow records OS version upgrades and then
 * decides whether to show the POST_NOTIFICATIONS prompt, using the stored status, a minimum
 * cohort-day gap and a show cap. The prompt's callbacks store the chosen status in
 * GameStateManager and send tracking events, and two static handlers log notification click and
 * receive payloads.
 */
using Core;
using Data.Persistence.PersistenceManagers;
using Firebase.Crashlytics;
using Newtonsoft.Json.Linq;
using ObsaRio.DependencyManagement;
using ObsaRio.AudioManagement;
using UnityEngine;
using UnityEngine.Android;
using NotificationChannelScriptableObject = NotificationPackage.AndroidNotificationChannelsScriptableObject;

namespace NotificationPackage
{
    public class GameNotificationController : MonoBehaviour
    {
        private AndroidNotificationChannelsScriptableObject _androidNotificationChannelsScriptableObject;
        private NotificationWrapper _notificationWrapper;
        private GameStateManager _gameStateManager;

        /// <summary>
        /// Same value as Notifications.Constants.KEY_TRACK_O.
        /// </summary>
        public const string KEY_TRACK_O = "trackO";
        
        #region Singleton Instance
        /// <summary>
        /// Assigned in Start, so it is null until this component's Start has run.
        /// </summary>
        public static GameNotificationController instance { get; private set; }
        #endregion

        private void Start()
        {
            instance = this;
            _androidNotificationChannelsScriptableObject =
                Resources.Load<NotificationChannelScriptableObject>("NotifManager/NotificationChannels");
            // Keeps the controller, and with it the wrapper created below, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);
            _notificationWrapper = new NotificationWrapper();
            _notificationWrapper.Initialize(_androidNotificationChannelsScriptableObject);
        }

        /// <summary>
        /// Must be called before the permission prompt can answer, because the prompt's callbacks
        /// write through _gameStateManager, which is set only here.
        /// </summary>
        public void Initialize()
        {
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            ShowNotificationPermission();
        }

        #region Notifications Permission
        
        private void ShowNotificationPermission()
        {
            // Compared below with 33, the same value as
            // Constants.TARGET_OS_VERSION_FOR_NOTIFS_PERMS.
            var currentOsVersion = PSUtil.AndroidSDKVersion();
            SendOSVersionUpdateTrack(currentOsVersion);

            // Read as two ints. runtimeData[0] is the minimum number of cohort days between
            // prompts, and runtimeData[1] is the most times the prompt may be shown.
            var runtimeData = RuntimeWrapper.GetRuntimeAsList<int>("np", "1:5");
            bool isEligibleToSeePosPop = false;
            // This reason is kept only when the OS check below fails. Every other failing branch
            // overwrites it.
            string failedForReason = "os_version";
            Debug.Log("notifs perms " + runtimeData[0] + " " + runtimeData[1]);
            Debug.Log("notifs perms vals" + _gameStateManager.GetCohortDay() + " " + _gameStateManager.GetLastNotifPermissionsShownDauDay());

            if (currentOsVersion >= 33)
            {
                // The prompt is considered only while the stored status is UNDEFINED. Any other
                // stored status, denied included, is tracked with the perm_granted reason.
                if (_gameStateManager.GetNotifsPermissions()
                    == Notifications.Constants.NOTIFS_PERMISSIONS_UNDEFINED)
                {
                    // -1 means the prompt was never shown. Example: last shown on cohort day 3,
                    // now day 4, runtimeData[0] = 1, so 4 - 3 = 1 ≥ 1 and the check passes.
                    if (_gameStateManager.GetLastNotifPermissionsShownDauDay() == -1
                        || _gameStateManager.GetCohortDay() - _gameStateManager.GetLastNotifPermissionsShownDauDay() >=
                        runtimeData[0])
                    {
                        // Example: with a cap of 5 and four shows so far, the prompt is shown once
                        // more; on the next eligible day the count is 5 and the surfacing_cap
                        // reason is tracked.
                        if (_gameStateManager.GetNotifPermissionShownCount() < runtimeData[1])
                        {
                            PermissionCallbacks pc = new PermissionCallbacks();
                            pc.PermissionDenied += permissionName => { SetNotifsPermission(Notifications.Constants.NOTIFS_PERMISSIONS_DENIED); };
                            // "Don't ask again" maps back to UNDEFINED, so later sessions can pass
                            // the status check again, still bounded by the day gap and the cap.
                            pc.PermissionDeniedAndDontAskAgain += permissionName => { SetNotifsPermission(Notifications.Constants.NOTIFS_PERMISSIONS_UNDEFINED); };
                            pc.PermissionGranted += permissionName => { SetNotifsPermission(Notifications.Constants.NOTIFS_PERMISSIONS_GRANTED); };
                            // The request returns before the user answers. The day and count below
                            // are recorded when the prompt is requested, and the callbacks run
                            // later.
                            Permission.RequestUserPermission(Notifications.Constants.NOTIFS_PERMISSION_STRING, pc);
                            _gameStateManager.SetLastNotifPermissionsShownDauDay(_gameStateManager.GetCohortDay());
                            _gameStateManager.SetNotifPermissionShownCount(
                                _gameStateManager.GetNotifPermissionShownCount() + 1);
                            isEligibleToSeePosPop = true;
                            Track.TrackCounter(Notifications.Constants.TRACK_NOTIF_PERMISSIONS, Notifications.Constants.TRACK_NOTIF_PERMISSIONS_ELIGIBLE, "", _gameStateManager.GetNotifPermissionShownCount().ToString(), "",
                                Notifications.Constants.TRACK_SPLASH);
                            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                                Notifications.Constants.TRACK_NOTIF_PERMISSIONS, "view",
                                _gameStateManager.GetNotifPermissionShownCount().ToString(),
                                Notifications.Constants.TRACK_SPLASH);
                        }
                        else
                        {
                            failedForReason = Notifications.Constants.TRACK_NOTIF_SURFACING_CAP;
                        }
                    }
                    else
                    {
                        failedForReason = Notifications.Constants.TRACK_NOTIF_DAU_DAYS;
                    }
                }
                else
                {
                    failedForReason = Notifications.Constants.TRACK_NOTIF_PERMISSION_GRANTED;
                }
            }

            // Every call that does not show the prompt sends exactly one ineligible event carrying
            // the reason chosen above.
            if (!isEligibleToSeePosPop)
            {
                Track.TrackCounter(Notifications.Constants.TRACK_NOTIF_PERMISSIONS, Notifications.Constants.TRACK_NOTIF_PERMISSIONS_INELIGIBLE,
                    failedForReason, _gameStateManager.GetNotifPermissionShownCount().ToString(), "", Notifications.Constants.TRACK_SPLASH);
            }
           
        }

        /// <summary>
        /// Uses 0 as "no version stored". The first run only stores the version. An upgrade is
        /// tracked as old→new and then stored. A lower or equal version is neither tracked nor
        /// stored. The method reads _gameStateManager, so it depends on Initialize.
        /// </summary>
        private void SendOSVersionUpdateTrack(int currentOsVersion)
        {
            int oldVersion = PlayerPrefs.GetInt(Notifications.Constants.OS_VERSION_PLAYER_PREF, 0);
            if (oldVersion != 0)
            {
                if (oldVersion < currentOsVersion)
                {
                    Track.TrackCounter(Notifications.Constants.TRACK_NOTIF_PERMISSIONS, Notifications.Constants.TRACK_OS_UPDATE, oldVersion.ToString(), currentOsVersion.ToString(),
                        Notifications.Constants.TRACK_NOTIF_PERMISSIONS, _gameStateManager.GetNotifsPermissions().ToString(),
                        _gameStateManager.GetNotifsPermissions().ToString());
                    PlayerPrefs.SetInt(Notifications.Constants.OS_VERSION_PLAYER_PREF, currentOsVersion);
                }
            }
            else
            {
                PlayerPrefs.SetInt(Notifications.Constants.OS_VERSION_PLAYER_PREF, currentOsVersion);
            }
        }

        /// <summary>
        /// Saves the status, then sends a local permission event for GRANTED or DENIED. It always
        /// sends two dialog events: the outcome and "close". An UNDEFINED status keeps the
        /// swipe_away outcome and sends no local event.
        /// </summary>
        private void SetNotifsPermission(int notifsPermsStatus)
        {
            _gameStateManager.SetNotifsPermissions(notifsPermsStatus);
            var trackF = Notifications.Constants.TRACK_NOTIFS_PERMISSIONS_SWIPE_AWAY;
            if (notifsPermsStatus == Notifications.Constants.NOTIFS_PERMISSIONS_GRANTED)
            {
                trackF = Notifications.Constants.TRACK_NOTIFS_PERMISSIONS_ALLOW; 
                Track.TrackCounter(Notifications.Constants.TRACK_LOCAL, Notifications.Constants.TRACK_PERMISSION, "", "", "", "", "",
                    Notifications.Constants.TRACK_PERMISSION);
            }
            else if (notifsPermsStatus == Notifications.Constants.NOTIFS_PERMISSIONS_DENIED)
            {
                trackF = Notifications.Constants.TRACK_NOTIFS_PERMISSIONS_DONT_ALLOW;
                Track.TrackCounter(Notifications.Constants.TRACK_LOCAL, Notifications.Constants.TRACK_NO_PERMISSION, "", "", "", "", "",
                    Notifications.Constants.TRACK_NO_PERMISSION);
            }
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), 
              Notifications.Constants.TRACK_NOTIF_PERMISSIONS, trackF,
              _gameStateManager.GetNotifPermissionShownCount().ToString(), Notifications.Constants.TRACK_SPLASH);
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), 
              Notifications.Constants.TRACK_NOTIF_PERMISSIONS, "close",
              _gameStateManager.GetNotifPermissionShownCount().ToString(), Notifications.Constants.TRACK_SPLASH);
        }
        #endregion
        
        /// <summary>
        /// JObject.Parse throws if the payload is not valid JSON.
        /// </summary>
        public static void PostClickNotificationHandler(string data)
        {
            Debug.Log("onNotifClick: notificaiton click handler " + data);
            JObject clickData = JObject.Parse(data);
        }

        /// <summary>
        /// Only logs the received payload.
        /// </summary>
        public static void OnNotificationReceived(string data)
        {
            Debug.Log("OnNotifReceived: Notification received handler" + data);
        }
    }
}
