/*
 * Boots the game: Start applies frame-rate and input settings, then Initialize binds core services
 * into DependencyProvider, sets up privacy callbacks and registers persisted data wrappers with
 * PSJobManager before starting its managers. The rest of start-up waits for
 * PrireBexEvents.onAllEntititesRead. Its handler preloads audio and loading-screen assets, binds
 * the gameplay managers in a fixed order, marks the game initialized and then picks the first
 * screen on the main thread. _isGameInitialized gates the pause and quit handlers, so lifecycle
 * events that arrive earlier are ignored. Day changes reported through PrireBexEvents fire daily
 * tracking and reset the per-day counters.
 */
using commonInfra.Unity;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ads;
using AudioExtensions;
using common_infra.Unity;
using Data.ConfigData.PlayerName;
using Data.Download.ObsaRio;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using DG.Tweening;
using Extensions;
using Managers;
using NotificationPackage;
using Notifications;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using Serialization;
using Tickables;
using TripleRoyale.DailyLoginReward;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.LoadingScreen.BaseClasses;
using TripleRoyale.OverLap;
using TripleRoyale.Reward;
using TripleRoyale.Tutorial;
using UserLogin;
using UserPrivacy;
using UnityEngine;
using UnityEngine.Audio;
using Utils;

namespace Core
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Set to true only near the end of InitializeGame; until then OnApplicationPause and
        /// OnApplicationQuit return without doing anything.
        /// </summary>
        private bool _isGameInitialized;
        private IAssetProvider _assetProvider;
        /// <summary>
        /// Holds the value returned by preloading the game_start AudioMixer assets.
        /// </summary>
        private int _mixerReleaseHandler;
        private LoadingScreenPrefabProvider _loadingScreenPrefabProvider;
        /// <summary>
        /// Assigned in InitializeGameDependencies; ShowGameScreen reads it, so it is null until
        /// that step has run.
        /// </summary>
        private LevelManager _levelManager;

        private void Start()
        {
            // Raises DOTween's preallocated capacity to 1500 tweens and 150 sequences before any
            // tween is created.
            DOTween.SetTweensCapacity(1500, 150);
            QualitySettings.vSyncCount = 1;
            // With vSync on, the target frame rate follows the display, e.g. 60 on a 60 Hz screen.
            Application.targetFrameRate = Screen.currentResolution.refreshRate;
            _isGameInitialized = false;
            Input.multiTouchEnabled = false;
            Initialize();
        }

        /// <summary>
        /// Order matters here: the onAllEntititesRead subscription and the wrapper registrations
        /// are in place before PSJobManager.InitializeManagers starts the managers.
        /// </summary>
        private void Initialize()
        {
            InitializeDependencies();
            InitializePrivacyFlows();
            InitializeBaseManagers();
            ConnectionWrapper.IsInternetConnected(true);
            PSJobManager.InitializeManagers();
        }

        /// <summary>
        /// Each step is awaited in turn. The game_start mixers and clips load before the
        /// AudioPlayerFacade is built on the Master mixer property and bound. The loading-screen
        /// prefabs initialize next, and last LevelDifficultyConfigManager is instantiated under
        /// transform.parent, as a sibling of this object.
        /// </summary>
        private async Task PreloadAssets()
        {
            _mixerReleaseHandler = await _assetProvider.PreloadAssetsAsync<AudioMixer>("game_start");
            await _assetProvider.PreloadAssetsAsync<AudioClip>("game_start");

            var audioPlayerFacade = new AudioPlayerFacade(_assetProvider, nameof(ExposedMixerProperties.Master));
            DependencyProvider.BindInstanceAsSingle<IAudioPlayerFacade>(audioPlayerFacade);

            await _loadingScreenPrefabProvider.Initialize();
            
            await _assetProvider.InstantiateAsync("LevelDifficultyConfigManager", transform.parent);
        }

        /// <summary>
        /// BindInstanceAsSingle returns the instance it binds. That is how the loader and
        /// downloader are handed to AssetProvider, and how _assetProvider and
        /// _loadingScreenPrefabProvider are kept.
        /// </summary>
        private void InitializeDependencies()
        {
            DependencyProvider.BindInstanceAsSingle<IOverLapHandler>(new OverlapHandlerUsingMaths());
            DependencyProvider.BindInstanceAsSingle(new SignalBus.SignalBus());
            var assetLoader = DependencyProvider.BindInstanceAsSingle<IAssetLoader>(new AddressableAssetLoader());
            var assetDownloader = DependencyProvider.BindInstanceAsSingle<IAssetDownloader>(new AddressableAssetDownloader());
            _assetProvider = DependencyProvider.BindInstanceAsSingle<IAssetProvider>(new AssetProvider(assetLoader, assetDownloader));
            DependencyProvider.BindInstanceAsSingle(new DownloadManager());
            DependencyProvider.BindInstanceAsSingle<IJSONSerializer>(new NewtonsoftSerializer());
            DependencyProvider.BindInstanceAsSingle<ITickablesRegistrar>(new TickablesRegistrar());
            _loadingScreenPrefabProvider = DependencyProvider.BindInstanceAsSingle(new LoadingScreenPrefabProvider());
            // The object is created for its NativeCallbackHandler component; the returned
            // GameObject is not kept.
            CreateNativeCallbackHandler();
            // Binds the CoroutineExecutor component rather than its GameObject, so it resolves by
            // component type.
            DependencyProvider.BindInstanceAsSingle(CreateCoroutineExecutor().GetComponent<CoroutineExecutor>());
            gameObject.AddComponent<ConnectionWrapper>();
            var timeManager = gameObject.AddComponent<TimeManager>();
            // Only the F track provider is set, and it reports the app pause time length as a
            // string; G and S are given null.
            timeManager.SetTrackFProvider(TimeManagerTrackFProvider);
            timeManager.SetTrackGProvider(null);
            timeManager.SetTrackSProvider(null);
            gameObject.AddComponent<FacebookLogin>();
            // InitializeGame runs from this event, not from Start; the subscription is made before
            // Initialize calls PSJobManager.InitializeManagers.
            PrireBexEvents.onAllEntititesRead += InitializeGame;
            PrireBexEvents.RegisterForDayChange(TrackDayChange);
        }

        private string TimeManagerTrackFProvider()
        {
            return TimeManager.Instance.GetAppPauseTimeLength().ToString();
        }

        private GameObject CreateNativeCallbackHandler()
        {
            var nativeCallbackHandlerObject =
                new GameObject(nameof(NativeCallbackHandler), typeof(NativeCallbackHandler));
            return nativeCallbackHandlerObject;
        }
       
        private GameObject CreateCoroutineExecutor()
        {
            var nativeCoroutineExecutorObject = new GameObject(nameof(CoroutineExecutor), typeof(CoroutineExecutor));
            return nativeCoroutineExecutorObject;
        }

        /// <summary>
        /// Registers each persisted wrapper with its data file, a load-on-game-load action and a
        /// key, then declares its prerequisites to PSJobManager. Game, experiment and track data
        /// list the user wrapper; runtime, user, the screen manager, login and Firebase list none.
        /// </summary>
        private void InitializeBaseManagers()
        {
            RuntimeWrapper runTimeWrapper = RuntimeWrapper.Instance;
            List<string> runtimefiles = new List<string>() { "runtime.dat" };
            runTimeWrapper.RegisterComponent(
                runtimefiles,
                PSGameUtil.LoadContentActionType.OnGameLoad,
                "runtime",
                "none"
            );
            PSJobManager.AddDependency(runTimeWrapper, new List<PSJobManager.IManager>());
            UserWrapper userWrapper = UserWrapper.Instance;
            userWrapper.RegisterComponent(new List<string>() { "playerInfo.dat" }
                , PSGameUtil.LoadContentActionType.OnGameLoad, "user", "none");
            PSJobManager.AddDependency(userWrapper, new List<PSJobManager.IManager>());
            
            Data.Game gameWrapper = Data.Game.Instance;
            gameWrapper.RegisterComponent(new List<string>() { "gameInfo.dat" }
                , PSGameUtil.LoadContentActionType.OnGameLoad, "game", "none");
            PSJobManager.AddDependency(gameWrapper, new List<PSJobManager.IManager>() { userWrapper });
            
            ExperimentWrapper experimentWrapper = ExperimentWrapper.Instance;
            experimentWrapper.RegisterComponent(new List<string>() { "expinfo.dat" }
                , PSGameUtil.LoadContentActionType.OnGameLoad, "exp", "none");
            PSJobManager.AddDependency(experimentWrapper, new List<PSJobManager.IManager>() { userWrapper });
            
            // Unlike the other wrappers, Track is added as a component on this GameObject instead
            // of being read from an Instance property.
            Track trackWrapper = gameObject.AddComponent<Track>();
            trackWrapper.RegisterComponent(new List<string>() { "track.dat" }
                , PSGameUtil.LoadContentActionType.OnGameLoad, "track", "none");
            PSJobManager.AddDependency(trackWrapper, new List<PSJobManager.IManager>() { userWrapper });
            
            var screenManagers = new GameObject() {name = "ScreenManager"};
            PSJobManager.AddDependency(screenManagers.AddComponent<PSScreenManager>(), new List<PSJobManager.IManager>());

            PSJobManager.AddDependency(LoginManager.Instance, new List<PSJobManager.IManager>());
            PSJobManager.AddDependency(Firebase.FirebaseManager.Instance, new List<PSJobManager.IManager>());
        }

        private void InitializePrivacyFlows()
        {
            // ShowGameScreen is passed as the first and third callback and ShowPrivacyPolicyScreen
            // as the second; PSPrivacyHelper decides when each is invoked.
            PSPrivacyHelper.Instance.Initialize(ShowGameScreen, ShowPrivacyPolicyScreen, ShowGameScreen);
        }

        /// <summary>
        /// When the privacy helper blocks gameplay, the privacy screen opens with the current
        /// consent status and PRIVACY is recorded as the first screen. Otherwise ShowGameScreen is
        /// queued on the main thread.
        /// </summary>
        private void ShowFirstScreen()
        {
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            if (PSPrivacyHelper.Instance.BlockGameplay())
            {
                PSScreenManager.ShowScreen<PrivacyPolicyScreen>(new object[] { PSPrivacyHelper.Instance.ConsentStatus });
                gameStateManager.SetFirstScreen(GameStateData.FirstScreenEnum.PRIVACY);
                return;
            }

            PSThreadDispatcher.RunOnMainThread(ShowGameScreen);
        }

        /// <summary>
        /// If a PrivacyPolicyScreen is on top and going back succeeds, nothing new is shown. A
        /// screen is chosen only when going back fails or another screen is on top. New users go
        /// straight to GameplayScreen in NormalGamePlay, recorded as GAMEPLAY; others get the LLP
        /// screen with source game_launch, recorded as SAGAMAP.
        /// </summary>
        private void ShowGameScreen()
        {
            var showGameScreen = true;

            var fScreen = PSScreenManager.GetTopMostBaseScreen();
            if (fScreen is PrivacyPolicyScreen)
            {
                showGameScreen = !PSScreenManager.TryGoBackWithTransition();
            }
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            if (showGameScreen)
            {
                // _levelManager must already have been set by InitializeGameDependencies when this
                // runs.
                if (_levelManager.IsNewUser())
                {
                    PSScreenManager.ShowScreenWithTransition<GameplayScreen>("home",
                        GameplayModes.NormalGamePlay);
                    gameStateManager.SetFirstScreen(GameStateData.FirstScreenEnum.GAMEPLAY);
                    return;
                }

                PSScreenManager.ShowLLPScreen("game_launch");
                gameStateManager.SetFirstScreen(GameStateData.FirstScreenEnum.SAGAMAP);
            }
        }

        private void ShowPrivacyPolicyScreen()
        {
            PSScreenManager.ShowScreenWithTransition<PrivacyPolicyScreen>(PSPrivacyHelper.Instance.ConsentStatus);
        }

        /// <summary>
        /// Runs once all persisted entities are read. Assets finish preloading before the gameplay
        /// managers are bound and initialized.
        /// </summary>
        private async void InitializeGame(object[] args)
        {
            await PreloadAssets();
            await InitializeGameDependencies();
            Debug.Log("Preload assets complete");
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            gameStateManager.GetCohortDay();

            if (ConnectionWrapper.IsInternetConnected(false))
            {
                // The content update check starts only when online and is not awaited, so start-up
                // continues alongside it.
                DependencyProvider.GetInstanceAsSingle<DownloadManager>().CheckForContentUpdate().SafeFireAndForget();
            }
            // Not awaited; the name lookup finishes in the background.
            TryUpdatePlayerName();
            
            // Set before the main-thread block so that the OnApplicationPause(false) call inside
            // it gets past the initialization guard.
            _isGameInitialized = true;
            PSThreadDispatcher.RunOnMainThread(() =>
            {
                ShowFirstScreen();
                // Runs the resume path once for the first session: day-change check, session count
                // increment, retention events and per-session tracking.
                OnApplicationPause(false);
                GameNotificationController.instance.Initialize();
            });

            PrireBexEvents.RaiseOnStartEntitiesSync();
            // Game, experiment and runtime data are synced to the server only when the user
            // already has a SyncId.
            if (!string.IsNullOrEmpty(UserWrapper.Instance.SyncId))
            {
                Data.Game.Instance.SyncToServer(false);
                ExperimentWrapper.Instance.SyncToServer(false);
                RuntimeWrapper.Instance.SyncToServer(false);
            }
        }

        /// <summary>
        /// Fills in a name only when none is stored. An empty or null random name leaves the stored
        /// name unset.
        /// </summary>
        private async void TryUpdatePlayerName()
        {
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            var playerName = gameStateManager.GetPlayerName();
            
            if (!string.IsNullOrEmpty(playerName))
            {
                return;
            }
            
            var randomPlayerNameManager = new RandomPlayerNameManager();
            var randomName = await randomPlayerNameManager.GetARandomNameForPlayer();
            
            if (!string.IsNullOrEmpty(randomName))
            {
                gameStateManager.SetPlayerName(randomName);
            }
        }

        /// <summary>
        /// LevelManager is bound and its Initialize awaited before notifications, ads, audio and
        /// the tutorial are bound; the tutorial's Initialize is awaited as well.
        /// </summary>
        private async Task InitializeGameDependencies()
        {
            DependencyProvider.BindInstanceAsSingle(new GameRewardsManager());
            DependencyProvider.BindInstanceAsSingle(new PoolManager());
            DependencyProvider.BindInstanceAsSingle(new AttributesManager());
            _levelManager = DependencyProvider.BindInstanceAsSingle(new LevelManager());
            DependencyProvider.BindInstanceAsSingle(new GameModeManager());
            await _levelManager.Initialize();
            
            DependencyProvider.BindInstanceAsSingle<GameNotifications>(new GameNotifications());
            DependencyProvider.BindInstanceAsSingle(new GameAdsManager());
            DependencyProvider.BindInstanceAsSingle(new AudioManager());
            
            var tutorialManager = DependencyProvider.BindInstanceAsSingle(new TutorialManager());
            await tutorialManager.Initialize();

            var questManager = DependencyProvider.BindInstanceAsSingle(new SytezoQuestsManager());
            // Quests initialize only for logged-in users, but the manager is bound either way.
            if (UserWrapper.Instance.IsUserLoggedIn())
            {
                questManager.Initialize();
            }
            
            DependencyProvider.BindInstanceAsSingle(new DailyLoginRewardManager());
            DependencyProvider.BindInstanceAsSingle(new LeaderboardManager());
            //neat way to bind dependencies that are not needed till something happens on timeline.
            var delayedDependencyBinder = DependencyProvider.BindInstanceAsSingle(new DelayedDependencyBinder());
            // Delayed dependencies are bound here only for returning users. For a new user the
            // binder is bound, but BindDelayedDependencies is not called.
            if (!_levelManager.IsNewUser())
            {
                await delayedDependencyBinder.BindDelayedDependencies();
            }
        }

        /// <summary>
        /// Daily tracking fires first, while the previous count from GetSessionsForDay is still in
        /// place. Then session and day-scoped persistence reset, last login is set to now, and
        /// per-day puzzle start and clear counts are reset.
        /// </summary>
        private void TrackDayChange(int dayChangeCount)
        {
            FireDauTracking();
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            gameStateManager.ResetSessionsForDay();
            gameStateManager.ResetPersistenceOnNewDay();
            var attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
            attributesManager.SetLastLogin(PSUtil.GetCurrentTimestamp());
            attributesManager.ResetPuzzleStartsPerDay();
            attributesManager.ResetPuzzleClearsPerDay();
        }

        private void FireDauTracking()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            // The last level played is one below the latest level, floored at 0: latest 1 gives 0
            // and latest 12 gives 11. The entity joins it with the current group and level, e.g.
            // 11_<group>_<level>.
            var lastLevelPlayed = levelManager.GetLatestLevel() - 1;
            lastLevelPlayed = lastLevelPlayed <= 0 ? 0 : lastLevelPlayed;
            
            var entity = lastLevelPlayed + "_" + levelManager.GetCurrentGroup() + "_" + levelManager.GetCurrentLevel();
            
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();

            // Sends the dau counter with payer status, Facebook connection state and the day's
            // session count, all as strings.
            Track.TrackCounter("dau", "0",
                entity, gameStateManager.GetPayerStatus().ToString(),
                LoginManager.Instance.IsUserFbConnected().ToString(),
                gameStateManager.GetSessionsForDay().ToString(), "true", "", "","");
            AdjustGame.AdjustGameUtils.FireAdjustEvent("df3gez", "custom_dau_event");
        }

        private void OnApplicationQuit()
        {
            if (!_isGameInitialized)
            {
                return;
            }
            GameEvents.RaiseOnApplicationQuit();
        }

        /// <summary>
        /// Tracking and the pause event fire in both directions. The resume-only steps check for a
        /// day change, count a session, fire retention events with the Dx value (0 when no
        /// GameStateManager resolves) and run per-session tracking.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (!_isGameInitialized)
            {
                return;
            }
            
            TimeManager.Instance.OnApplicationPauseSendTracking(pause);
            GameEvents.RaiseOnApplicationPause(pause);
            if (!pause)
            {
                TimeManager.Instance.CheckForDayChange();
                AdjustGame.AdjustGameUtils.FireAdjustEvent("b5g5j1", "app_open");
                
                var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
                gameStateManager?.IncrementSessionsForDay();
                GameEvents.FireRetentionEvents((int)(gameStateManager?.GetDxValue() ?? 0));
                TrackingUtils.FirePerSessionTrackings();
            }
        }

        private void OnDestroy()
        {
            // Only the loading-screen provider is unbound; the other singletons bound in this
            // class stay registered.
            DependencyProvider.UnbindInstanceAsSingle<LoadingScreenPrefabProvider>();
        }
    }
}
