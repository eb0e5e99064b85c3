/*
 * Holds one downloaded level-set file: an ordered list of level configs, whose first entry belongs
 * to the set's first level.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Data.ConfigData.BaseClasses;

namespace Data.ConfigData.NormalChallengeConfigData
{
    public class SetWiseLevelData : BaseGroupLevelData
    {
        [JsonProperty("cd")]
        public List<LevelConfigData> SetLevelsData;

        public SetWiseLevelData()
        {
            SetLevelsData = new List<LevelConfigData>();
        }
    }
}
