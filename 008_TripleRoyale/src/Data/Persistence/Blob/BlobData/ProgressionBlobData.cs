using System.Collections.Generic;
using Data.Persistence.Blob.BlobData.Progression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.Persistence.Blob.BlobData
{
    /// <summary>
    /// Chapter and level maps use string keys, unlike the int keys in the daily challenge and bonus
    /// maps.
    /// </summary>
    public class ProgressionBlobData: BaseBlobData
    {
        [JsonProperty("cd")] public Dictionary<string, ChapterData> ChapterDetails { get; set; }
        [JsonProperty("ld")] public Dictionary<string, LevelData> LevelDetails { get; set; }
        [JsonProperty("lsl")] public int LastSelectedLevel { get; set; }

        public ProgressionBlobData()
        {
            ChapterDetails = new Dictionary<string, ChapterData>();
            LevelDetails = new Dictionary<string, LevelData>();
            // Zero is the "nothing selected" start; level numbering elsewhere starts at 1.
            LastSelectedLevel = 0;
            Version = 1; // This is for versioning, when in future this struct will changes then We should increment the version
        }
    }
}
