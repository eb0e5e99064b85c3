/*
 * Saved per-level counters: play count, fail total and attempts before the first win, all starting
 * at 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.Persistence.Blob.BlobData.Progression
{
    public class LevelData
    {
        [JsonProperty("ct")] public int LevelPlayCount { get; set; }
        [JsonProperty("f")] public int TotalCountFail { get; set; }

        [JsonProperty("at")] public int LevelAttemptsToFirstWin { get; set; }
    }
} 
