using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ads;
using Ads.AdmonAds.InterstitialAds;
using Data.Persistence.PersistenceManagers;
using Economy.IAPResources;
using Managers;
using Newtonsoft.Json.Linq;
using TripleRoyale.Popup.InAppPurchase;
using TripleRoyale.Powerup;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace TripleRoyale.Tests
{
    public class AdsTests : MetaGameTest
    {
        /// <summary>The ad SDK stand-in keeps what a test made available: a fresh SDK for the next test.</summary>
        public override void Dispose()
        {
            IronSourceStandIn.Reset();
            base.Dispose();
        }

        /// <summary>
        /// A player whose saved experiments give ads (and variant 1 of the given experiment),
        /// started again from the save folder: the start's GameAdsManager sets up the mediation.
        /// What the first start should leave in the save folder besides is done before the restart.
        /// </summary>
        private GameAdsManager StartAds(string experiment = null, System.Action beforeRestart = null)
        {
            GameplayScene.Start();
            GameplayScene.SetExperiment("ads", 1);
            if (experiment != null) GameplayScene.SetExperiment(experiment, 1);
            beforeRestart?.Invoke();
            GameplayScene.Restart();
            return Get<GameAdsManager>();
        }

        /// <summary>
        /// Runtime values as the runtime download delivers them ("key,value;..."), over none (the
        /// wrapper keeps them in a static, which MetaGameTest empties again at the end).
        /// </summary>
        private void SetRuntimes(string runtimes)
        {
            SetRuntime();
            RuntimeWrapper.Instance.HandleServerResponse("{\"lu\":1,\"r\":\"" + runtimes + "\"}");
        }

        /// <summary>The player watches the ad on screen for this many seconds (the mediation times the watch on the wall clock).</summary>
        private static void Watch(float seconds)
        {
            Thread.Sleep((int)(seconds * 1000));
        }

        [Fact]
        public void ARewardedAdWatchedToTheEndGrantsOnceAndReportsNoFailure()
        {
            GameAdsManager ads = StartAds();
            IronSourceStandIn.MakeAdsAvailable(interstitial: false);
            int granted = 0, failed = 0;

            Assert.True(ads.IsRewardedAdEligible());
            ads.TrySurfaceRewardedAds(() => granted++, () => failed++);
            Assert.Equal(IronSourceAdUnits.REWARDED_VIDEO, IronSourceStandIn.ShownAd);
            // The mediation grants only a close that comes at least five seconds into the watch.
            Watch(5.5f);
            IronSourceStandIn.EndShownAd();

            Assert.Equal(1, granted);
            Assert.Equal(0, failed);
        }

        [Fact]
        public void ARewardedAdNotAvailableOrSkippedReportsAFailureAndGrantsNothing()
        {
            GameAdsManager ads = StartAds();
            int granted = 0, failed = 0;

            Assert.False(ads.IsRewardedAdEligible());
            ads.TrySurfaceRewardedAds(() => granted++, () => failed++);
            Assert.Null(IronSourceStandIn.ShownAd);
            Assert.Equal(1, failed);

            // Skipped past the minimum watch time, before the end (no rewarded event).
            IronSourceStandIn.MakeAdsAvailable(interstitial: false);
            ads.TrySurfaceRewardedAds(() => granted++, () => failed++);
            Watch(6.5f);
            IronSourceStandIn.EndShownAd(watchedToTheEnd: false);

            Assert.Equal(0, granted);
            Assert.Equal(2, failed);
        }

        [Fact]
        public void WithTheGamesCachingExperimentTheInterstitialPlaysAsTheRewardedAdAndGrantsOnce()
        {
            GameAdsManager ads = StartAds("admon_w2e_caching");
            IronSourceStandIn.MakeAdsAvailable();
            int granted = 0, failed = 0;

            // Both ads are ready at the same price: with caching on, the interstitial wins.
            ads.TrySurfaceRewardedAds(() => granted++, () => failed++);
            Assert.Equal(IronSourceAdUnits.INTERSTITIAL, IronSourceStandIn.ShownAd);
            IronSourceStandIn.EndShownAd();

            Assert.Equal(1, granted);
            Assert.Equal(0, failed);
        }

        [Fact]
        public void AnInterstitialShowsAtALevelWinOnlyPastTheUnlockLevelAndTheCooldownAndTheOutroFollowsIt()
        {
            StartAds(beforeRestart: () => SetRuntimes("inul,3;iacool,0;"));
            IronSourceStandIn.MakeAdsAvailable(rewardedVideo: false);

            // Winning level 1 brings the player to level 2, below the unlock level: no ad.
            GameplayScene.PlayToEnd();
            PlayerLoop.RunFor(3f);
            Assert.Null(IronSourceStandIn.ShownAd);
            GameplayScene.Next();
            // Winning level 2 reaches it: the ad shows, and the outro waits for its close.
            GameplayScene.PlayToEnd();
            PlayerLoop.RunFor(3f);
            Assert.Equal(IronSourceAdUnits.INTERSTITIAL, IronSourceStandIn.ShownAd);
            Assert.Null(Shown<Popup.LevelOutro.LevelCompletePopup.LevelCompletePopup>());
            IronSourceStandIn.EndShownAd();
            GameplayScene.Next();

            // The next ad waits for two more games (this is one), however little time has passed.
            IronSourceStandIn.MakeAdsAvailable(rewardedVideo: false);
            GameplayScene.PlayToEnd();
            PlayerLoop.RunFor(3f);
            Assert.Null(IronSourceStandIn.ShownAd);
            Assert.NotNull(Shown<Popup.LevelOutro.LevelCompletePopup.LevelCompletePopup>());
        }

        [Fact]
        public void TheBannerShowsPastItsUnlockLevelAndHidesWhileTheScreenChanges()
        {
            StartAds(beforeRestart: () =>
            {
                SetRuntimes("bul,2;");
                IronSourceStandIn.MakeAdsAvailable(false, false, banner: true);
            });
            Assert.False(IronSourceStandIn.BannerShown);

            GameplayScene.PlayToEnd();
            GameplayScene.Next();
            Assert.True(IronSourceStandIn.BannerShown);

            // The outro's Next button: the banner is hidden while the loading screen covers the
            // change of screen, and shown again on the next level.
            GameplayScene.PlayToEnd();
            GameplayScene.Press(GameplayScene.OutroButtons(GameplayScene.Outro()), "primaryButton");
            Assert.True(GameplayScene.RunUntil(() => !IronSourceStandIn.BannerShown, 10f));
            GameplayScene.WaitForPlay();
            Assert.True(IronSourceStandIn.BannerShown);
        }

        [Fact]
        public void ThePriceCeilingRuntimesTheGameSendsPickTheSegmentsBucketForTheBannerCpm()
        {
            StartAds(beforeRestart: () =>
            {
                // The ad config a previous session stored: the segment's price-ceiling buckets.
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "mediationConfig.dat"),
                    "{\"MediationConfig\":{\"lastFetchAt\":" + PSUtil.GetCurrentTimestamp() +
                    ",\"mcr\":{\"ironSourceAds\":[[{\"d\":[\"default\"],\"pcV2\":[\"0to100\",\"100to200\",\"200plus\"]}]]}}}");
                // The control runtime is for variant 1; the variant runtime is for variant 0 (this
                // user's) from the first day on, after one impression, over the last impression.
                SetRuntimes("ampcb_control,1:2:100:100;ampcb_var,0:0:1:1;bul,1;");
                IronSourceStandIn.MakeAdsAvailable(false, false, banner: true);
            });
            Assert.True(GameplayScene.RunUntil(() => IronSourceStandIn.BannerShown, 10f));

            Assert.True(IronSourceStandIn.RecordBannerImpression(0.0015));

            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "mediationData.dat")));
            JObject priceCeiling = JObject.Parse((string)saved["priceCeiling"]);
            Assert.Equal("100to200", (string)priceCeiling["currentCpmBucket"]);
        }
    }

    public class PurchaseTests : MetaGameTest
    {
        private const string UndoPack = "com.tileroyale.game.undo_small";

        private static int Count(PowerUpType powerUpType) => Get<InventoryDataManager>().GetInventoryCountForPowerUp(powerUpType);

        /// <summary>
        /// A player on level 2 (undo unlocked; the first won level bound the store), on a device
        /// with a network, in the given variant of the store popup experiment, who has run out of
        /// undos and taps undo: the game opens its out-of-power-up store popup.
        /// </summary>
        private static T OpenStoreForUndo<T>(int popupVariant) where T : Component
        {
            GameplayScene.Start();
            GameplayScene.SetExperiment("powerup_iap", popupVariant);
            GameplayScene.PlayUpToLevel(2);
            GoOnline();
            Assert.True(GameplayScene.RunUntil(Get<IAPManager>().IsInitialized, 10f), "the store did not initialise");
            while (Get<InventoryDataManager>().TryDeductPowerUp(PowerUpType.Undo, "test"))
            {
            }
            GameplayScene.Tap(GameplayScene.NextMove());
            var undo = (PowerUpViewBase)GameplayScene.Field(GameplayScene.Field(GameplayScene.Screen, "powerupViewManager"), "undoButton");
            GameplayScene.Press(undo, "powerUpButtonController");
            return WaitFor<T>();
        }

        /// <summary>The popup's first buy button for a power-up pack, as the player taps it.</summary>
        private static void BuyFirstPack(Component popup) =>
            GameplayScene.Press(((List<ProductButtonInfo>)GameplayScene.Field(popup, "productButtonInfos")).First(b => b.bundleType == IAPBundle.BundleType.PowerUp), "buttonController");

        [Fact]
        public void APurchaseTheStoreApprovesGrantsThePackOnceAndIsSaved()
        {
            var popup = OpenStoreForUndo<Variant1OutOfPowerUpStorePopup>(1);
            int shuffle = Count(PowerUpType.Shuffle);

            PurchasingStandIn.ApproveNextPurchase(UndoPack);
            BuyFirstPack(popup);
            PlayerLoop.RunFor(0.5f);

            Assert.Equal(3, Count(PowerUpType.Undo));
            Assert.Equal(shuffle, Count(PowerUpType.Shuffle));
            Assert.True(Get<GameStateManager>().GetPayerStatus());
            // The popup shows the pack it found among the store's power-up packs, then closes.
            Assert.True(GameplayScene.RunUntil(() => Shown<Variant1OutOfPowerUpStorePopup>() == null, 10f), "the store popup stayed open");
            PlayerLoop.Shutdown();
            Assert.Equal(3, (int)GameplayScene.SavedBlob("PLAY")["i"]["pi"]["Undo"]);
        }

        [Fact]
        public void APurchaseTheStoreLeavesUnpaidOrThatIsNoProductGrantsNothing()
        {
            var popup = OpenStoreForUndo<Variant2OutOfPowerUpStorePopup>(2);
            var failed = new List<string>();

            BuyFirstPack(popup);
            PlayerLoop.RunFor(0.5f);
            Get<IAPManager>().OnPurchaseClicked("com.tileroyale.game.undo_huge", "iap_oop", null, failed.Add);
            PlayerLoop.RunFor(0.5f);

            Assert.Equal(new[] { "product_invalid" }, failed);
            Assert.Equal(0, Count(PowerUpType.Undo));
            Assert.False(Get<GameStateManager>().GetPayerStatus());
            Assert.NotNull(Shown<Variant2OutOfPowerUpStorePopup>());
        }
    }
}
