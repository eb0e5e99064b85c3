/*
 * Holds shared string keys and integer codes for the notification code. These include payload and
 * tracking keys, notification type ids, permission status values, tracking labels and the runtime
 * and PlayerPrefs keys.
 */
namespace Notifications
{
    public class Constants
    {
        public const string KEY_NOTIF_TYPE = "notifType";
        
        /// <summary>
        /// Keys for tracking fields written into a notification's JSON intent payload.
        /// </summary>
        public const string KEY_TRACK_C = "trackC";
        public const string KEY_TRACK_O = "trackO";
        public const string KEY_TRACK_F = "trackF";
        public const string KEY_TRACK_G = "trackG";
        public const string KEY_TRACK_S = "trackS";

        /// <summary>
        /// Keys whose values are fully qualified handler names stored in the payload.
        /// </summary>
        public const string KEY_NOTIF_FUNCTION = "notifBuilderFunction";
        public const string KEY_TRACK_FUNCTION = "sendTrackingFunction";

        public const string KEY_POST_CLICK_CLASS = "postClickClass";
        public const string KEY_POST_CLICK_FUNC = "postClickFunc";

        public const string KEY_ON_NOTIF_RECEIVED_CLASS = "onNotifReceivedClass";
        public const string KEY_ON_NOTIF_RECEIVED_FUNC = "onNotifReceivedFunction";

        /// <summary>
        /// Type ids. They are also passed as notification ids when scheduling and cancelling.
        /// </summary>
        public const int NOTIF_DAILY_MORNING = 1;
        public const int NOTIF_DAILY_EVENING = 2;
        public const int NOTIF_DAILY_AFTERNOON = 3;
        public const int NOTIF_EARLY_LEVELS = 4;
        /// <summary>
        /// Slot numbers share the values 1 to 4 with the type ids above.
        /// </summary>
        public const int NOTIF_SLOT_1 = 1;
        public const int NOTIF_SLOT_2 = 2;
        public const int NOTIF_SLOT_3 = 3;
        public const int NOTIF_SLOT_4 = 4;
        public const int REWARD_NOTIF_LAPSED_USER = 7;
        public const string TRACK_IMAGE = "image";
        public const string TRACK_TEXT = "text";
        public const string TRACK_NOTIF_NAME_GENERIC = "generic";
        /// <summary>
        /// Stored permission status. Only UNDEFINED lets the permission prompt be shown.
        /// </summary>
        public const int NOTIFS_PERMISSIONS_DENIED = 0;
        public const int NOTIFS_PERMISSIONS_UNDEFINED = 1;
        public const int NOTIFS_PERMISSIONS_GRANTED = 2;
        public const string TRACK_NOTIFS_PERMISSIONS_ALLOW = "allow";
        public const string TRACK_NOTIFS_PERMISSIONS_DONT_ALLOW = "dont_allow";
        public const string TRACK_NOTIFS_PERMISSIONS_SWIPE_AWAY = "swipe_away";
        /// <summary>
        /// The Android permission string passed to Permission.RequestUserPermission.
        /// </summary>
        public const string NOTIFS_PERMISSION_STRING = "android.permission.POST_NOTIFICATIONS";
        /// <summary>
        /// Same values as the literals that GameNotificationController passes to
        /// RuntimeWrapper.GetRuntimeAsList.
        /// </summary>
        public const string NOTIFS_PERMISSION_RUNTIME_KEY = "np";
        public const string NOTIFS_PERMISSION_RUNTIME_DEFAULT_VALUE = "1:5";
        public const string TRACK_NOTIF_PERMISSIONS = "notif_permission";
        public const string TRACK_NOTIF_PERMISSIONS_ELIGIBLE = "notif_perm_eligible";
        public const string TRACK_NOTIF_PERMISSIONS_INELIGIBLE = "notif_perm_ineligible";
        public const string TRACK_NOTIF_OS_VERSION = "os_version";
        public const string TRACK_NOTIF_DAU_DAYS = "dau_days";
        public const string TRACK_NOTIF_SURFACING_CAP = "surfacing_cap";
        public const string TRACK_NOTIF_PERMISSION_GRANTED = "perm_granted";
        public const string TRACK_SPLASH = "splash";
        public const string TRACK_OS_UPDATE = "os_update";
        public const string TRACK_LOCAL = "local";
        public const string TRACK_PERMISSION = "permission";
        public const string TRACK_NO_PERMISSION = "no_permission";
        /// <summary>
        /// Used as a PlayerPrefs key. It holds the same string as TRACK_NOTIF_OS_VERSION, which is
        /// used as a tracking reason.
        /// </summary>
        public const string OS_VERSION_PLAYER_PREF = "os_version";
        /// <summary>
        /// Equal to the SDK level threshold that GameNotificationController compares against as a
        /// literal.
        /// </summary>
        public const int TARGET_OS_VERSION_FOR_NOTIFS_PERMS = 33;
        public const string KEY_COLOR = "color";
        public const string RUNTIME_REWARD_NOTIF = "rfrn";
    }
}
