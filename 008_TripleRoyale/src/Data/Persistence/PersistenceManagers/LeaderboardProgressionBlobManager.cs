/*
 * Keeps the player's leaderboard progress in an AllLeaderboardProgressionData object handed in
 * through SetContent, and reads and edits it per leaderboard through a map keyed by leaderboard id
 * string. Until SetContent has supplied a non-null object, every public method other than the
 * constructor, SetContent, IsContentLoaded, ContentUpdate and Dispose logs an error and either
 * returns a fallback (false, 0, null, -1, bucket C or the Preparation state) or does nothing. Most
 * per-id methods first check that the id exists and log a warning when it does not. Each
 * successful write ends with ContentUpdate, which asks the game object to save the data, while
 * reads never request a save.
 */
using System.Collections.Generic;
using System.Linq;
using Data.Persistence.Blob.BlobData.Player;
using DataManagers.DataPersistence;
using TripleRoyale.Leaderboard;
using UnityEngine;

namespace Data.Persistence.PersistenceManagers
{
    public class LeaderboardProgressionBlobManager : IDataPersistenceManager
    {
        private const string TAG = "[LeaderBoardProgressionBlobManager]";

        private readonly Game _gameManager;
        /// <summary>
        /// Null until SetContent runs; IsContentLoaded reports exactly this, and every accessor
        /// below gates on it.
        /// </summary>
        private AllLeaderboardProgressionData _leaderboardProgressionData;

        /// <summary>
        /// The game object is kept only so ContentUpdate can call RequestDataSave on it.
        /// </summary>
        public LeaderboardProgressionBlobManager(Game game)
        {
            _gameManager = game;
        }

        /// <inheritdoc />
        public void SetContent(params object[] arguments)
        {
            // Only the first argument is used and cast; extra arguments are ignored, an empty
            // array throws IndexOutOfRangeException, an argument of another type makes the cast
            // throw, and null leaves the manager unloaded.
            _leaderboardProgressionData = (AllLeaderboardProgressionData)arguments[0];
        }

        /// <inheritdoc />
        public bool IsContentLoaded()
        {
            return _leaderboardProgressionData != null;
        }

        /// <inheritdoc />
        public void ContentUpdate()
        {
            // Called after every mutation below; it only requests a save from the game object, so
            // when and how the data is written is decided there.
            _gameManager.RequestDataSave();
        }

        public bool IsLeaderBoardPresent(string leaderBoardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return false;
            }

            // Lets callers confirm an id before calling GetLeaderboardBuckedId or
            // GetLeaderScoreForLeaderboardId, which index the map without checking it first.
            return _leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId);
        }

        public Dictionary<string, LeaderboardProgressionData> GetAllLeaderBoardProgressionData()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return null;
            }

            // Edits a caller makes to the returned dictionary do not pass through ContentUpdate,
            // so this class requests no save for them.
            return _leaderboardProgressionData.LeaderBoardProgressionDataMap;
        }

        public void AddNewLeaderBoardData(string leaderBoardId, LeaderboardProgressionData leaderboardProgressionData)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            // An existing id is never overwritten: the duplicate is rejected with a warning and no
            // save is requested.
            if (_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"A leaderboard with {leaderBoardId} already exists.");
                return;
            }

            _leaderboardProgressionData.LeaderBoardProgressionDataMap.Add(leaderBoardId, leaderboardProgressionData);
            ContentUpdate();
        }

        public void RemoveLeaderBoardData(string leaderBoardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            // Removing an unknown id does nothing beyond the warning, so repeating a removal
            // changes nothing and requests no save.
            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return;
            }

            _leaderboardProgressionData.LeaderBoardProgressionDataMap.Remove(leaderBoardId);
            ContentUpdate();
        }

        public void UpdateLeaderBoardScore(string leaderBoardId, long score)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return;
            }

            // Replaces the stored score rather than adding to it; for example a stored 120 and a
            // call with 90 leaves 90.
            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId].Score = score;
            ContentUpdate();
        }

        public int GetLeaderboardSessionDays(string leaderboardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return 0;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderboardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderboardId} does not exist.");
                // A missing id gives 0, the same result as a leaderboard that has zero session
                // days.
                return 0;
            }

            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].SessionDays;
        }

        public void IncrementLeaderBoardSessionDays(string leaderboardId, int currentDayOfYear)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderboardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderboardId} does not exist.");
                return;
            }

            // Bumps the session-day count and records the given day under one save; for example
            // SessionDays 2 with currentDayOfYear 45 becomes SessionDays 3 and CurrentDay 45. The
            // method does not compare the day with the stored CurrentDay, so two calls on the same
            // day count two days.
            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].SessionDays++;
            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].CurrentDay = currentDayOfYear;
            ContentUpdate();
        }

        public int GetLeaderboardPuzzleView(string leaderboardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return 0;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderboardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderboardId} does not exist.");
                return 0;
            }

            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].PuzzleViews;
        }

        public void UpdateLeaderBoardPuzzleView(string leaderboardId, int puzzleViewChange)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderboardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderboardId} does not exist.");
                return;
            }

            // Adds a signed change: 5 views with puzzleViewChange -1 gives 4, and no check keeps
            // the total from going below zero.
            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].PuzzleViews += puzzleViewChange;
            ContentUpdate();
        }

        public void UpdateLeaderBoardBucketId(string leaderBoardId, LeaderboardBuckets leaderboardBucketId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return;
            }

            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId].BucketId = leaderboardBucketId;
            ContentUpdate();
        }

        public LeaderboardBuckets GetLeaderboardBuckedId(string leaderBoardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                // Bucket C is returned here only because content is unloaded; a missing id is not
                // handled by this method.
                return LeaderboardBuckets.C;
            }

            // Unlike most per-id lookups there is no existence check, so the id must already be
            // present (see IsLeaderBoardPresent); otherwise the dictionary indexer throws
            // KeyNotFoundException instead of returning a fallback.
            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId].BucketId;
        }

        public void UpdateLeaderBoardState(string leaderBoardId, LeaderboardState leaderboardState)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return;
            }

            // Overwrites the state of this one leaderboard; GetLeaderboardProgressionDataForState
            // later searches the map by this value.
            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId].LeaderBoardState =
                leaderboardState;
            ContentUpdate();
        }

        public void AddPlayerToPlayersList(string leaderBoardId, List<LeaderboardPlayerData> playerData)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return;
            }

            // Appends each entry in the order given without comparing PlayerId against existing
            // entries, so adding the same player twice stores two entries; an empty list still
            // requests a save.
            foreach (LeaderboardPlayerData data in playerData)
            {
                _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId].PlayersList.Add(data);
            }

            ContentUpdate();
        }

        public void UpdatePlayerScores(string leaderBoardId, Dictionary<string, long> playerScoreMap)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return;
            }

            // Works on a copy of the player list so entries can be replaced by index before the
            // stored list is swapped out.
            List<LeaderboardPlayerData> playersDataList = _leaderboardProgressionData.
                                                          LeaderBoardProgressionDataMap[leaderBoardId].PlayersList.
                                                          ToList();

            for (int i = 0; i < playersDataList.Count; i++)
            {
                LeaderboardPlayerData tempPlayerData = playersDataList[i];
                // Players absent from playerScoreMap keep their score, and ids in the map with no
                // matching player are ignored; for example list A:10, B:20 with map B:35, C:5 ends
                // as A:10, B:35.
                if (playerScoreMap.ContainsKey(tempPlayerData.PlayerId))
                {
                    tempPlayerData.PlayerScore = playerScoreMap[tempPlayerData.PlayerId];
                    // Writing the edited entry back by index keeps the update even if
                    // LeaderboardPlayerData is a value type, where tempPlayerData would be a
                    // separate copy.
                    playersDataList[i] = tempPlayerData;
                }
            }

            // The stored PlayersList becomes a new list built from the updated copy, with players
            // in their original order.
            _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId].PlayersList =
                new List<LeaderboardPlayerData>(playersDataList);
            ContentUpdate();
        }

        public LeaderboardProgressionData GetLeaderBoardProgressionData(string leaderBoardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return null;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderBoardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderBoardId} does not exist.");
                return null;
            }

            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderBoardId];
        }

        public LeaderboardProgressionData GetLeaderboardProgressionDataForState(LeaderboardState leaderboardState)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return null;
            }

            // Returns the first entry whose state matches, in the dictionary's enumeration order,
            // so when several leaderboards share a state this method does not fix which one comes
            // back; null means none match.
            foreach (string key in _leaderboardProgressionData.LeaderBoardProgressionDataMap.Keys)
            {
                if (_leaderboardProgressionData.LeaderBoardProgressionDataMap[key].LeaderBoardState == leaderboardState)
                {
                    return _leaderboardProgressionData.LeaderBoardProgressionDataMap[key];
                }
            }

            return null;
        }

        public long GetLeaderScoreForLeaderboardId(string leaderboardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return 0;
            }

            // Like GetLeaderboardBuckedId, this indexes the map without an existence check, so an
            // unknown id throws rather than returning 0.
            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].Score;
        }

        public bool IsLeaderboardNameEntered()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return false;
            }

            // The name-entered flag lives on the whole progression data, not on any single
            // leaderboard.
            return _leaderboardProgressionData.HasPlayerEnteredName;
        }

        public void SetLeaderboardNameEntered()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            // Only ever sets the flag to true; nothing in this class clears it.
            _leaderboardProgressionData.HasPlayerEnteredName = true;
            ContentUpdate();
        }

        public List<LeaderboardPlayerData> GetLeaderboardPlayerData(string leaderboardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return null;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderboardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderboardId} does not exist.");
                return null;
            }

            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].PlayersList;
        }

        public LeaderboardState GetLeaderboardState(string leaderboardId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return LeaderboardState.Preparation;
            }

            if (!_leaderboardProgressionData.LeaderBoardProgressionDataMap.ContainsKey(leaderboardId))
            {
                Debug.LogWarning($"Leaderboard with {leaderboardId} does not exist.");
                // Preparation is returned both for unloaded content and for a missing id, so
                // callers cannot tell those cases from a real Preparation state by the result
                // alone.
                return LeaderboardState.Preparation;
            }

            return _leaderboardProgressionData.LeaderBoardProgressionDataMap[leaderboardId].LeaderBoardState;
        }

        public int GetLastSavedRank()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                // -1 is the fallback used only when content is not loaded.
                return -1;
            }

            return _leaderboardProgressionData.LastSavedRank;
        }

        public void SetLastSavedRank(int lastSavedRank)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError("[LeaderBoardProgressionBlobManager] content is not loaded");
                return;
            }

            // Stores the rank exactly as given, with no range check, and then requests a save.
            _leaderboardProgressionData.LastSavedRank = lastSavedRank;
            ContentUpdate();
        }

        /// <summary>
        /// Holds no resources of its own, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

}
