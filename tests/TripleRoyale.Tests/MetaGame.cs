using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Ads;
using common_infra.Unity;
using Core;
using Data.Download.ObsaRio;
using Managers;
using Notifications;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using Serialization;
using Tickables;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.Leaderboard;
using TripleRoyale.LoadingScreen.BaseClasses;
using TripleRoyale.OverLap;
using TripleRoyale.Reward;
using TripleRoyale.Tutorial;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The game as GameManager joins it after the saved data is read, in-process: its services, the
    /// game blobs and the managers InitializeGameDependencies binds, in that order. Screens are left
    /// out: a test builds the objects of the one it drives. Runtime values are set through the runtime
    /// wrapper's own restore call and put back at the end, experiments through GameplayScene.SetExperiment.
    /// </summary>
    public abstract class MetaGameTest : EngineTest
    {
        private bool _runtimeChanged;

        protected MetaGameTest()
        {
            PlayerLoop.Speed = float.PositiveInfinity;
            FreshProcess();
        }

        /// <summary>
        /// GameplayScene.ForgetEarlierStarts, after taking the dropped wrappers off the finalizer
        /// queue as the end of their process would: their finalizers read TimeManager.Instance, which
        /// is forgotten too, and a finalizer's exception ends the test run.
        /// </summary>
        protected static void FreshProcess()
        {
            foreach (System.Type type in new[] { typeof(ExperimentWrapper), typeof(RuntimeWrapper), typeof(HapticFeedback.HapticFeedbackService) })
            {
                object wrapper = type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                if (wrapper != null) System.GC.SuppressFinalize(wrapper);
            }
            GameplayScene.ForgetEarlierStarts();
        }

        public override void Dispose()
        {
            if (_runtimeChanged)
            {
                RestoreRuntime();
            }
            base.Dispose();
            FreshProcess();
        }

        protected static T Get<T>() => DependencyProvider.GetInstanceAsSingle<T>();

        /// <summary>
        /// A start: GameManager's services, the game blobs (empty on a fresh install, else the saved
        /// ones read back), then the game's managers.
        /// </summary>
        protected void StartGame(string savedGame = null)
        {
            BindServices();
            Data.Game.Instance.Initialize();
            if (savedGame != null)
            {
                Data.Game.Instance.RestoreContent(new JSONObject(savedGame), 0);
            }
            Await(BindGameManagers());
        }

        /// <summary>
        /// GameManager's InitializeDependencies, in its order: its services, then its objects, run
        /// for a frame. Every in-process start binds them so.
        /// </summary>
        internal static void BindServices()
        {
            PSGameUtil.Initialize();
            var gameObject = new GameObject("GameManager");
            DependencyProvider.BindInstanceAsSingle<IOverLapHandler>(new OverlapHandlerUsingMaths());
            DependencyProvider.BindInstanceAsSingle(new SignalBus.SignalBus());
            var loader = DependencyProvider.BindInstanceAsSingle<IAssetLoader>(new AddressableAssetLoader());
            var downloader = DependencyProvider.BindInstanceAsSingle<IAssetDownloader>(new AddressableAssetDownloader());
            DependencyProvider.BindInstanceAsSingle<IAssetProvider>(new AssetProvider(loader, downloader));
            DependencyProvider.BindInstanceAsSingle(new DownloadManager());
            DependencyProvider.BindInstanceAsSingle<IJSONSerializer>(new NewtonsoftSerializer());
            DependencyProvider.BindInstanceAsSingle<ITickablesRegistrar>(new TickablesRegistrar());
            DependencyProvider.BindInstanceAsSingle(new LoadingScreenPrefabProvider());
            new GameObject(nameof(NativeCallbackHandler), typeof(NativeCallbackHandler));
            DependencyProvider.BindInstanceAsSingle(new GameObject(nameof(CoroutineExecutor), typeof(CoroutineExecutor)).GetComponent<CoroutineExecutor>());
            gameObject.AddComponent<ConnectionWrapper>();
            gameObject.AddComponent<TimeManager>();
            new GameObject("GameNotificationController").AddComponent<NotificationPackage.GameNotificationController>();
            PlayerLoop.Step();
        }

        /// <summary>The player leaves and comes back: the game blob as saved, read into a new process's managers.</summary>
        protected void Restart()
        {
            string saved = Data.Game.Instance.SaveContent(0).Print();
            PlayerLoop.Reset();
            FreshProcess();
            StartGame(saved);
        }

        private static async Task BindGameManagers()
        {
            var provider = Get<IAssetProvider>();
            await provider.PreloadAssetsAsync<AudioMixer>("game_start");
            await provider.PreloadAssetsAsync<AudioClip>("game_start");
            DependencyProvider.BindInstanceAsSingle<IAudioPlayerFacade>(new AudioPlayerFacade(provider, "Master"));
            await BindLevelManagers();
            DependencyProvider.BindInstanceAsSingle(new GameNotifications());
            DependencyProvider.BindInstanceAsSingle(new GameAdsManager());
            DependencyProvider.BindInstanceAsSingle(new AudioManager());
            await DependencyProvider.BindInstanceAsSingle(new TutorialManager()).Initialize();
            DependencyProvider.BindInstanceAsSingle(new DailyLoginRewardManager());
            DependencyProvider.BindInstanceAsSingle(new LeaderboardManager());
        }

        /// <summary>
        /// The first managers of GameManager's InitializeGameDependencies, in its order, up to the
        /// level manager's initialisation; gives the level manager.
        /// </summary>
        internal static async Task<LevelManager> BindLevelManagers()
        {
            DependencyProvider.BindInstanceAsSingle(new GameRewardsManager());
            DependencyProvider.BindInstanceAsSingle(new AttributesManager());
            var levelManager = DependencyProvider.BindInstanceAsSingle(new LevelManager());
            DependencyProvider.BindInstanceAsSingle(new GameModeManager());
            await levelManager.Initialize();
            return levelManager;
        }

        /// <summary>
        /// Runs frames until the task ends, giving up once ten seconds have passed both in simulated
        /// and in real time (file reads finish on other threads, at their own pace, while frames run
        /// unpaced); gives its result.
        /// </summary>
        internal static T Await<T>(Task<T> task)
        {
            Await((Task)task);
            return task.Result;
        }

        internal static void Await(Task task)
        {
            Assert.True(GameplayScene.RunUntil(() => task.IsCompleted, 10f), "the task did not end");
            task.GetAwaiter().GetResult();
        }

        /// <summary>Replaces the runtime values with these key/value pairs, as the runtime wrapper restores them.</summary>
        protected void SetRuntime(params (string key, string value)[] values)
        {
            _runtimeChanged = true;
            RestoreRuntime(values);
        }

        private static void RestoreRuntime(params (string key, string value)[] values)
        {
            var runtime = new JSONObject();
            foreach (var (key, value) in values) runtime.AddField(key, value);
            var saved = new JSONObject();
            saved.AddField("runtime", runtime);
            saved.AddField("lastUpdate", "1");
            saved.AddField("lastSyncStart", "0");
            saved.AddField("lastSync", "0");
            RuntimeWrapper.Instance.RestoreContent(saved, 0);
        }

        /// <summary>Moves the game's clock by whole days, as the time cheat does.</summary>
        protected static void PassDays(int days)
        {
            TimeManager.Instance.UpdateTime(PSUtil.GetCurrentTimestamp() + days * 86400L, true);
        }

        /// <summary>
        /// The screen manager as GameManager adds it, on the UISystem prefab's canvases, with the
        /// given screen in focus (the screen the popups open over).
        /// </summary>
        protected static PSScreenManager StartScreens(WellaLor.BaseScreen focus = null)
        {
            var uiSystem = Prefab<WellaLor.UISystem>("UISystem");
            uiSystem.screenCamera = uiSystem.gameObject.AddComponent<Camera>();
            uiSystem.popupCanvas = uiSystem.tweenedCanvas = uiSystem.unstrechedTweenedCanvas = uiSystem.transform;
            uiSystem.unstrechedPopupCanvas = uiSystem.transitionCanvas = uiSystem.toasterCanvas = uiSystem.transform;
            uiSystem.gameObject.SetActive(true);
            var screenManager = new GameObject("ScreenManager").AddComponent<PSScreenManager>();
            PlayerLoop.Step();
            screenManager.Initialize();
            screenManager.Focus = focus;
            return screenManager;
        }

        /// <summary>
        /// A prefab the Addressables stand-in serves under its key: an inactive object holding the
        /// component, so nothing of it runs until an instance is made.
        /// </summary>
        protected static T Prefab<T>(string key) where T : Component
        {
            var gameObject = new GameObject(key);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            if (component is common_infra.Unity.UI.ScreenManager.Engine.PopupScreen)
            {
                Wire(component, "baseScreenData", new common_infra.Unity.UI.ScreenManager.Engine.PopupScreenData(1));
            }
            UnityEngine.AddressableAssets.AddressablesContent.RegisterPrefab(key, gameObject);
            return component;
        }

        /// <summary>A prefab served under its key, its serialized references filled by GameplayScene.Build.</summary>
        protected static T BuiltPrefab<T>(string key) where T : Component
        {
            var store = new GameObject("Prefabs");
            store.SetActive(false);
            T component = GameplayScene.Build<T>(key, store.transform);
            UnityEngine.AddressableAssets.AddressablesContent.RegisterPrefab(key, component.gameObject);
            return component;
        }

        /// <summary>A child object holding the component, as a prefab nests it.</summary>
        protected static T Child<T>(Component parent, string name = null) where T : Component
        {
            var gameObject = new GameObject(name ?? typeof(T).Name);
            gameObject.transform.SetParent(parent.transform);
            return gameObject.AddComponent<T>();
        }

        /// <summary>An animation sequencer as the prefab serializes it: no steps, its events in place.</summary>
        protected static DoTweenAnimationSequencer Sequencer(Component parent, string name)
        {
            var sequencer = Child<DoTweenAnimationSequencer>(parent, name);
            sequencer.tweenAnimation = new List<TweenAnimationSequence>();
            sequencer.onStart = new UnityEngine.Events.UnityEvent();
            sequencer.onPlay = new UnityEngine.Events.UnityEvent();
            sequencer.onUpdate = new UnityEngine.Events.UnityEvent();
            sequencer.onComplete = new UnityEngine.Events.UnityEvent();
            return sequencer;
        }

        /// <summary>The live instance of a popup or screen the screen manager opened.</summary>
        protected static T Shown<T>() where T : Component
        {
            foreach (T candidate in Object.FindObjectsOfType<T>())
            {
                if (candidate.gameObject.activeInHierarchy) return candidate;
            }
            return null;
        }

        /// <summary>
        /// The connection the game keeps for a minute after a ping answers (the stand-in's pings
        /// never answer, so the game is offline otherwise).
        /// </summary>
        protected static void GoOnline()
        {
            Wire(Object.FindObjectOfType<ConnectionWrapper>(), "isInternetConnected", true);
        }

        /// <summary>Runs frames until the screen manager has opened and initialised a T on top, and gives it.</summary>
        protected static T WaitFor<T>() where T : Component
        {
            Assert.True(GameplayScene.RunUntil(() => PSScreenManager.GetTopMostBaseScreen() is T, 10f), typeof(T).Name + " was not opened");
            return (T)(Component)PSScreenManager.GetTopMostBaseScreen();
        }

        /// <summary>Sets a serialized field as the prefab would hold it.</summary>
        protected static T Wire<T>(T component, string field, object value) where T : Object
        {
            GameplayScene.SetField(component, field, value);
            return component;
        }
    }
}
