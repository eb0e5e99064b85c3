/*
 * Keeps the player's score and rank for one live leaderboard event. The constructor loads the
 * persisted total score and rank, subscribes to tile match and level win signals and to the
 * leaderboard manager's score fetch callback, and reports a status event. While a level is played,
 * event star matches build up a per-level score. A level win adds that score to the total, saves
 * it, recomputes the rank and reports the changes. The two public properties raise PropertyChanged
 * only when their value changes, which drives the star counter UI, and Dispose removes every
 * subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Data.LeaderBoard;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.IdleGameBehaviour;
using TripleRoyale.Reward;
using TripleRoyale.Tile;

namespace TripleRoyale.Leaderboard.ActiveLeaderboard
{
    public class LiveLeaderboardManager : INotifyPropertyChanged, IDisposable
    {
        #region Properties

        public int CurrentRank
        {
            get => _currentRank;
            private set
            {
                // Equal values raise no notification, so listeners see only real rank changes.
                if (_currentRank != value)
                {
                    _currentRank = value;
                    OnPropertyChanged(nameof(CurrentRank));
                }
            }
        }
        #endregion
        
        public int CurrentLevelLeaderboardScore
        {
            get => _currentLevelLeaderboardScore;

            private set
            {
                if (_currentLevelLeaderboardScore != value)
                {
                    _currentLevelLeaderboardScore = value;
                    OnPropertyChanged(nameof(CurrentLevelLeaderboardScore));
                }
            }
        }
        private readonly SignalBus.SignalBus _signalBus;

        private LeaderboardState _leaderboardState;
        
        private string _liveLeaderBoardId;

        private IndividualLeaderboardConfigData _individualLeaderboardConfigData;
        
        private LeaderboardProgressionBlobManager _leaderboardProgressionBlobManager;
        
        private IndividualLeaderboardConfigData _leaderBoardConfigData;
        
        private LeaderboardManager _leaderboardManager;
        
        private long _totalLeaderboardScore;
        
        private int _currentLevelLeaderboardScore;
        
        private int _currentRank;
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public LiveLeaderboardManager(LeaderboardManager leaderboardManager, LeaderboardProgressionBlobManager leaderboardProgressionBlobManager, string leaderboardId, IndividualLeaderboardConfigData individualLeaderboardConfigData)
        {
            Initialize(leaderboardManager, leaderboardProgressionBlobManager, leaderboardId, individualLeaderboardConfigData);
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalTileMatched>(TileMatchScoreUpdate);
            _signalBus.Register<SignalLevelWon>(LevelWonScoreUpdate);
            _currentLevelLeaderboardScore = 0;
            leaderboardManager.RegisterForLeaderboardScoreFetch(UpdateLeaderboardRank);
            // Tracked after Initialize, so the bucket, total score and rank in the report are
            // already loaded.
            Track.TrackCounter("leaderboard", _liveLeaderBoardId, _leaderboardProgressionBlobManager.GetLeaderboardBuckedId(_liveLeaderBoardId).ToString(), "status", _totalLeaderboardScore.ToString(), "", CurrentRank.ToString(), "", "", "");
        }

        public void Initialize(LeaderboardManager leaderboardManager, LeaderboardProgressionBlobManager leaderboardProgressionBlobManager, string leaderboardId, IndividualLeaderboardConfigData individualLeaderboardConfigData)
        {
            _leaderboardManager = leaderboardManager;
            _liveLeaderBoardId = leaderboardId;
            _individualLeaderboardConfigData = individualLeaderboardConfigData;
            _leaderboardProgressionBlobManager = leaderboardProgressionBlobManager;
            _totalLeaderboardScore = _leaderboardProgressionBlobManager.GetLeaderScoreForLeaderboardId(_liveLeaderBoardId);
            // Assigns the field rather than the property, so the first rank is set without raising
            // PropertyChanged, since nothing can have subscribed yet during construction.
            _currentRank = GetCurrentRank();
        }

        private int GetCurrentRank()
        {
            var leaderboardData = _leaderboardProgressionBlobManager.GetLeaderboardPlayerData(_liveLeaderBoardId);
            // Rank is one plus the number of players with a strictly higher score, so ties share a
            // rank; example: others on 10, 7 and 7 with a total of 7 give rank 2.
            var rank = 1;
            foreach (var playerData in leaderboardData)
            {
                if (playerData.PlayerScore > _totalLeaderboardScore)
                {
                    rank++;
                }
            }
            return rank;
        }

        private void LevelWonScoreUpdate(SignalLevelWon signalData)
        {
            // When stars are not shown, the level score is neither added to the total nor saved,
            // and the rank stays as it was.
            if (_leaderboardManager.CanShowLeaderboardStars())
            {
                _totalLeaderboardScore += _currentLevelLeaderboardScore;
                UpdateLeaderboardDataPostLevelComplete();
            }
        }

        private void UpdateLeaderboardDataPostLevelComplete()
        {
            // Saving comes first, so the blob holds the new total before the rank is recomputed
            // and tracked; the finish event is reported only when the stored state is Completed
            // after this win.
            UpdateScoreToBlobData();
            UpdateLeaderboardRank();
            LeaderboardScoreUpdateTracking(_currentLevelLeaderboardScore);
            if (GetLeaderboardState() == LeaderboardState.Completed)
            {
                Track.TrackCounter("leaderboard", _liveLeaderBoardId, _leaderboardProgressionBlobManager.GetLeaderboardBuckedId(_liveLeaderBoardId).ToString(), "finish", _totalLeaderboardScore.ToString(), "", CurrentRank.ToString(), "", "", "");
            }
        }

        private void TileMatchScoreUpdate(SignalTileMatched obj)
        {
            if (_leaderboardManager.CanShowLeaderboardStars())
            {
                // Only event star tiles score, 3 each; other tiles add 0, which the property
                // setter ignores without notifying.
                var stars = obj.Tiletype == Tiletype.eventStar ? 3 : 0;
                CurrentLevelLeaderboardScore += stars;
            }
        }

        private void LeaderboardScoreUpdateTracking(int scoreUpdate)
        {
            Track.TrackCounter("leaderboard",
                _liveLeaderBoardId,
                _leaderboardProgressionBlobManager.GetLeaderboardBuckedId(_liveLeaderBoardId).ToString(),
                "points_collected",
                _totalLeaderboardScore.ToString(),
                scoreUpdate.ToString(),
                CurrentRank.ToString(),
                "", "", "");
        }
        
        public bool IsLeaderboardLive()
        {
            var state = _leaderboardProgressionBlobManager.GetLeaderboardState(_liveLeaderBoardId);
            // Active, Completed and Unlocked count as live; every other state does not.
            return state == LeaderboardState.Active || state == LeaderboardState.Completed || state == LeaderboardState.Unlocked;
        }
        
        public List<LeaderboardPlayerData> GetAllPlayerData()
        {
            return _leaderboardProgressionBlobManager.GetLeaderboardPlayerData(_liveLeaderBoardId);
        }
        
        public long GetEventEndTime()
        {
            // Returns 0 when no config data was given.
            return _individualLeaderboardConfigData == null ? 0 : _individualLeaderboardConfigData.EndTime;
        }

        public int GetLastSavedLeaderboardRank()
        {
            return _leaderboardProgressionBlobManager.GetLastSavedRank();
        }

        private void UpdateLeaderboardRank()
        {
            // Goes through the property so that a changed rank notifies listeners; the report
            // pairs the last saved rank with the new one.
            CurrentRank = GetCurrentRank();
            Track.TrackCounter("leaderboard", 
                _liveLeaderBoardId,
                _leaderboardProgressionBlobManager.GetLeaderboardBuckedId(_liveLeaderBoardId).ToString(),
                "rank_change",
                _totalLeaderboardScore.ToString(),
                GetLastSavedLeaderboardRank().ToString(),
                CurrentRank.ToString(),
                "", "", "");
        }

        public void UpdateLeaderboardPlayerData()
        {
            // Stores the current rank as the last saved rank, which later rank_change reports
            // compare against.
            _leaderboardProgressionBlobManager.SetLastSavedRank(CurrentRank);
        }
        
        private void UpdateScoreToBlobData()
        {
            _leaderboardProgressionBlobManager.UpdateLeaderBoardScore(_liveLeaderBoardId, _totalLeaderboardScore);
        }

        /// <summary>
        /// Score for the level in progress only, not the event total.
        /// </summary>
        public int GetCurrentLeaderboardScore()
        {
            return _currentLevelLeaderboardScore;
        }
        
        /// <summary>
        /// Reads the persisted total from the blob, which matches _totalLeaderboardScore once a win
        /// has been saved.
        /// </summary>
        public long GetLeaderboardScore()
        {
            return _leaderboardProgressionBlobManager.GetLeaderScoreForLeaderboardId(_liveLeaderBoardId);
        }

        public long GetEventStartTime()
        {
            return _individualLeaderboardConfigData.StartTime;
        }
        
        public LeaderboardState GetLeaderboardState()
        {
            return _leaderboardProgressionBlobManager.GetLeaderboardState(_liveLeaderBoardId);
        }

        public string GetLeaderboardEventId()
        {
            return _liveLeaderBoardId;
        }

        public List<List<GameReward>> GetAllLeaderboardRewards()
        {
            // Reward lists in rank order: index 0 for first place, 1 for second and 2 for third;
            // PlayerInfoScrollAdapter looks them up by rank minus one.
            return new List<List<GameReward>>
            {
                _individualLeaderboardConfigData.WinnerRewards,
                _individualLeaderboardConfigData.FirstRunnerUpRewards,
                _individualLeaderboardConfigData.SecondRunnerUpRewards
            };
        }

        public long GetTopPlayerScore()
        {
            // The first element under LeaderboardPlayerData's own ordering is taken as the top
            // score, and the player's own total replaces it when higher; with no player data, the
            // player's total is returned.
            var sortedSet = new SortedSet<LeaderboardPlayerData>(GetAllPlayerData());
            if (sortedSet.Count > 0)
            {
                var topPlayerScore = sortedSet.First().PlayerScore;
                if (_totalLeaderboardScore > topPlayerScore)
                {
                    topPlayerScore = _totalLeaderboardScore;
                }
                return topPlayerScore;
            }

            return _totalLeaderboardScore;
        }
        
        public void Dispose()
        {
            _signalBus.Unregister<SignalTileMatched>(TileMatchScoreUpdate);
            _signalBus.Unregister<SignalLevelWon>(LevelWonScoreUpdate);
            _leaderboardManager.UnregisterForLeaderboardScoreFetch(UpdateLeaderboardRank);
        }

        public void ResetOnGameInitialize()
        {
            // Writes the field directly, so the reset raises no PropertyChanged and the score
            // holder plays no animation for it.
            _currentLevelLeaderboardScore = 0;
        }
    }
}
