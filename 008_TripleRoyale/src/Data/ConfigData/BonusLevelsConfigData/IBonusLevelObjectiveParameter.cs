/*
 * Exposes a bonus level's objective, tagged with the JSON property name lo.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public interface IBonusLevelObjectiveParameter
    {
        [JsonProperty("lo")]
        BonusLevelObjectives LevelObjective { get; }
    }
}
