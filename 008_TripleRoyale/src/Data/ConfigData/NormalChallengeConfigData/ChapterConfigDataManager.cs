/*
 * Loads the chapter table for one content version and answers chapter and level lookups from it.
 * Initialize must run first. For new users it stores the variant chosen by the "chapter_content"
 * experiment, and it then reads back the stored variant as the version that names the file to
 * load. LoadChapterInfos fetches that file through the text config provider, deserializes it and
 * indexes the chapters by number in _chapterInfos. Every getter reads only that dictionary, so
 * each one needs LoadChapterInfos to have run. A lookup for an unknown chapter or level logs an
 * error and returns -1, or null for rewards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataDownloader.ObsaRio;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using Data.Persistence.PersistenceManagers;
using Managers;
using UnityEngine;

namespace Data.ConfigData.NormalChallengeConfigData
{
    public class ChapterConfigDataManager
    {
        /// <summary>
        /// The {0} slot takes the version read in Initialize, so version 3 asks for
        /// AllChaptersConfigData_v3.
        /// </summary>
        private const string ALL_CHAPTER_DATA_FILENAME = "AllChaptersConfigData_v{0}";
        /// <summary>
        /// Keyed by ChapterNumber and null until LoadChapterInfos runs, so any lookup made before
        /// that throws a NullReferenceException.
        /// </summary>
        private Dictionary<int, ChapterConfigData> _chapterInfos;

        private readonly PSTextConfigProvider<string> _textConfigProvider;
        private readonly GameStateManager _gameStateManager;
        private int _allChapterConfigVersion;
        private readonly LevelManager _levelManager;
        public ChapterConfigDataManager()
        {
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            
            // The remote version and client code callbacks both return 1, and the refresh callback
            // does nothing.
            _textConfigProvider = new PSTextConfigProvider<string>(string.Empty,
                GetRemoteVersion, GetClientCode, OnDataRefresh);
        }

        public void Initialize()
        {
            // Only new users get the variant written, so an existing user keeps the version stored
            // earlier even if the experiment now picks another variant.
            if (_levelManager.IsNewUser())
            {
                _gameStateManager.SetChapterContentExp(ExperimentWrapper.Instance.GetChosenVariant("chapter_content"));
            }

            // This read comes after the possible write, so a new user loads the variant just
            // stored.
            _allChapterConfigVersion = _gameStateManager.GetChapterContentExp();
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

        public async Task LoadChapterInfos()
        {
            var data =
                await _textConfigProvider.GetTextConfig(string.Format(ALL_CHAPTER_DATA_FILENAME, _allChapterConfigVersion.ToString()), 1);
            // A fresh dictionary replaces the old one on every call, so a reload drops all earlier
            // chapters. If parsing fails, the dictionary stays empty and GetChapterCount returns
            // 0.
            _chapterInfos = new Dictionary<int, ChapterConfigData>();
            var allChaptersConfigData = JsonConvert.DeserializeObject<AllChaptersConfigData>(data);
            if (allChaptersConfigData == null)
            {
                Debug.LogError("Json Parse failed for all chapter config data");
                return;
            }
            foreach (var chapterConfigData in allChaptersConfigData.ChaptersConfigData)
            {
                // Dictionary.Add throws on a repeated chapter number, which ends the loop and
                // keeps only the chapters added before it.
                _chapterInfos.Add(chapterConfigData.ChapterNumber, chapterConfigData);
            }
        }

        public int GetStartLevelForChapter(int currentChapter)
        {
            if (_chapterInfos.ContainsKey(currentChapter))
            {
                return _chapterInfos[currentChapter].StartLevel;
            }
            
            Debug.LogError("Chapter Not present in Chapter Info");
            return -1;
        }

        public int GetEndLevelForChapter(int currentChapter)
        {
            if (_chapterInfos.ContainsKey(currentChapter))
            {
                return _chapterInfos[currentChapter].EndLevel;
            }
            
            Debug.LogError("Chapter Not present in Chapter Info");
            return -1;
        }

        public int GetChapterForLevel(int getCurrentLevel)
        {
            // This is a linear scan with inclusive bounds. With chapter 1 covering levels 1-30 and
            // chapter 2 covering levels 31-80, level 31 returns 2 and level 81 returns -1. If
            // ranges overlap, the chapter the enumeration reaches first wins.
            foreach (var chapterInfo in _chapterInfos)
            {
                var startLevel = chapterInfo.Value.StartLevel;
                var endLevel = chapterInfo.Value.EndLevel;
                if (getCurrentLevel >= startLevel && getCurrentLevel <= endLevel)
                {
                    return chapterInfo.Value.ChapterNumber;
                }
            }
            Debug.LogError("This Level Number doesnt exist.");
            return -1;
        }

        public List<TripleRoyale.Reward.GameReward> GetRewardsForChapterCompletion(int chapterIndex)
        {
            if (_chapterInfos.ContainsKey(chapterIndex))
            {
                return _chapterInfos[chapterIndex].Rewards;
            }
            
            Debug.LogError("Chapter Not present in Chapter Info");
            return null;
        }

        public int GetChapterCount()
        {
            // Counts the loaded entries. The result is 0 after a failed parse, and callers treat
            // it as the highest chapter number.
            return _chapterInfos.Count;
        }
    }
}
