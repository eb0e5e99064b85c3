/*
 * Loads the leaderboard event configuration and answers queries over it. The constructor builds a
 * text config provider for a remote location and tells it whether a remote fetch is allowed, based
 * on a one-day cooldown since the last saved fetch. When the provider completes a file,
 * OnFileDownloadComplete restructures and parses it, writes it, saves the fetch time and raises
 * OnNewConfigFetched. FetchLeaderConfig instead asks the provider for the file's text on demand.
 * Both paths replace _leaderboardConfigData, which the lookup methods read and which must be set
 * before they are called.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Data.Download.ObsaRio;
using UnityEngine;

namespace Data.LeaderBoard
{
    public class LeaderboardGlobalConfigManager : IDisposable
    {
        private LeaderboardGlobalConfigData _leaderboardConfigData;
        
        private const string LAST_FETCH_TIMESTAMP_PLAYER_PREF_KEY = "lcfts";
        private const int CONFIG_FETCH_COOLDOWN_DAYS = 1;
        private const string LEADERBOARD_FILE_NAME = "config.json";
        public Action<LeaderboardGlobalConfigData> OnNewConfigFetched;
        
        private readonly PSUntrackedTextConfigProvider<string> _textConfigProvider;
        private readonly LeaderboardConfigRestructureHelper _configRestructureHelper;

        public LeaderboardGlobalConfigManager()
        {
            _configRestructureHelper = new LeaderboardConfigRestructureHelper();
            _textConfigProvider = new PSUntrackedTextConfigProvider<string>("https://game-configs.example/misc_web_server/configs/staging/events/26/3fb25332-d03f-4d15-7e5c-c3a98384241a/", IsRemoteConfigFetchEligible(), false, OnFileDownloadComplete);
        }

        /// <summary>
        /// Evaluated once, in the constructor. With no saved timestamp, the default 0 is compared
        /// with now, which gives a large difference, so a first run is eligible.
        /// </summary>
        private bool IsRemoteConfigFetchEligible()
        {
            return PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), (long)GetLastConfigFetchedTimeStamp(),false) >= CONFIG_FETCH_COOLDOWN_DAYS;
        }
        
        /// <summary>
        /// Returns null and keeps the cached data when the text is null or empty. Otherwise the
        /// parsed result replaces the cached data.
        /// </summary>
        public async Task<LeaderboardGlobalConfigData> FetchLeaderConfig()
        {
            string fileData = await _textConfigProvider.GetTextConfig(LEADERBOARD_FILE_NAME);
            
            if (string.IsNullOrEmpty(fileData))
            {
                return null;
            }
            
            _leaderboardConfigData = ParseLeaderBoardConfigData(fileData);
            return _leaderboardConfigData;
        }

        /// <summary>
        /// The first entry whose EventId matches wins. Returns null when none matches.
        /// </summary>
        public IndividualLeaderboardConfigData FindConfigDataById(string leaderBoardID)
        {
            foreach(var leaderboardDetails in  _leaderboardConfigData.AllLeaderConfigData)
            {
                if(leaderboardDetails.EventId.Equals(leaderBoardID))
                {
                    return leaderboardDetails;
                }
            }
            return null;
        }

        public LeaderboardGlobalConfigData GetLeaderConfigData()
        {
            return _leaderboardConfigData;
        }

        /// <summary>
        /// It takes all the leader boardConfigs and chooses the nearest upcoming start time after the threshold
        /// </summary>
        public long ComputeNextLeaderboardStartTime(long timeStampThreshold)
        {
            // Only start times strictly after the threshold count. With starts 100, 250 and 400
            // and a threshold of 200, it returns 250. With a threshold of 400 none qualify, and
            // long.MaxValue comes back.
            long earlistAvailableBaseConfigStart = long.MaxValue;
            
            foreach (var individualLeaderboardConfigData in _leaderboardConfigData.AllLeaderConfigData)
            {
                if (individualLeaderboardConfigData.StartTime > timeStampThreshold && earlistAvailableBaseConfigStart > individualLeaderboardConfigData.StartTime)
                {
                    earlistAvailableBaseConfigStart = individualLeaderboardConfigData.StartTime;
                }
            }

            return earlistAvailableBaseConfigStart;
        }
        /// <summary>
        /// The data is restructured before both parsing and writing, so the written file holds the
        /// restructured text. If restructuring or parsing throws, the timestamp is not saved, and
        /// the next construction stays eligible to fetch.
        /// </summary>
        private void OnFileDownloadComplete(string filename, string data)
        {
            Track.TrackCounter("leaderboard", "", "", "config", "success", "", "", "", "", "");
            data = _configRestructureHelper.RestructureJsonData(data);
            _leaderboardConfigData = ParseLeaderBoardConfigData(data);
            PSUtil.WriteTextToFileAsync<string>(filename, data);
            SetLastConfigFetchedTimeStamp();
            OnNewConfigFetched?.Invoke(_leaderboardConfigData);
        }

        private LeaderboardGlobalConfigData ParseLeaderBoardConfigData(string data)
        {
            var leaderBoardconfigData = JsonConvert.DeserializeObject<LeaderboardGlobalConfigData>(data);
            return leaderBoardconfigData;
        }
        
        /// <summary>
        /// PlayerPrefs stores the timestamp as a float, so it keeps only about seven significant
        /// digits before the caller casts it to long.
        /// </summary>
        private float GetLastConfigFetchedTimeStamp()
        {
            return PlayerPrefs.GetFloat(LAST_FETCH_TIMESTAMP_PLAYER_PREF_KEY, 0);
        }

        private void SetLastConfigFetchedTimeStamp()
        {
            PlayerPrefs.SetFloat(LAST_FETCH_TIMESTAMP_PLAYER_PREF_KEY, PSUtil.GetCurrentTimestamp());
        }


        public void Dispose()
        {
        }
    }
}
