using System.Collections.Generic;
using Managers;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.DailyLoginReward.Popup;
using TripleRoyale.Powerup;
using TripleRoyale.Sagamap;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    public class DailyLoginRewardTests : MetaGameTest
    {
        /// <summary>The popup's prefab: its header, progress bar and one gift box.</summary>
        private static void BuildDailyLoginRewardPopup()
        {
            var popup = Prefab<DailyLoginRewardPopup>("DailyLoginRewardPopup");
            Wire(popup, "headerText1", Child<WELREREN.WELRERENText>(popup));
            Wire(popup, "headerText2", Child<WELREREN.WELRERENText>(popup));
            Wire(popup, "popupIn", Sequencer(popup, "in"));
            Wire(popup, "popupOut", Sequencer(popup, "out"));
            Wire(popup, "dailyLoginRewardProgressBar", Wire(Child<DailyLoginRewardProgressBar>(popup), "dailyLoginRewardProgressBarData", new List<DailyLoginProgressSlotViewHandler>()));
            var giftBox = Child<GiftBox>(popup);
            Wire(giftBox, "lid", Child<RectTransform>(giftBox, "lid").transform);
            Wire(popup, "giftBoxes", new List<GiftBox> { giftBox });
        }

        private static int PowerUps()
        {
            var inventory = Get<Data.Persistence.PersistenceManagers.InventoryDataManager>();
            return inventory.GetInventoryCountForPowerUp(PowerUpType.Undo) + inventory.GetInventoryCountForPowerUp(PowerUpType.Shuffle) +
                   inventory.GetInventoryCountForPowerUp(PowerUpType.Wand);
        }

        /// <summary>Asks for today's reward; when the popup opens, opens its gift box and closes it.</summary>
        private static bool ClaimToday()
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
            SetExperiment("dlr", 1);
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
}
