/*
 * Saves bonus-level progress as the last bonus level played and a map from int key to LevelData.
 * The constructor creates the map, so a new instance starts with an empty map rather than null.
 */
using System.Collections.Generic;
using Data.Persistence.Blob.BlobData.Progression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.Persistence.Blob.BlobData
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BonusLevelProgressionBlobData
    {
        [JsonProperty("lpbl")] public int LastPlayedBonusLevel;

        [JsonProperty("ld")] public Dictionary<int, LevelData> LevelDetails { get; set; }

        public BonusLevelProgressionBlobData()
        {
            LevelDetails = new Dictionary<int, LevelData>();
        }
    }
}
