/*
 * Target shape for the restructured leaderboard config: a top-level object with eventTypeName and
 * a config list. Each entry describes one leaderboard event with its time fields, reward lists for
 * the winner and runners-up, a player count and per-bucket lists. The JSON names match the keys
 * produced by the row-to-object conversion, and null members are left out when serialized.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TripleRoyale.Reward;

namespace Data.LeaderBoard
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LeaderboardGlobalConfigData
    {
        [JsonProperty(propertyName: "config")]
        public List<IndividualLeaderboardConfigData> AllLeaderConfigData;
        [JsonProperty(propertyName: "eventTypeName")]
        public string EventTypeName;
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class IndividualLeaderboardConfigData
    {
        [JsonProperty(propertyName: "eventId")]
        public string EventId;
        [JsonProperty(propertyName: "st")]
        public long StartTime;
        [JsonProperty(propertyName: "et")]
        public long EndTime;
        [JsonProperty(propertyName: "pre_start_time")]
        public long PreStartTime;
        [JsonProperty("wr")]
        public List<GameReward> WinnerRewards;
        [JsonProperty("rup_1_r")]
        public List<GameReward> FirstRunnerUpRewards;

        [JsonProperty("rup_2_r")]
        public List<GameReward> SecondRunnerUpRewards;
        /// <summary>
        /// A single int, unlike nop_A to nop_C, which are lists.
        /// </summary>
        [JsonProperty("nop")]
        public int NumberOfPlayers;
        [JsonProperty("nop_A")]
        public List<int> BucketADistribution;
        [JsonProperty("nop_B")]
        public List<int> BucketBDistribution;
        [JsonProperty("nop_C")]
        public List<int> BucketCDistribution;
        [JsonProperty("prep_time")]
        public long PreparationTime;
        [JsonProperty("expiry_time")]
        public long ExpiryTime;
    }
}
