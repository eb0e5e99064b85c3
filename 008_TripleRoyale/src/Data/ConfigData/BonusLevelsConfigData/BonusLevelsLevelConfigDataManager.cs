/*
 * Loads the encrypted bonus level config file through PSTextConfigProvider and keeps a small
 * window of levels in memory. Each load decodes and decrypts the bytes and deserializes all
 * levels. It then finds the first bonus level whose mapped normal level is not below the player's
 * cleared count. From there it stores up to three levels, together with a map from normal level to
 * bonus level. The same rebuild runs on an explicit load and when the provider hands over
 * refreshed data, while LoadEntireConfig stores every level from the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.UtilityClasses;
using DataDownloader.ObsaRio;
using Managers;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace Data.ConfigData.BonusLevelsConfigData 
{
    public class BonusLevelsLevelConfigDataManager : ILevelConfigDataManager
    {
        private const string FILE_NAME = "BonusLevelCompleteConfigData";
        private const int CLIENT_TUNING_VERSION = 0;
        private const int LOCAL_VERSION = 0;
        //JSONKeys
        private const string RUNTIME_JSON_VERSION = "bcv";
        /// <summary>
        /// Size of the window that LoadNextLevelInternal keeps, starting at the player's current
        /// bonus level.
        /// </summary>
        private const int PRELOADED_LEVEL_COUNT = 3; 
        
        private readonly BonusLevelsGameDataManager _bonusLevelsGameDataManager;
        private readonly PSTextConfigProvider<byte[]> _textConfigProvider;

        /// <summary>
        /// Maps a bonus level number to its config; holds only the loaded window or, after
        /// LoadEntireConfig, every level.
        /// </summary>
        private readonly Dictionary<int, BonusLevelConfigData> _levelData;
        /// <summary>
        /// Maps a normal level number to the bonus level it unlocks, built from the same entries as
        /// _levelData.
        /// </summary>
        private readonly Dictionary<int,int> _normalLevelMapping;


        //Following are required for Team Triple Royale
        private int _totalLevels = 0;
        public int TotalLevels
        {
            get { return _totalLevels; }
        }

        /// <summary>
        /// The dictionaries are created before LoadNextLevel because the rebuild writes into them;
        /// the first load starts without being awaited, so the window stays empty until the
        /// download and parse finish.
        /// </summary>
        public BonusLevelsLevelConfigDataManager(BonusLevelsGameDataManager gameManager)
        {
            _bonusLevelsGameDataManager = gameManager;
            _textConfigProvider = new PSTextConfigProvider<byte[]>($"https://content.example/config/BonusContent/Tuning{GetCurrentTuningCode()}/staging/v[RuntimeVersion]/",GetRemoteVersionForFile, GetCurrentTuningCode, OnConfigRefreshed);
            
            RuntimeWrapper.RegisterForRuntimeRefresh(OnRuntimeRefresh);
            _levelData = new Dictionary<int, BonusLevelConfigData>();
            _normalLevelMapping = new Dictionary<int, int>();
            LoadNextLevel();
        }

        // Returns Batch of levels for Group Mode
        public void LoadCurrentGroupLevelData(Action callback = null){
            LoadNextLevel(callback);
        }
        public void GetConfigDataForLevel(int level, int groupNum, Action<BaseLevelConfigData> callback){
            if(_levelData.ContainsKey(level))
            {
                callback?.Invoke(_levelData[level]);
            }
            else{
                //add group num here incase of multiple group levels load into memory
                LoadGroupData(level, 1, callback);
            }
        }

        /// <summary>
        /// After the reload the level may still be outside the window or the parse may have failed,
        /// and then the callback receives null.
        /// </summary>
        public async void LoadGroupData(int level,int groupNum ,Action<BaseLevelConfigData> callback){
            if(!_levelData.ContainsKey(level))
            {
                await LoadNextLevel();
            }
            _levelData.TryGetValue(level, out var levelConfig);
            callback?.Invoke(levelConfig);
        }

        public int GetCurrentContentIdLoaded()
        {
            return 0;
        }

        public bool CheckAndTryGroupConfigDownload(int groupId)
        {
            return _textConfigProvider.CheckForTextConfigUpdate(FILE_NAME, CLIENT_TUNING_VERSION);
        }
        
        /// <summary>
        /// Reads the "bcv" runtime value as dash-separated integers and uses the first, so "3-7"
        /// gives version 3; a missing or empty value, or an empty parsed list, gives LOCAL_VERSION
        /// (0).
        /// </summary>
        private int GetRemoteVersionForFile(string file)
        {
            string runtimeDataString = RuntimeWrapper.GetRuntimeValue<string>(RUNTIME_JSON_VERSION);
            if (!string.IsNullOrEmpty(runtimeDataString))
            {
                var runtimeVersions = PSUtil.ConvertStringToIntList(runtimeDataString, "-");
                return runtimeVersions.Count > 0 ? runtimeVersions[0] : LOCAL_VERSION;
            }

            return LOCAL_VERSION;
        }
        
        private int GetCurrentTuningCode()
        {
            return CLIENT_TUNING_VERSION;
        }
        
        /// <summary>
        /// A runtime refresh only checks for a newer file; any new data is handled by
        /// OnConfigRefreshed, the callback handed to the provider.
        /// </summary>
        private void OnRuntimeRefresh()
        {
            _textConfigProvider.CheckForTextConfigUpdate(FILE_NAME, CLIENT_TUNING_VERSION);
        }
        
        private void OnConfigRefreshed(string fileName, byte[] data)
        {
            var levelConfigData = ParseLevelData(data, 1);
            LoadNextLevelInternal(levelConfigData);
        }

        /// <summary>
        /// Decodes and then decrypts the bytes; an empty result is logged with weekId and returns
        /// null, and a failed deserialization logs an error and also returns null, which
        /// LoadNextLevelInternal treats as no change.
        /// </summary>
        private AllLevelsConfigData ParseLevelData(byte[] data, int weekId)
        {
            var encodedEncryptionKey = DataEncodingUtils.DecodeData (data, out var encodedKeyValuePair);
            var json = EncryptionUtil.DecryptData(encodedEncryptionKey, encodedKeyValuePair); 

            if (string.IsNullOrEmpty(json))
            {
                DataEncodingUtils.LogDecodingIssue(weekId.ToString(), GameplayModes.BonusLevel);
                return null;
            }
                
            AllLevelsConfigData allData = JsonConvert.DeserializeObject<AllLevelsConfigData>(json);
            if (allData == null) 
                Debug.LogError ("Json Parse failed for Chapter Wise Level config data");
            return allData;
        }
        
        /// <summary>
        /// Fetches the file, rebuilds the window and then runs the callback; the callback still
        /// runs when parsing fails and the window is left as it was.
        /// </summary>
        public async Task LoadNextLevel(Action callback = null)
        {
            byte[] data = await _textConfigProvider.GetTextConfig(FILE_NAME, CLIENT_TUNING_VERSION);
            var levelConfigData = ParseLevelData(data, 1); //Download for Bonus Level
            LoadNextLevelInternal(levelConfigData);
            callback?.Invoke();
        }

        private void LoadNextLevelInternal(AllLevelsConfigData bonusLevelConfigData)
        {
            // A null config leaves the current window untouched.
            if (bonusLevelConfigData == null)
                return;

            var currentNormalLevel = DependencyProvider.GetInstanceAsSingle<LevelManager>().GetTotalLevelsClearedForNormalChallengee();
            
            //Find the Bonus level corresponding current normal level
            var currentBonusLevel = 1;
            // currentBonusLevel becomes 1 plus the number of leading entries below the cleared
            // count; the scan stops at the first entry not below it, so LevelMapping is expected
            // in ascending order. With mapping [5, 12, 20, 30] and 13 levels cleared, the result
            // is 3.
            foreach (var mapidx in bonusLevelConfigData.LevelMapping)
            {
                if(mapidx >= currentNormalLevel)
                    break;
                
                currentBonusLevel++;
            }
            
            _levelData.Clear();
            _normalLevelMapping.Clear();
            // Levels beyond the shorter of the two lists have no pair and are never loaded.
            _totalLevels = Math.Min(bonusLevelConfigData.BonusLevelConfigData.Count, bonusLevelConfigData.LevelMapping.Count);
            
            // Continuing the example, levels 3 and 4 load and level 5 stops the loop, giving
            // _levelData keys {3, 4} and _normalLevelMapping {20 to 3, 30 to 4}; two bonus levels
            // mapped to the same normal level would make Add throw.
            for (int i = 0; i < PRELOADED_LEVEL_COUNT; i++)
            {
                int newLevel = currentBonusLevel + i;

                if (newLevel > bonusLevelConfigData.BonusLevelConfigData.Count || newLevel > bonusLevelConfigData.LevelMapping.Count)
                    break;
                
                _levelData.Add(newLevel, bonusLevelConfigData.BonusLevelConfigData[(int)newLevel-1]);
                _normalLevelMapping.Add(bonusLevelConfigData.LevelMapping[(int)newLevel-1],newLevel);
            }
        }

        /// <summary>
        /// True only when the normal level is a key in the loaded window and its bonus level is
        /// later than the last one played.
        /// </summary>
        public bool IsLevelEligibleToSurfaceBonusLevel(int currentNormalLevel, int lastPlayedBonusLevel)
        {
            if (_normalLevelMapping.ContainsKey(currentNormalLevel) && _normalLevelMapping[currentNormalLevel] > lastPlayedBonusLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the bonus level of the first mapping, in dictionary enumeration order, whose
        /// normal level is at or past normalLevel, or -1 when no entry in the window qualifies.
        /// </summary>
        public int GetNextBonusLevel(int normalLevel)
        {
            KeyValuePair<int, int> nextBonusLevelData = new KeyValuePair<int, int>(-1, -1);
            foreach (var mappingData in _normalLevelMapping)
            {
                if (mappingData.Key >= normalLevel)
                {
                    nextBonusLevelData = mappingData;
                    break;
                }
            }
            return nextBonusLevelData.Value;
        }
        
        /// <summary>
        /// Position of the bonus level among the loaded keys, or -1 when it is not loaded.
        /// </summary>
        public int GetIndexOfBonusLevel(int bonusLevel){
            return _levelData.Keys.ToList().IndexOf(bonusLevel);
        }
        
        
        /*
        * Following will be used for Team Triple Royale. 
        * NEVER USE THIS IN BONUS LEVEL 
        */
        public async Task LoadEntireConfig()
        {
            byte[] data = await _textConfigProvider.GetTextConfig(FILE_NAME, CLIENT_TUNING_VERSION);
            var bonusLevelConfigData = ParseLevelData(data, 1);
            if (bonusLevelConfigData == null)
                return;
            
            // Load all the data from start in team mode
            _levelData.Clear();
            _normalLevelMapping.Clear();
            _totalLevels = Math.Min(bonusLevelConfigData.BonusLevelConfigData.Count, bonusLevelConfigData.LevelMapping.Count);

            // Loads levels 1 to _totalLevels without regard to progress, so the maps hold the
            // whole file.
            for (int bonusLvlIndex = 1; bonusLvlIndex <= _totalLevels; bonusLvlIndex++)
            {
                int newLevel = bonusLvlIndex;

                if (newLevel > bonusLevelConfigData.BonusLevelConfigData.Count || newLevel > bonusLevelConfigData.LevelMapping.Count){
                    break;
                }
                
                _levelData.Add(newLevel, bonusLevelConfigData.BonusLevelConfigData[newLevel-1]);
                _normalLevelMapping.Add(bonusLevelConfigData.LevelMapping[newLevel-1],newLevel);
            }
        }
        
        public void Dispose()
        {
        }
    }
}
