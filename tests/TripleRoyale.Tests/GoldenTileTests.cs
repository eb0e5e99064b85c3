using System.Reflection;
using Core;
using ObsaRio.DependencyManagement;
using TripleRoyale.GoldenTileEvent;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;
using TripleRoyale.Powerup;
using UnityEngine;
using Xunit;
using static TripleRoyale.Tests.MetaGameTest;
using static Signals.GameBoardSignals;

namespace TripleRoyale.Tests
{
    public class GoldenTileTests : GameModeTest
    {
        private GoldenTileEventManager _golden;

        /// <summary>GameplayScreen.SetupForGoldenTiles as a level of normal play starts.</summary>
        private void StartLevel()
        {
            _golden.TryStartNewGoldenTileEvent();
            _golden.ResetGoldenTileCollectedTempWallet();
            _golden.CheckForPendingRewardGrant();
        }

        /// <summary>The delayed bindings of a start (GameManager, or the first won level), awaited.</summary>
        private void BindDelayedDependencies()
        {
            var binder = DependencyProvider.BindInstanceAsSingle(new DelayedDependencyBinder());
            Await(binder.BindDelayedDependencies());
            _golden = DependencyProvider.GetInstanceAsSingle<GoldenTileEventManager>();
        }

        [Fact]
        public void CollectedGoldenTilesMoveThePlayerUpTheTiersTheTierRewardIsGrantedOnceAndAnEndedEventResets()
        {
            StartGame(Noon, "golden_tile");
            Levels.GameCheatLevelToJump(6);
            BindDelayedDependencies();
            int undo = PowerUps(PowerUpType.Undo);

            StartLevel();
            Assert.Equal(GoldenTileEventState.Active, _golden.GetGoldenTileEventState());
            Assert.True(_golden.IsLevelEligible(6));
            var signals = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            for (int i = 0; i < 12; i++)
            {
                signals.Fire(new SignalOnGoldenTileCollected(null));
            }
            Assert.Equal(12, _golden.GetCurrentLevelGoldenTileCollectedTempWallet());

            // The won level's outro commits the level's tiles and moves up a tier past the target of 10.
            _golden.AddGoldenTilesCollected(_golden.GetCurrentLevelGoldenTileCollectedTempWallet());
            var outro = new GameObject("LevelCompletePopup").AddComponent<LevelCompletePopup>();
            typeof(LevelCompletePopup).GetField("_goldenTileEventManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(outro, _golden);
            typeof(LevelCompletePopup).GetMethod("UpdateGoldenTileProgressTierForAutoGrant", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(outro, new object[] { _golden.GetGoldenTilesCollected(), _golden.GetTierTargetByTierId(1) });
            Assert.Equal(2, _golden.GetActiveTierId());
            Assert.Equal(2, _golden.GetGoldenTilesCollected());

            Levels.GameCheatLevelToJump(7);
            StartLevel();
            StartLevel();
            Assert.Equal(undo + 1, PowerUps(PowerUpType.Undo));
            Assert.True(_golden.GetRewardGrantedForTier(1));

            // The next start after the event's 48 hours resets it.
            SetTime(Noon + 49 * 3600);
            Assert.Equal(GoldenTileEventState.Expired, _golden.GetGoldenTileEventState());
            BindDelayedDependencies();
            Assert.Equal(GoldenTileEventState.InActive, _golden.GetGoldenTileEventState());
            Assert.Equal(1, _golden.GetActiveTierId());
            Assert.Equal(0, _golden.GetGoldenTilesCollected());
        }
    }
}
