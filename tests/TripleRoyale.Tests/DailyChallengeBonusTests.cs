using System.Linq;
using Data.ConfigData.BonusLevelsConfigData;
using Data.ConfigData.DailyChallengeConfigData;
using Data.Persistence.PersistenceManagers;
using Managers;
using TripleRoyale.DailyChallenge;
using TripleRoyale.DailyChallenge.Popups;
using TripleRoyale.DailyChallenge.RewardPanel;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;
using TripleRoyale.Powerup;
using UnityEngine;
using Xunit;
using DailyChallengeStates = TripleRoyale.DailyChallenge.States;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The game started as host/ starts it, on its own clock set to a fixed noon as its time cheat
    /// sets it, with experiments given through GameplayScene.SetExperiment.
    /// </summary>
    public abstract class GameModeTest : MetaGameTest
    {
        /// <summary>Noon of a fixed day, so a test's day changes do not cross midnight by chance.</summary>
        private const long Noon = 1797249600;

        /// <summary>
        /// A new player with the experiments on variant 1 wins level 1, then jumps with the game's
        /// cheat (the levels before it won) to the level, which is ready to play.
        /// </summary>
        protected static void StartAtLevel(int level, params string[] experimentsOn)
        {
            GameplayScene.Start();
            foreach (string experiment in experimentsOn) GameplayScene.SetExperiment(experiment, 1);
            TimeManager.Instance.UpdateTime(Noon, true);
            GameplayScene.PlayUpToLevel(2);
            GameplayScene.JumpToLevel(level);
        }

        protected static int PowerUps(PowerUpType type) => Get<InventoryDataManager>().GetInventoryCountForPowerUp(type);
    }

    public class DailyChallengeTests : GameModeTest
    {
        /// <summary>Runs frames until the daily challenge screen's state machine is in the state.</summary>
        private static DailyChallengeScreen ScreenIn(DailyChallengeStates state)
        {
            DailyChallengeScreen screen = null;
            Assert.True(GameplayScene.RunUntil(() => (screen = Object.FindObjectOfType<DailyChallengeScreen>()) != null
                && state.Equals(GameplayScene.State(screen, "_stateMachine")), 30f), "the daily challenge screen did not reach " + state);
            return screen;
        }

        [Fact]
        public void EachDayPlaysItsLevelFromTheWeekConfigAndAWinGrantsItsStickerAndTheThirdStickersGiftBox()
        {
            StartAtLevel(6, "daily_challenge", "dc_unlock");
            int undo = PowerUps(PowerUpType.Undo);
            Get<DailyChallengeUtilities>().OpenDailyChallengeDirectFlow("home");

            DailyChallengeScreen screen = null;
            foreach (int day in new[] { 1, 3, 4 })
            {
                if (screen != null)
                {
                    // Days later the screen's play button opens that day's level; day 2 is missed.
                    PassDays(day - Get<LevelManager>().GetCurrentLevel());
                    PlayerLoop.RunFor(2f);
                    GameplayScene.Press(screen, "playButton");
                }
                Assert.True(GameplayScene.RunUntil(() => GameplayScene.IsPlaying()
                    && GameplayModes.DailyChallenge.Equals(GameplayScene.Field(GameplayScene.Screen, "_gameplayMode")), 30f), "the day's level did not reach play");
                Assert.Equal(day, Get<LevelManager>().GetCurrentLevel());
                Assert.Equal(120 + 30 * (day - 1), Assert.IsType<DailyChallengeLevelConfigData>(GameplayScene.LevelConfig).TimeValue);
                GameplayScene.PlayToEnd();

                // The outro leaves for the daily challenge screen, which grants the day's sticker; a tap goes on.
                screen = ScreenIn(DailyChallengeStates.StickerReveal);
                var panel = screen.GetComponentsInChildren<DailyChallengeRewardPanelViewHandler>(true)[0];
                GameplayScene.Press(panel, "tintButton");
                if (day == 4)
                {
                    // The third sticker fills the bar's gift box slot: its rewards show, then Collect.
                    var giftBox = screen.GetComponentsInChildren<GiftBoxRewardViewHandler>(true)[0];
                    Assert.True(GameplayScene.RunUntil(() => ((GameObject)GameplayScene.Field(giftBox, "rewardText")).activeInHierarchy, 10f));
                    GameplayScene.Press(giftBox, "collectButton");
                }
                ScreenIn(DailyChallengeStates.DailyChallengeInitialize);
                if (day == 1)
                {
                    GameplayScene.Press(WaitFor<DailyChallengeHowToPlayPopup>().gameObject);
                }
            }

            var dailyChallenge = Get<DailyChallengeUtilities>();
            Assert.Equal(new[] { true, false, true, true }, new[] { 1, 2, 3, 4 }.Select(d => dailyChallenge.GetStickerCollected(1, d)));
            // The week config rewards the third day cleared with one undo.
            Assert.Equal(undo + 1, PowerUps(PowerUpType.Undo));
        }

        [Fact]
        public void TheNextStickerPopupShowsTheStickerViewAndItsLetsGoOpensTodaysDailyChallenge()
        {
            GameplayScene.StartReturning();
            GameplayScene.SetExperiment("daily_challenge", 1);
            // As the level outro's auto popups open it.
            PSScreenManager.ShowPopup<DailyChallengeIntroPopup>(IntroType.NextStickerOnOutro, "next_sticker", "daily_challenge", false, null);
            var popup = WaitFor<DailyChallengeIntroPopup>();
            var holder = (Transform)GameplayScene.Field(popup, "viewHolder");
            Assert.True(GameplayScene.RunUntil(() => holder.childCount == 1, 10f), "the sticker view was not shown");

            GameplayScene.Press(popup, "playCTA");
            Assert.True(GameplayScene.RunUntil(() => GameplayScene.IsPlaying()
                && GameplayModes.DailyChallenge.Equals(GameplayScene.Field(GameplayScene.Screen, "_gameplayMode")), 30f), "today's level did not reach play");
            Assert.Equal(1, Get<LevelManager>().GetCurrentLevel());
            Assert.True(popup == null);
        }
    }

    public class BonusLevelTests : GameModeTest
    {
        [Fact]
        public void ABonusLevelSurfacesAfterTheMappedLevelIsPlayedWithItsObjectiveAndItsWinIsReadBackByTheNextStart()
        {
            GameplayScene.Start();
            GameplayScene.SetExperiment("bonus_levels", 1);
            // The bonus levels are set up at a start that has the experiment.
            GameplayScene.Restart();

            GameplayScene.PlayToEnd();
            Assert.False(WaitFor<LevelCompletePopup>().IsLevelEligibleToSurfaceBonusLevel());
            GameplayScene.Next();
            GameplayScene.PlayToEnd();
            var outro = WaitFor<LevelCompletePopup>();
            Assert.True(outro.IsLevelEligibleToSurfaceBonusLevel());
            PlayerLoop.RunFor(3f);
            GameplayScene.Press(GameplayScene.OutroButtons(outro), "primaryButton");

            GameplayScene.WaitForPlay();
            Assert.Equal(GameplayModes.BonusLevel, Get<GameModeManager>().GetGameMode());
            Assert.IsType<BonusLevelConfigData>(GameplayScene.LevelConfig);
            // The shipped first bonus level is timed: its 150 seconds run on the level's timer.
            Assert.InRange(GameplayScene.Screen.GetTimerViewHandler().GetTimerValue().GetCurrentTimerValue(), 140, 150);
            GameplayScene.PlayToEnd();
            WaitFor<LevelCompletePopup>();

            GameplayScene.Restart(() => Object.FindObjectOfType<Sagamap.SagamapScreen>() != null);
            Assert.Equal(1, Get<BonusLevelProgressionManager>().GetTotalLevelsCleared());
        }
    }
}
