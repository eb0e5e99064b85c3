/*
 * Tracks, for the one leaderboard found in Preparation state when Initialize runs, how many
 * separate days the player had a session and how many puzzles they started. It writes a bucket id
 * derived from those two counts into the progression blob. Day-change events and gameplay-start
 * signals both feed the counts, and each update recomputes the bucket. Both handlers do nothing
 * until Initialize has stored a preparation leaderboard id, and Dispose detaches both
 * subscriptions made in the constructor.
 */
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using System;
using UnityEngine;
using Managers;

namespace TripleRoyale.Leaderboard
{
    public class LeaderboardBucketManager : IDisposable
    {
        // Controls if a user should go to RED S1 bucket or GREEN S0 bucket once he reaches the preparation week.
        private const string PUZZLE_VIEW_COUNT_RUNTIME_KEY = "lbpvc";
        /// <summary>
        /// Default passed with the runtime key to RuntimeWrapper.GetRuntimeValue; puzzle views must
        /// exceed the resulting threshold to get bucket 0.
        /// </summary>
        private const int PUZZLE_VIEW_COUNT_DEFAULT_VALUE = 30;

        private readonly LeaderboardProgressionBlobManager _progressionBlobManager;
        private readonly SignalBus.SignalBus _signalBus;
        
        /// <summary>
        /// Id of the leaderboard in Preparation state, set by Initialize; while null or empty,
        /// every handler returns at once.
        /// </summary>
        private string _leaderboardInPreparation;

        public LeaderboardBucketManager(LeaderboardProgressionBlobManager blobManager)
        {
            _progressionBlobManager = blobManager;
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();

            // Both subscriptions are made here, so Dispose must undo them or the handlers keep
            // firing after this object is dropped.
            _signalBus.Register<SignalGamePlayStarted>(OnPuzzleStart);
            PrireBexEvents.RegisterForDayChange(OnDayChange);
        }

        private void OnDayChange(int dayChangeCount)
        {
            TrackSession();
        }
        
        private void OnPuzzleStart(SignalGamePlayStarted obj)
        {
            if (String.IsNullOrEmpty(_leaderboardInPreparation)) return;
            
            // Adds one view per gameplay start, then recomputes so the bucket reflects the new
            // count at once.
            _progressionBlobManager.UpdateLeaderBoardPuzzleView(_leaderboardInPreparation, 1);
            ComputeBucketAndUpdate();
        }

        public void Initialize()
        {
            // We will be calculating the bucket for the leaderboard in Preparation state.
            // Hence we will check for that particular leaderboard only.
            var preparationLeaderboard = _progressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Preparation);

            // With no leaderboard in preparation, the id stays empty and nothing is counted.
            if (preparationLeaderboard == null) return;
            
            _leaderboardInPreparation = preparationLeaderboard.LeaderBoardId;
            // Counts the current day at startup rather than waiting for the next day-change event.
            TrackSession();
        }

        private void TrackSession()
        {
            if (String.IsNullOrEmpty(_leaderboardInPreparation)) return;

            var currentDay = PSUtil.GetCurrentDayOfYear();
            var leaderboardProgressionData = _progressionBlobManager.GetLeaderBoardProgressionData(_leaderboardInPreparation);

            // A stored CurrentDay equal to today means this day is already counted, so a second
            // call on the same day (Initialize, then a day change) adds nothing; only the day of
            // the year is compared.
            if (leaderboardProgressionData == null || leaderboardProgressionData.CurrentDay == currentDay) return;

            _progressionBlobManager.IncrementLeaderBoardSessionDays(_leaderboardInPreparation, currentDay);
            ComputeBucketAndUpdate();
        }

        private void ComputeBucketAndUpdate()
        {
            var leaderBoardPuzzleView = _progressionBlobManager.GetLeaderboardPuzzleView(_leaderboardInPreparation);
            var leaderBoardSessionDays = _progressionBlobManager.GetLeaderboardSessionDays(_leaderboardInPreparation);
            
            var bucket = LeaderboardBuckets.C;
            // With the default threshold: 2 session days and 31 views gives 31 > 30, so bucket 0;
            // 30 views gives bucket 1; one session day or zero views keeps C.
            if (leaderBoardSessionDays > 1 && leaderBoardPuzzleView > 0)
            {
                var bucketControl = RuntimeWrapper.GetRuntimeValue(PUZZLE_VIEW_COUNT_RUNTIME_KEY, 
                    PUZZLE_VIEW_COUNT_DEFAULT_VALUE);
                bucket = (LeaderboardBuckets)(leaderBoardPuzzleView > bucketControl ? 0 : 1);
            }
            
            _progressionBlobManager.UpdateLeaderBoardBucketId(_leaderboardInPreparation, bucket);
            Debug.Log($"Leaderboard: User bucket computed as {bucket}");
        }

        public void Dispose()
        {
            PrireBexEvents.UnregisterFromDayChange(OnDayChange);
            _signalBus.Unregister<SignalGamePlayStarted>(OnPuzzleStart);
        }
    }
}
