using System;

namespace Data.ConfigData.BaseClasses
{
    /// <summary>
    /// Manager class to handle Level specific configuration
    /// </summary>
    public interface ILevelConfigDataManager
    {
        /// <summary>
        /// Loads the current group level data.
        /// </summary>
        /// <param name="callback"></param>
        void LoadCurrentGroupLevelData(Action callback = null);
    
        /// <summary>
        /// This method will return the level configuration for a level based on the level number and group number.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="groupNum"></param>
        /// <param name="callback"> The callback will be called with the level configuration data. When the configuration data fails to download, the callback will be called with a null value.</param>
        void GetConfigDataForLevel(int level, int groupNum, Action<BaseLevelConfigData> callback);

        /// <summary>
        /// This method will load the level configuration for a level based on the level number and group number. This method to be used when we want to nudge download of the level configuration data on level Selection screen. When the configuration data is already downloaded, the callback will be called with the level configuration data.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="groupNum"></param>
        /// <param name="callback"></param>
        void LoadGroupData(int level, int groupNum, Action<BaseLevelConfigData> callback);
        
        /// <summary>
        /// Gets the current content identifier loaded.
        /// </summary>
        /// <returns>The current content identifier loaded.</returns>

        int GetCurrentContentIdLoaded();
        /// <summary>
        /// Answers synchronously with a bool and takes only a group id, whereas the loaders above
        /// take a level and report through callbacks.
        /// </summary>
        bool CheckAndTryGroupConfigDownload(int groupId);
        /// <summary>
        /// Declared directly because this interface does not extend IDisposable, so a using
        /// statement cannot take an ILevelConfigDataManager.
        /// </summary>
        void Dispose();
    }
}
