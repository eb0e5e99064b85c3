/*
 * Bonus level objective parameter for super hard levels, carrying no extra data.
 */
using UnityEngine;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public class SuperHardBonusLevelObjectiveParameter : IBonusLevelObjectiveParameter
    {
        public BonusLevelObjectives LevelObjective => BonusLevelObjectives.SuperHardLevels;
    }
}
