using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ads;
using Ads.AdmonAds.InterstitialAds;
using common_infra.Unity;
using Data.Download.ObsaRio;
using Managers;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using Serialization;
using TripleRoyale.Host;
using TripleRoyale.Reward;
using UnityEngine;
using Xunit;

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
            PSGameUtil.Initialize();
            var gameManagerObject = new GameObject("GameManager");
            gameManagerObject.AddComponent<ConnectionWrapper>();
            gameManagerObject.AddComponent<TimeManager>();
            DependencyProvider.BindInstanceAsSingle(new SignalBus.SignalBus());
            var assetLoader = DependencyProvider.BindInstanceAsSingle<IAssetLoader>(new AddressableAssetLoader());
            var assetDownloader = DependencyProvider.BindInstanceAsSingle<IAssetDownloader>(new AddressableAssetDownloader());
            DependencyProvider.BindInstanceAsSingle<IAssetProvider>(new AssetProvider(assetLoader, assetDownloader));
            DependencyProvider.BindInstanceAsSingle(new DownloadManager());
            DependencyProvider.BindInstanceAsSingle<IJSONSerializer>(new NewtonsoftSerializer());
            new GameObject(nameof(NativeCallbackHandler), typeof(NativeCallbackHandler));
            Data.Game.Instance.Initialize();
            _savedExperiments = ExperimentWrapper.Instance.SaveContent(0);
            _savedRuntimes = RuntimeWrapper.Instance.SaveContent(0);
            DependencyProvider.BindInstanceAsSingle(new GameRewardsManager());
            DependencyProvider.BindInstanceAsSingle(new AttributesManager());
            LevelManager levelManager = DependencyProvider.BindInstanceAsSingle(new LevelManager());
            DependencyProvider.BindInstanceAsSingle(new GameModeManager());
            Await(levelManager.Initialize());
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

        protected static T Await<T>(Task<T> task)
        {
            Assert.True(PlayerLoop.RunUntil(() => task.IsCompleted, 10f));
            return task.Result;
        }

        protected static void Await(Task task)
        {
            Assert.True(PlayerLoop.RunUntil(() => task.IsCompleted, 10f));
            task.GetAwaiter().GetResult();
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

        [Fact]
        public void ARewardedAdWatchedToTheEndGrantsOnceAndReportsNoFailure()
        {
            GameAdsManager ads = StartAds();
            IronSourceStandIn.MakeAdsAvailable(interstitial: false);
            int granted = 0, failed = 0;

            Assert.True(ads.IsRewardedAdEligible());
            ads.TrySurfaceRewardedAds(() => granted++, () => failed++);
            Assert.Equal(IronSourceAdUnits.REWARDED_VIDEO, IronSourceStandIn.ShownAd);
            PlayerLoop.Speed = 1f;
            PlayerLoop.RunFor(5.5f);
            IronSourceStandIn.EndShownAd();

            Assert.Equal(1, granted);
            Assert.Equal(0, failed);
        }
    }
}
