using System.Collections.Generic;
using System.IO;
using Ads;
using Ads.AdmonAds.InterstitialAds;
using Core;
using Data.Persistence.PersistenceManagers;
using Economy.IAPResources;
using Managers;
using Newtonsoft.Json.Linq;
using ObsaRio.DependencyManagement;
using Signals;
using TripleRoyale.Host;
using TripleRoyale.Powerup;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static TripleRoyale.Tests.MetaGameTest;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The game's managers that ads and purchases rest on, bound as GameManager binds them, with the
    /// experiments and runtimes the game would have restored or downloaded.
    /// </summary>
    public abstract class GameServicesTest : EngineTest
    {
        private readonly JSONObject _savedExperiments;
        private readonly JSONObject _savedRuntimes;

        protected GameServicesTest()
        {
            IronSourceStandIn.Reset();
            MetaGameTest.BindServices();
            Data.Game.Instance.Initialize();
            _savedExperiments = ExperimentWrapper.Instance.SaveContent(0);
            _savedRuntimes = new JSONObject(RuntimeWrapper.Instance.SaveContent(0).Print());
            Await(MetaGameTest.BindLevelManagers());
        }

        public override void Dispose()
        {
            ExperimentWrapper.Instance.RestoreContent(_savedExperiments, 0);
            RuntimeWrapper.Instance.RestoreContent(_savedRuntimes, 0);
            IronSourceStandIn.Reset();
            base.Dispose();
        }

        /// <summary>The experiments as the saved file restores them, each config allocated as the game allocates it.</summary>
        protected static void SetExperiments(params string[] configs)
        {
            var experiments = new Dictionary<string, string>();
            foreach (string config in configs)
            {
                Experiment experiment = Experiment.DecodeFromConfig(config);
                experiment.AllocateVariant();
                experiments[experiment.ExpName] = experiment.Serialise();
            }
            JSONObject content = ExperimentWrapper.Instance.SaveContent(0);
            content.SetField("arr", PSUtil.ConvertAnyDictToString(experiments));
            ExperimentWrapper.Instance.RestoreContent(content, 0);
        }

        /// <summary>Runtime values as the runtime download delivers them ("key,value;...").</summary>
        protected static void SetRuntimes(string runtimes)
        {
            RuntimeWrapper.Instance.HandleServerResponse("{\"lu\":1,\"r\":\"" + runtimes + "\"}");
        }
    }

    public class AdsTests : GameServicesTest
    {
        /// <summary>The boot scene's ads controller, then GameAdsManager as InitializeGameDependencies binds it.</summary>
        private static GameAdsManager StartAds(params string[] experiments)
        {
            var all = new List<string>(experiments) { "ads:1:100:1:1:[0.00,1.00]" };
            SetExperiments(all.ToArray());
            BootScene.AddAdsController();
            PlayerLoop.Step();
            return DependencyProvider.BindInstanceAsSingle(new GameAdsManager());
        }

        /// <summary>The home screen in focus, as the screen manager leaves it once the screen has opened.</summary>
        private static void FocusHomeScreen()
        {
            var screenManager = new GameObject("ScreenManager").AddComponent<PSScreenManager>();
            var homeScreenObject = new GameObject("HomeScreen");
            homeScreenObject.SetActive(false);
            screenManager.Focus = homeScreenObject.AddComponent<TripleRoyale.HomeScreen.HomeScreen>();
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
            PlayerLoop.Speed = 1f;
            PlayerLoop.RunFor(5.5f);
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

            IronSourceStandIn.MakeAdsAvailable(interstitial: false);
            ads.TrySurfaceRewardedAds(() => granted++, () => failed++);
            IronSourceStandIn.EndShownAd(watchedToTheEnd: false);

            Assert.Equal(0, granted);
            Assert.Equal(2, failed);
        }

        [Fact]
        public void WithTheGamesCachingExperimentTheInterstitialPlaysAsTheRewardedAdAndGrantsOnce()
        {
            GameAdsManager ads = StartAds("admon_w2e_caching:1:100:1:1:[0.00,1.00]");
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
        public void AnInterstitialShowsOnlyPastTheUnlockLevelAndTheCooldownAndTheFlowGoesOnAfterIt()
        {
            GameAdsManager ads = StartAds();
            IronSourceStandIn.MakeAdsAvailable(rewardedVideo: false);
            int goneOn = 0, closed = 0;

            // A new player is below the unlock level: no ad, and the flow goes on at once.
            ads.TrySurfaceInterstitialAd(InterstitialAdsTransition.LevelWin, () => goneOn++, () => closed++);
            Assert.Null(IronSourceStandIn.ShownAd);
            Assert.Equal(1, goneOn);

            SetRuntimes("inul,1;iacool,0;");
            ads.TrySurfaceInterstitialAd(InterstitialAdsTransition.LevelWin, () => goneOn++, () => closed++);
            Assert.Equal(IronSourceAdUnits.INTERSTITIAL, IronSourceStandIn.ShownAd);
            IronSourceStandIn.EndShownAd();
            Assert.Equal(1, closed);

            // The next ad waits for two more games, however little time has passed.
            IronSourceStandIn.MakeAdsAvailable(rewardedVideo: false);
            Assert.False(ads.IsInterstitialAdEligible(InterstitialAdsTransition.LevelWin));
            var signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            signalBus.Fire(new GameBoardSignals.SignalGamePlayStarted());
            signalBus.Fire(new GameBoardSignals.SignalGamePlayStarted());
            Assert.True(ads.IsInterstitialAdEligible(InterstitialAdsTransition.LevelWin));
        }

        [Fact]
        public void TheBannerShowsPastItsUnlockLevelAndHides()
        {
            GameAdsManager ads = StartAds();
            FocusHomeScreen();
            IronSourceStandIn.MakeAdsAvailable(false, false, banner: true);

            ads.TryShowBannerAds();
            Assert.False(IronSourceStandIn.BannerShown);

            SetRuntimes("bul,1;");
            ads.TryShowBannerAds();
            PlayerLoop.Step();
            Assert.True(IronSourceStandIn.BannerShown);

            ads.TryHideBannerAd();
            Assert.False(IronSourceStandIn.BannerShown);
        }

        [Fact]
        public void ThePriceCeilingRuntimesTheGameSendsPickTheSegmentsBucketForTheBannerCpm()
        {
            // The ad config a previous session stored: the segment's price-ceiling buckets.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "mediationConfig.dat"),
                "{\"MediationConfig\":{\"lastFetchAt\":" + PSUtil.GetCurrentTimestamp() +
                ",\"mcr\":{\"ironSourceAds\":[[{\"d\":[\"default\"],\"pcV2\":[\"0to100\",\"100to200\",\"200plus\"]}]]}}}");
            // The control runtime is for variant 1; the variant runtime is for variant 0 (this
            // user's) from the first day on, after one impression, over the last impression.
            SetRuntimes("ampcb_control,1:2:100:100;ampcb_var,0:0:1:1;bul,1;");
            GameAdsManager ads = StartAds();
            FocusHomeScreen();
            IronSourceStandIn.MakeAdsAvailable(false, false, banner: true);
            ads.TryShowBannerAds();
            PlayerLoop.Step();

            Assert.True(IronSourceStandIn.RecordBannerImpression(0.0015));

            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "mediationData.dat")));
            JObject priceCeiling = JObject.Parse((string)saved["priceCeiling"]);
            Assert.Equal("100to200", (string)priceCeiling["currentCpmBucket"]);
        }
    }

    public class PurchaseTests : GameServicesTest
    {
        private const string UndoPack = "com.tileroyale.game.undo_small";

        private readonly List<string> _succeeded = new List<string>();
        private readonly List<string> _failed = new List<string>();

        public override void Dispose()
        {
            NetworkStandIn.PingsAnswered = false;
            base.Dispose();
        }

        /// <summary>
        /// The store as the game's start binds it for a returning player, on a device with a
        /// network, and the power-ups of the gameplay screen whose popups sell them.
        /// </summary>
        private IAPManager StartStore()
        {
            var powerUpViewObject = new GameObject("PowerupViewManager");
            powerUpViewObject.SetActive(false);
            DependencyProvider.BindInstanceAsSingle(new PowerUpManager(powerUpViewObject.AddComponent<PowerupViewManager>()));
            Await(DependencyProvider.BindInstanceAsSingle(new DelayedDependencyBinder()).BindDelayedDependencies());
            var iapManager = DependencyProvider.GetInstanceAsSingle<IAPManager>();
            Assert.True(PlayerLoop.RunUntil(iapManager.IsInitialized, 5f));
            NetworkStandIn.PingsAnswered = true;
            Assert.True(PlayerLoop.RunUntil(() => ConnectionWrapper.IsInternetConnected(false), 5f));
            return iapManager;
        }

        /// <summary>A buy button of the out-of-power-up popups, as they call the store.</summary>
        private void Buy(IAPManager iapManager, string productId)
        {
            iapManager.OnPurchaseClicked(productId, "iap_oop", _succeeded.Add, _failed.Add);
            PlayerLoop.RunFor(0.5f);
        }

        private static int Count(PowerUpType powerUpType)
        {
            return DependencyProvider.GetInstanceAsSingle<InventoryDataManager>().GetInventoryCountForPowerUp(powerUpType);
        }

        [Fact]
        public void APurchaseTheStoreApprovesGrantsTheBundleOnceAndIsSaved()
        {
            IAPManager iapManager = StartStore();
            int undo = Count(PowerUpType.Undo), shuffle = Count(PowerUpType.Shuffle);
            string productId = string.Format("com.tileroyale.game.{0}_small", PowerUpType.Undo).ToLower();

            PurchasingStandIn.ApproveNextPurchase(productId);
            Buy(iapManager, productId);

            Assert.Equal(new[] { productId }, _succeeded);
            Assert.Empty(_failed);
            Assert.Equal(undo + 3, Count(PowerUpType.Undo));
            Assert.Equal(shuffle, Count(PowerUpType.Shuffle));
            Assert.True(DependencyProvider.GetInstanceAsSingle<GameStateManager>().GetPayerStatus());
            JSONObject saved = new JSONObject(Data.Game.Instance.SaveContent(0).Print());
            Data.Game.Instance.RestoreContent(saved, 0);
            Assert.Equal(undo + 3, Count(PowerUpType.Undo));
        }

        [Fact]
        public void APurchaseTheStoreLeavesUnpaidOrThatIsNoProductGrantsNothing()
        {
            IAPManager iapManager = StartStore();
            int undo = Count(PowerUpType.Undo);

            Buy(iapManager, UndoPack);
            Buy(iapManager, "com.tileroyale.game.undo_huge");

            Assert.Empty(_succeeded);
            Assert.Equal(new[] { UndoPack, "product_invalid" }, _failed);
            Assert.Equal(undo, Count(PowerUpType.Undo));
            Assert.False(DependencyProvider.GetInstanceAsSingle<GameStateManager>().GetPayerStatus());
        }

        [Fact]
        public void TheStoreSellsOnePackPerPowerUpAndTheSpecialPacksApart()
        {
            IAPManager iapManager = StartStore();

            List<IAPBundle> powerUpPacks = iapManager.GetBundlesForType(IAPBundle.BundleType.PowerUp);
            List<IAPBundle> specialPacks = iapManager.GetBundlesForType(IAPBundle.BundleType.Special);

            foreach (PowerUpType powerUpType in new[] { PowerUpType.Undo, PowerUpType.Shuffle, PowerUpType.Wand })
            {
                IAPBundle pack = powerUpPacks.Find(b => b.ProductId == string.Format("com.tileroyale.game.{0}_small", powerUpType).ToLower());
                Assert.NotNull(pack);
                Assert.Single(pack.Contents);
            }
            Assert.NotEmpty(specialPacks);
            Assert.All(specialPacks, pack => Assert.True(pack.Contents.Count > 1));
        }
    }
}
