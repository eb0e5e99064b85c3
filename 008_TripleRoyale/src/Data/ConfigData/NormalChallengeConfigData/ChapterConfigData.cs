/*
 * Models the chapter table read from JSON under short keys. The root object holds a list of
 * chapters, and each chapter gives its number, its first and last level, and the rewards granted
 * when it is completed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TripleRoyale.Reward;

namespace Data.ConfigData.NormalChallengeConfigData
{
    public class AllChaptersConfigData
    {
        [JsonProperty("ccd")]
        public List<ChapterConfigData> ChaptersConfigData;

        private AllChaptersConfigData()
        {
            ChaptersConfigData = new List<ChapterConfigData>();
        }
    }

    public class ChapterConfigData
    {
        [JsonProperty("cno")]
        public int ChapterNumber;

        [JsonProperty("sl")]
        public int StartLevel;

        [JsonProperty("el")]
        public int EndLevel;

        [JsonProperty("r")]
        public List<GameReward> Rewards;
    }
}
