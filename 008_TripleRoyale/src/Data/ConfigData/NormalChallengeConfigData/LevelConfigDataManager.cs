/*
 * Keeps the level configurations for normal play, downloaded in sets of 50 levels. Each set lives
 * in one file named by content id and set number. The file is decoded, decrypted and parsed into
 * _levelData, keyed by global level number. The main entry is GetConfigDataForLevel. If the
 * content id has changed, it first reloads the chapter data through NormalChallengeDataManager. It
 * then loads the needed set when the content id or the set differs from what is held, and
 * otherwise answers from the cache. A runtime refresh checks for updates to set files from the
 * current set onward. Remote file versions come from a runtime list indexed by the client tuning
 * version.
 */
using System;
using System.Collections.Generic;
using DataDownloader.ObsaRio;
using Firebase;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using Data.ConfigData.BaseClasses;
using UnityEngine;
using Data.ConfigData.UtilityClasses;
using Data.Persistence.PersistenceManagers;
using TripleRoyale.GameBoard;

namespace Data.ConfigData.NormalChallengeConfigData
{
    public class LevelConfigData : Data.ConfigData.BaseClasses.BaseLevelConfigData
    {
        [JsonProperty("epsd")]
        public Dictionary<int, List<int>> EasyPresetToSeedsDict;

        public LevelConfigData()
        {
            // Starts empty, so JSON without an "epsd" key still yields an empty dictionary.
            EasyPresetToSeedsDict = new Dictionary<int, List<int>>();
            PopulationLogic = TilePopulationLogic.BottomUp;
        }
    }

    public class LevelConfigDataManager : ILevelConfigDataManager
    {
        /// <summary>
        /// {0} is the content id and {1} is the 1-based set number, so content 2, set 3 gives
        /// ContentId2Set3ConfigData.
        /// </summary>
        private const string LEVELS_SET_FILE_NAME_FORMAT = "ContentId{0}Set{1}ConfigData";
        private readonly NormalChallengeDataManager _normalChallengeDataManager;
		private readonly GameStateManager _gameStateManager;
        private readonly PSTextConfigProvider<byte[]> _textConfigProvider;
        private Dictionary<int, LevelConfigData> _levelData;
        /// <summary>
        /// The value 0 means no set has been loaded, since set numbers start at 1.
        /// </summary>
        private int _levelsSetLoaded;
        /// <summary>
        /// The value -1 differs from any real content id, so the first GetConfigDataForLevel call
        /// reloads and loads a set.
        /// </summary>
        private int _currentContentIdLoaded = -1;

        /// <summary>
        /// This value is both the tuning code and the index read from the "cv" runtime list.
        /// </summary>
        private const int CLIENT_TUNING_VERSION = 12;
        private const int LOCAL_VERSION = 0;

        private const string RUNTIME_JSON_VERSION = "cv";

        public LevelConfigDataManager(NormalChallengeDataManager normalChallengeDataManager)
        {
            _levelsSetLoaded = 0;
            _normalChallengeDataManager = normalChallengeDataManager;
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();

            _textConfigProvider = new PSTextConfigProvider<byte[]>(
                $"https://content.example/core_web/Content/Tuning{GetCurrentTuningCode()}/staging/v[RuntimeVersion]/",
                GetRemoteVersionForFile, GetCurrentTuningCode);

            // Registered for the lifetime of this object, so every runtime refresh triggers the
            // update checks in OnRuntimeRefresh.
            RuntimeWrapper.RegisterForRuntimeRefresh(OnRuntimeRefresh);
            _levelData = new Dictionary<int, LevelConfigData>();
        }

        private void OnRuntimeRefresh()
        {
            var setsToCheck = 3;
            var setsToTry = 3;
                        
            var lastDownloadedSet = _normalChallengeDataManager.GetCurrentSet();
            var totalSets = _normalChallengeDataManager.GetTotalSets();
            var loopMax = setsToTry;
            // The inner bound becomes the total set count, and setsToTry no longer has any effect.
            loopMax = totalSets;
            // The outer index fills the content id slot, so content ids 0, 1 and 2 are checked.
            // For example, with current set 2 and 4 sets in total, j runs from 0 to 3 and checks
            // sets 2, 3 and 4, while set 5 is skipped because it exceeds 4.
            for (var i = 0; i < setsToCheck; i++)
            {
                for (var j = 0; j < loopMax; j++)
                {
                    if (lastDownloadedSet + j <= totalSets)
                    {
                        _textConfigProvider.CheckForTextConfigUpdate(string.Format(LEVELS_SET_FILE_NAME_FORMAT, i, lastDownloadedSet + j), LOCAL_VERSION);
                    }
                }
            }
        }

        private int GetRemoteVersionForFile(string file)
        {
            // The value is a dash-separated list of integers, and the entry at index 12 is the
            // version. For example, "3-5" has only two entries and gives LOCAL_VERSION, which is
            // 0. An empty or missing value also gives 0.
            var jsonVersions = RuntimeWrapper.GetRuntimeValue<string>(RUNTIME_JSON_VERSION);
            if (!string.IsNullOrEmpty(jsonVersions))
            {
                var jsonVersionList = PSUtil.ConvertStringToIntList(jsonVersions, "-");
                if (jsonVersionList.Count > CLIENT_TUNING_VERSION)
                {
                    return jsonVersionList[CLIENT_TUNING_VERSION];
                }
            }

            return LOCAL_VERSION;
        }

        private int GetCurrentTuningCode()
        {
            return CLIENT_TUNING_VERSION;
        }
        
        public void LoadCurrentGroupLevelData(Action callback = null)
        {
            // Level 120 maps to set 3, which covers levels 101-150.
            var setNum = _normalChallengeDataManager.GetLevelSetForLevel(_normalChallengeDataManager.GetCurrentLevel());
            LoadChapterLevels(setNum, callback);
        }

        private async void LoadChapterLevels(int setNum, Action callback = null)
        {
            var contentId = _gameStateManager.GetCurrentContentId();
            // Recorded before the await, so a concurrent GetConfigDataForLevel already sees this
            // content id as loaded while the file is still downloading.
            SetCurrentContentIdLoaded(contentId);
            var filename = string.Format(LEVELS_SET_FILE_NAME_FORMAT, contentId, setNum);
            var data = await _textConfigProvider.GetTextConfig(filename, LOCAL_VERSION);
            ParseLevelData(data, setNum);
            // Set even when ParseLevelData returned early, so later requests for this set take the
            // cache path and find no entry.
            _levelsSetLoaded = setNum;

            if (callback != null)
            {
                callback();
            }
        }

        private void ParseLevelData(byte[] data, int setNum)
        {
            KeyValuePair<byte[], byte[]> pair;
            // DecodeData splits the raw bytes into the payload and the key pair that DecryptData
            // needs. An empty result is logged as a decoding issue and leaves _levelData
            // untouched.
            var decodedDataString =
                EncryptionUtil.DecryptData(DataEncodingUtils.DecodeData(data, out pair), pair);
            
            if (string.IsNullOrEmpty(decodedDataString))
            {
                DataEncodingUtils.LogDecodingIssue(setNum.ToString(), GameplayModes.NormalGamePlay);
                return;
            }
            
            var chapterConfigData = JsonConvert.DeserializeObject<SetWiseLevelData>(decodedDataString);
            if (chapterConfigData == null)
            {
                Debug.LogError("Json Parse failed for Chapter Wise Level config data");
                return;
            }
            
            // Set 3 gives levels 101-150. The list entry at index i belongs to level startLevel +
            // i. Entries beyond 50 are ignored, and a shorter list leaves the later levels without
            // data.
            var startLevel = (setNum - 1) * 50 + 1;
            var endLevel = setNum * 50;
            for (var levelNumber = startLevel; levelNumber <= endLevel; levelNumber++)
            {
                if (levelNumber - startLevel < chapterConfigData.SetLevelsData.Count)
                {
                    // An entry already present for the level is replaced, as when the same set
                    // is loaded again.
                    _levelData[levelNumber] = chapterConfigData.SetLevelsData[levelNumber - startLevel];
                }
            }
        }

        public async void GetConfigDataForLevel(int level, int chapterRequired, Action<BaseLevelConfigData> callback)
        {
            int latestContentId = _gameStateManager.GetCurrentContentId();
            
            //ContentId changed, means all data is invalid now. Need to reload all data
            if (GetCurrentContentIdLoaded() != latestContentId)
            {
                // ReloadAllGroupData reruns NormalChallengeDataManager.Initialize but does not
                // touch _currentContentIdLoaded. The check below therefore still differs and sends
                // the request to LoadGroupData.
                await _normalChallengeDataManager.ReloadAllGroupData();   
            }
            
            if (GetCurrentContentIdLoaded() != latestContentId || _levelsSetLoaded != _normalChallengeDataManager.GetLevelSetForLevel(level))
            {
                LoadGroupData(level, chapterRequired, callback);
            }
            else
            {
                // On a cache hit with no entry for the level, the callback is never invoked.
                if (_levelData.ContainsKey(level))
                {
                    callback?.Invoke(_levelData[level]);
                }
            }
        }
        
        public void LoadGroupData(int level, int chapterNum, Action<BaseLevelConfigData> callback)
        {
            var setNum = _normalChallengeDataManager.GetLevelSetForLevel(level);
            // Cleared before loading, so only the requested set's levels remain afterwards.
            _levelData = new Dictionary<int, LevelConfigData>();
            LoadChapterLevels(setNum, () =>
            {
                if (_levelData.ContainsKey(level))
                {
                    callback?.Invoke(_levelData[level]);
                    return;
                }

                // When the loaded set lacks the level, the exception is only logged to Crashlytics
                // and the Unity console, and the callback is not invoked.
                var exception = new Exception("No Level Data found for level : " + level);
                FirebaseCrashlyticsManager.LogException(exception);
                Debug.LogException(exception);
            });
        }

        private void SetCurrentContentIdLoaded(int contentId)
        {
            _currentContentIdLoaded = contentId;
        }
        
        public int GetCurrentContentIdLoaded()
        {
            return _currentContentIdLoaded;
        }

        public bool CheckAndTryGroupConfigDownload(int setNum)
        {
            var contentId = _gameStateManager.GetCurrentContentId();
            var filename = string.Format(LEVELS_SET_FILE_NAME_FORMAT, contentId, setNum);
            // Uses the current content id from game state, which can differ from the content id of
            // the set currently loaded.
            return _textConfigProvider.CheckForTextConfigUpdate(filename, LOCAL_VERSION);
        }

        public void Dispose()
        {
        }
    }
}
