/*
 * Bonus level objective parameter for the hidden tiles objective, with no settings.
 */
namespace Data.ConfigData.BonusLevelsConfigData
{
    public class HiddenTileBonusLevelObjectiveParameter : IBonusLevelObjectiveParameter
    {
        public BonusLevelObjectives LevelObjective => BonusLevelObjectives.HiddenTiles;
    }
}
