/*
 * Saved per-chapter state: whether the world reward was collected, which starts false, and the
 * last normal level visited, which starts at 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Data.Persistence.Blob.BlobData.Progression
{
    public class ChapterData
    {
        [JsonProperty("wrc")] public bool WorldRewardCollected { get; set; }
        [JsonProperty("vnl")] public int LastVisitedNormalLevel { get; set; }

        public ChapterData()
        {
            WorldRewardCollected = false;
        }
    }
}
