/*
 * Holds shared, compile-time values for the client: which environment and server endpoints to use,
 * encryption key/IV pairs, time spans in seconds, experiment variant numbers, platform and game
 * ids, local data file names, and the string vocabulary for server requests and tracking events.
 * Everything is static, so callers read the values directly and need no instance or setup. Almost
 * all members are const, which C# copies into each calling assembly at build time, so changing one
 * means rebuilding every caller. The dictionary is the exception: it is built once, when the type
 * is initialised.
 */
using System.Collections.Generic;

public class PSConstants
{
    #region Environment

    /// <summary>
    /// Maps each encryption key to its paired IV, so looking up a key gives the IV to use with it.
    /// Because the field is readonly but not immutable, only the reference is fixed; entries can
    /// still be added or replaced at run time.
    /// </summary>
    public static readonly Dictionary<string,string> ENCRYPTION_KEY_IV_MAP = new Dictionary<string, string>()
    {
        { "ENCRYPTION_KEY_1_PLACEHOLDER" , "ENCRYPTION_IV_1_PLACEHOLDER" },
        { "ENCRYPTION_KEY_2_PLACEHOLDER" , "ENCRYPTION_IV_2_PLACEHOLDER" },
        { "ENCRYPTION_KEY_3_PLACEHOLDER" , "ENCRYPTION_IV_3_PLACEHOLDER" }
    };

    public const string STAGING = "staging";
    public const string PROD = "production";

    /// <summary>
    /// Picks the environment at compile time by pointing at one of the two names above; a different
    /// build is needed to switch.
    /// </summary>
    public const string ENV = STAGING;

    public const string LOGIN_SERVER_LOGIN_STAGING = "https://staging.gameserver.example/id/login";
    public const string LOGIN_SERVER_LOGIN_PROD = "https://prod.gameserver.example/id/login";

    /// <summary>
    /// The login endpoint is chosen by aliasing one of the two constants above, and this is done on
    /// its own, apart from ENV.
    /// </summary>
    public const string LOGIN_SERVER_LOGIN = LOGIN_SERVER_LOGIN_STAGING;
    public const string LOGIN_SERVER_REST =  "https://prod.gameserver.example/login/rest";

    public const string TRACKING_SERVER = "https://track.gameserver.example/tracking/rest";
    public const string PIPELINE_SERVER = "https://track.gameserver.example/tracking/pipeline";
    
    public const string PRIVACY_POLICY = "https://studio.example/privacy";
    public const string TERMS_OF_SERVICE = "https://studio.example/terms-of-service";

    public const string PING_URL = "https://corp.example/ps_core_web/ping";
    #endregion

    #region Encryption
    /// <summary>
    /// Kept as a string, not a number, so it is used as text.
    /// </summary>
    public const string UNITY_ENGINE_ENCRYPTION_CODE = "2";
    #endregion

    #region Time
    /// <summary>
    /// Each value is a product of smaller units: 3600 = 60 * 60, 86400 = 24 * 3600, 604800 = 7 *
    /// 86400, 1800 = 3600 / 2, 43200 = 86400 / 2, 259200 = 3 * 86400.
    /// </summary>
    public const int SECONDS_IN_HOUR = 3600;
    public const int SECONDS_IN_DAY = 86400;
    public const int SECONDS_IN_WEEK = 604800;
    public const int SECONDS_IN_HALF_HOUR = 1800;
    public const int SECONDS_IN_HALF_DAY = 43200;
    public const int SECONDS_IN_THREE_DAYS = 259200;
    public const int SECONDS_IN_MINUTES = 60;
    public const int DAYS_IN_WEEK = 7;
    public const int TIME_MINUTE_MS = 60000; //60 * 1000;
    #endregion

    #region Experiment
    /// <summary>
    /// Variant 0 is the control group, and variants 1 to 8 follow it in order, so a variant number
    /// can be checked against a range.
    /// </summary>
    public const int EXP_VAR_CONTROL = 0;
    public const int EXP_VAR_1 = 1;
    public const int EXP_VAR_2 = 2;
    public const int EXP_VAR_3 = 3;
    public const int EXP_VAR_4 = 4;
    public const int EXP_VAR_5 = 5;
    public const int EXP_VAR_6 = 6;
    public const int EXP_VAR_7 = 7;
    public const int EXP_VAR_8 = 8;
    #endregion

    #region Client

    /// <summary>
    /// -1 stands for a client that could not be identified, and the known platforms take the values
    /// 0 to 4 in sequence. Only Android and iOS also have display names below.
    /// </summary>
    public const int CLIENT_UNKNOWN = -1;
    public const int CLIENT_ANDROID = 0;
    public const int CLIENT_IOS = 1;
    public const int CLIENT_AMAZON = 2;
    public const int CLIENT_FACEBOOK = 3;
    public const int CLIENT_MAC_OS = 4;
    public const string CLIENT_NAME_ANDROID = "Android";
    public const string CLIENT_NAME_IOS = "iOS";
    #endregion

    #region Resolution
    public const int WIDTH_HIGH_RES = 1080;
    public const int HEIGHT_HIGH_RES = 1280;

    public const int PROCESSOR_FREQUENCY_HIGH_RES = 1200;
    #endregion

    #region Games
    /// <summary>
    /// Game ids are not in declaration order, but each of the ten values is different from the
    /// others, so any one id picks out a single game.
    /// </summary>
    public const int WORD_WARS_GAME_ID = 10;
    public const int WORD_TREK_GAME_ID = 4;
    public const int WORD_TRIP_GAME_ID = 9;
    public const int CROSSWORD_JAM_GAME_ID = 11;
    public const int WORD_BLISS_GAME_ID = 14;
    public const int DTC_GAME_ID = 8;
    public const int SOLITAIRE_GAME_ID = 16;
    public const int GUESS_UP_GAME_ID = 12;
    public const int WORD_PLANET_GAME_ID = 15;
    public const int CROSSWORD_EXPLORER_GAME_ID = 17;
    #endregion

    #region File Names
    /// <summary>
    /// These are bare file names with no directory. PROFILE_DATA has no FILE_ prefix but belongs to
    /// the same group.
    /// </summary>
    public const string FILE_USER_INFO = "playerInfo.dat";
    public const string FILE_GAME_DATA = "gameInfo.dat";
    public const string FILE_EXP_DATA = "expinfo.dat";
    public const string FILE_RUNTIME_DATA = "runtime.dat";
    public const string FILE_MP_GAME_DATA = "mpGameInfo.dat";
    public const string FILE_FRIENDS_DATA = "friendsData.dat";
    public const string PROFILE_DATA = "profileData.dat";
    public const string FILE_IMAGE_DATA = "imageData.dat";
    public const string FILE_DYNAMIC_LINKS = "dynamicLinks.dat";
    public const string FILE_VERSUS_STATS = "vsStats.dat";
    public const string FILE_TRACKING = "track.dat";
    #endregion

    #region Keys
    public const string PLAYERPREF_INTERNAL_PATH = "INTERNAL_PATH";
    #endregion

    #region JSON Keys
    
    /// <summary>
    /// Single-letter property names used in request and response JSON: action, controller, data and
    /// success flag.
    /// </summary>
    public const string ACTION = "a";
    public const string CONTROLLER = "c";
    public const string DATA = "d";
    public const string SUCCESS = "s";
    #endregion

    #region Controllers 
    /// <summary>
    /// Controller and action strings are sent together. Both "none" constants have the same value,
    /// and ACTION_UPDATE shares its value with TRACK_UPDATE, so the meaning of a string depends on
    /// the field it is placed in.
    /// </summary>
    public const string CONTROLLER_NONE = "none";
    public const string CONTROLLER_USER = "user";
    public const string CONTROLLER_EXPERIMENT = "exp";
    public const string CONTROLLER_RUNTIME = "runtime";
    public const string CONTROLLER_TRACK = "track";
    public const string CONTROLLER_DAU_MAPPING = "dau_mapping";
    public const string CONTROLLER_IP = "ip";
    #endregion

    #region Actions
    public const string ACTION_NONE = "none";
    public const string ACTION_SYNC = "sync";
    public const string ACTION_SAVE = "save";
    public const string ACTION_UPDATE = "update";
    public const string ACTION_FETCH = "fetch";
    public const string ACTION_UPDATE_SYNC_ID = "updateSyncId";
    public const string ACTION_DAILY_PING2 = "dailyPing2";
    public const string ACTION_LOGIN2 = "login2";
    public const string ACTION_PRIVACY = "privacy";
    #endregion

    #region Player Prefs
    public const string PLAYERPREF_KEY_USER_FIRST_LAUNCH = "FIRST_LAUNCH";
    public const string PLAYERPREF_KEY_USER_FIRST_LAUNCH_TIME = "LAUNCH_TIME";
    #endregion

    #region Tracking
    #region Key Events
    /// <summary>
    /// Event names are the literal strings sent with tracking calls. TRACK_FORCE_UPDATE and
    /// TRACK_FORCE_UPGRADE are different strings, so both spellings appear as separate events.
    /// </summary>
    public const string TRACK_ACCEPT = "accept";
    public const string TRACK_BACK_BUTTON = "back_btn";
    public const string TRACK_CASH = "cash";
    public const string TRACK_CLICK = "click";
    public const string TRACK_CLOSE = "close";
    public const string TRACK_COLLECT = "collect";
    public const string TRACK_DAU = "dau";
    public const string TRACK_DEBUG = "debug";
    public const string TRACK_DIALOG = "dialog";
    public const string TRACK_DEVICE = "device";
    public const string TRACK_DEVICE_DAU = "device_dau";

    public const string TRACK_EARN = "earn";
    public const string TRACK_END = "end";
    public const string TRACK_EXPERIMENT = "experiment";

    public const string TRACK_FAIL = "fail";
    public const string TRACK_FPS = "fps";
    public const string TRACK_FORCE_UPDATE = "force_update";
    public const string TRACK_FORCE_UPGRADE = "force_upgrade";

    public const string TRACK_GDPR = "gdpr";

    public const string TRACK_HOME = "home";

    public const string TRACK_LENGTH = "length";
    public const string TRACK_LOADTIME = "loadtime";

    public const string TRACK_MAIN = "main";
    public const string TRACK_MEMORY = "memory";

    public const string TRACK_NATIVE_LOAD_COMPLETE = "native_load_complete";
    public const string TRACK_NETWORK = "network";

    public const string TRACK_OFFLINE = "offline";
    public const string TRACK_ONLINE = "online";

    public const string TRACK_PERF = "perf";
    public const string TRACK_PLAY = "play";
    public const string TRACK_PRIVACY_POLICY = "privacy_policy";
    public const string TRACK_PURCHASE = "purchase";

    public const string TRACK_RESUME = "resume";

    public const string TRACK_SESSION = "session";
    public const string TRACK_SPEND = "spend";
    public const string TRACK_START = "start";
    public const string TRACK_SUCCESS = "success";

    public const string TRACK_TERMS_OF_SERVICE = "terms_of_service";

    public const string TRACK_UPDATE = "update";
    public const string TRACK_UPGRADE = "upgrade";

    public const string TRACK_VIEW = "view";
    public const string TRACK_R_VIEW = "r_view";
    #endregion
    /// <summary>
    /// These three names sit outside the Key Events region but still belong to the tracking group.
    /// </summary>
    public const string TRACK_AUTOMATIC = "automatic";

    public const string TRACK_NETWORK_ERROR = "network_error";
    public const string TRACK_RESPONSE_ERROR = "response_error";
    #endregion

    #region Android Class

    /// <summary>
    /// A fully qualified Java class name, so it keeps the package's dot-separated form.
    /// </summary>
    public const string ANDROID_CLASS_PSUTIL = "in.obsario.common.PSUtil";

    #endregion
    #region Profiling

    /// <summary>
    /// Markers named in load order, from start through entity set-up and reading to completion.
    /// </summary>
    public const string PS_PROFILE_LOAD_START = "load_start";
    public const string PS_PROFILE_ENTITIES_INIT = "entities_init";
    public const string PS_PROFILE_ENTITIES_READ = "entities_read";
    public const string PS_PROFILE_LOAD_COMPLETE = "load_complete";

    #endregion

    #region AssetBundles



    /// <summary>
    /// These share the controller/action vocabulary used above and are paired the same way in
    /// requests.
    /// </summary>
    public const string CONTROLLER_GAME = "game";
    public const string ACTION_GET = "get";
    #endregion   

    #region Coupled
    public const string TRACK_SCROLL = "scroll";
    #endregion
}
