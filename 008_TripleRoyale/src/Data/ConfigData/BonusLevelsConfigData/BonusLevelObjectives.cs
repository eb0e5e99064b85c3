namespace Data.ConfigData.BonusLevelsConfigData
{
    /// <summary>
    /// The Bonus Level Objectives - Add Additional Bonus Levels as required.
    /// </summary>
    public enum BonusLevelObjectives
    {
        /// <summary>
        /// Explicit numbers, so moving members around keeps each value unchanged.
        /// </summary>
        None = 0,
        Timed = 1,
        HiddenTiles = 2,
        TimedHiddenTiles = 3,
        SuperHardLevels = 4
    }
}
