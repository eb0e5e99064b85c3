/*
 * Reads the list of daily-challenge weeks from the "AllDailyChallengeConfigData" text config and
 * indexes it by week number. DailyChallengeDataManager calls LoadWeekInfos during its Initialize
 * and then asks it for week counts, day ranges and per-day rewards. Every week spans days 1 to 7,
 * whatever its config holds.
 */
using System.Collections.Generic;
using TripleRoyale.Reward;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using DataDownloader.ObsaRio;
using Newtonsoft.Json;
using UnityEngine;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class WeekConfigDataManager
    {
        private const string FILENAME = "AllDailyChallengeConfigData";

        private readonly Dictionary<int, WeekConfigData> _weeksInfo;

        private readonly PSTextConfigProvider<string> _textConfigProvider;

        public WeekConfigDataManager()
        {
            _weeksInfo = new Dictionary<int, WeekConfigData>();
            // Remote version and client code are both fixed at 1.
            _textConfigProvider = new PSTextConfigProvider<string>(string.Empty, GetRemoteVersion, GetClientCode, OnDataRefresh);
        }

        public WeekConfigData GetWeekConfigDataForWeek(int weekNum)
        {
            // Unknown weeks, such as the one past the last configured week, yield null instead of
            // throwing.
            if (_weeksInfo.ContainsKey(weekNum))
            {
                return _weeksInfo[weekNum];
            }

            return null;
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

        public async Task LoadWeekInfos()
        {
            string data = await _textConfigProvider.GetTextConfig(FILENAME, 1);
            var allWeekConfigData = JsonConvert.DeserializeObject<AllDailyChallengeConfigData>(data);
            if (allWeekConfigData == null)
            {
                Debug.LogError("Json Parse failed for all chapter config data");
                return;
            }

            // Weeks are keyed by their own WeekNumber, so list order does not matter. A duplicate
            // number makes Dictionary.Add throw partway through the load.
            foreach (var weekConfigData in allWeekConfigData.WeeksConfigData)
            {
                _weeksInfo.Add(weekConfigData.WeekNumber, weekConfigData);
            }
        }

        public int GetStartLevelForWeek(int currentChapter)
        {
            return 1;
        }
        
        public int GetEndLevelForWeek(int currentChapter)
        {
            return 7;
        }

        public List<GameReward> GetRewardsForLevelCompletion(int chapterIndex, int levelIndex)
        {
            // An unknown week logs an error and returns null, while a known week with no rewards
            // for that day returns an empty list.
            if (_weeksInfo.ContainsKey(chapterIndex))
            {
                if (_weeksInfo[chapterIndex].Rewards.ContainsKey(levelIndex))
                {
                    return _weeksInfo[chapterIndex].Rewards[levelIndex];
                }

                return new List<GameReward>();
            }

            Debug.LogError("Chapter Not present in Chapter Info");
            return null;
        }

        public int GetChapterCount()
        {
            // The count of loaded weeks, which is 0 until LoadWeekInfos finishes successfully.
            return _weeksInfo.Count;
        }
    }
}
