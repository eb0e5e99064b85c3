/*
 * Saved golden tile event progress: the event number, active tier, tiles collected, event start
 * time, toaster flag, a map of tier rewards granted and the event total. The constructor starts
 * the active tier at 1, the map empty and every other value at 0 or false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripleRoyale.Reward;


namespace Data.Persistence.Blob.BlobData.Player
{
    public class GoldenTileProgressionData
    {
        /// <summary>
        /// A public field rather than a property, but still serialized under gtei.
        /// </summary>
        [JsonProperty("gtei")] public int GoldenTileEventNum;
        [JsonProperty("ati")] public int ActiveTierId { get; set; }
        [JsonProperty("tc")] public int GoldenTilesCollected { get; set; }
        [JsonProperty("sts")] public long GoldenTilesEventStartTimeStamp { get; set; }
        [JsonProperty("tts")] public bool IsGoldenTileToasterShown { get; set; }
        [JsonProperty("trg")] public Dictionary<int, bool> TierRewardGranted { get; set; }
        [JsonProperty("tgt")] public int TotalGoldenTilesCollectedInEvent { get; set; }

        public GoldenTileProgressionData()
        {
            GoldenTileEventNum = 0;
            ActiveTierId = 1;
            GoldenTilesCollected = 0;
            GoldenTilesEventStartTimeStamp = 0;
            IsGoldenTileToasterShown = false;
            TierRewardGranted = new Dictionary<int, bool>();
            TotalGoldenTilesCollectedInEvent = 0;
        }
    }
}
