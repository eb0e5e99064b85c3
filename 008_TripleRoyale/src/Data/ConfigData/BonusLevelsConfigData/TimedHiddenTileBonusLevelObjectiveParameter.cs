/*
 * Objective parameter for bonus levels that are both timed and use hidden tiles; Time maps to the
 * JSON key "t" and is set through the constructor.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public class TimedHiddenTileBonusLevelObjectiveParameter : IBonusLevelObjectiveParameter
    {
        [JsonProperty("t")] public int Time;
        public BonusLevelObjectives LevelObjective => BonusLevelObjectives.TimedHiddenTiles;
        
        public TimedHiddenTileBonusLevelObjectiveParameter(int time)
        {
            Time = time;
        }
    }
}
