/*
 * Plain data holder for the bonus-level config: an int list under JSON key "mp" and the per-level
 * entries under "levels".
 */
using System.Collections.Generic;
using UnityEngine.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public class AllLevelsConfigData
    {
        [JsonProperty("mp")]
        public List<int> LevelMapping;
        [JsonProperty("levels")]
        public List<BonusLevelConfigData> BonusLevelConfigData;

        /// <summary>
        /// Both lists start empty, so a JSON object that lacks either key still leaves a non-null
        /// list.
        /// </summary>
        public AllLevelsConfigData()
        {
            LevelMapping = new List<int>();
            BonusLevelConfigData = new List<BonusLevelConfigData>();
        }
    }
}
