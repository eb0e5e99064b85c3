/// <summary>
/// Shared configuration values: environment names, URL templates, storage file names, sync
/// intervals, client and experiment variant ids, and experiment and runtime keys. The URL templates
/// are composite format strings, so callers must pass as many arguments as each has placeholders.
/// The intervals are in seconds and are the kind of value AdUtils.PassesBasicSyncChecks compares
/// elapsed time against.
/// </summary>
public static class MediationConstants
{
    /// <summary>
    /// A fixed version string compiled into callers.
    /// </summary>
    public const string SDK_VERSION = "v1.2.3";

    // Environment
    public const string ENV = "prod";
    /// <summary>
    /// IsStagingEnvironment compares the session config's Env against this value.
    /// </summary>
    public const string STAGING = "staging";
    public const string PRODUCTION = "prod";

    // URLs
    public const string TRACKING_SERVER_URL = "https://track.adserver.example/tracking/pipeline";

    /// <summary>
    /// The value is used exactly as written.
    /// </summary>
    public const string CONTROLLER_TRACK = "renvator_admon_coe";

    // Track Actions
    public const string ACTION_SYNC = "sync";

    // Ad Types
    public const string AD_TYPE_BANNER = "banner";
    /// <summary>
    /// Ad type names; banner and interstitial match the text of the AdTrackingConstants values of
    /// the same names.
    /// </summary>
    public const string AD_TYPE_INTERSTITIAL = "interstitial";
    public const string AD_TYPE_REWARDED_VIDEOS = "rewarded_video";

    // Placements
    public const string VIDEO_1 = "VIDEO_1";
    /// <summary>
    /// Placement names, whose text is upper case, unlike the other values.
    /// </summary>
    public const string INTERSTITIAL = "INTERSTITIAL";
    public const string RV_BACK_FILL = "RV_BACKFILL";

    // User Type
    public const string USER_TYPE_BASE_DEFAULT = "bd";
    public const string USER_TYPE_DEFAULT = "d";

    // Config Type
    public const string CONFIG_TYPE_DEFAULT_CONTROL = "control";

    // Config Json URLs
    public const string PS_AD_CONFIG_JSON_URL
        = "https://configs.gamestudio.example/misc_web_server/configs/{0}/admon/{1}/config.json";

    /// <summary>
    /// Takes three placeholders, {0} to {2}, while MEDIATION_RUNTIME_URL and
    /// MEDIATION_EXPERIMENT_URL take four each.
    /// </summary>
    public const string AD_CONFIG_JSON_URL
        = "https://cdn.adserver.example/{0}/configs/{1}/admon/{2}/config.json";

    public const string MEDIATION_RUNTIME_URL
        = "https://cdn.adserver.example/{0}/configs/{1}/runtimes/{2}/{3}/current/config.json";

    public const string MEDIATION_EXPERIMENT_URL
        = "https://cdn.adserver.example/{0}/configs/{1}/experiments/{2}/{3}/config.json";

    // File names
    public const string MEDIATION_TRACKING_DATA_FILE_NAME = "mediationTracking.dat";
    /// <summary>
    /// Bare file names. AdUtils.LoadTextFromFile and WriteTextToFile combine such names with the
    /// persistent data path.
    /// </summary>
    public const string MEDIATION_RUNTIME_DATA_FILE_NAME = "mediationRuntime.dat";
    public const string MEDIATION_EXPERIMENT_DATA_FILE_NAME = "mediationExperiment.dat";
    public const string MEDIATION_HANDLER_DATA_FILE_NAME = "mediationConfig.dat";
    public const string MEDIATION_DATA_FILE_NAME = "mediationData.dat";
    public const string MEDIATION_USER_DATA_FILE_NAME = "userData.dat";

    // Sync Interval (Seconds)
    public const int TRACK_SYNC_INTERVAL = 120;
    /// <summary>
    /// For example, a 300-second interval allows a new sync only once five minutes have passed
    /// since the last start.
    /// </summary>
    public const int RUNTIME_SYNC_INTERVAL = 300;
    public const int EXPERIMENT_SYNC_INTERVAL = 900;
    public const int ADS_CONFIG_FETCH_INTERVAL = 600;

    // Client Constants
    public const int CLIENT_ANDROID = 0;
    /// <summary>
    /// GetClient returns one of these two ids, and every non-iOS platform maps to 0.
    /// </summary>
    public const int CLIENT_IOS = 1;
    /// <summary>
    /// Variant ids run from 0 for control up to 9.
    /// </summary>
    public const int EXP_VAR_CONTROL = 0;
    public const int EXP_VAR1 = 1;
    public const int EXP_VAR2 = 2;
    public const int EXP_VAR3 = 3;
    public const int EXP_VAR4 = 4;
    public const int EXP_VAR5 = 5;
    public const int EXP_VAR6 = 6;
    public const int EXP_VAR7 = 7;
    public const int EXP_VAR8 = 8;
    public const int EXP_VAR9 = 9;

    // Experiments
    public const string EXP_MEDIATION_IRON_SOURCE = "admon_is";
    public const string EXP_RV_CACHING = "admon_rv_caching";

    // Runtime
    public const string RUNTIME_PRICE_CEILING_CONTROL = "ampcb_control";
    /// <summary>
    /// Keys used exactly as written; the control and var pairs differ only in their suffix.
    /// </summary>
    public const string RUNTIME_PRICE_CEILING_VAR = "ampcb_var";
    public const string RUNTIME_PRICE_CEILING_LAT_CONTROL = "ampcb_lat_control";
    public const string RUNTIME_PRICE_CEILING_LAT_VAR = "ampcb_lat_var";
    public const string RUNTIME_EARLY_COHORT = "amec";
    public const string RUNTIME_AMAZON_AD_NETWORK = "aapsev";
}
