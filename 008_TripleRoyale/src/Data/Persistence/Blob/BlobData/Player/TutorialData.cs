/*
 * Saved tutorial state as a map from TutorialKey to an int. The map is created empty, so a new
 * instance never starts with a null map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripleRoyale.Tutorial;

namespace Data.Persistence.Blob.BlobData.Player
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class TutorialData 
    {
        [JsonProperty("td")] public Dictionary<TutorialKey, int> TutorialDetails { get; set; }

        public TutorialData()
        {
            TutorialDetails = new Dictionary<TutorialKey, int>();
        }
    }
}
