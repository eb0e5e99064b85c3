/*
 * Saved player counters and settings: level start, win and fail totals, current level and chapter,
 * completion counts, undo, magic and shuffle stock, daily reward streak, force update popup
 * tracking and per-day puzzle counts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripleRoyale.Tutorial;

namespace Data.Persistence.Blob.BlobData.Player
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AttributesData
    {
        [JsonProperty("tls")] public int TotalLevelStarts { get; set; }
        [JsonProperty("tlw")] public int TotalLevelWins { get; set; }
        [JsonProperty("tlf")] public int TotalLevelFails { get; set; }
        [JsonProperty("cd")] public int ConsecutiveDaysPlayed { get; set; }
        [JsonProperty("ll")] public long LastLogin { get; set; }
        [JsonProperty("cl")] public int CurrentLevel { get; set; }
        [JsonProperty("cc")] public int CurrentChapter { get; set; }
        [JsonProperty("lc")] public int LevelsCompleted { get; set; }
        [JsonProperty("cco")] public int ChaptersCompleted { get; set; }
        [JsonProperty("ui")] public int UndoInventory { get; set; }
        [JsonProperty("mi")] public int MagicInventory { get; set; }
        [JsonProperty("si")] public int ShuffleInventory { get; set; }
        [JsonProperty("zp")] public int ZenPoints { get; set; } // Zen Mode points
        [JsonProperty("drc")] public long DailyRewardCollectedDay { get; set; }
        [JsonProperty("drs")] public int DailyRewardStreak { get; set; }
        [JsonProperty("lsfu")] public long LastSeenForceUpdatePopup { get; set; }
        [JsonProperty("sn")] public int ForceUpdatePopupSurfacingCount { get; set; }
        [JsonProperty("rntv")] public int SoftForceUpdateSavedRuntimeValue { get; set; }
        [JsonProperty("pspd")] public int NormalPuzzleStartsPerDay { get; set; }
        [JsonProperty("pcpd")] public int NormalPuzzleClearsPerDay { get; set; }

        /// <summary>
        /// Level, chapter and consecutive days start at 1, and each of the three item stocks starts
        /// at 5. Every other value is left at 0.
        /// </summary>
        public AttributesData()
        {
            LastSeenForceUpdatePopup = 0;
            ForceUpdatePopupSurfacingCount = 0;
            CurrentLevel = 1;
            CurrentChapter = 1;
            ConsecutiveDaysPlayed = 1;
            UndoInventory = 5;
            MagicInventory = 5;
            ShuffleInventory = 5;
        }
    }
}
