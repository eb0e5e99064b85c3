using System.Linq;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.BonusLevelsConfigData;
using Data.ConfigData.DailyChallengeConfigData;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.BonusLevels;
using TripleRoyale.DailyChallenge.Popups;
using TripleRoyale.DailyChallenge.Utilities;
using UnityEngine.AddressableAssets;
using TripleRoyale.GameBoard;
using TripleRoyale.Powerup;
using TripleRoyale.Reward;
using UnityEngine;
using Xunit;
using static TripleRoyale.Tests.MetaGameTest;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The game's managers bound in-process in GameManager's order (its InitializeDependencies, the
    /// saved-data wrappers, then InitializeGameDependencies up to the manager a test needs), on a
    /// mock clock, with the named experiments set to variant 1 by a server sync reply handed to
    /// ExperimentWrapper's own response handler. Every other experiment reads 0.
    /// </summary>
    public abstract class GameModeTest : EngineTest
    {
        protected const long Day = 24 * 60 * 60;
        /// <summary>Noon of a fixed day, so a test's day changes do not cross midnight by chance.</summary>
        protected const long Noon = 1797249600;

        protected LevelManager Levels;

        protected void StartGame(long now, params string[] experimentsOn)
        {
            PlayerLoop.Speed = float.PositiveInfinity;
            MetaGameTest.BindServices();
            new GameObject("ScreenManager").AddComponent<PSScreenManager>();
            SetTime(now);
            Data.Game.Instance.Initialize();
            string exps = string.Join(";", experimentsOn.Select(e => e + ":1:100:1:1:[0.00,1.00]"));
            ExperimentWrapper.Instance.HandleServerResponse(
                $"{{\"a\":\"sync\",\"s\":true,\"d\":{{\"refId\":\"{UserWrapper.Instance.SyncId}\",\"lastUpdate\":\"1\",\"userExp\":\"\",\"exp\":\"{exps}\"}}}}");
            Levels = Await(MetaGameTest.BindLevelManagers());
        }

        /// <summary>The game's own clock, set as its time cheat does.</summary>
        protected static void SetTime(long timestamp)
        {
            TimeManager.Instance.UpdateTime(timestamp, true);
        }

        protected BaseLevelConfigData LevelConfig(int level)
        {
            BaseLevelConfigData config = null;
            Levels.GetLevelConfig(level, c => config = c);
            GameplayScene.RunUntil(() => config != null, 10f);
            return config;
        }

        /// <summary>What GameplayScreen.UpdateLevelDataOnGameWin records for the level being played.</summary>
        protected void WinCurrentLevel()
        {
            int level = Levels.GetCurrentLevel();
            Levels.IncreaseLevelPlayCount(Levels.GetCurrentGroup(), level);
            Levels.SetLevelAttemptsToFirstWin(Levels.GetCurrentGroup(), level);
        }

        protected static int PowerUps(PowerUpType type)
        {
            return DependencyProvider.GetInstanceAsSingle<InventoryDataManager>().GetInventoryCountForPowerUp(type);
        }
    }

    public class DailyChallengeTests : GameModeTest
    {
        [Fact]
        public void TheDayLevelComesFromTheWeekConfigAndWinsGrantStickersAndTheConfiguredRewards()
        {
            StartGame(Noon, "daily_challenge", "dc_unlock");
            Levels.GameCheatLevelToJump(6);
            var dailyChallenge = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            Assert.True(dailyChallenge.IsDailyChallengeUnlocked());
            int undo = PowerUps(PowerUpType.Undo);

            for (int day = 1; day <= 4; day++)
            {
                SetTime(Noon + (day - 1) * Day);
                if (day == 2)
                {
                    continue;
                }
                dailyChallenge.OpenDailyChallengeDirectFlow("test");
                PlayerLoop.RunFor(1f);
                Assert.Equal(GameplayModes.DailyChallenge, DependencyProvider.GetInstanceAsSingle<GameModeManager>().GetGameMode());
                Assert.Equal(day, Levels.GetCurrentLevel());
                var config = Assert.IsType<DailyChallengeLevelConfigData>(LevelConfig(day));
                Assert.Equal(120 + 30 * (day - 1), config.TimeValue);
                dailyChallenge.SetLastDailyChallengePlayed();
                Assert.True(dailyChallenge.GetIsDailyChallengePlayedToday());

                WinCurrentLevel();
                Assert.True(Levels.GetIsTodaysDailyChallengeCompleted());
                dailyChallenge.SetStickerCollected(1, day);
                Levels.TryGrantRewardOnLevelComplete(1, dailyChallenge.GetTotalLevelsClearedForWeek(1));
            }

            Assert.Equal(3, dailyChallenge.GetTotalSticketsCollectedForWeek(1));
            Assert.False(dailyChallenge.GetStickerCollected(1, 2));
            Assert.False(Levels.IsLevelWon(1, 2));
            // The config rewards the third day cleared: one undo, once.
            Assert.Equal(undo + 1, PowerUps(PowerUpType.Undo));
            Levels.TryGrantRewardOnLevelComplete(1, 3);
            Assert.Equal(undo + 1, PowerUps(PowerUpType.Undo));
        }

        [Fact]
        public void TheNewStickerPopupKeepsTheStickerViewItLoadsAndReleasesItOnClose()
        {
            StartGame(Noon, "daily_challenge");
            AddressablesContent.RegisterPrefab("StickerUnlockBackground", new GameObject("StickerUnlockBackground"));
            var popup = GameplayScene.Wire(new GameObject("DailyChallengeIntroPopup").AddComponent<DailyChallengeIntroPopup>(), 0);
            var holder = (Transform)GameplayScene.Field(popup, "viewHolder");

            popup.Initialize(IntroType.NextStickerOnOutro, "outro", "gameplay", false, null);
            Assert.True(GameplayScene.RunUntil(() => holder.childCount == 1, 10f));
            GameObject sticker = holder.GetChild(0).gameObject;
            popup.OutroAnimation(null);
            PlayerLoop.RunFor(2f);

            Assert.True(sticker == null, "the sticker view was not released");
        }
    }

    public class BonusLevelTests : GameModeTest
    {
        [Fact]
        public void ABonusLevelSurfacesAfterTheMappedLevelWithItsObjectiveAndItsWinIsSaved()
        {
            StartGame(Noon, "bonus_levels");
            var bonus = DependencyProvider.GetInstanceAsSingle<BonusLevelUtilities>();
            Assert.True(GameplayScene.RunUntil(() => bonus.GetTotalLevels() == 3, 10f));

            for (int level = 1; level <= 3; level++)
            {
                Levels.SetSelectedLevelIndex(level);
                WinCurrentLevel();
                Assert.Equal(level == 2, bonus.IsLevelEligibleToSurfaceBonusLevel(level));
                if (level == 2)
                {
                    PlayBonusLevel(bonus);
                }
            }

            var game = Data.Game.Instance;
            string saved = game.SaveContent(0).Print();
            game.RestoreContent(new JSONObject(saved), 0);
            Assert.Equal(1, DependencyProvider.GetInstanceAsSingle<BonusLevelProgressionManager>().GetTotalLevelsCleared());
        }

        /// <summary>The outro's bonus button (BottomSectionViewHandlerVariant1.OnClickBonusLevel), a win, then its next button.</summary>
        private void PlayBonusLevel(BonusLevelUtilities bonus)
        {
            var modes = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            modes.ChangeGameMode(GameplayModes.BonusLevel);
            Levels.SetSelectedLevelIndex(Levels.GetLatestLevel());
            Assert.Equal(1, Levels.GetCurrentLevel());
            var config = Assert.IsType<BonusLevelConfigData>(LevelConfig(1));
            Assert.Equal(BonusLevelObjectives.Timed, config.LevelObjectiveParameter.LevelObjective);
            Assert.True(bonus.IsTimerEligibleInBonusLevel(config));
            Assert.Equal(150, bonus.GetTimeValueForBonusLevel(config));
            WinCurrentLevel();
            modes.ChangeGameMode(GameplayModes.NormalGamePlay);
        }
    }
}
