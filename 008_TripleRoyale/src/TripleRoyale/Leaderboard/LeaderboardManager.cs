/*
 * Keeps the locally stored leaderboard progression in step with the downloaded leaderboard config,
 * and moves each event through its states. The constructor starts an asynchronous config fetch.
 * That fetch, a later download reported by the config manager, and each state-boundary timer all
 * lead to InitialiseLeaderBoardBlobData. It drops records whose event has left the config and
 * recomputes each remaining record's state from the current timestamp. It then picks the record
 * the LiveLeaderboardManager follows and registers one timer per record for that record's next
 * boundary. Popups check eligibility and move records from Unlocked to Active and from Completed
 * to Claimed through the public methods.
 */
using System;
using System.Collections.Generic;
using Data.LeaderBoard;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using UnityEngine;

namespace TripleRoyale.Leaderboard
{
    public class LeaderboardManager : IDisposable
    {
        /// <summary>
        /// Number of days added to an event's EndTime to get its expiry when the config gives no
        /// ExpiryTime of its own.
        /// </summary>
        private const int EXPIRY_DAY = 7;
        /// <summary>
        /// Experiment key passed to ExperimentWrapper; a chosen variant of 0 switches the whole
        /// feature off.
        /// </summary>
        private const string EXPERIMENT_LEADERBOARD = "lb";

        /// <summary>
        /// Raised after the StartTime timer fires and the stored data has been re-initialised, so
        /// listeners see the new state.
        /// </summary>
        public event Action OnLeaderboardUnlock;
        /// <summary>
        /// Raised after the EndTime timer fires and the states have been recomputed.
        /// </summary>
        public event Action OnLeaderboardComplete;
        /// <summary>
        /// Raised after the expiry timer fires; by then an expired record has been deleted.
        /// </summary>
        public event Action OnLeaderboardExpire;

        private readonly LeaderboardSpriteProvider _leaderboardSpriteProvider;

        /// <summary>
        /// Created on the first run that finds an Active, Unlocked or Completed record. It is
        /// reused through Initialize on later runs and stays null while no such record has existed.
        /// </summary>
        private LiveLeaderboardManager _liveLeaderboardManager;

        private readonly LeaderboardGlobalConfigManager _leaderboardGlobalConfigManager;
        private readonly LeaderboardProgressionBlobManager _leaderboardProgressionBlobManager;
        private readonly LeaderboardBucketManager _leaderboardBucketManager;
        private readonly LeaderboardGameDataManager _leaderboardGameDataManager;
        private readonly LevelManager _levelManager;
        private readonly SignalBus.SignalBus _signalBus;
        /// <summary>
        /// Each timer this class registered with TimeManager, as the exact (time, callback) pair,
        /// so the same pair can later be passed to UnregisterForTimeComplete.
        /// </summary>
        private readonly List<KeyValuePair<long, TimeManager.OnTimeComplete>> _registeredTimers = new List<KeyValuePair<long, TimeManager.OnTimeComplete>>();

        /// <summary>
        /// -1 means the experiment variant has not been read yet; IsLeaderboardExperimentActive
        /// replaces it with the chosen variant on first use.
        /// </summary>
        private int _leaderboardVariant = -1;
        /// <summary>
        /// Set by ShouldShowLeaderboardStars on every gameplay start signal and only read through
        /// CanShowLeaderboardStars.
        /// </summary>
        private bool _canShowLeaderboardStars;

        public LeaderboardManager()
        {
            _leaderboardSpriteProvider = new LeaderboardSpriteProvider();
            _leaderboardGlobalConfigManager = new LeaderboardGlobalConfigManager();
            _leaderboardProgressionBlobManager = DependencyProvider.GetInstanceAsSingle<LeaderboardProgressionBlobManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();

            _leaderboardBucketManager = new LeaderboardBucketManager(_leaderboardProgressionBlobManager);
            _leaderboardGameDataManager = new LeaderboardGameDataManager(_leaderboardProgressionBlobManager, _leaderboardGlobalConfigManager);

            // Stars visibility is recomputed each time gameplay initialisation starts, not once at
            // construction.
            _signalBus.Register<SignalGamePlayInitializeStarted>(ShouldShowLeaderboardStars);

            // Both subscriptions are made before FetchConfigAndInitialise starts.
            _leaderboardGlobalConfigManager.OnNewConfigFetched += OnNewConfigDownloaded;

            // Async void: the constructor returns before the fetch finishes, so until then no
            // record is processed and _liveLeaderboardManager stays null.
            FetchConfigAndInitialise();
        }

        /// <summary>
        /// Re-runs the whole pipeline from the config the config manager already holds, without
        /// fetching. Used by the boundary timer callbacks.
        /// </summary>
        private void Initialise()
        {
            var leaderBoardConfigFile = _leaderboardGlobalConfigManager.GetLeaderConfigData();
            if (leaderBoardConfigFile == null)
            {
                // With no config held there is nothing to compare records against, so stored data
                // and timers are left untouched.
                return;
            }
            InitialiseLeaderBoardBlobData(leaderBoardConfigFile);
        }

        private async void FetchConfigAndInitialise()
        {
            // The "start" counter is sent on every call; the "success" counter is sent only when a
            // non-null config comes back.
            Track.TrackCounter("content_load", "leaderboard", "config", "start", "", "", "", "", "", "");

            var leaderBoardConfigFile = await _leaderboardGlobalConfigManager.FetchLeaderConfig();
            if (leaderBoardConfigFile == null)
            {
                // A failed or empty fetch leaves the manager uninitialised until
                // OnNewConfigFetched supplies a config.
                return;
            }

            Track.TrackCounter("content_load", "leaderboard", "config", "success", "", "", "", "", "", "");
            InitialiseLeaderBoardBlobData(leaderBoardConfigFile);
        }

        private void OnNewConfigDownloaded(LeaderboardGlobalConfigData leaderboardGlobalConfigData)
        {
            InitialiseLeaderBoardBlobData(leaderboardGlobalConfigData);
        }

        private void InitialiseLeaderBoardBlobData(LeaderboardGlobalConfigData leaderboardGlobalConfigData)
        {
            // Timers an earlier run registered go first, whichever path (start, download, a
            // boundary) runs it again.
            UnregisterForLeaderboardEvents();
            // When the experiment is off, the early return leaves the timers cleared but the
            // stored records as they were.
            if (!IsLeaderboardExperimentActive())
            {
                return;
            }

            // Order matters: stale records are deleted first, then states are recomputed, and only
            // then is the live leaderboard chosen and timers registered from the updated states.
            SanitisePlayerBlob(leaderboardGlobalConfigData);
            UpdateProgressionBlob(leaderboardGlobalConfigData);

            AssignActiveLeaderBoardData();

            // Logs each stored record's id and state after the update.
            PrintLogs();

            // The bucket and game-data managers are initialised only after the progression blob
            // holds this run's states.
            _leaderboardBucketManager.Initialize();
            _leaderboardGameDataManager.Initialise();

            RegisterForLeaderboardEvents();
        }

        private void PrintLogs()
        {
            var progressionDataDictionary = _leaderboardProgressionBlobManager.GetAllLeaderBoardProgressionData();
            foreach (var keyValuePair in progressionDataDictionary)
            {
                Debug.Log($"Leaderboard : {keyValuePair.Key} {keyValuePair.Value.LeaderBoardState.ToString()}");
            }
        }

        private void SanitisePlayerBlob(LeaderboardGlobalConfigData leaderboardGlobalConfigData)
        {
            // Set of every EventId present in the downloaded config, used as the list of events
            // still allowed to exist locally.
            var configLeaderHashSet = new System.Collections.Generic.HashSet<string>();

            foreach (var individualLeaderboardConfigData in leaderboardGlobalConfigData.AllLeaderConfigData)
            {
                configLeaderHashSet.Add(individualLeaderboardConfigData.EventId);
            }

            var progressionDataDictionary = _leaderboardProgressionBlobManager.GetAllLeaderBoardProgressionData();

            // Ids are gathered first and deleted after the loop, so the collection being
            // enumerated is not changed during the enumeration.
            var keysToRemove = new System.Collections.Generic.List<string>();
            foreach (var keyValuePair in progressionDataDictionary)
            {
                // this particular leaderboard id is available locally but not in config we downloaded which means this particular leaderboard is removed already
                var leaderboardId = keyValuePair.Value.LeaderBoardId;
                if (!configLeaderHashSet.Contains(leaderboardId))
                {
                    keysToRemove.Add(leaderboardId);
                    continue;
                }
            }

            foreach (var key in keysToRemove)
            {
                DeleteProgressionData(key);
            }
        }

        // update progression blob with the data we have fetched 
        private void UpdateProgressionBlob(LeaderboardGlobalConfigData leaderboardGlobalConfigData)
        {
            // Events already stored have their state recomputed; events not yet stored may get a
            // new record.
            foreach (var individualLeaderboardConfigData in leaderboardGlobalConfigData.AllLeaderConfigData)
            {
                if (!_leaderboardProgressionBlobManager.IsLeaderBoardPresent(individualLeaderboardConfigData.EventId))
                {
                    HandleNewLeaderboardData(individualLeaderboardConfigData);
                    continue;
                }

                UpdateLeaderboardData(individualLeaderboardConfigData);
            }
        }

        private void UpdateLeaderboardData(IndividualLeaderboardConfigData leaderBoardConfig)
        {
            // The stored record is passed in, so its previous state (Active, Claimed) and its
            // ExpiryTimeStamp shape the new state.
            var existingEventData = _leaderboardProgressionBlobManager.GetLeaderBoardProgressionData(leaderBoardConfig.EventId);
            var leaderboardState = GetLeaderboardState(leaderBoardConfig, existingEventData);

            // A stored record goes to None when the current time falls outside every window, for
            // example when the config now puts PreparationTime in the future. Such a record is
            // deleted along with expired ones.
            if (leaderboardState is LeaderboardState.Expired or LeaderboardState.None)
            {
                DeleteProgressionData(leaderBoardConfig.EventId);
                return;
            }

            Debug.Log($"Leaderboard : Event Id - {leaderBoardConfig.EventId} State : {leaderboardState.ToString()}");
            _leaderboardProgressionBlobManager.UpdateLeaderBoardState(leaderBoardConfig.EventId, leaderboardState);
        }


        // add new leaderboard data to the progression blob
        private void HandleNewLeaderboardData(IndividualLeaderboardConfigData leaderBoardConfig)
        {
            // With no stored record, GetLeaderboardState can only return None, Preparation or
            // Unlocked. So new records are created only in Preparation or Unlocked.
            var leaderboardState = GetLeaderboardState(leaderBoardConfig, null);

            if (leaderboardState is LeaderboardState.None or LeaderboardState.Expired or LeaderboardState.Completed)
            {
                return;
            }

            Debug.Log($"Leaderboard : Event Id - {leaderBoardConfig.EventId} State : {leaderboardState.ToString()}");
            // ExpiryTimeStamp is fixed when the record is created. Example: ExpiryTime 0 gives
            // EndTime plus EXPIRY_DAY days through PSUtil.AddDaysToTimestamp, while a positive
            // ExpiryTime is used as is. Later config changes to expiry do not reach an existing
            // record.
            var leaderboardProgressionData = new LeaderboardProgressionData()
            {
                LeaderBoardId = leaderBoardConfig.EventId,
                ExpiryTimeStamp = leaderBoardConfig.ExpiryTime > 0 ? leaderBoardConfig.ExpiryTime : PSUtil.AddDaysToTimestamp(leaderBoardConfig.EndTime, EXPIRY_DAY),
                LeaderBoardState = leaderboardState
            };

            _leaderboardProgressionBlobManager.AddNewLeaderBoardData(leaderboardProgressionData.LeaderBoardId, leaderboardProgressionData);
        }

        /// <summary>
        /// Maps the current timestamp onto the windows PreparationTime..StartTime,
        /// StartTime..EndTime and after EndTime. Each window's lower bound is inclusive and its
        /// upper bound exclusive. A counter is tracked for the state chosen, on every evaluation.
        /// </summary>
        private LeaderboardState GetLeaderboardState(IndividualLeaderboardConfigData leaderboardConfig, LeaderboardProgressionData leaderboardProgressData)
        {
            var currentTimestamp = PSUtil.GetCurrentTimestamp();
            var startTime = leaderboardConfig.StartTime;
            var endTime = leaderboardConfig.EndTime;

            if (currentTimestamp < leaderboardConfig.PreparationTime)
            {
                return LeaderboardState.None;
            }

            // Example: PreparationTime 100, StartTime 200, now 150 gives Preparation; now 200
            // falls through to the running window.
            if (currentTimestamp >= leaderboardConfig.PreparationTime && currentTimestamp < startTime)
            {
                Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "preparation", "", "", "", "", "", "");
                return LeaderboardState.Preparation;
            }

            // A stored Preparation record reaches this window at StartTime and becomes Unlocked.
            // Only a record already marked Active (by MarkLeaderBoardActive) stays Active.
            if (currentTimestamp >= startTime && currentTimestamp < endTime)
            {
                // first join of leaderboard state
                if (leaderboardProgressData == null)
                {
                    Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "unlocked", "", "", "", "", "", "");
                    return LeaderboardState.Unlocked;
                }

                // we found a running leaderboard that's previously in some other state, Stop everything && assign accordingly
                if (leaderboardProgressData.LeaderBoardState != LeaderboardState.Active)
                {
                    Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "unlocked", "", "", "", "", "", "");
                    return LeaderboardState.Unlocked;
                }

                Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "active", "", "", "", "", "", "");
                return LeaderboardState.Active;
            }

            // After EndTime only a stored record yields a state. With no record the method ends in
            // None, so a player who never joined gets nothing for an ended event.
            if (currentTimestamp >= leaderboardConfig.EndTime && leaderboardProgressData != null)
            {
                // Expiry is checked before Claimed, so even a claimed record becomes Expired and
                // is deleted once ExpiryTimeStamp passes.
                if (currentTimestamp >= leaderboardProgressData.ExpiryTimeStamp)
                {
                    Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "expired", "", "", "", "", "", "");
                    return LeaderboardState.Expired;
                }

                // Any state other than Claimed, including Active and Unlocked, becomes Completed
                // after EndTime.
                if (leaderboardProgressData.LeaderBoardState != LeaderboardState.Claimed)
                {
                    Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "completed", "", "", "", "", "", "");
                    return LeaderboardState.Completed;
                }
                
                Track.TrackCounter("leaderboard", leaderboardConfig.EventId, "", "claimed", "", "", "", "", "", "");
                return LeaderboardState.Claimed;
            }

            return LeaderboardState.None;
        }

        private void AssignActiveLeaderBoardData()
        {
            // Priority is Active, then Unlocked, then Completed; Preparation and Claimed records
            // are never chosen.
            var progressionData = _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Active)
                                  ?? _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Unlocked)
                                  ?? _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Completed);

            // When nothing qualifies, an existing _liveLeaderboardManager is left as it was and
            // not cleared.
            if (progressionData == null)
            {
                Debug.Log("Leaderboard : No leaderboard active.");
                return;
            }

            var leaderBoardId = progressionData.LeaderBoardId;
            var leaderBoardConfigData = _leaderboardGlobalConfigManager.FindConfigDataById(leaderBoardId);

            Debug.Log("Leaderboard : Leaderboard active : " + leaderBoardId);

            if (_liveLeaderboardManager == null)
            {
                // The live manager gets this instance, the blob manager, the chosen id and that
                // id's config entry.
                _liveLeaderboardManager = new LiveLeaderboardManager(this, _leaderboardProgressionBlobManager, leaderBoardId, leaderBoardConfigData);
            }
            else
            {
                _liveLeaderboardManager.Initialize(this, _leaderboardProgressionBlobManager, leaderBoardId, leaderBoardConfigData);
            }
        }

        private bool IsLeaderboardExperimentActive()
        {
            if (_leaderboardVariant == -1)
            {
                // Read only once per instance; later calls reuse the stored variant unless the
                // experiment returned -1.
                _leaderboardVariant = ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_LEADERBOARD);
            }

            return _leaderboardVariant != 0;
        }

        private bool IsLeaderboardFeatureUnlocked()
        {
            // Strictly greater than 30: the feature opens once the latest normal-challenge level
            // is 31 or higher.
            return _levelManager.GetLatestLevelForNormalChallenge() > 30;
        }

        public bool IsAnyLeaderboardLive()
        {
            // Repeats the experiment, level-31 and live-manager checks inline. The && chain stops
            // at the first false, so IsLeaderboardLive is only reached when a live manager exists.
            return IsLeaderboardExperimentActive() && _liveLeaderboardManager != null && _levelManager.GetLatestLevelForNormalChallenge() > 30 && _liveLeaderboardManager.IsLeaderboardLive();
        }

        public LiveLeaderboardManager GetLiveLeaderboardManager()
        {
            return _liveLeaderboardManager;
        }

        public bool IsLeaderBoardIntroPopupEligible()
        {
            if (!IsLeaderboardExperimentActive())
            {
                return false;
            }

            if (!IsLeaderboardFeatureUnlocked())
            {
                return false;
            }

            // The intro popup is offered only in normal gameplay mode.
            if (DependencyProvider.GetInstanceAsSingle<GameModeManager>().GetGameMode() != GameplayModes.NormalGamePlay)
            {
                return false;
            }

            var unlockedLeaderboardProgressionData = _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Unlocked);
            // Eligible only when an Unlocked record exists and its PlayersList is non-null and
            // non-empty.
            return unlockedLeaderboardProgressionData is {PlayersList: {Count: > 0}};
        }

        /// <summary>
        /// Called after the intro popup; with the record now Active, the following
        /// AssignActiveLeaderBoardData picks it first because Active has top priority.
        /// </summary>
        public void MarkLeaderBoardActive()
        {
            // update the local state to active since we have already shown intro popup
            var unlockedLeaderboardProgressionData = _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Unlocked);
            if (unlockedLeaderboardProgressionData is {PlayersList: {Count: > 0}})
            {
                _leaderboardProgressionBlobManager.UpdateLeaderBoardState(unlockedLeaderboardProgressionData.LeaderBoardId, LeaderboardState.Active);
            }

            // Runs even when no Unlocked record was promoted, so the live manager is re-pointed at
            // whichever record currently has the highest priority.
            AssignActiveLeaderBoardData();
        }

        public bool IsLeaderBoardFinalViewEligible()
        {
            if (!IsLeaderboardExperimentActive())
            {
                return false;
            }

            if (!IsLeaderboardFeatureUnlocked())
            {
                return false;
            }

            var completedSataData = _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Completed);
            // The final view is eligible only for a Completed record that has a non-empty
            // PlayersList; unlike the intro popup, no game mode is checked.
            return completedSataData is {PlayersList: {Count: > 0}};
        }

        public void MarkLeaderBoardFinalViewClaimed()
        {
            var completedDataopt = _leaderboardProgressionBlobManager.GetLeaderboardProgressionDataForState(LeaderboardState.Completed);
            if (completedDataopt != null)
            {
                // A Claimed record stays stored until its ExpiryTimeStamp.
                // AssignActiveLeaderBoardData no longer picks it because Claimed is not in its
                // priority chain.
                _leaderboardProgressionBlobManager.UpdateLeaderBoardState(completedDataopt.LeaderBoardId, LeaderboardState.Claimed);
            }
        }

        public long GetNextLeaderboardStartTime()
        {
            // Uses the live event's start time when a live manager exists, otherwise the current
            // timestamp, as the base for the config manager's next-start computation.
            var currentLeaderBoardStartTime = (_liveLeaderboardManager?.GetEventStartTime() ?? PSUtil.GetCurrentTimestamp());
            return _leaderboardGlobalConfigManager.ComputeNextLeaderboardStartTime(currentLeaderBoardStartTime);
        }

        public Sprite GetMedalSprite(int rank)
        {
            return _leaderboardSpriteProvider.GetMedalSprite(rank);
        }

        public Sprite GetGiftBoxSprite(int rank)
        {
            return _leaderboardSpriteProvider.GetGiftBoxSprite(rank);
        }

        public int GetLeaderboardRank()
        {
            // Returns the rank last saved in the progression blob, not a freshly computed one.
            return _leaderboardProgressionBlobManager.GetLastSavedRank();
        }

        private void DeleteProgressionData(string leaderBoardId)
        {
            _leaderboardProgressionBlobManager.RemoveLeaderBoardData(leaderBoardId);
        }

        /// <summary>
        /// Stars are shown only when the experiment is on and the live leaderboard is Active or
        /// Unlocked with players. The level must also not be cleared yet, the mode must be normal
        /// gameplay, the level number above 30, and the internet connected.
        /// </summary>
        private void ShouldShowLeaderboardStars(SignalGamePlayInitializeStarted signalData)
        {
            if (!IsLeaderboardExperimentActive())
            {
                _canShowLeaderboardStars = false;
                return;
            }

            if (_liveLeaderboardManager != null)
            {
                // The `is ... or ...` pattern binds before &&, so this reads as (state is Active
                // or Unlocked) and the player list is non-empty.
                if (_liveLeaderboardManager.GetLeaderboardState() is LeaderboardState.Active or LeaderboardState.Unlocked && _liveLeaderboardManager.GetAllPlayerData().Count > 0)
                {
                    _canShowLeaderboardStars = !_levelManager.IsLevelAlreadyCleared() &&
                                               signalData.GameplayMode == GameplayModes.NormalGamePlay &&
                                               signalData.LevelNum > 30 &&
                                               ConnectionWrapper.IsInternetConnected(false);
                    return;
                }
            }

            _canShowLeaderboardStars = false;
        }

        public bool CanShowLeaderboardStars() => _canShowLeaderboardStars;

        /// <summary>
        /// Registers one timer per stored record for its next boundary: StartTime for Preparation,
        /// EndTime for Unlocked and Active, and the stored ExpiryTimeStamp for Completed and
        /// Claimed. Other states get no timer.
        /// </summary>
        private void RegisterForLeaderboardEvents()
        {
            var progressionDataDictionary = _leaderboardProgressionBlobManager.GetAllLeaderBoardProgressionData();

            foreach (var eventKey in progressionDataDictionary.Keys)
            {
                var configData = _leaderboardGlobalConfigManager.FindConfigDataById(eventKey);

                switch (progressionDataDictionary[eventKey].LeaderBoardState)
                {
                    case LeaderboardState.Preparation:
                        RegisterTimer(configData.StartTime, OnLeaderboardPreparationEnded);
                        break;
                    case LeaderboardState.Unlocked:
                    case LeaderboardState.Active:
                        RegisterTimer(configData.EndTime, OnLeaderboardEnded);
                        break;
                    case LeaderboardState.Completed:
                    case LeaderboardState.Claimed:
                        RegisterTimer(progressionDataDictionary[eventKey].ExpiryTimeStamp, OnLeaderboardExpired);
                        break;
                }
            }
        }

        /// <summary>
        /// Each registration is recorded so that UnregisterForLeaderboardEvents can remove exactly
        /// these pairs.
        /// </summary>
        private void RegisterTimer(long time, TimeManager.OnTimeComplete onTimeComplete)
        {
            TimeManager.Instance.RegisterForTimeComplete(time, onTimeComplete);
            _registeredTimers.Add(new KeyValuePair<long, TimeManager.OnTimeComplete>(time, onTimeComplete));
        }

        /// <summary>
        /// Removes the timers as they were registered, so a new config that changed or dropped an
        /// event leaves none behind.
        /// </summary>
        private void UnregisterForLeaderboardEvents()
        {
            foreach (var timer in _registeredTimers)
            {
                TimeManager.Instance.UnregisterForTimeComplete(timer.Key, timer.Value);
            }
            _registeredTimers.Clear();
        }

        /// <summary>
        /// Each boundary callback clears the timers, rebuilds everything from the held config, and
        /// only then raises its event, so handlers read the recomputed states.
        /// </summary>
        private void OnLeaderboardPreparationEnded()
        {
            UnregisterForLeaderboardEvents();
            Initialise();
            OnLeaderboardUnlock?.Invoke();
        }

        private void OnLeaderboardEnded()
        {
            UnregisterForLeaderboardEvents();
            Initialise();
            OnLeaderboardComplete?.Invoke();
        }

        private void OnLeaderboardExpired()
        {
            UnregisterForLeaderboardEvents();
            Initialise();
            OnLeaderboardExpire?.Invoke();
        }

        /// <summary>
        /// Forwards subscribers to the game-data manager's player fetch action; callers must pair
        /// it with UnregisterForLeaderboardScoreFetch.
        /// </summary>
        public void RegisterForLeaderboardScoreFetch(Action subscriberFunc)
        {
            _leaderboardGameDataManager.LeaderboardPlayerFetchAction += subscriberFunc;
        }

        public void UnregisterForLeaderboardScoreFetch(Action subscriberFunc)
        {
            _leaderboardGameDataManager.LeaderboardPlayerFetchAction -= subscriberFunc;
        }

        /// <summary>
        /// Undoes both subscriptions made in the constructor and disposes the live, config, bucket
        /// and sprite helpers.
        /// </summary>
        public void Dispose()
        {
            _leaderboardGlobalConfigManager.OnNewConfigFetched -= OnNewConfigDownloaded;

            _liveLeaderboardManager?.Dispose();
            _leaderboardGlobalConfigManager.Dispose();
            _leaderboardBucketManager.Dispose();
            _leaderboardSpriteProvider.Dispose();

            _signalBus.Unregister<SignalGamePlayInitializeStarted>(ShouldShowLeaderboardStars);
        }
    }
}
