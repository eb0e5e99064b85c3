/// <summary>
/// String values for tracking, grouped by comments into actions, statuses and a controller, with a
/// second actions group for experiment, session, app lifecycle and purchase values. Each one is a
/// const, so its text is copied into calling code at compile time, and callers must be rebuilt
/// after a value changes.
/// </summary>
public static class AdTrackingConstants
{
    public const string TRACK_AD_TRACKING_IS = "ad_tracking_is";
    public const string TRACK_INIT_CALLBACK = "init_callback";

    // Actions
    public const string TRACK_AVAILABLE = "available";
    /// <summary>
    /// These share their text with MediationConstants.AD_TYPE_BANNER and AD_TYPE_INTERSTITIAL, so
    /// the two places must be changed together to keep them equal.
    /// </summary>
    public const string TRACK_BANNER = "banner";
    public const string TRACK_CLICK = "click";
    public const string TRACK_CLOSE = "close";
    public const string TRACK_GRANT = "grant";
    public const string TRACK_GRANT_APPROVED = "grant_approved";
    public const string TRACK_HIDDEN = "hidden";
    public const string TRACK_INTERSTITIAL = "interstitial";
    /// <summary>
    /// The value is used exactly as written and must match whatever receives it.
    /// </summary>
    public const string TRACK_IRON_SOURCE_IL_RD = "ironsource_ilrd";
    public const string TRACK_LOAD = "load";
    public const string TRACK_LOAD_STATUS = "load_status";
    public const string TRACK_LOAD_FAIL = "load_fail";
    public const string TRACK_NOT_AVAILABLE = "not_available";
    public const string TRACK_REQUEST = "request";
    public const string TRACK_VIDEO_COMPLETED = "video_completed";
    public const string TRACK_VIEW = "view";
    public const string TRACK_VIEW_FAIL = "view_fail";
    public const string TRACK_VIEW_REQUEST = "view_request";
    public const string TRACK_W2_E = "w2e";
    public const string TRACK_PRICE_CEILING_SET = "price_ceiling_set";
    
    // Status
    public const string TRACK_SUCCESS = "success";
    /// <summary>
    /// Status values go with an action value to report how it ended, such as success, fail or
    /// retry.
    /// </summary>
    public const string TRACK_FAIL = "fail";
    public const string TRACK_RETRY = "retry";
    public const string TRACK_DEBUG = "debug";
    public const string TRACK_RESPONSE_ERROR = "";
    public const string TRACK_RESPONSE_FAILED = "";
    public const string TRACK_NETWORK_ERROR = "network_error";

    // Controllers
    public const string TRACK_EXPERIMENT = "experiment";

    // Actions
    public const string TRACK_ALLOCATE = "allocate";
    /// <summary>
    /// A second actions group, separate from the ad actions above, for experiment assignment and
    /// app lifecycle events.
    /// </summary>
    public const string TRACK_ASSIGN = "assign";
    public const string TRACK_SESSION = "session";
    public const string TRACK_START = "start";
    /// <summary>
    /// These app lifecycle values are a pair, one for pause and one for resume.
    /// </summary>
    public const string TRACK_APP_PAUSE = "app_pause";
    public const string TRACK_APP_RESUME = "app_resume";
    public const string TRACK_CASH = "cash";
    public const string TRACK_PURCHASE = "purchase";
    public const string TRACK_INSTALL = "install";
}
