/*
 * Holds the player's saved leaderboard state: a map from string key to the progress of one
 * leaderboard, a name-entered flag and the last saved rank. Each LeaderboardProgressionData keeps
 * state, bucket, score, expiry and a list of LeaderboardPlayerData rows. Those rows can be built
 * from an underscore-joined string. They sort by score from highest down, with the local player
 * placed first among equal scores.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObsaRio;
using TripleRoyale.Leaderboard;

namespace Data.Persistence.Blob.BlobData.Player
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AllLeaderboardProgressionData
    {       
        [JsonProperty("lcd")]
        public Dictionary<string, LeaderboardProgressionData> LeaderBoardProgressionDataMap { get; set; }
        [JsonProperty("lbn")]
        public bool HasPlayerEnteredName { get; set; }
        
        [JsonProperty("cr")]
        public int LastSavedRank { get; set; }

        public AllLeaderboardProgressionData()
        {
            LeaderBoardProgressionDataMap = new Dictionary<string, LeaderboardProgressionData>();
        }
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LeaderboardProgressionData
    {
        [JsonProperty("lid")]
        public string LeaderBoardId;
        [JsonProperty("lbs")]
        public LeaderboardState LeaderBoardState;
        [JsonProperty("cd")]
        public int CurrentDay;
        [JsonProperty("sd")]
        public int SessionDays;
        [JsonProperty("pv")]
        public int PuzzleViews;
        [JsonProperty("bi")]
        public LeaderboardBuckets BucketId;
        [JsonProperty("sc")]
        public long Score;
        [JsonProperty("pl")]
        public List<LeaderboardPlayerData> PlayersList;
        [JsonProperty("exd")]
        public long ExpiryTimeStamp;

        public LeaderboardProgressionData()
        {
            PlayersList = new List<LeaderboardPlayerData>();
            BucketId = LeaderboardBuckets.C;
            SessionDays = 1;
            // Runs at construction, so this value only survives a load when the JSON has no cd
            // entry.
            CurrentDay = PSUtil.GetCurrentDayOfYear();
        }
    }
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LeaderboardPlayerData: System.IComparable
    {
        [JsonProperty("pn")]
        public string PlayerName;
        [JsonProperty("pi")]
        public string PlayerId;
        [JsonProperty("ps")]
        public long PlayerScore;

        public LeaderboardPlayerData()
        {
        }

        public LeaderboardPlayerData(string playerString)
        {
            // Expects id_score_name: "p1_250_Ann" gives id p1, score 250 and name Ann. A score
            // that fails to parse leaves 0, fewer than three parts throw, and any text after a
            // third underscore is dropped.
            string[] playerArray = playerString.Split("_");
            PlayerId = playerArray[0];
            long.TryParse(playerArray[1], out PlayerScore);
            PlayerName = playerArray[2];
        }

        public int CompareTo(object leaderboardPlayerData)
        {
            var leaderboardPlayerDataToCompare = (LeaderboardPlayerData) leaderboardPlayerData;
            // Equal scores never return 0. The local player, matched by id from the
            // GameStateManager, comes first, and any other player is placed after the one it is
            // compared with.
            if (leaderboardPlayerDataToCompare.PlayerScore == PlayerScore)
            {
                var gameStateManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<Data.Persistence.PersistenceManagers.GameStateManager>();
                if (gameStateManager!=null && PlayerId.Equals(gameStateManager.GetPlayerId()))
                {
                    return -1;
                }
                return 1;
            }
            // Compares the other score to this one, so higher scores sort first. This 100 against
            // other 200 gives 200.CompareTo(100) = 1, so this goes after.
            return leaderboardPlayerDataToCompare.PlayerScore.CompareTo(PlayerScore);
        }
    }
}
