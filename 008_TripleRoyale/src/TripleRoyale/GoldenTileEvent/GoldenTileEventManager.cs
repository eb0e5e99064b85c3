/*
 * Runs a timed, tiered golden-tile event on top of persisted progression and loaded tier config.
 * InitialiseAsync loads the config, grants any rewards owed for tiers below the active one, then
 * ends the event if its time has run out. Later, TryStartNewGoldenTileEvent starts a fresh event
 * when no start timestamp is stored and the player qualifies. Event state comes from the stored
 * start timestamp and the configured duration, and most other public methods pass straight through
 * to the persistence or config manager. Tiles collected during a level arrive by signal and are
 * counted in an in-memory wallet kept apart from the persisted counts.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.DependencyManagement;
using SignalBus;
using static Signals.GameBoardSignals;
using Data.ConfigData.GoldenTile;
using Data.Persistence.GoldenTile;
using TripleRoyale.Reward;
using TripleRoyale.Tile;
using Managers;
using UnityEngine;

namespace TripleRoyale.GoldenTileEvent
{
    public class GoldenTileEventManager : IDisposable
    {
        /// <summary>
        /// Serves as the experiment key for the variant check and as the source tag for tracking
        /// and reward grants.
        /// </summary>
        private const string GOLDEN_TILE_EXPERIMENT_KEY = "golden_tile";
        private readonly GoldenTileConfigManager _goldenTileConfigManager;
        private readonly GoldenTileEventProgressionBlobManager _goldenTilePersistenceManager;
        private readonly LevelManager _levelManager;
        private readonly GameRewardsManager _gameRewardsManager;
        
        /// <summary>
        /// Receives the running per-level count after the increment, together with the tile that
        /// was collected.
        /// </summary>
        public Action<int, Tile.Tile> OnGoldenTileCollectedAction;
        /// <summary>
        /// Per-level count kept only in memory. It is raised by each collect signal and by the
        /// cheat, and zeroed only by ResetGoldenTileCollectedTempWallet.
        /// </summary>
        private int _currentLevelGoldenTileCollectedTempWallet;

        public GoldenTileEventManager()
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            var signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
            // Created here rather than resolved, so this class owns it and disposes it in Dispose.
            _goldenTileConfigManager = new GoldenTileConfigManager();
            _goldenTilePersistenceManager = DependencyProvider.GetInstanceAsSingle<GoldenTileEventProgressionBlobManager>();
            // From here on, each SignalOnGoldenTileCollected raised on the bus increments the
            // per-level wallet.
            signalBus.Register<SignalOnGoldenTileCollected>(OnGoldenTileCollected);
        }

        public void CheckForPendingRewardGrant()
        {
            // Tiers below the active tier count as complete. With active tier 4, tiers 1, 2 and 3
            // are checked; with active tier 1 the loop does nothing.
            for (var i = 1; i < GetActiveTierId(); i++)
            {
                TryGrantRewardOnTierComplete(i);
            }
        }

        private void TryGrantRewardOnTierComplete(int tierId)
        {
            // The persisted per-tier flag stops a tier that was already paid out from granting
            // again on a later start.
            if (GetRewardGrantedForTier(tierId))
            {
                return;
            }

            var tierData = GetTierDataByTierId(tierId);

            foreach (var reward in tierData.GoldenTileTierRewards)
            {
                _gameRewardsManager.GrantReward(reward, "earn", GOLDEN_TILE_EXPERIMENT_KEY);
            }

            // The flag is written only after every reward of the tier has been handed to the
            // rewards manager.
            UpdateRewardGrantedForTier(tierId);
        }

        private void OnGoldenTileCollected(SignalOnGoldenTileCollected goldenTile)
        {
            _currentLevelGoldenTileCollectedTempWallet++;
            OnGoldenTileCollectedAction?.Invoke(_currentLevelGoldenTileCollectedTempWallet, goldenTile.Tile);
        }

        public int GetCurrentLevelGoldenTileCollectedTempWallet()
        {
            return _currentLevelGoldenTileCollectedTempWallet;
        }

        public void GoldenTileMileStoneCompletionCheat(int value)
        {
            // Adds straight to the wallet without invoking OnGoldenTileCollectedAction.
            _currentLevelGoldenTileCollectedTempWallet += value;
        }

        public async Task InitialiseAsync()
        {
            // Config must load first, because the reward check reads tier data and the expiry
            // check reads the event duration.
            await _goldenTileConfigManager.LoadTierConfig();
            // Owed rewards are granted before the expiry check, which may reset the persisted
            // event.
            CheckForPendingRewardGrant();
            TryResetGoldenTileEvent();
        }

        private void TryResetGoldenTileEvent()
        {
            var startTimeStamp = _goldenTilePersistenceManager.GetGoldenTileStartTimestamp();
            // A stored start timestamp of 0 means no event has been started, so there is nothing
            // to expire.
            if (startTimeStamp == 0)
            {
                return;
            }

            var timeLeft = GetTimeLeftForEventInSeconds();

            if (timeLeft <= 0)
            {
                // Reports the finish with the event total and the number of completed tiers, which
                // is one less than the active tier, before the persisted event is reset.
                Track.TrackCounter(GOLDEN_TILE_EXPERIMENT_KEY, Core.TrackingUtils.GetPackPuzzleId(), "",
                    "finish", GetTotalGoldenTilesCollectedInEvent().ToString(),
                    (GetActiveTierId() - 1).ToString(), _goldenTilePersistenceManager.GetGoldenTileEventNum().ToString(),
                    "", "", "");
                _goldenTilePersistenceManager.ResetGoldenTilesEvent();
            }
        }

        private bool CheckForEventEligibility()
        {
            var currentVariant = ExperimentWrapper.Instance.GetChosenVariant(GOLDEN_TILE_EXPERIMENT_KEY);
            var goldenTileUnlockLevel = _goldenTileConfigManager.GetGoldenTileUnlockLevel();
            var currentLevel = _levelManager.GetCurrentLevel();
            var currentLevelMeetsGoldenTileRequirement = _goldenTileConfigManager.GetAllEligibleLevels().Contains(currentLevel);

            // All three must hold: experiment variant 1, a current level at or above the unlock
            // level, and that level listed as eligible.
            return currentVariant == 1 && currentLevel >= goldenTileUnlockLevel && currentLevelMeetsGoldenTileRequirement;
        }

        public void TryStartNewGoldenTileEvent()
        {
            var startTimeStamp = _goldenTilePersistenceManager.GetGoldenTileStartTimestamp();
            // A nonzero start timestamp means an event is stored, whether running or expired, so
            // no new one starts over it.
            if (startTimeStamp != 0)
            {
                return;
            }

            var eventEligibility = CheckForEventEligibility();

            if (!eventEligibility)
            {
                return;
            }

            // Persisted progress is reset before the new start time is written and the event
            // number is raised.
            _goldenTilePersistenceManager.ResetGoldenTilesEvent();
            var currentTimeStamp = PSUtil.GetCurrentTimestamp();
            _goldenTilePersistenceManager.SetGoldenTileStartTimeStamp(currentTimeStamp);
            _goldenTilePersistenceManager.IncGoldenTileEventNum();

            Track.TrackCounter(GOLDEN_TILE_EXPERIMENT_KEY, Core.TrackingUtils.GetPackPuzzleId(), "",
                "assign", "", "",
                _goldenTilePersistenceManager.GetGoldenTileEventNum().ToString(), "", "", "");
        }
        

        public bool IsLevelEligible(int levelNumber)
        {
            var isEventActive = GetGoldenTileEventState() == GoldenTileEventState.Active;
            // The event is maxed out once the active tier passes the last configured tier, e.g.
            // active tier 4 with 3 tiers.
            var isEventMaxedOut = GetActiveTierId() > GetTotalTiers();

            // Only the latest level qualifies, so replaying an earlier level never shows golden
            // tiles even while the event runs.
            return isEventActive
                   && _levelManager.GetLatestLevel() == levelNumber
                   && _goldenTileConfigManager.GetAllEligibleLevels().Contains(levelNumber)
                   && !isEventMaxedOut;
        }

        public bool IsGoldenTileVisibleOnOutro()
        {
            return GetGoldenTileEventState() == GoldenTileEventState.Active;
        }

        public GoldenTileEventState GetGoldenTileEventState()
        {
            var goldenTileCollectTimeStamp = _goldenTilePersistenceManager.GetGoldenTileStartTimestamp();
            // Uses the same sentinel as elsewhere: 0 means no event, and otherwise the remaining
            // time decides between Active and Expired.
            if (goldenTileCollectTimeStamp == 0)
            {
                return GoldenTileEventState.InActive;
            }

            if (GetTimeLeftForEventInSeconds() > 0)
            {
                return GoldenTileEventState.Active;
            }

            return GoldenTileEventState.Expired;
        }

        public long GetTimeLeftForEventInSeconds()
        {
            var currentTimeStamp = PSUtil.GetCurrentTimestamp();
            // End time is the start plus the configured hours converted with SECOND_IN_HOUR, and
            // subtracting now gives what is left. For example, a 2-hour event started 1 hour ago
            // leaves one hour's worth of seconds.
            var endTimeStamp = _goldenTileConfigManager.GetGoldenTileEvenDurationInHours() * PSUtil.SECOND_IN_HOUR +
                               _goldenTilePersistenceManager.GetGoldenTileStartTimestamp() - currentTimeStamp;

            // Negative remainders are clamped to 0, so callers see 0 for any expired event and
            // never a negative value.
            return endTimeStamp <= 0L ? 00 : endTimeStamp;
        }

        public long GetEndOfEventTimeStamp()
        {
            // Computes the same end time as GetTimeLeftForEventInSeconds, returned as an absolute
            // timestamp without clamping.
            return _goldenTileConfigManager.GetGoldenTileEvenDurationInHours() * PSUtil.SECOND_IN_HOUR +
                   _goldenTilePersistenceManager.GetGoldenTileStartTimestamp();
        }

        public int GetActiveTierId()
        {
            return _goldenTilePersistenceManager.GetActiveTierId();
        }

        public GoldenTileTierConfigData GetTierDataByTierId(int tierId)
        {
            return _goldenTileConfigManager.GetTierDataByTierId(tierId);
        }

        public void IncrementGoldenTilesEventTier()
        {
            _goldenTilePersistenceManager.IncrementGoldenTilesEventTier();
        }

        public int GetGoldenTileEventNum()
        {
            return _goldenTilePersistenceManager.GetGoldenTileEventNum();
        }

        public bool IsGoldenTileToasterShown()
        {
            return _goldenTilePersistenceManager.IsGoldenTileToasterShown();
        }

        public void SetGoldenTileToasterShown()
        {
            _goldenTilePersistenceManager.SetGoldenTileToasterShown();
        }

        public void AddGoldenTilesCollected(int goldenTilesCollected)
        {
            // Each addition goes to both the per-tier counter and the event total. Only the
            // per-tier counter is overwritten by ResetGoldenTilesCollectedOnTierUpdate.
            _goldenTilePersistenceManager.AddGoldenTilesCollected(goldenTilesCollected);
            _goldenTilePersistenceManager.AddTotalGoldenTilesCollectedInEvent(goldenTilesCollected);
        }

        public void ResetGoldenTilesCollectedOnTierUpdate(int value)
        {
            _goldenTilePersistenceManager.SetGoldenTilesCollectedOnTierUpdate(value);
        }

        public int GetGoldenTilesCollected()
        {
            return _goldenTilePersistenceManager.GetGoldenTilesCollected();
        }
        
        public int GetTotalGoldenTilesCollectedInEvent()
        {
            return _goldenTilePersistenceManager.GetTotalGoldenTilesCollectedInEvent();
        }

        public void UpdateRewardGrantedForTier(int tierId)
        {
            _goldenTilePersistenceManager.UpdateRewardGrantedForTier(tierId);
        }

        public bool GetRewardGrantedForTier(int tierId)
        {
            return _goldenTilePersistenceManager.GetRewardGrantedForTier(tierId);
        }

        public void ResetGoldenTileCollectedTempWallet()
        {
            _currentLevelGoldenTileCollectedTempWallet = 0;
        }

        public int GetTierTargetByTierId(int tierId)
        {
            return GetTierDataByTierId(tierId).GoldenTileTierTarget;
        }

        public int GetTotalTiers()
        {
            // Tier count is the number of tier config entries, which IsLevelEligible compares with
            // the active tier.
            return _goldenTileConfigManager.GetAllTierData().Count;
        }

        public void Dispose()
        {
            _goldenTileConfigManager.Dispose();
        }
    }
}
