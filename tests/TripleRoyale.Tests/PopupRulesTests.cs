using Managers;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.DailyLoginReward.Popup;
using TripleRoyale.LLPScene;
using TripleRoyale.Popup;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;
using TripleRoyale.Popup.RateUs;
using TripleRoyale.Powerup;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    public class DailyLoginRewardTests : MetaGameTest
    {
        internal static int PowerUps()
        {
            var inventory = Get<Data.Persistence.PersistenceManagers.InventoryDataManager>();
            return inventory.GetInventoryCountForPowerUp(PowerUpType.Undo) + inventory.GetInventoryCountForPowerUp(PowerUpType.Shuffle) +
                   inventory.GetInventoryCountForPowerUp(PowerUpType.Wand);
        }

        /// <summary>
        /// Asks for today's reward as the saga map's landing does; when the popup opens, taps its
        /// first gift box and runs until the popup has closed itself.
        /// </summary>
        internal static bool ClaimToday()
        {
            if (!Get<DailyLoginRewardManager>().TryClaimDailyLoginReward()) return false;
            GameplayScene.Press(((System.Collections.Generic.List<Common_UI.GiftBox>)GameplayScene.Field(WaitFor<DailyLoginRewardPopup>(), "giftBoxes"))[0].gameObject);
            Assert.True(GameplayScene.RunUntil(() => Shown<DailyLoginRewardPopup>() == null, 30f), "the reward popup did not close");
            return true;
        }

        [Fact]
        public void TheDaysRewardIsGrantedOnceADayGrowsDayByDayAndAMissedDayStartsAgain()
        {
            GameplayScene.StartReturning();
            GameplayScene.SetExperiment("dlr", 1);
            Get<LevelManager>().GameCheatLevelToJump(7);
            var manager = Get<DailyLoginRewardManager>();
            int powerUps = PowerUps();

            Assert.True(ClaimToday());
            Assert.Equal(powerUps + 1, PowerUps());
            Assert.Equal(1, manager.GetDailyLoginRewardStreak());
            Assert.False(ClaimToday());

            PassDays(1);
            Assert.True(ClaimToday());
            Assert.Equal(2, manager.GetDailyLoginRewardStreak());

            PassDays(2);
            Assert.True(ClaimToday());
            Assert.Equal(1, manager.GetDailyLoginRewardStreak());
            Assert.Equal(powerUps + 3, PowerUps());
        }
    }

    public class DailyLoginRewardRuleTests : MetaGameTest
    {
        [Fact]
        public void TheSeventhDayAddsTheBonusAndTheWeekStartsAgainAndNothingBeforeLevelSix()
        {
            GameplayScene.StartReturning();
            GameplayScene.SetExperiment("dlr", 1);
            var manager = Get<DailyLoginRewardManager>();
            Get<LevelManager>().GameCheatLevelToJump(5);
            Assert.False(manager.TryClaimDailyLoginReward());
            Get<LevelManager>().GameCheatLevelToJump(6);
            int powerUps = DailyLoginRewardTests.PowerUps();

            for (int day = 1; day <= 7; day++)
            {
                Assert.True(DailyLoginRewardTests.ClaimToday());
                PassDays(1);
            }

            // Days one to four give one item, days five to seven two, and the seventh adds one of each power-up.
            Assert.Equal(powerUps + 4 + 6 + 3, DailyLoginRewardTests.PowerUps());
            Assert.Equal(0, manager.GetDailyLoginRewardStreak());
        }
    }

    public class AutoPopupTests : MetaGameTest
    {
        [Fact]
        public void TheUpdatePopupComesBeforeTheDailyReward()
        {
            GameplayScene.StartReturning();
            GameplayScene.SetExperiment("dlr", 1);
            SetRuntime(("mbv", "5:0"));
            Get<LevelManager>().GameCheatLevelToJump(7);
            GoOnline();
            int surfaced = 0;

            new AutoPopupManager(() => surfaced++).SurfaceAutoPopup();
            var update = WaitFor<ForceUpdatePopup>();
            PlayerLoop.RunFor(0.5f);
            Assert.Equal(1, surfaced);
            Assert.Null(Shown<DailyLoginRewardPopup>());
            GameplayScene.Press(update, "closeButton");
            PlayerLoop.RunFor(0.5f);

            // The next landing that day: the update waits out its cool-down, the day's reward shows.
            new AutoPopupManager(() => surfaced++).SurfaceAutoPopup();
            WaitFor<DailyLoginRewardPopup>();
            Assert.Null(Shown<ForceUpdatePopup>());
            Assert.Equal(2, surfaced);
        }
    }

    public class RewardsViewTests : MetaGameTest
    {
        [Fact]
        public void TheRewardViewCollectedBeforeItsParticlesLoadClosesAndRunsItsCallback()
        {
            GameplayScene.StartReturning();
            int collected = 0;
            PSScreenManager.ShowPopup<TripleRoyale.Popup.RewardView.RewardsViewPopup>(
                new System.Collections.Generic.List<TripleRoyale.Reward.GameReward>(), "test", (System.Action)(() => collected++));
            WaitFor<TripleRoyale.Popup.RewardView.RewardsViewPopup>();

            PSScreenManager.BackActionOnFocus();
            Assert.Equal(1, collected);
            Assert.True(GameplayScene.RunUntil(() => Shown<TripleRoyale.Popup.RewardView.RewardsViewPopup>() == null, 10f));
        }
    }

    public class UpdateAndRateUsRuleTests : MetaGameTest
    {
        /// <summary>Runs frames until the screen manager has no screen or popup on its way.</summary>
        private static void Settle() =>
            Assert.True(GameplayScene.RunUntil(() => !(bool)GameplayScene.Field(Object.FindObjectOfType<PSScreenManager>(), "_screenChangeInProgress"), 10f));

        /// <summary>The auto popups of a landing on the saga map: the update popup, if it opened.</summary>
        private static ForceUpdatePopup Land()
        {
            new AutoPopupManager(null).SurfaceAutoPopup();
            Settle();
            return Shown<ForceUpdatePopup>();
        }

        private static bool CanClose(ForceUpdatePopup update)
        {
            Assert.NotNull(update);
            return ((Common_UI.WELRERENButton)GameplayScene.Field(update, "closeButton")).gameObject.activeSelf;
        }

        /// <summary>The update popup's close button, as the player taps it.</summary>
        private static void Close(ForceUpdatePopup update)
        {
            Assert.True(CanClose(update));
            GameplayScene.Press(update, "closeButton");
            Assert.True(GameplayScene.RunUntil(() => Shown<ForceUpdatePopup>() == null, 10f));
        }

        [Fact]
        public void ASoftUpdateIsAskedForAgainOnlyAfterItsCoolDownAndAHardUpdateAlways()
        {
            GameplayScene.StartReturning();
            SetRuntime(("mbv", "5:0"));
            Assert.Null(Land());

            GoOnline();
            Close(Land());
            Assert.Null(Land());
            PassDays(2);
            Assert.Null(Land());
            PassDays(1);
            Close(Land());

            // A hard update is asked for the same day, and cannot be closed.
            SetRuntime(("mbv", "5:3"));
            Assert.False(CanClose(Land()));
        }

        /// <summary>
        /// Wins the level on show and runs its outro until its auto popups have had their turn:
        /// the rate-us popup, if it opened.
        /// </summary>
        private static RateUsPopup Win()
        {
            GameplayScene.PlayToEnd();
            LevelCompletePopup outro = null;
            Assert.True(GameplayScene.RunUntil(() => (outro = Object.FindObjectOfType<LevelCompletePopup>()) != null
                && (Shown<RateUsPopup>() != null || Popup.LevelOutro.LevelComplete.StateMachine.States.PlayButtonPanelIn.Equals(GameplayScene.State(outro, "_levelCompletePopupStateMachine"))), 30f));
            return Shown<RateUsPopup>();
        }

        private static bool Asks() => new RateUsPopupSurfaceManager().ShouldShowRateUsPopup();

        [Fact]
        public void RateUsAsksAfterThreeWinsFromItsRuntimeUnlockLevelThenAfterItsGapUntilThePlayerRates()
        {
            GameplayScene.StartReturning();
            GameplayScene.SetExperiment("rateUs", 1);
            SetRuntime(("rtul", "8"));
            GoOnline();
            PassDays(1);
            Get<LevelManager>().GameCheatLevelToJump(7);
            GameplayScene.Press(Object.FindObjectOfType<Sagamap.SagamapScreen>(), "playButton");
            GameplayScene.WaitForPlay();

            // Level 8 unlocks it, the third win of the session asks (below the default unlock level 12).
            Assert.Null(Win());
            GameplayScene.Next();
            Assert.Null(Win());
            GameplayScene.Next();
            RateUsPopup rateUs = Win();
            Assert.NotNull(rateUs);
            GameplayScene.Press(rateUs, "closeButton");
            Assert.True(GameplayScene.RunUntil(() => Shown<RateUsPopup>() == null, 10f));

            // Asked again once more than two days have passed, online; five stars open the store's rating widget, and it asks no more.
            Assert.False(Asks());
            PassDays(2);
            Assert.False(Asks());
            PassDays(1);
            Assert.True(Asks());
            // The network goes away and the device tells the game, which checks again at once.
            NetworkStandIn.PingsAnswered = false;
            ConnectionWrapper.IsInternetConnected(true);
            Assert.True(GameplayScene.RunUntil(() => !ConnectionWrapper.IsInternetConnected(), 10f));
            Assert.False(Asks());
            GoOnline();
            PSScreenManager.ShowPopup<RateUsPopup>("level_outro", null);
            rateUs = WaitFor<RateUsPopup>();
            GameplayScene.PressChild(rateUs, "star5");
            GameplayScene.Press(GameplayScene.Field(rateUs, "rateUsUIController"), "submitButton");
            WaitFor<InHouseReviewWidget>();
            Assert.True(GameplayScene.RunUntil(() => Shown<RateUsPopup>() == null, 10f));
            PassDays(10);
            Assert.False(Asks());
        }
    }
}
