/*
 * Saved core player state: ids, name, audio and haptic settings, payer flag, creation time, login
 * type, session count, admin update fields, notification permission tracking, popup appearance
 * counts and experiment values. The constructor sets the starting values, and FirstScreen is held
 * in memory only. Null members, such as Name before it is set, are left out when serialized.
 */
using ObsaRio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Data.Persistence.Blob.BlobData.Player
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GameStateData
    {
        #region stuff for our code usage
        
        [JsonProperty("pid")] public string PlayerId { get; set; }
        [JsonProperty("tid")] public string TrackingId { get; set; }
        [JsonProperty("nm")] public string Name { get; set; }
        [JsonProperty("mus")] public bool Music { get; set; }
        [JsonProperty("sfx")] public bool Sfx { get; set; }
        [JsonProperty("hpt")] public bool Haptic { get; set; }
        [JsonProperty("py")] public bool Payer { get; set; }
        [JsonProperty("cts")] public long CreatedTime { get; set; }
        [JsonProperty("lt")] public int LoginType { get; set; }
        [JsonProperty("sfd")] public int SessionsForDay { get; set; }
        [JsonProperty("adu")] public bool AdminUpdated { get; set; }
        [JsonProperty("adf")] public string AdminFields { get; set; }
        [JsonProperty("np")] public int NotifPermissions { get; set; }
        [JsonProperty("lnps")] public long LastNotifPermissionsShownDauDay { get; set; }
        [JsonProperty("npsc")] public int NotifPermissionShownCount { get; set; }
        [JsonProperty("cci")] public int CurrentContentId { get; set; }
        [JsonProperty("ruts")] public long RateUsLastAppearanceTimeStamp { get; set; }
        [JsonProperty("ac")] public int RateUsAppearanceCount { get; set; }
        [JsonProperty("lslp")] public long LastSeenLoginPopupDay { get; set; }
        [JsonProperty("lpsc")] public int LoginPopupAppearanceCount { get; set; }
        [JsonProperty("ipsc")] public int IAPPopupAppearanceCount { get; set; }
        [JsonProperty("ntop")] public int NumberOfTapsOnPowerUps { get; set; }
        [JsonProperty("dcu")] public int DailyChallengeUnlock { get; set; }
        [JsonProperty("dct")] public int IsNewUserForDailyChallengeTimerExp { get; set; }
        [JsonProperty("cce")] public int ChapterContentExp { get; set; }
        
        /// <summary>
        /// Marked JsonIgnore, so it is neither saved nor loaded. It is NONE, the enum's first
        /// member, on every new instance.
        /// </summary>
        [JsonIgnore] public FirstScreenEnum FirstScreen { get; set; }

        #endregion

        #region constructor

        public GameStateData()
        {
            LastSeenLoginPopupDay = 0;
            LoginPopupAppearanceCount = 0;
            // Ids start as empty strings rather than null, so they are still written to JSON and
            // string calls on them do not throw.
            PlayerId = string.Empty;
            TrackingId = string.Empty;
            Music = true;
            Sfx = true;
            Haptic = true;
            // Set when the object is built. On load Json.NET replaces it with the stored cts, so
            // only a save without cts keeps the load time.
            CreatedTime = PSUtil.GetCurrentTimestamp();
            SessionsForDay = 0;
            AdminUpdated = false;
            AdminFields = string.Empty;
            // Notification permissions start at 1, the last shown day at -1, and the rate-us count
            // at 1 rather than 0.
            NotifPermissions = 1;
            LastNotifPermissionsShownDauDay = -1;
            NotifPermissionShownCount = 0;
            CurrentContentId = 0;
            RateUsLastAppearanceTimeStamp = 0;
            RateUsAppearanceCount = 1;
            IAPPopupAppearanceCount = 0;
            NumberOfTapsOnPowerUps = 0;
            ChapterContentExp = 0;
            // Both start at -1, a value distinct from the 0 that an unset int would hold.
            DailyChallengeUnlock = -1;
            IsNewUserForDailyChallengeTimerExp = -1;
        }

        #endregion

        /// <summary>
        /// NONE is the default because it is the first member, and this class assigns FirstScreen
        /// no other value.
        /// </summary>
        public enum FirstScreenEnum
        {
            NONE,
            PRIVACY,
            SAGAMAP,
            GAMEPLAY
        }
    }
}
