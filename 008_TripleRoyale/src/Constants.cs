/// <summary>
/// Compile-time settings for the game: server game id and app name, backend and CDN endpoints, save
/// and sync intervals, analytics event strings, experiment and runtime keys, and gameplay limits.
/// Endpoints come in private staging and production pairs, and each public selector here names its
/// staging entry. Const values are inlined into the code that reads them when it compiles, so
/// changing one takes effect only after that code is rebuilt.
/// </summary>
public class Constants
{
    // ---------- Required Fields -------------
    // Set game id that is being used on server
    public const int GAME_ID = 26;

    // Set game name
    public const string APP_NAME = "Tile Match";

    /// <summary>
    /// Stored as text with a leading "v", not as a number.
    /// </summary>
    public const string GraphApiVersion = "v15.0";

    /// <summary>
    /// Being a const bool, any if on it is settled at compile time; while false, the guarded code
    /// is compiled but never runs, and the compiler may report it as unreachable.
    /// </summary>
    public const bool RESTORE_OLD_PROGRESS = false;

    // ---------- SERVER URLS -------------
    private const string GAME_SERVER_STAGING = "https://staging.tilegame.example/ttr/rest";

    /// <summary>
    /// Private, so other classes reach it only if GAME_SERVER is pointed at it.
    /// </summary>
    private const string GAME_SERVER_PROD = "https://prod.tilegame.example/ttr/rest";

    /// <summary>
    /// Selects the backend base URL; it names the staging constant, and switching means changing
    /// this one reference to GAME_SERVER_PROD.
    /// </summary>
    public const string GAME_SERVER = GAME_SERVER_STAGING;

    /// <summary>
    /// References a constant declared further down; C# resolves const references regardless of
    /// declaration order as long as they form no cycle.
    /// </summary>
    public const string RUNTIME_DOWNLOAD_URL = RUNTIME_DOWNLOAD_STAGING;

    /// <summary>
    /// Staging location of the runtime config JSON, exposed through RUNTIME_DOWNLOAD_URL.
    /// </summary>
    private const string RUNTIME_DOWNLOAD_STAGING =
        "https://cdn.tilegame.example/misc_web_server/configs/staging/runtimes/ts/current/config.json";

    /// <summary>
    /// Production counterpart; using it means pointing RUNTIME_DOWNLOAD_URL here instead.
    /// </summary>
    private const string RUNTIME_DOWNLOAD_PRODUCTION =
        "https://cdn.tilegame.example/misc_web_server/configs/prod/runtimes/ts/current/config.json";

    /// <summary>
    /// An Android market: URI, which the platform hands to its store app rather than to a web
    /// browser.
    /// </summary>
    public const string STORE_URL =
        "market://details?id=com.example.tilematch";

    // ---------- SYNC -------------
    // Variables for sync frequency. Time is in seconds
    public const int GENERIC_SAVE_INTERVAL = 30;
    /// <summary>
    /// A sync every 10 seconds happens three times within each 30-second save interval.
    /// </summary>
    public const int GENERIC_SYNC_INTERVAL = 10;

    // API call frequencies. Time is in seconds
    public const int PERIODIC_UPDATE = 60;


    // ---------- TRACKING -------------
    public const string TRACK_AD_TRACKING = "ad_tracking";
    /// <summary>
    /// Each TRACK_ field maps a name to a lowercase string; the string, not the field name, is what
    /// callers pass on, so editing a value changes what they emit.
    /// </summary>
    public const string TRACK_AD_FAILED = "ad_failed";
    public const string TRACK_AUTO_CLAIM = "auto_claim";
    public const string TRACK_CHAPTER_1_RETRY = "chapter1_retry";
    public const string TRACK_CHAPTER_COMPLETE = "chapter_complete";
    public const string TRACK_CLOSE = "close";
    public const string TRACK_CONFIG = "config";
    public const string TRACK_CONTENT_DOWNLOAD = "content_download";
    public const string TRACK_CONTENT_DOWNLOAD_ERROR = "content_download_error";
    public const string TRACK_DATA_DECODE = "data_decode";
    public const string TRACK_DLR = "dlr";
    public const string TRACK_DOWNLOAD_MANAGER = "download_manager";
    public const string TRACK_FIRST_LEVEL = "first_level";
    public const string TRACK_GRANT_APPROVED = "grant_approved";
    public const string TRACK_GIFT = "gift";
    public const string TRACK_LOAD = "load";
    public const string TRACK_LEVEL_EASING = "level_easing";
    public const string TRACK_LOAD_FAIL = "load_fail";
    /// <summary>
    /// Holds the word "none", a real non-empty string, not a missing value.
    /// </summary>
    public const string TRACK_NONE = "none";
    public const string TRACK_PUZZLE = "puzzle";
    public const string TRACK_CLEARED = "cleared";
    public const string TRACK_CLEAR = "clear";
    public const string TRACK_NOT_CLEARED = "not_cleared";
    public const string TRACK_TILE_SELECT = "tile_select";
    /// <summary>
    /// "magic_wand" here and "wand" in TRACK_WAND are separate strings that never compare equal.
    /// </summary>
    public const string TRACK_MAGIC_WAND = "magic_wand";
    public const string TRACK_TAP = "tap";
    public const string TRACK_SCREEN_TAP = "screen_tap";
    public const string TRACK_TILE_MOVE = "tile_move";
    public const string TRACK_TILE_RACK = "tile_rack";
    public const string TRACK_SETTINGS = "settings";
    public const string TRACK_HOME = "home";
    public const string TRACK_OUTRO = "outro";
    public const string TRACK_OUTRO_PRIMARY_BUTTON = "outro_primary_button";
    public const string TRACK_BONUS_LEVEL_OUTRO = "bonus_level_outro";
    public const string TRACK_INVENTORY = "inventory";
    public const string TRACK_SOUND = "sound";
    public const string TRACK_MUSIC = "music";
    public const string TRACK_VIBRATION = "vibration";
    public const string TRACK_ON = "on";
    public const string TRACK_OFF = "off";
    public const string TRACK_MAP = "map";
    public const string TRACK_RETRY = "retry";
    public const string TRACK_GRANT = "grant";
    public const string TRACK_REVIVE = "revive";
    public const string TRACK_NEXT = "next";
    public const string TRACK_PRIMARY_BUTTON = "primary_button";
    public const string TRACK_SECONDARY_BUTTON = "secondary_button";
    public const string TRACK_SET_CLEAR = "set_clear";
    public const string TRACK_SHUFFLE = "shuffle";
    public const string TRACK_UNDO = "undo";
    public const string TRACK_VIEW_REQUEST = "view_request";
    public const string TRACK_WAND = "wand";
    /// <summary>
    /// The value "w2e" is shorter than the field name; search code by the field, not by the text.
    /// </summary>
    public const string TRACK_WATCH_TO_EARN = "w2e";
    public const string TRACK_WEB_VIEW = "web_view";
    public const string TRACK_SAGAMAP = "sagamap";
    public const string TRACK_GAME_LAUNCH = "game_launch";
    public const string TRACK_LEVEL_OUTRO = "level_outro";

    public const string TRACK_NODE = "node";
    public const string TRACK_STICKER = "sticker";
    public const string TRACK_DC_INFO = "dc_info";
    public const string TRACK_LB_INFO = "lb_info";
    /// <summary>
    /// Same text as EXP_DAILY_CHALLENGE_UNLOCK further down; the two compare equal as strings.
    /// </summary>
    public const string TRACK_DC_UNLOCK = "dc_unlock";
    public const string TRACK_PLAY = "play";
    public const string TRACK_LOCKED = "locked";
    public const string TRACK_COMPLETED = "completed";
    public const string TRACK_UNLOCKED = "unlocked";
    /// <summary>
    /// Same text as EXP_DAILY_CHALLENGE; likewise TRACK_LEVEL_OUTRO equals OUTRO_DASHBOARD_KEY.
    /// </summary>
    public const string TRACK_DAILY_CHALLENGE = "daily_challenge";
    public const string TRACK_BONUS_LEVEL = "bonus_level";
    public const string TRACK_SKIP_LEVEL = "skip_level";
    public const string TRACK_BONUS_SKIP = "bonus_skip";
    public const string TRACK_BONUS_LEVEL_SKIP = "bonus_level_skip";
    public const string TRACK_SKIP = "skip";
    public const string TRACK_PLAY_ON = "play_on";
    /// <summary>
    /// Value is just "dp"; TRACK_DP_OUTRO, TRACK_DP_STATUS and TRACK_DP_QUIT carry the same "dp"
    /// prefix in their own literals.
    /// </summary>
    public const string TRACK_DAILY_CHALLENGE_PUZZLE = "dp";
    public const string TRACK_REVIVE_TIME = "revive_time";
    public const string TRACK_INTRO_POPUP = "intro_popup";
    public const string TRACK_ACTIVE = "active";
    public const string TRACK_LAPSED = "lapsed";
    public const string TRACK_COLLECTED = "collected";
    public const string TRACK_INFO = "info";

    public const string TRACK_LEFT = "left";
    public const string TRACK_RIGHT = "right";
    public const string TRACK_SCROLL = "scroll";
    public const string TRACK_ARROWS = "arrows";
    public const string TRACK_DP_OUTRO = "dp_outro";
    public const string TRACK_DP_STATUS = "dp_status";
    public const string TRACK_NEW_STICKER = "new_sticker";
    public const string TRACK_TIME = "time";
    public const string TRACK_SLOTS = "slots";
    public const string TRACK_NEXT_STICKER = "next_sticker";
    public const string TRACK_FREE_REVIVE = "free_revive";
    public const string TRACK_KNOW_MORE = "know_more";
    public const string TRACK_TOASTER = "toaster";
    public const string TRACK_POWER_UP_LOCKED = "powerup_locked";
    public const string TRACK_POWER_UP_UNAVAILABLE = "powerup_unavailable";
    public const string TRACK_POWERUPS = "powerups";
    public const string TRACK_WALLET = "wallet";
    public const string TRACK_SOFT_UDPATE = "soft_update";
    public const string TRACK_FORCE_UDPATE = "force_update";
    public const string TRACK_CROSS = "cross";
    public const string TRACK_CLOSE_CTA = "close_cta";
    public const string TRACK_MATCHES_ON_TOP = "matches_on_top";
    /// <summary>
    /// Distinct from TRACK_MATCHES_ON_TOP, differing only by the trailing 2.
    /// </summary>
    public const string TRACK_MATCHES_ON_TOP2 = "matches_on_top2";
    public const string TRACK_QUARTILE_COMPLETE = "quartile_complete";
    public const string TRACK_TILE_RACK_TAP = "tile_rack_tap";
    public const string TRACK_SCREEN_TAP_LOAD = "screen_tap_load";
    /// <summary>
    /// The four-character text "null", not a null reference; comparing it with a null string gives
    /// false.
    /// </summary>
    public const string TRACK_NULL = "null";
    public const string TRACK_AUTO = "auto";
    public const string TRACK_LOGIN = "login";
    public const string TRACK_BACK = "back";
    public const string TRACK_DP_QUIT = "dp_quit";
    public const string TRACK_STICKER_COLLECTED = "sticker_collected";
    public const string TRACK_HAMSTER_TAP = "hamster_tap";
    public const string TRACK_PROGRESS_BAR_TAP = "progress_bar_tap";
    public const string TRACK_PROGRESS_BAR = "progress_bar";
    public const string TRACK_HIDDEN_TILE_REVEAL = "hidden_tile_reveal";
    public const string TRACK_HIDDEN_TILE_DIG = "hidden_tile_dig";
    public const string TRACK_STORE = "store";
    public const string TRACK_STORE_ERROR_OPEN = "store_error_open";
    public const string TRACK_ADJUST_VERIFY = "adjust_verify";
    public const string TRACK_SOURCE = "source";
    public const string TRACK_ADJUST_DATA = "adjust_data";
    public const string TRACK_STORE_DIALOG = "store_dialog";
    public const string TRACK_INITIALIZE = "initialize";
    public const string TRACK_ERROR = "error";
    public const string TRACK_FAILED = "failed";
    public const string TRACK_IAP_OOP = "iap_oop";
    public const string TRACK_STORE_NOT_INITIALISED = "store_not_initialised";
    public const string TRACK_PRODUCT_INVALID = "product_invalid";
    /// <summary>
    /// Abbreviated to "lb_intro", like the "lb_" form of TRACK_LB_INFO, while TRACK_LEADERBOARD
    /// spells the word out.
    /// </summary>
    public const string TRACK_LEADERBOARD_INTRO = "lb_intro";
    public const string TRACK_LEADERBOARD = "leaderboard";
    public const string TRACK_HERO_IMAGE = "hero_image";
    public const string TRACK_CAROUSEL = "carousel";
    public const string TRACK_PLAYERS = "players";
    public const string TRACK_POINTS_COLLECTED = "points_collected";
    public const string TRACK_RANK_CHANGE = "rank_change";
    public const string TRACK_STATUS = "status";
    public const string TRACK_OKAY = "okay";
    public const string TRACK_NAME_CHANGE = "name_change";
    public const string TRACK_INTRO = "intro";
    public const string TRACK_ALLOCATE = "allocate";
    public const string TRACK_STAR_WALLET = "star_wallet";
    public const string TRACK_LEADERBOARD_END = "leaderboard_end";
    public const string TRACK_PROFILE_TAP = "profile_tap";
    public const string TRACK_REWARD_BOX = "reward_box";
    public const string TRACK_PLAYER_PROFILE = "player_profile";
    public const string TRACK_OPP_PROFILE = "opp_profile";
    public const string TRACK_FINISH = "finish";
    public const string TRACK_TUTORIAL_SCREEN_TAP = "tutorial_screen_tap";
    public const string TRACK_TRANSITION_SCREEN = "transition_screen";
    public const string TRACK_LOADING = "loading";
    public const string TRACK_ALGO_VERSION = "algo_version";
    public const string TRACK_EXCEPTION = "exception";
    public const string TRACK_GOLDEN_TILE = "golden_tile";
    public const string TRACK_ASSIGN = "assign";
    public const string TRACK_COLLECT_WAND = "collect_wand";
    public const string TRACK_MISSED = "missed";
    /// <summary>
    /// Value is "state_change" even though the field name says CHANGED.
    /// </summary>
    public const string TRACK_STATE_CHANGED = "state_change";
    public const string TRACK_UPDATE = "update";
    public const string TRACK_GOLDEN_TILE_UNLOCK = "golden_tile_unlock";
    public const string TRACK_TIMED = "timed";
    public const string TRACK_UNTIMED = "untimed";
    public const string TRACK_EXPIRED = "expired";
    public const string TRACK_PREPARATION = "preparation";
    public const string TRACK_CLAIMED = "claimed";
    public const string TRACK_CONTENT_LOAD = "content_load";
    public const string TRACK_ADMIN_UPDATE = "admin_update";
    /// <summary>
    /// From here the fields are static string rather than const: they are mutable fields set when
    /// the class initializes, any code can reassign them, and they cannot serve as switch case
    /// labels or attribute arguments.
    /// </summary>
    public static string TRACK_SUPPORT = "support";
    public static string TRACK_TERMS = "terms";
    public static string TRACK_TUTORIAL = "tutorial";
    public static string TRACK_FB_CONNECT = "fb_connect";
    public static string TRACK_FTUE = "ftue";
    public static string TRACK_STEP = "step";
    public static string TRACK_REWARD_GRANT = "reward_grant";
    public static string TRACK_QUIT = "quit";
    public static string TRACK_REPLAY = "replay";
    public static string TRACK_ACCOUNT_LOCKED = "account_locked";
    public static string TRACK_LOAD_START = "load_start";
    public static string TRACK_HINT_VIEW = "hint_view";
    public static string TRACK_HINT_TAP = "hint_tap";
    public static string TRACK_FREE_AD = "free_ad";
    public static string TRACK_ACTUAL_AD = "actual_ad";
    public static string TRACK_RATE_US = "rate_us";
    public static string TRACK_RATE_US_INTERNAL = "rate_us_internal";
    public static string TRACK_SUBMIT = "submit";
    public static string TRACK_WIDGET_FAIL = "widget_fail";
    public static string TRACK_WIDGET_REQUEST_SENT = "widget_request_sent";
    public static string TRACK_WIDGET_REQUEST_SUCCESS = "widget_request_success";
    /// <summary>
    /// TRACK_STEP1 and TRACK_STEP2 are complete literals, not TRACK_STEP with a digit appended.
    /// </summary>
    public static string TRACK_STEP1 = "step1";
    public static string TRACK_STEP2 = "step2";
    public static string TRACK_SAD = "sad";
    public static string TRACK_HAPPY = "happy";
    public static string TRACK_SELECT = "select";
    public static string TRACK_DESELECT = "deselect";
    public static string TRACK_TEXT = "text";
    public static string TRACK_NOT_NOW = "not_now";
    /// <summary>
    /// Has no TRACK_ prefix but sits in the same run of static string fields as its neighbours.
    /// </summary>
    public static string STAR_SELECT = "star_select";
    public static string TRACK_STREAK = "streak";
    /// <summary>
    /// Together with TRACK_STREAK these are three short words: "same", "up" and "down".
    /// </summary>
    public static string TRACK_STREAK_SAME = "same";
    public static string TRACK_STREAK_INCREMENT = "up";
    public static string TRACK_STREAK_DECREMENT = "down";
    public static string TRACK_HOW_TO_PLAY = "how_to_play";
    public static string TRACK_CONTINUE = "continue";
    public static string TRACK_ZEN_POINTS = "zen_points";
    public static string TRACK_ZEN_TREE = "zen_tree";
    public static string TRACK_QUIT_POPUP = "quit_popup";
    public static string TRACK_BACK_BUTTON = "back_button";
    /// <summary>
    /// Last of the static string fields; GA_BETA below is a const again.
    /// </summary>
    public static string TRACK_STICKER_GRANT = "sticker_grant";
    // Firebase Analytics event name, passed as TrackCounter's eventName.
    public const string GA_BETA = "ga_beta";

    // ---------- EXPERIMENTS -------------
    public const string EXP_DYNAMIC_DIFFICULTY_ON_ATTEMPTS = "first_level_easy";

    // ---------- CHAPTERS -------------
    public const string BLOB_KEY_PREFIX_CHAPTER = "c";
    /// <summary>
    /// The chapter, week and level prefixes are one letter each, "c", "w" and "l", all different
    /// from one another.
    /// </summary>
    public const string BLOB_KEY_PREFIX_WEEK = "w";
    public const string BLOB_KEY_PREFIX_LEVEL = "l";
    /// <summary>
    /// With TILE_MAP_MATCH_COUNT at 3, a length of 7 holds two full groups plus one spare slot (2 ×
    /// 3 + 1 = 7).
    /// </summary>
    public const int TILE_MAP_LIST_LENGTH = 7;
    public const int TILE_MAP_MATCH_COUNT = 3;
    public const int INITIAL_POWERUP_COUNT = 5;
    /// <summary>
    /// Unlock levels rise by one per power-up: undo at 2, shuffle at 3, wand at 4.
    /// </summary>
    public const int UNDO_UNLOCK_LEVEL = 2;
    public const int SHUFFLE_UNLOCK_LEVEL = 3;
    public const int WAND_UNLOCK_LEVEL = 4;
    public const int REVIVE_ALLOWED_PER_LEVEL = 1;
    /// <summary>
    /// SEED_MAX (10,000,000) is 100 times SEED_MIN (100,000); both fit well inside an int, whose
    /// maximum is 2,147,483,647.
    /// </summary>
    public const int SEED_MIN = 100000;
    public const int SEED_MAX = 10000000;

    /// <summary>
    /// NUMBER_OF_CONTENT is 3 while CHAPTER_CONTENT_NUM further down is 2; they are separate
    /// values.
    /// </summary>
    public const int NUMBER_OF_CONTENT = 3;
    /// <summary>
    /// A standalone int; nothing in this class ties it to BaseBlobData.Version.
    /// </summary>
    public const int JSON_VERSION = 0;

    // ---------- DAILY CHALLENGE -------------
    public const string EXP_DAILY_CHALLENGE = "daily_challenge";
    public const string EXP_DAILY_CHALLENGE_UNLOCK = "dc_unlock";
    public const string DAILY_CHALLENGE_RUNTIME = "dcr";
    /// <summary>
    /// Kept as one colon-separated string of four fields; nothing here splits or parses it.
    /// </summary>
    public const string DAILY_CHALLENGE_DEFAULT_RUNTIME = "3:30:1:3";
    /// <summary>
    /// Control and variant values differ: 20 for control, 5 for the variant.
    /// </summary>
    public const int DAILY_CHALLENGE_UNLOCK_CONTROL = 20;
    public const int DAILY_CHALLENGE_UNLOCK_VAR = 5;
    /// <summary>
    /// A composite format string: string.Format(ENDS_IN_PREFIX, "02:15") yields "Ends in: 02:15",
    /// and calling Format with no argument for {0} throws FormatException.
    /// </summary>
    public const string ENDS_IN_PREFIX = "Ends in: {0}";
    /// <summary>
    /// Same {0} pattern: formatting with "5h" gives "Next Sticker in: 5h".
    /// </summary>
    public const string DAILY_CHALLENGE_UNLOCKS_IN_PREFIX = "Next Sticker in: {0}";
    /// <summary>
    /// The intro popup cap of 5 and the sticker popup cap of 3 are independent limits.
    /// </summary>
    public const int DAILY_CHALLENGE_INTRO_POPUP_SHOW_COUNT_LIMIT = 5;
    public const int DAILY_CHALLENGE_STICKER_POPUP_SHOW_COUNT_LIMIT = 3;

    /// <summary>
    /// These templates carry two placeholders: {0} for string.Format and the literal token
    /// [RuntimeVersion], which string.Format leaves untouched and so needs its own replacement.
    /// </summary>
    private const string DAILY_CHALLENGE_CONFIG_URL_STAGING =
        "https://staging-cdn.tilegame.example/ps_core_web/zenconnect/DCContent/Tuning{0}/staging/v[RuntimeVersion]/";

    private const string DAILY_CHALLENGE_CONFIG_URL_PROD =
        "https://cdn.tilegame.example/ps_core_web/zenconnect/DCContent/Tuning{0}/prod/v[RuntimeVersion]/";
    /// <summary>
    /// Like GAME_SERVER, this selector names the staging template.
    /// </summary>
    public const string DAILY_CHALLENGE_CONFIG_URL = DAILY_CHALLENGE_CONFIG_URL_STAGING;
    /// <summary>
    /// Same shape as the daily challenge templates, with Content in place of DCContent in the path.
    /// </summary>
    private const string CHAPTER_CONFIG_URL_STAGING =
        "https://staging-cdn.tilegame.example/ps_core_web/zenconnect/Content/Tuning{0}/staging/v[RuntimeVersion]/";

    private const string CHAPTER_CONFIG_URL_PROD =
        "https://cdn.tilegame.example/ps_core_web/zenconnect/Content/Tuning{0}/prod/v[RuntimeVersion]/";
    public const string CHAPTER_CONFIG_URL = CHAPTER_CONFIG_URL_STAGING;
    /// <summary>
    /// The DLC templates use [BuildTarget] and [Environment] tokens and have no {0} slot, so
    /// string.Format returns them unchanged.
    /// </summary>
    public const string DLC_URL_STAGING = "https://staging-cdn.tilegame.example/ps_core_web/zenconnect/DLC/[BuildTarget]/[Environment]";
    public const string DLC_URL_PROD = "https://cdn.tilegame.example/ps_core_web/zenconnect/DLC/[BuildTarget]/[Environment]";
    public const string DLC_URL = "https://staging-cdn.tilegame.example/ps_core_web/zenconnect/Content/Tuning{0}/staging/v[RuntimeVersion]/";
    public const string EXP_DC_TIMER = "dc_timer";
    /// <summary>
    /// Bonus level templates follow the same {0} and [RuntimeVersion] pattern under BonusContent.
    /// </summary>
    private const string BONUS_LEVEL_CONFIG_URL_STAGING =
        "https://staging-cdn.tilegame.example/ps_core_web/zenconnect/BonusContent/Tuning{0}/staging/v[RuntimeVersion]/";

    private const string BONUS_LEVEL_CONFIG_URL_PROD =
        "https://cdn.tilegame.example/ps_core_web/zenconnect/BonusContent/Tuning{0}/prod/v[RuntimeVersion]/";
    public const string BONUS_LEVEL_CONFIG_URL = BONUS_LEVEL_CONFIG_URL_STAGING;
    /// <summary>
    /// Stored as the string "0", not an int, so comparisons against it compare text.
    /// </summary>
    public const string DLC_VERSION = "0";

    // ---------- LEADERBOARD -------------
    private const string LEADERBOARD_URL_STAGING =
        "https://staging-cdn.tilegame.example/misc_web_server/configs/staging/events/26/3fb25332-d03f-4d15-7e5c-c3a98384241a/";

    /// <summary>
    /// Both leaderboard URLs spell out 26 by hand, which equals GAME_ID; changing GAME_ID leaves
    /// these paths as they are.
    /// </summary>
    private const string LEADERBOARD_URL_PROD =
        "https://cdn.tilegame.example/misc_web_server/configs/production/events/26/3fb25332-d03f-4d15-7e5c-c3a98384241a/";
    /// <summary>
    /// Selector for the leaderboard base URL, set to the staging entry.
    /// </summary>
    public const string LEADERBOARD_URL = LEADERBOARD_URL_STAGING;

    // ---------- GOLDEN TILE -------------
    private const string GOLDEN_TILE_URL_STAGING =
        "https://staging-cdn.tilegame.example/ps_core_web/zenconnect/GoldenTileConfig/Tuning{0}/staging/v[RuntimeVersion]/";

    private const string GOLDEN_TILE_URL_PROD =
        "https://cdn.tilegame.example/ps_core_web/zenconnect/GoldenTileConfig/Tuning{0}/prod/v[RuntimeVersion]/";
    /// <summary>
    /// Selector for the golden tile template, set to the staging entry.
    /// </summary>
    public const string GOLDEN_TILE_URL = GOLDEN_TILE_URL_STAGING;

    public const int LEADERBOARD_START_LEVEL = 30;
    /// <summary>
    /// At 5 per win, ten wins add 50.
    /// </summary>
    public const int LEADERBOARD_GAME_WIN_SCORE_GRANT = 5;
    /// <summary>
    /// Upper bound of 3 for a golden tile state number; whether counting starts at 0 or 1 is not
    /// fixed here.
    /// </summary>
    public const int GOLDEN_TILE_MAX_STATE_NUM = 3;

    // ---------- EXPERIMENTS -------------
    public const string LLP_EXPERIMENT_KEY = "llpscreen";

    // ---------- OUTRO -------------
    public const string OUTRO_DASHBOARD_KEY = "level_outro";
    public const int USE_EXPERIMENT_VARIANT_OUTRO = 0;
    public const int OUTRO_RUNTIME_VALUE_CAP = 2;

    // ---------- CHAPTER REWARD -------------
    public const string CHAPTER_REWARD_COOLDOWN_RUNTIME_KEY = "rpct";
    /// <summary>
    /// A default of 4, paired by name with the runtime key above; its time unit is not stated here.
    /// </summary>
    public const int CHAPTER_REWARD_DEFAULT_COOLDOWN_TIME = 4;

    // ---------- CHAPTER CONTENT -------------
    public const string EXP_CHAPTER_CONTENT = "chapter_content";
    public const int CHAPTER_CONTENT_NUM = 2;
    /// <summary>
    /// At 50 levels per set, 150 levels make three full sets.
    /// </summary>
    public const int NUMBER_OF_LEVELS_IN_SET = 50;
    /// <summary>
    /// From here the field names switch to PascalCase, while the values stay short lowercase keys.
    /// </summary>
    public const string ExpIronSourceSegmentation = "admon_is";
    public const string ExpAdmonW2ECaching = "admon_w2e_caching";
    public const string AdmonEarlyCohortRuntime = "amec";
    /// <summary>
    /// Holds two names joined by "##"; any split on that marker happens wherever the constant is
    /// read.
    /// </summary>
    public const string AdmonPriceCeilingRuntime = "ampcb_control##ampcb_var";

    public const string AdmonApsRuntime = "aapsev";
}
