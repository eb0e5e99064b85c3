using System.Collections.Generic;
using Managers;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.DailyLoginReward.Popup;
using TripleRoyale.ForceUpdate;
using TripleRoyale.LLPScene;
using TripleRoyale.Popup;
using TripleRoyale.Popup.RateUs;
using TripleRoyale.Reward;
using TripleRoyale.Powerup;
using TripleRoyale.Sagamap;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    public class DailyLoginRewardTests : MetaGameTest
    {
        /// <summary>The popup's prefab: its headers, animations, progress bar and three gift boxes.</summary>
        internal static void BuildDailyLoginRewardPopup()
        {
            var popup = Prefab<DailyLoginRewardPopup>("DailyLoginRewardPopup");
            Wire(popup, "headerText1", Child<WELREREN.WELRERENText>(popup));
            Wire(popup, "headerText2", Child<WELREREN.WELRERENText>(popup));
            Wire(popup, "popupIn", Sequencer(popup, "in"));
            Wire(popup, "popupOut", Sequencer(popup, "out"));
            Wire(popup, "dailyLoginRewardProgressBar", Wire(Child<DailyLoginRewardProgressBar>(popup), "dailyLoginRewardProgressBarData", new List<DailyLoginProgressSlotViewHandler>()));
            var giftBoxes = new List<GiftBox>();
            for (int i = 0; i < 3; i++)
            {
                var giftBox = Child<GiftBox>(popup);
                foreach (string field in new[] { "boxStaticAnimation", "giftBoxFadeIn", "giftBoxFadeOut", "giftBoxJumpIn", "giftBoxOpen" })
                {
                    Wire(giftBox, field, Sequencer(giftBox, field));
                }
                foreach (string field in new[] { "boxBase", "lid", "openLid" })
                {
                    Wire(giftBox, field, Child<RectTransform>(giftBox, field).transform);
                }
                Wire(giftBox, "startPos", Child<RectTransform>(popup, "start").transform);
                Wire(giftBox, "endPos", Child<RectTransform>(popup, "end").transform);
                Wire(giftBox, "giftBoxRayParticle", Child<ParticleSystem>(giftBox));
                giftBoxes.Add(giftBox);
            }
            Wire(popup, "giftBoxes", giftBoxes);
        }

        internal static int PowerUps()
        {
            var inventory = Get<Data.Persistence.PersistenceManagers.InventoryDataManager>();
            return inventory.GetInventoryCountForPowerUp(PowerUpType.Undo) + inventory.GetInventoryCountForPowerUp(PowerUpType.Shuffle) +
                   inventory.GetInventoryCountForPowerUp(PowerUpType.Wand);
        }

        /// <summary>Asks for today's reward; when the popup opens, opens its gift box and closes it.</summary>
        internal static bool ClaimToday()
        {
            if (!Get<DailyLoginRewardManager>().TryClaimDailyLoginReward()) return false;
            var popup = WaitFor<DailyLoginRewardPopup>();
            popup.OnGiftBoxTapped(0);
            popup.CheckHide();
            PlayerLoop.RunFor(0.5f);
            return true;
        }

        [Fact]
        public void TheDaysRewardIsGrantedOnceADayGrowsDayByDayAndAMissedDayStartsAgain()
        {
            StartGame();
            GameplayScene.SetExperiment("dlr", 1);
            Get<LevelManager>().GameCheatLevelToJump(7);
            BuildDailyLoginRewardPopup();
            StartScreens(Prefab<SagamapScreen>("SagamapScreen"));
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
            StartGame();
            GameplayScene.SetExperiment("dlr", 1);
            DailyLoginRewardTests.BuildDailyLoginRewardPopup();
            StartScreens(Prefab<SagamapScreen>("SagamapScreen"));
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
        public void TheUpdatePopupComesBeforeTheDailyRewardAndARewardReachesTheInventory()
        {
            StartGame();
            GameplayScene.SetExperiment("dlr", 1);
            SetRuntime(("mbv", "5:0"));
            Get<LevelManager>().GameCheatLevelToJump(7);
            BuiltPrefab<ForceUpdatePopup>("ForceUpdatePopup");
            DailyLoginRewardTests.BuildDailyLoginRewardPopup();
            StartScreens(Prefab<SagamapScreen>("SagamapScreen"));
            GoOnline();
            int surfaced = 0;

            new AutoPopupManager(() => surfaced++).SurfaceAutoPopup();
            var update = WaitFor<ForceUpdatePopup>();
            PlayerLoop.RunFor(0.5f);
            Assert.Equal(1, surfaced);
            Assert.Null(Shown<DailyLoginRewardPopup>());
            update.ClosePopup();
            PlayerLoop.RunFor(0.5f);

            // The next landing that day: the update waits out its cool-down, the day's reward shows.
            new AutoPopupManager(() => surfaced++).SurfaceAutoPopup();
            WaitFor<DailyLoginRewardPopup>();
            Assert.Null(Shown<ForceUpdatePopup>());
            Assert.Equal(2, surfaced);

            int powerUps = DailyLoginRewardTests.PowerUps();
            Get<GameRewardsManager>().GrantReward(new GameReward(GameRewardType.WAND, 2), "earn", "chapter");
            Assert.Equal(powerUps + 2, DailyLoginRewardTests.PowerUps());
        }
    }

    public class UpdateAndRateUsRuleTests : MetaGameTest
    {
        /// <summary>What the update popup records when it shows.</summary>
        private static void UpdatePopupShown()
        {
            var attributes = Get<AttributesManager>();
            attributes.ForceUpdatePopupSurfacingCount++;
            attributes.LastSeenForceUpdatePopup = PSUtil.GetAbsoluteDayFromEpoch();
        }

        [Fact]
        public void ASoftUpdateIsAskedForAgainOnlyAfterItsCoolDownAndAHardUpdateAlways()
        {
            StartGame();
            SetRuntime(("mbv", "5:0"));
            Assert.Equal(new[] { false, false }, new ForceUpdateManager().IsUpdateAvailable());

            GoOnline();
            Assert.Equal(new[] { true, false }, new ForceUpdateManager().IsUpdateAvailable());
            UpdatePopupShown();
            Assert.False(new ForceUpdateManager().IsUpdateAvailable()[0]);
            PassDays(2);
            GoOnline();
            Assert.False(new ForceUpdateManager().IsUpdateAvailable()[0]);
            PassDays(1);
            GoOnline();
            Assert.True(new ForceUpdateManager().IsUpdateAvailable()[0]);

            SetRuntime(("mbv", "5:3"));
            UpdatePopupShown();
            Assert.Equal(new[] { false, true }, new ForceUpdateManager().IsUpdateAvailable());
            SetRuntime(("mbv", "0:0"));
            Assert.Equal(new[] { false, false }, new ForceUpdateManager().IsUpdateAvailable());
        }

        [Fact]
        public void RateUsAsksAfterThreeWinsFromItsRuntimeUnlockLevelOnDayOneThenAfterItsGaps()
        {
            StartGame();
            GameplayScene.SetExperiment("rateUs", 1);
            SetRuntime(("rtul", "5"));
            GoOnline();
            var levels = Get<LevelManager>();
            var gameState = Get<Data.Persistence.PersistenceManagers.GameStateManager>();
            levels.GameCheatLevelToJump(4);
            PassDays(1);
            GoOnline();
            for (int i = 0; i < 3; i++) levels.IncrementLevelsWonInCurrentSession();
            Assert.False(new RateUsPopupSurfaceManager().ShouldShowRateUsPopup());

            levels.GameCheatLevelToJump(5);
            Assert.True(new RateUsPopupSurfaceManager().ShouldShowRateUsPopup());
            gameState.SetAppearanceTimeStamp();
            gameState.IncrementAppearanceCount();
            Assert.False(new RateUsPopupSurfaceManager().ShouldShowRateUsPopup());
            PassDays(3);
            GoOnline();
            Assert.True(new RateUsPopupSurfaceManager().ShouldShowRateUsPopup());

            gameState.SetPlayerRatingAsDone();
            Assert.False(new RateUsPopupSurfaceManager().ShouldShowRateUsPopup());
        }
    }
}
