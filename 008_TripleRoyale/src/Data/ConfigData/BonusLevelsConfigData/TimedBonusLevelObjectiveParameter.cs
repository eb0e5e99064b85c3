/*
 * Objective parameter for timed bonus levels; Time is read from and written to JSON under the key
 * "t" and is set through the constructor.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public class TimedBonusLevelObjectiveParameter : IBonusLevelObjectiveParameter
    {
        [JsonProperty("t")] public int Time;
        public BonusLevelObjectives LevelObjective => BonusLevelObjectives.Timed;
        
        public TimedBonusLevelObjectiveParameter(int time)
        {
            Time = time;
        }
    }
}
