/*
 * Holds format strings for the paths of level config JSON files, one each for normal,
 * daily-challenge and bonus levels, with numbered placeholders to fill in.
 */
namespace TripleRoyale.LevelEditor
{
    public class LevelEditorConstants
    {
        /// <summary>
        /// {0} sits in the ContentId folder name and {1} in the level file name. The
        /// daily-challenge path uses a Week folder for {0}, and the bonus path takes a single level
        /// placeholder.
        /// </summary>
        public const string NORMAL_LEVEL_TUNINGS_PATH = "Assets/LocalConfigurations/LevelDesignData/ContentId{0}/Level{1}ConfigData.json";
        
        public const string DC_LEVEL_TUNINGS_PATH =
            "Assets/LocalConfigurations/DailyChallengeLevelDesignData/Week{0}/Level{1}ConfigData.json";
        
        public const string BONUS_LEVEL_TUNINGS_PATH = "Assets/LocalConfigurations/BonusLevelDesignData/Level{0}ConfigData.json";
    }
}
