/*
 * Saves daily challenge progress as versioned blob data. It holds flags and counters for intro
 * popups, the last week and challenge played, and a map from int key to WeekData. Each WeekData
 * holds two int-to-bool maps for rewards and stickers, its last selected level and a map of
 * LevelData. Both constructors create empty maps and start the selected week and level at 1, so a
 * fresh instance has no null maps.
 */
using System.Collections.Generic;
using Data.Persistence.Blob.BlobData.Progression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.Persistence.Blob.BlobData
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class DailyChallengeProgressionBlobData: BaseBlobData
    {
        [JsonProperty("lsw")] public int LastSelectedWeek;
        [JsonProperty("dcf")] public long DailyChallengeFirstOpenedDayNum;
        [JsonProperty("dcps")] public int DailyChallengeIntroPopupShownCount;
        [JsonProperty("dcl")] public bool DailyChallengeIntroPopupOnLevelOutroShown;
        [JsonProperty("ldcp")] public int LastDailyChallengePlayed;
        [JsonProperty("sipt")] public bool StickerIntroPopupShownToday;
        [JsonProperty("hps")] public bool HowToPlayShown;
        [JsonProperty("cd")] public Dictionary<int, WeekData> WeeklyDetails { get; set; }

        public DailyChallengeProgressionBlobData()
        {
            WeeklyDetails = new Dictionary<int, WeekData>();
            // The selected week starts at 1, while the first-opened day number and the last played
            // challenge start at 0.
            LastSelectedWeek = 1;
            DailyChallengeFirstOpenedDayNum = 0;
            LastDailyChallengePlayed = 0;
            Version = 1; // This is for versioning, when in future this struct will changes then We should increment the version
        }
    }
    
    public class WeekData
    {
        [JsonProperty("rc")] public Dictionary<int, bool> RewardsCollected;
        [JsonProperty("sc")] public Dictionary<int, bool> StickerCollected;
        [JsonProperty("lsl")] public int LastSelectedLevel;
        [JsonProperty("ld")] public Dictionary<int, LevelData> LevelDetails { get; set; }

        public WeekData()
        {
            LevelDetails = new Dictionary<int, LevelData>();
            LastSelectedLevel = 1;
            RewardsCollected = new Dictionary<int, bool>();
            StickerCollected = new Dictionary<int, bool>();
        }
    }
}
