/*
 * Loads and caches the level configs of one daily-challenge week at a time. Configs come from an
 * encoded, encrypted byte file named after the week through a PSTextConfigProvider whose version
 * comes from the "dcv" runtime value. GetConfigDataForLevel serves cached levels when the
 * requested week is already loaded; otherwise it loads that week and answers through the callback.
 * A runtime refresh asks the provider to check every week's file, nearby weeks first.
 */
using System;
using System.Collections.Generic;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.UtilityClasses;
using Newtonsoft.Json;
using UnityEngine;
using DataDownloader.ObsaRio;
using TripleRoyale.GameBoard;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class DailyChallengeLevelConfigDataManager : ILevelConfigDataManager
    {
        private const string FILE_NAME_FORMAT = "Week{0}ConfigData";

        private const int CLIENT_TUNING_VERSION = 1;
        private const int LOCAL_VERSION = 0;
        private const string RUNTIME_JSON_VERSION = "dcv";

        private readonly DailyChallengeDataManager _dailyChallengeDataManager;
        private readonly PSTextConfigProvider<byte[]> _textConfigProvider;
        Dictionary<int, DailyChallengeLevelConfigData> _levelData;
        /// <summary>
        /// Week number whose levels are in _levelData, 0 before any load.
        /// </summary>
        private int _weekDataLoaded;
        
        public DailyChallengeLevelConfigDataManager(DailyChallengeDataManager dailyChallengeDataManager)
        {
            _weekDataLoaded = 0;
            _dailyChallengeDataManager = dailyChallengeDataManager;
            _textConfigProvider = new PSTextConfigProvider<byte[]>($"https://content.example/ps_core_web/zenconnect/DCContent/Tuning{GetCurrentTuningCode()}/staging/v[RuntimeVersion]/", GetRemoteVersionForFile, GetCurrentTuningCode, null);
            // Registered for the object's lifetime so runtime changes trigger OnRuntimeRefresh.
            RuntimeWrapper.RegisterForRuntimeRefresh(OnRuntimeRefresh);
            _levelData = new Dictionary<int, DailyChallengeLevelConfigData>();
        }

        private void OnRuntimeRefresh()
        {
            int currentGroup = _dailyChallengeDataManager.GetCurrentGroup();
            int totalGroups = _dailyChallengeDataManager.GetTotalGroups();
            
            // Check one chapter behind and up to two chapters ahead first
            for (int chapterDelta = -1; chapterDelta < 3; chapterDelta++)
            {
                if (currentGroup + chapterDelta >= 1 && currentGroup + chapterDelta <= totalGroups)
                {
                    CheckAndTryGroupConfigDownload(currentGroup + chapterDelta);
                }
            }

            // Then every week from 1 is checked, so the nearby weeks are checked a second time.
            // The results are not used here.
            for (int i = 1; i <= totalGroups; i++)
            {
                CheckAndTryGroupConfigDownload(i);
            }
        }

        private int GetRemoteVersionForFile(string file)
        {
            // The runtime string is split on "-" into ints, and the second entry is the remote
            // version; for "3-5" that is 5. With no value or fewer than two entries, LOCAL_VERSION
            // (0) is used.
            string versionRuntimes = RuntimeWrapper.GetRuntimeValue<string>(RUNTIME_JSON_VERSION, null);
            if (!string.IsNullOrEmpty(versionRuntimes))
            {
                var versionList = PSUtil.ConvertStringToIntList(versionRuntimes, "-");
                if (versionList.Count > 1)
                {
                    return versionList[1];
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
            int currentWeek = _dailyChallengeDataManager.GetCurrentGroup();
            // Loads asynchronously, and the callback fires only after the week's data has been
            // parsed.
            LoadChapterLevels(currentWeek, callback);
        }

        private async void LoadChapterLevels(int weekId, Action callback)
        {
            String fileName = String.Format(FILE_NAME_FORMAT, weekId);
            // The file is always requested with LOCAL_VERSION, so any newer version is left to the
            // provider's own checks.
            byte[] data = await _textConfigProvider.GetTextConfig(fileName, LOCAL_VERSION);
            ParseLevelData(data, weekId);
            // The loaded week is recorded even when ParseLevelData returned early. Later requests
            // for this week then read whatever _levelData holds instead of reloading.
            _weekDataLoaded = weekId;
            callback?.Invoke();
        }

        private void ParseLevelData(byte[] data, int weekId)
        {
            // The raw bytes are decoded, which also yields the key, then decrypted with that key
            // into JSON text. An empty result is logged as a decoding issue and leaves the cache
            // untouched.
            var decodedData = EncryptionUtil.DecryptData(DataEncodingUtils.DecodeData(data, out var key), key);
            if (string.IsNullOrEmpty(decodedData))
            {
                DataEncodingUtils.LogDecodingIssue(weekId.ToString(), GameplayModes.DailyChallenge);
                return;
            }

            var weekData = JsonConvert.DeserializeObject<WeekWiseDailyChallengeLevelData>(decodedData);
            if (weekData == null)
            {
                Debug.LogError("Json Parse failed for Chapter Wise Level config data");
                return;
            }

            _levelData.Clear();
            for (int i = 1; i <= weekData.WeeklyDailyChallengeData.Count; i++)
            {
                // Level numbers are 1-based, so level i maps to list index i − 1. A list of 7
                // entries gives keys 1 through 7.
                _levelData.Add(i, weekData.WeeklyDailyChallengeData[i - 1]);
            }
        }

        public void GetConfigDataForLevel(int level, int groupNum, Action<BaseLevelConfigData> callback)
        {
            // A different week triggers a full reload, replacing the cached week.
            if (groupNum != _weekDataLoaded)
            {
                LoadGroupData(level, groupNum, callback);
            }
            else
            {
                // A level missing from the loaded week leaves the callback uninvoked and logs
                // nothing.
                if (_levelData.ContainsKey(level))
                {
                    callback?.Invoke(_levelData[level]);
                }
            }
        }

        public void LoadGroupData(int level, int chapterNum, Action<BaseLevelConfigData> callback)
        {
            // The cache is replaced before loading, so until the load completes any lookup finds
            // no levels.
            _levelData =new  Dictionary<int, DailyChallengeLevelConfigData>();
            LoadChapterLevels(chapterNum, () =>
            {
                if (_levelData.ContainsKey(level))
                {
                    callback?.Invoke(_levelData[level]);
                }
                else
                {
                    Debug.LogError("No Level Data found for level : " + level);

                }
            });
        }

        public int GetCurrentContentIdLoaded()
        {
            return LOCAL_VERSION;
        }

        public bool CheckAndTryGroupConfigDownload(int groupId)
        {
            String fileName = String.Format(FILE_NAME_FORMAT, $"{groupId}");
            // Returns the negation of the provider's update check for that week's file at
            // LOCAL_VERSION.
            return !_textConfigProvider.CheckForTextConfigUpdate(fileName, LOCAL_VERSION);
        }

        public void Dispose()
        {
        }
        
    }
}
