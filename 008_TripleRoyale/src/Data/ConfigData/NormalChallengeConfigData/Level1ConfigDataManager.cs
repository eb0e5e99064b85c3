/*
 * Supplies the level-1 design for the variant chosen by the "level1_ftue" experiment and caches
 * the result of the last load. GetLevel1Config asks the experiment for its variant. If it matches
 * the cached one, the callback receives the cached data at once. Otherwise LoadLevel1DesignData
 * fetches the file Variant{n}Level1DesignData and deserializes it. It then stores both the variant
 * and the data before invoking the callback, so the callback may run synchronously or only after
 * the fetch completes.
 */
using DataDownloader.ObsaRio;
using Newtonsoft.Json;
using Data.ConfigData.BaseClasses;
using UnityEngine;

namespace Data.ConfigData.NormalChallengeConfigData
{
    public class Level1ConfigDataManager
    {
        private const string LEVEL_1_FTUE_EXPERIMENT = "level1_ftue";
        private const string LEVEL_1_DESIGN_FORMAT = "Variant{0}Level1DesignData";

        private readonly PSTextConfigProvider<string> _textConfigProvider;
        private LevelConfigData _level1ConfigData;
        private int _oldVariant;

        public Level1ConfigDataManager()
        {
            _level1ConfigData = null;
            // The value -1 makes the first call always load, as long as the experiment never
            // returns -1 as a variant.
            _oldVariant = -1;
            _textConfigProvider = new PSTextConfigProvider<string>(string.Empty,
                GetRemoteVersion, GetClientCode, OnDataRefresh);
        }

        private void OnDataRefresh(string filename, string data)
        {
        }

        private int GetRemoteVersion(string file)
        {
            return 1;
        }

        private int GetClientCode()
        {
            return 1;
        }

        public void GetLevel1Config(System.Action<LevelConfigData> onLevelLoaded)
        {
            var variant = ExperimentWrapper.Instance.GetChosenVariant(LEVEL_1_FTUE_EXPERIMENT);
            if (_oldVariant == variant)
            {
                onLevelLoaded?.Invoke(_level1ConfigData);
                return;
            }
            LoadLevel1DesignData(variant, onLevelLoaded);
        }

        /// <summary>
        /// Because this method is async void, an exception from the fetch or the parse never
        /// reaches GetLevel1Config, and the callback is not invoked in that case.
        /// </summary>
        private async void LoadLevel1DesignData(int variant, System.Action<LevelConfigData> onLevelLoaded)
        {
            var textAssetFile = string.Format(LEVEL_1_DESIGN_FORMAT, variant);
            var level1ConfigData = JsonConvert.DeserializeObject<LevelConfigData>(await _textConfigProvider.GetTextConfig(textAssetFile, 1));
    
            if (level1ConfigData == null)
            {
                Debug.LogError("Json Parse failed for  Level 1 config data");
            }
           
            // A null parse result is cached together with its variant, so later calls for the same
            // variant receive null without fetching again.
            _oldVariant = variant;
            _level1ConfigData = level1ConfigData;
            
            onLevelLoaded?.Invoke(level1ConfigData);
        }
    }
}
