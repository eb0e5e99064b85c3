/*
 * Config for one daily-challenge week: its number, name, and rewards keyed by day.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TripleRoyale.Reward;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class WeekConfigData
    {
        [JsonProperty("wno")]
        public int WeekNumber;
        [JsonProperty("wname")]
        public string WeekName;
        /// <summary>
        /// Rewards are keyed by day number, 1 to 7; DailyChallengeDataManager offers each listed
        /// day's rewards once that day is cleared.
        /// </summary>
        [JsonProperty("r")]
        public  Dictionary<int, List<GameReward>>  Rewards;

        public WeekConfigData()
        {
            
        }
    }
}
