/*
 * Runs one play session of a tile-matching level as a UI screen, from loading to the level outro.
 * Initialize fetches shared services, binds the session's own singletons, works out tutorial
 * eligibility, and sets up the timer header and golden tiles for the current gameplay mode. Show
 * starts a GameBoardStateMachine. Each public setup step (preload, background, level config, UI,
 * rack, board tiles, power-up unlock, auto popup, intro) then ends, directly or through a
 * callback, by firing a completion transition through RaiseStateMachineTransition, until
 * EnableGameplay opens the board to input. Win and loss paths pause play, send tracking, offer an
 * interstitial ad, then run coroutines that fade the board out and open the outro. A counted
 * pause/resume pair, flags fed by signal-bus handlers, and Hide's unregister-then-dispose step
 * hold the session together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ads;
using Ads.AdmonAds.InterstitialAds;
using Core;
using Data.ConfigData;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.DailyChallengeConfigData;
using Data.ConfigData.GoldenTile;
using TripleRoyale.DailyChallenge.Gameplay;
using TripleRoyale.BonusLevels;
using TripleRoyale.DailyChallenge.StickerPage.Sticker;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard.GameBoardTimer;
using TripleRoyale.GameBoard.LevelIntro;
using TripleRoyale.GoldenTileEvent;
using TripleRoyale.IdleGameBehaviour;
using TripleRoyale.Leaderboard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using Managers;
using TripleRoyale.OptimalMoveFinder;
using TripleRoyale.OptimalMoveFinder.OptimalMoveFinderImplementations;
using TripleRoyale.ParticleEffectSystem;
using TripleRoyale.Popup;
using TripleRoyale.Popup.LevelOutro.LevelComplete;
using TripleRoyale.Powerup;
using WELREREN;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.Streak;
using TripleRoyale.Streak.ZenGarden;
using TripleRoyale.Tile;
using TripleRoyale.TileMapArea;
using TripleRoyale.Tutorial;
using TripleRoyale.Tutorial.OverlayStylePopup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TripleRoyale.Common_UI;
using Task = System.Threading.Tasks.Task;

namespace TripleRoyale.GameBoard
{
    /// <summary>
    /// Implements IPointerClickHandler only to report screen taps while the level loads; the click
    /// detector image is enabled in Show and disabled again in EnableGameplay.
    /// </summary>
    public class GameplayScreen : WellaLor.TweenedScreen, IDisposable, IPointerClickHandler
    {
        /// <summary>
        /// Passed to the PowerUpManager bound in Initialize, initialised with this screen in
        /// SetupUIElements, asked about unlocks in CheckForPowerUpUnlock, and disposed in Dispose.
        /// </summary>
        [SerializeField] [Header("Game object References")]
        private PowerupViewManager powerupViewManager;

        [SerializeField] private Transform widgetTransform;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Transform header;
        [SerializeField] private WELRERENText levelNumber;
        [SerializeField] private GameObject levelNumberHolder;
        [SerializeField] private DoTweenAnimationSequencer footerFadeIn;
        [SerializeField] private DoTweenAnimationSequencer footerFadeOut;
        [SerializeField] private WELRERENText difficultyIndex;
        [SerializeField] private GameObject stagingComponents;
        [SerializeField] private WELRERENText contentIdText;
        [SerializeField] private WELRERENText seedIdText;
        [SerializeField] private WELRERENText streakDebug;
        /// <summary>
        /// Its enabled state marks the loading window for tap tracking: turned on in Show and off
        /// in EnableGameplay.
        /// </summary>
        [SerializeField] private WELRERENImage screenClickDetector;
        [SerializeField] private WELRERENButton backButton;
        /// <summary>
        /// Only its world position is used, handed to GameSceneManager.AdjustRackPosition before
        /// the rack is initialised.
        /// </summary>
        [SerializeField] private RectTransform rackPosition;
        [SerializeField] private RectTransform boardUIPosition;
        [SerializeField] private Transform howToPlay;
        [SerializeField] private Transform bonusLevelExitButton;
        private StickerGameplayController _stickerGameplayController;
        /// <summary>
        /// The chosen variant of this experiment decides the tutorial key: variant 1 uses
        /// Level1Variant1 and the auto-prefill board path, and any other value uses Level1Variant0.
        /// </summary>
        private const string LEVEL_1_FTUE_EXPERIMENT = "level1_ftue";
        /// <summary>
        /// Filled with the current level number for the header, for example level 12 gives "LEVEL -
        /// 12".
        /// </summary>
        private const string LEVEL_FORMAT = "LEVEL - {0}";
        private GameBoardStateMachine _gameBoardStateMachine;
        private GameBoardAssetsManager _gameBoardAssetManager;
        private LevelManager _levelManager;
        private GameSceneManager _gameSceneManager;
        private BoardTilePopulator _boardTilePopulator;
        private AudioManager _audioManager;
        private bool _isHandleValid;
        private int _musicHandle;
        private string _trackSource;
        private GameplayModes _gameplayMode;
        private TutorialManager _tutorialManager;
        /// <summary>
        /// Reset to 0 in Initialize, raised from outside through IncrementRevivesUsed, and reported
        /// as the second half of the "clear" tracking S value.
        /// </summary>
        private int _revivesUsed;
        private TripleRoyale.Common_UI.CommonPrefabAssetProvider _commonPrefabAssetProvider;
        private SignalBus.SignalBus _signalBus;
        private CommonParticleAssetProvider _commonParticleAssetProvider;
        /// <summary>
        /// Holds the trackSource of the latest transition only. Every RaiseStateMachineTransition
        /// call overwrites it, with "" by default, and ExitGame passes whatever is left to the LLP
        /// screen.
        /// </summary>
        private string _stateMachineTransitionSource;
        private StreakSystemManager _streakSystemManager;
        private IdleGameBehaviourManager _idleGameBehaviourManager;
        private DailyChallengeUtilities _dailyChallengeUtilities;
        private PoolManager _poolManager;
        private LeaderboardManager _leaderboardManager;
        /// <summary>
        /// Set only in EnableGameplay. Until then the settings, exit, how-to-play, back and pause
        /// actions all return early.
        /// </summary>
        private bool _gameInitialised;
        /// <summary>
        /// Mirrors the last SignalOnAnimationsStartComplete value. It starts true in Initialize, so
        /// input stays blocked until a false signal arrives from board setup or tutorial
        /// completion.
        /// </summary>
        private bool _animationOngoing;
        private TileRegistry _tileRegistry;
        /// <summary>
        /// Fixed once in Initialize. _isTutorialOngoing starts equal to it but drops to false when
        /// the tutorial reports completion.
        /// </summary>
        private bool _isTutorialEligible;
        private bool _isTutorialOngoing;
        private int _tutorialExperimentVariant;
        /// <summary>
        /// Counts outstanding pause requests from app pause, game setup, game win and game loss.
        /// The idle and level timers stop only on the 0→1 step and resume only on the 1→0 step, so
        /// every OnGameplayPaused needs a matching OnGameplayResumed.
        /// </summary>
        private int _appPauseSourceCount;
        private GameObject _unlockPanel;
        private TileRackFacade _tileRackFacade;
        private bool _isTimerAnimationRunning;
        private LeaderboardScoreHolder _leaderboardScoreHolder;
        private GoldenTileScoreHolder _goldenTileScoreHolder;
        private GameBoardAutoPopupManager _gameBoardAutoPopupManager;
        /// <summary>
        /// Updated from SignalGameOver. The revive flow clears it by firing SignalGameOver(false),
        /// which this screen also receives.
        /// </summary>
        private bool _isGameOver;
        /// <summary>
        /// _timerView and _timer are assigned only by SetupTimerHeader, which runs for Daily
        /// Challenge and bonus levels, so both stay null in other modes.
        /// </summary>
        private TimerViewHandler _timerView;
        private Common_UI.StopWatchTimer _timer;
        private ObsaRio.AssetManagement.IAssetProvider _assetProvider;
        private Core.DelayedDependencyBinder _delayedDependencyBinder;
        private GameplayStateCacheManager _gameplayStateCacheManager;
        private GoldenTileEventManager _goldenTileEventManager;
        private GameBoardTimerManager _gameBoardTimerManager;
        private GameAdsManager _gameAdsManager;

        /// <summary>
        /// Expects parameters[0] as the tracking source string and parameters[1] as a GameplayModes
        /// value. With fewer than two it logs and falls back to an empty source and normal
        /// gameplay.
        /// </summary>
        public override WellaLor.BaseScreen Initialize(params object[] parameters)
        {
            if (parameters.Length > 1)
            {
                _trackSource = (string)parameters[0];
                _gameplayMode = (GameplayModes)parameters[1];
            }
            else
            {
                Debug.LogError("Pass the required params : [trackSource, GameplayMode]. \n Using Default values for now.");
                _trackSource = "";
                _gameplayMode = GameplayModes.NormalGamePlay;
            }

            // Per-session flags are reset before any service is resolved, so a pause counter or
            // revive count from an earlier session cannot leak in.
            _animationOngoing = true;
            _gameInitialised = false;
            _revivesUsed = 0;
            _appPauseSourceCount = 0;
            _gameAdsManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            _levelManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _signalBus = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            // Fired before any board service exists, so listeners only get the current level and
            // mode at this point.
            _signalBus.Fire(new SignalGamePlayInitializeStarted(_levelManager.GetCurrentLevel(), _gameplayMode));
            _audioManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<AudioManager>();
            // The scene's GameSceneManager is looked up, initialised, and then bound, so later
            // steps and other classes can resolve it from the dependency provider. Dispose unbinds
            // it.
            _gameSceneManager = FindObjectOfType<GameSceneManager>();
            _gameSceneManager.Initialize();
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(_gameSceneManager);
            _stickerGameplayController = _gameSceneManager.stickerGameplayController;
            // The state machine keeps a reference to this screen. It is only started later in
            // Show, so no transition can fire while Initialize is still binding services.
            _gameBoardStateMachine = new GameBoardStateMachine(this);
            // Each BindInstanceAsSingle in this method has a matching UnbindInstanceAsSingle in
            // Dispose. A new binding added here needs its own unbind there, or the next session
            // would resolve the stale instance.
            _gameBoardAssetManager = ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new GameBoardAssetsManager());
            _commonParticleAssetProvider =
                ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new CommonParticleAssetProvider());
            _commonPrefabAssetProvider = ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new CommonPrefabAssetProvider());
            _gameplayStateCacheManager = ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new GameplayStateCacheManager());
            _dailyChallengeUtilities = 
                ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _assetProvider = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<ObsaRio.AssetManagement.IAssetProvider>();
            _tileRegistry = ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new TileRegistry());
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new PowerUpManager(powerupViewManager));
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new PowerUpToasterProvider());
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new TileMarker());
            _gameBoardAutoPopupManager = new GameBoardAutoPopupManager();
            // The asset providers are initialised only after all session singletons are bound,
            // since PreloadCommonAssets later chains through both of them.
            _commonParticleAssetProvider.Initialize();
            _commonPrefabAssetProvider.Initialize();
            _gameSceneManager.gameBackgroundManagerPrimary.Initialise();
            _boardTilePopulator = new BoardTilePopulator(_gameSceneManager.gameBoard);
            // The move finder is bound and then initialised in one expression, because
            // BindInstanceAsSingle returns the instance it binds.
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle<IOptimalMoveFinder>(new BasicOptimalMoveFinder()).Initialise();
            _idleGameBehaviourManager = new IdleGameBehaviourManager();
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(_idleGameBehaviourManager);
            _poolManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<PoolManager>();
            _idleGameBehaviourManager.Initialise();
            _tutorialManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<TutorialManager>();
            _tileRegistry.Initialise();
            _streakSystemManager = ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle(new StreakSystemManager(this, _gameplayMode));
            _audioManager.SetupBackgroundMusic();
            _leaderboardManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
            _delayedDependencyBinder = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<DelayedDependencyBinder>();
            // Registered here and unregistered in Hide, so the four handlers live exactly as long
            // as the screen is shown.
            RegisterSignals();

            // Daily Challenge never gets the tutorial. Any other mode gets it if the tutorial
            // manager reports the variant's key as eligible, and Tutorial mode always gets it.
            _tutorialExperimentVariant = ExperimentWrapper.Instance.GetChosenVariant(LEVEL_1_FTUE_EXPERIMENT);
            _isTutorialEligible = _gameplayMode != GameplayModes.DailyChallenge
                                  && (_tutorialManager.IsTutorialEligible(_tutorialExperimentVariant == 1
                                          ? TutorialKey.Level1Variant1
                                          : TutorialKey.Level1Variant0)
                                      || _gameplayMode == GameplayModes.Tutorial);
            _isTutorialOngoing = _isTutorialEligible;
            // Routes app pause and resume into the shared pause counter. Dispose removes the
            // handler.
            GameEvents.RegisterForApplicationPause(GameplayPauseHandler);
            // SetupForGameModes is async void and may still be waiting on the timer prefab when
            // Initialize returns; later code null-checks _gameBoardTimerManager for that reason.
            SetupForGameModes();
            SetupForGoldenTiles();
            return base.Initialize(parameters);
        }

        /// <summary>
        /// Skipped for bonus levels. When the delayed dependencies are not loaded yet,
        /// _goldenTileEventManager stays null and the null checks in the toaster and the cheat rely
        /// on that.
        /// </summary>
        private void SetupForGoldenTiles()
        {
            if ( GameplayModes.BonusLevel == _gameplayMode)
            {
                return;
            }
            if (_delayedDependencyBinder.GetIsDelayedDependenciesLoaded())
            {
                _goldenTileEventManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<GoldenTileEventManager>();
                _goldenTileEventManager.TryStartNewGoldenTileEvent();
                _goldenTileEventManager.ResetGoldenTileCollectedTempWallet();
                _goldenTileEventManager.CheckForPendingRewardGrant();
                // Cleared first, so the flag is true only when the current level is eligible and
                // the mode is normal gameplay; Tutorial and Daily Challenge levels never show
                // golden tiles on the board.
                _gameplayStateCacheManager.IsGoldenTileVisibleForLevel = false;
                if (_goldenTileEventManager.IsGoldenTileVisibleOnOutro())
                {
                    // Outro visibility is set from the event alone, separate from whether this
                    // particular level has golden tiles.
                    _gameplayStateCacheManager.IsGoldenTileVisibleOnLevelComplete = true;
                }
                if (_goldenTileEventManager.IsLevelEligible(_levelManager.GetCurrentLevel()) && GameplayModes.NormalGamePlay == _gameplayMode)
                {
                    _gameplayStateCacheManager.IsGoldenTileVisibleForLevel = true;
                    TrackingUtils.SetGoldenTileEventNum(_goldenTileEventManager.GetGoldenTileEventNum());
                    _poolManager.CreateGoldenTileParticlePool();
                    TryShowGoldenTileEventToaster();
                    InstantiateGoldenTileWalletHolder();
                }
            }
        }

        /// <summary>
        /// Loads the score holder asynchronously, so it may arrive before or after
        /// UpdateGoldenTileIcons. If the icons ran first, the target they cached in
        /// CurrentLevelTargetScore is applied here. If the holder is first, UpdateGoldenTileIcons
        /// sets the target directly.
        /// </summary>
        private async void InstantiateGoldenTileWalletHolder()
        {
            _goldenTileScoreHolder =
                (await _assetProvider.InstantiateAsync("pf_GoldenTileScoreHolder", transform, false))
                .GetComponent<GoldenTileScoreHolder>();
            _goldenTileScoreHolder.Initialize();
            if (_gameplayStateCacheManager.CurrentLevelTargetScore > 0)
            {
                _goldenTileScoreHolder.SetTargetScore(_gameplayStateCacheManager.CurrentLevelTargetScore);
            }
        }

        /// <summary>
        /// The toaster plays at most once per event, because the manager records it as shown
        /// straight after the animation starts.
        /// </summary>
        private async void TryShowGoldenTileEventToaster()
        {
            if (_goldenTileEventManager != null && !_goldenTileEventManager.IsGoldenTileToasterShown())
            {
                GoldenTileToasterHandler goldenTileToasterHandler =
                    (await _assetProvider.InstantiateAsync("pf_GoldenTile_Toaster", transform, false))
                    .GetComponent<GoldenTileToasterHandler>();
                StartCoroutine(goldenTileToasterHandler.AnimateToaster());
                _goldenTileEventManager.SetGoldenTileToasterShown();
            }
        }

        /// <summary>
        /// Asks the populator to mark golden tiles and caches their count as the level's target
        /// score. The first tile's type becomes the golden type for the level.
        /// </summary>
        private void UpdateGoldenTileIcons()
        {
            if (_gameplayStateCacheManager.IsGoldenTileVisibleForLevel)
            {
                List<Tile.Tile> goldenTiles =_boardTilePopulator.UpdateTilesForGoldenTile();
                _gameplayStateCacheManager.CurrentLevelTargetScore = goldenTiles.Count;
                if (_goldenTileScoreHolder != null)
                {
                    _goldenTileScoreHolder.SetTargetScore(goldenTiles.Count);
                }
                if(goldenTiles.Count > 0)
                {
                    _gameplayStateCacheManager.GoldenTileType = goldenTiles[0].GetTileType();
                }

                // Counts golden tiles with an empty ImmediateParentStaticList. For example, 4
                // golden tiles with one such tile track "<type>_4" and "1".
                int immediateTileCount = 0;
                foreach (var tile in goldenTiles)
                {
                    if(tile.TileModel.TileStaticData.ImmediateParentStaticList.Count == 0) {
                        immediateTileCount++;
                    }
                }
                Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(),
                    TrackingUtils.GetSeedIdAttemptNumber(), "allocate", _gameplayStateCacheManager.GoldenTileType + "_" + goldenTiles.Count,
                    immediateTileCount.ToString(), TrackingUtils.GetGoldenTileEventNum());
            }
        }

        /// <summary>
        /// Daily Challenge and bonus levels await the timer header before the timer manager is
        /// built, so the manager receives a non-null view and timer there. Other modes build it at
        /// once with nulls.
        /// </summary>
        private async void SetupForGameModes()
        {
            if (GameplayModes.DailyChallenge == _gameplayMode)
            {
                await SetupTimerHeader();
                _stickerGameplayController.gameObject.SetActive(true);
                _stickerGameplayController.Initialize();
                // Only Daily Challenge shows the back button and attaches OnBackButtonClicked,
                // which is why that handler can cast the level config to the daily challenge type.
                SetBackButtonActive(true);
                backButton.onClick.AddListener(OnBackButtonClicked);

            }
            else
            {
                _stickerGameplayController.gameObject.SetActive(false);
                SetBackButtonActive(false);
                if (_gameplayMode == GameplayModes.BonusLevel)
                {
                    await SetupTimerHeader();
                }
                
            }
            _gameBoardTimerManager = new GameBoardTimerManager(this, _boardTilePopulator, _timerView, _timer, _gameplayMode);
            // Adds the first pause, which keeps the idle timer and any level timer stopped during
            // board setup. EnableGameplay's OnGameplayResumed balances it.
            OnGameplayPaused();
        }

        /// <summary>
        /// Instantiates the timer prefab under the header and takes the stopwatch it exposes.
        /// Dispose later releases that instance.
        /// </summary>
        private async Task SetupTimerHeader()
        {
            _timerView =
                (await _assetProvider.InstantiateAsync("TimerHolder",header,false))
                .GetComponent<TimerViewHandler>();
            _timer = _timerView.GetTimerValue();
        }

        public void SetBackButtonActive(bool value)
        {
            backButton.gameObject.SetActive(value);
        }

        /// <summary>
        /// Ignored after game over or before gameplay is enabled. Otherwise the game pauses, tracks
        /// tiles left versus the starting total and time left versus the configured time, and shows
        /// the quit popup.
        /// </summary>
        private void OnBackButtonClicked()
        {
            if (_isGameOver)
            {
                return;
            }
            if (_gameInitialised)
            {
                RaiseStateMachineTransition(Transitions.GamePause);
                
                DailyChallengeLevelConfigData levelConfigData =
                    (DailyChallengeLevelConfigData)_boardTilePopulator.GetLevelConfig();

                Track.TrackCounter("dp", TrackingUtils.GetPackPuzzleId(),
                    TrackingUtils.GetSeedIdAttemptNumber(), "back", _tileRegistry.GetPlayAreaTilesCount() + "_" + _tileRegistry.GetTotalTilesAtStartOfLevel(),
                    GetTimeRemaining() + "_" + levelConfigData.TimeValue);
                PSScreenManager.ShowPopup<ExitPopup>(ExitPopupEnum.DailyChallengeQuit, "");
            }
        }

        public void StreakDebugDisplay(string text)
        {
            streakDebug.text = text;
        }

        /// <summary>
        /// Starts the state machine before firing Start, then sends the load-start tracking event
        /// that opens the load sequence.
        /// </summary>
        public override void Show()
        {
            base.Show();
            screenClickDetector.enabled = true;
            settingsButton.onClick.AddListener(SettingsButtonClicked);
            _gameBoardStateMachine.Machine.Start();
            RaiseStateMachineTransition(Transitions.Start);
            FireLevelLoadStartTracking();
        }

        public override void SetViewTracking()
        {
        }

        public override void SetCloseTracking()
        {
        }

        /// <summary>
        /// Signals are unregistered before Dispose, so no handler runs against services that
        /// Dispose has just unbound.
        /// </summary>
        public override void Hide()
        {

            UnregisterSignals();
            Dispose();
            base.Hide();
        }

        /// <summary>
        /// Ignored while the tutorial runs, a Daily Challenge completion or tutorial overlay popup
        /// is open, an animation is ongoing, or the game is over. Open popups take the back press
        /// first. Otherwise the settings pause opens with back-button tracking.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            if (_isTutorialOngoing || IfPopupOpened() || _animationOngoing || _isGameOver)
            {
                return;
            }

            if (Popups.Count > 0)
            {
                base.HardwareBackButtonPressed();
            }
            else
            {
                PauseGame(Constants.TRACK_BACK_BUTTON);
            }
        }

        /// <summary>
        /// True only for the two popup types that must not be dismissed by the hardware back
        /// button. Other popups are left to the base screen's handling.
        /// </summary>
        private bool IfPopupOpened()
        {
            foreach (var popupScreen in Popups)
            {
                if (popupScreen is LevelCompletePopupDailyChallenge || popupScreen is OverlapStyleTutorialPopup)
                {
                    return true;
                }
            }

            return false;
        }

        private void RegisterSignals()
        {
            _signalBus.Register<SignalOnAnimationsStartComplete>(OnAnimationsStartCompleteHandler);
            _signalBus.Register<SignalTilePlayed>(AddTileToTileMap);
            _signalBus.Register<SignalGameBoardTilesCleared>(OnGameBoardTilesCleared);
            _signalBus.Register<SignalGameOver>(SignalGameOver);
        }

        /// <summary>
        /// Copies the signal's flag, so a SignalGameOver(false) from OnGameReviveCompleted lets
        /// input back in.
        /// </summary>
        private void SignalGameOver(SignalGameOver signal)
        {
            _isGameOver = signal.IsGameOver;
        }

        /// <summary>
        /// Once the board is cleared the Daily Challenge back button is hidden, so the player
        /// cannot quit into the exit popup during the win path.
        /// </summary>
        private void OnGameBoardTilesCleared(SignalGameBoardTilesCleared obj)
        {
            SetBackButtonActive(false);
        }

        /// <summary>
        /// Only in Daily Challenge: the sticker effect grows with the share of tiles played. For
        /// example, 60 tiles at the start with 45 left gives (1 − 0.75) × 0.2 = 0.05, and it
        /// reaches 0.2 when none are left.
        /// </summary>
        private void AddTileToTileMap(SignalTilePlayed obj)
        {
            if (_gameplayMode == GameplayModes.DailyChallenge)
            {
                _stickerGameplayController.ChangeDCStickerEffect(
                    (1 - (float)_tileRegistry.GetPlayAreaTilesCount() / _tileRegistry.GetTotalTilesAtStartOfLevel())
                    * .2f);
            }
        }

        private void OnAnimationsStartCompleteHandler(SignalOnAnimationsStartComplete obj)
        {
            _animationOngoing = obj.IsAnimationOnGoing;
        }

        /// <summary>
        /// Uses the same guards as the settings button. It pauses through the state machine before
        /// the popup opens and tracks rack and remaining tile counts.
        /// </summary>
        public void OpenHowToPlayPopup()
        {
            if (_animationOngoing || _isGameOver || !_gameInitialised)
            {
                return;
            }
            Tracking tracking = GetTracking();
            tracking.O = Constants.TRACK_HOW_TO_PLAY;
            tracking.G = TrackingUtils.GetNumberOfTilesInTileRack();
            tracking.S = TrackingUtils.GetNumberOfTileLeftInLevel();
            Track.TrackCounter(tracking);
            RaiseStateMachineTransition(Transitions.GamePause);
            PSScreenManager.ShowPopup<HowToPlayPopup>();
        }

        private void SettingsButtonClicked()
        {
            if (_animationOngoing || _isGameOver || !_gameInitialised)
            {
                return;
            }
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(),
                "settings");
            PauseGame();
        }

        public void OnExitButtonClicked()
        {
            if (_animationOngoing || _isGameOver || !_gameInitialised)
            {
                return;
            }
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(),
                "skip_level", "", "", TrackingUtils.GetNumberOfTileLeftInLevel());
            RaiseStateMachineTransition(Transitions.GamePause);
            PSScreenManager.ShowPopup<ExitPopup>(ExitPopupEnum.BonusLevelQuit, "puzzle");
        }

        /// <summary>
        /// Shared by the hardware back button and the settings button. trackS is passed to the
        /// settings popup along with the number of play-area tiles.
        /// </summary>
        private void PauseGame(string trackS = "")
        {
            if (!_gameInitialised || _isGameOver)
            {
                return;
            }

            RaiseStateMachineTransition(Transitions.GamePause);
            PSScreenManager.ShowPopup<SettingsPopup>(SettingsMode.Gameplay, _tileRegistry.GetPlayAreaTiles().Count,
                trackS);
        }

        public Transform GetGameBoardTransform()
        {
            return _gameSceneManager.gameBoard;
        }

        /// <summary>
        /// The four preloads run strictly one after another through nested callbacks: board assets,
        /// particles, prefabs, then the streak view. The completion transition fires only after the
        /// last one calls back.
        /// </summary>
        public void PreloadCommonAssets()
        {
            _gameBoardAssetManager.PreloadAssets(() =>
            {
                _commonParticleAssetProvider.PreloadAssets(() =>
                {
                    _commonPrefabAssetProvider.PreloadAssets(() =>
                    {
                        _streakSystemManager.PreloadStreakView(() =>
                        {
                            RaiseStateMachineTransition(Transitions.PreloadGameBoardAssetsComplete);
                        });
                    });
                });
            });
        }

        /// <summary>
        /// Daily Challenge uses non-scrollable backgrounds, and every other mode uses scrollable
        /// ones. The transition fires from the load callback.
        /// </summary>
        public void LoadGameBackground()
        {
            bool useScrollableBackgrounds = _gameplayMode != GameplayModes.DailyChallenge;
            _gameSceneManager.gameBackgroundManagerPrimary.LoadBackground(-1, useScrollableBackgrounds, () =>
            {
                RaiseStateMachineTransition(Transitions.LoadGameBackgroundComplete);
            });
        }

        /// <summary>
        /// The content id check runs before the level index is read, so the config is requested for
        /// the index that holds after any content change.
        /// </summary>
        public void LoadLevelConfiguration()
        {
            _levelManager.CheckForContentIdChange();
            int loadLevel = GetLevelToLoad();
            _levelManager.GetLevelConfig(loadLevel, PostLevelLoadComplete);
        }

        /// <summary>
        /// A null config is logged and no completion transition is raised. The seed is reset before
        /// the config is passed to the populator.
        /// </summary>
        private void PostLevelLoadComplete(BaseLevelConfigData levelConfigData)
        {
            if (levelConfigData == null)
            {
                Debug.LogError("No level config found for the level : " + GetLevelToLoad());
                return;
            }
            _levelManager.ResetChosenSeed();
            _boardTilePopulator.SetLevelConfig(levelConfigData);
            RaiseStateMachineTransition(Transitions.LoadLevelConfigurationComplete);
        }

        /// <summary>
        /// Tutorial mode also writes the settings tutorial level into the selected index. Every
        /// other listed mode uses the current level, and an unlisted mode returns -1.
        /// </summary>
        private int GetLevelToLoad()
        {
            switch (_gameplayMode)
            {
                case GameplayModes.NormalGamePlay:
                {
                    return _levelManager.GetCurrentLevel();
                }

                case GameplayModes.Tutorial:
                {
                    int tutorialLevel = _levelManager.GetSettingsTutorialLevel();
                    _levelManager.SetSelectedLevelIndex(tutorialLevel);
                    return tutorialLevel;
                }

                case GameplayModes.DailyChallenge:
                case GameplayModes.BonusLevel:
                {
                    return _levelManager.GetCurrentLevel();
                }
            }

            return -1;
        }

        /// <summary>
        /// The completion transition waits for the screen transition to finish hiding, not just for
        /// the header and footer setup.
        /// </summary>
        public void SetupUIElements()
        {
            SetupLevelHeader();
            SetupLevelFooter();
            
            powerupViewManager.Initialise(this);
            PSScreenManager.HideTransition(() => {
                RaiseStateMachineTransition(Transitions.SetupUIElementsComplete);
            });
        }

        /// <summary>
        /// Bonus levels swap the how-to-play button for the exit button; OnExitButtonClicked is the
        /// handler that shows the bonus quit popup.
        /// </summary>
        private void SetupLevelFooter()
        {
            bool isBonusLevel = _gameplayMode == GameplayModes.BonusLevel;
            howToPlay.gameObject.SetActive(!isBonusLevel);
            bonusLevelExitButton.gameObject.SetActive(isBonusLevel);
        }

        /// <summary>
        /// Runtimes are fetched for every mode. Only normal and tutorial modes show the level
        /// label, and Daily Challenge records itself as the last one played.
        /// </summary>
        private async void SetupLevelHeader()
        {
            _dailyChallengeUtilities.FetchLatestRuntimes();
            switch (_gameplayMode)
            {     
                case GameplayModes.NormalGamePlay:
                case GameplayModes.Tutorial:
                    levelNumberHolder.SetActive(true);
                    levelNumber.SetText(string.Format(LEVEL_FORMAT, _levelManager.GetCurrentLevel()));
                    break;
                    
                case GameplayModes.DailyChallenge:
                    _dailyChallengeUtilities.SetLastDailyChallengePlayed();
                    break;

                case GameplayModes.BonusLevel:
                    break;
            }
        }

        public void SetupTileRack()
        {
            _gameSceneManager.AdjustRackPosition(rackPosition.position);
            ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<TileRackFacade>().Initialize(this);
            RaiseStateMachineTransition(Transitions.SetupTileRackComplete);
        }

        /// <summary>
        /// The populator places tiles relative to boardUIPosition. Tile icons and interactivity are
        /// handled later in UpdateBoardTiles.
        /// </summary>
        public void SetupBoardTiles()
        {
            _boardTilePopulator.PopulateBoard(boardUIPosition);
            
            RaiseStateMachineTransition(Transitions.SetupBoardTilesComplete);
        }

        /// <summary>
        /// Leaderboard stars, golden tiles, icons and overrides are applied before tiles are
        /// placed. The animation flag is raised first, so input stays blocked while this runs.
        /// </summary>
        public void UpdateBoardTiles()
        {
            bool canShowLeaderboardStars = _leaderboardManager.CanShowLeaderboardStars();
            if (canShowLeaderboardStars)
            {
                _leaderboardManager.GetLiveLeaderboardManager().ResetOnGameInitialize();
                _poolManager.CreateLeaderboardTileMatchParticlePool();
                LoadLeaderboardScoreHolder();
            }
            _boardTilePopulator.UpdateTilesForLeaderboard(canShowLeaderboardStars);
            UpdateGoldenTileIcons();
            _boardTilePopulator.UpdateTileIcons();
            _boardTilePopulator.InitializeOverrides();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            // Variant 1 of the first-level tutorial auto-plays the prefill tiles and leaves the
            // animation flag raised; OnTutorialComplete lowers it later. Every other path lowers
            // it straight away.
            if (_isTutorialEligible && _tutorialExperimentVariant == 1)
            {
                _boardTilePopulator.SetupTileOnGameBoardWithoutAnimation();
                PlayAllThePlayableTilesOnGameBoard();
                OnTilesSetupAnimationComplete();
            }
            else
            {
                _boardTilePopulator.SetupTileOnGameBoardWithoutAnimation();
                OnTilesSetupAnimationComplete();
                _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
            }

            // The rack is resolved from the dependency provider again here and cached for
            // AnimateOut in the win path.
            _tileRackFacade = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<TileRackFacade>();
            _tileRackFacade.AnimateIn();
            footerFadeIn.Play();
        }

        private void OnTilesSetupAnimationComplete()
        {
            RaiseStateMachineTransition(Transitions.UpdateBoardTilesComplete);
        }

        /// <summary>
        /// Only normal gameplay checks for power-up unlocks, using the current level. Other modes
        /// call the completion callback at once.
        /// </summary>
        public void CheckForPowerUpUnlock()
        {
            Action CheckPowerUnlockCompletedCallback = () =>
            {
                RaiseStateMachineTransition(Transitions.CheckPowerUpUnlockCompleted);
            };

            if (_gameplayMode == GameplayModes.NormalGamePlay)
            {
                int levelIndexForPowerUpNodes = _levelManager.GetCurrentLevel();
                powerupViewManager.CheckForPowerUpUnlock(levelIndexForPowerUpNodes, CheckPowerUnlockCompletedCallback);
            }
            else
            {
                CheckPowerUnlockCompletedCallback();
            }
        }

        /// <summary>
        /// Caches timer eligibility in the shared state cache, so other components can read it
        /// without the timer manager.
        /// </summary>
        public void SetupTimer() 
        {
            _gameBoardTimerManager.SetupTimer();
            _gameplayStateCacheManager.IsTimerEligible = _gameBoardTimerManager.IsTimerEligible();
        }

        public void FadeInFooter()
        {
            footerFadeIn.Play();
        }

        /// <summary>
        /// Play count and tracking go first, then the gameplay-started signal. _gameInitialised
        /// turns true before any tutorial fires, so the tutorial can use guarded actions.
        /// </summary>
        public void EnableGameplay()
        {
            _levelManager.IncreaseLevelPlayCount(_levelManager.GetCurrentGroup(), _levelManager.GetCurrentLevel());
            _levelManager.TrackEasyPresetChosen(_gameplayStateCacheManager);
            _levelManager.TrackFirstLevelOfDay();
            _gameInitialised = true;
            screenClickDetector.enabled = false;
            SendPuzzleViewTracking();
            SendMatchTrackingForLayers();
            ShowVisualsPostBoardSetup();
            _signalBus.Fire(new SignalGamePlayStarted());


            // Variant 1 waits for the screen transition to hide before the tutorial fires, while
            // the other variant fires it immediately.
            if (_isTutorialEligible)
            {
                if (_tutorialExperimentVariant == 1)
                {
                    PSScreenManager.HideTransition(FireTutorialWithoutCheck);
                }
                else
                {
                    FireTutorialWithoutCheck();
                }
            }

            // Releases the setup pause added in SetupForGameModes. If nothing else holds a pause,
            // the idle timer and any level timer start here.
            OnGameplayResumed();
        }

        private void ShowVisualsPostBoardSetup()
        {
            ShowDifficultyIndex();
            ShowContentID();
            ShowSeedID();
        }

        private void FireTutorialWithoutCheck()
        {
            bool isSettingsTutorial = _gameplayMode == GameplayModes.Tutorial;
            // The settings-launched tutorial (Tutorial mode) is tracked as "settings", and every
            // other launch uses the first-time-user tag.
            _tutorialManager.FireTutorialWithoutCheck(_tutorialExperimentVariant == 1 ? TutorialKey.Level1Variant1 : TutorialKey.Level1Variant0, isSettingsTutorial ? "settings" : Constants.TRACK_FTUE, OnTutorialComplete);
        }

        /// <summary>
        /// Lowers the animation flag through the signal bus, so this screen and any other listeners
        /// let input in when the tutorial ends.
        /// </summary>
        private void OnTutorialComplete(bool obj)
        {
            _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
            _isTutorialOngoing = false;
        }

        /// <summary>
        /// Clicks one playable tile of each prefill type, in list order, to seed the rack. A type
        /// without a playable tile only logs an error and is skipped.
        /// </summary>
        private void PlayAllThePlayableTilesOnGameBoard()
        {
            Dictionary<Tiletype, Tile.Tile> playableTiles = _tileRegistry.GetPlayableTileFromTileTypeInPlayArea();
            foreach (Tiletype tileType in TILETYPE_TO_PREFILL_RACK)
            {
                if (playableTiles.ContainsKey(tileType))
                {
                    playableTiles[tileType].ForceClickOnTile();
                }
                else
                {
                    Debug.LogError($"{tileType} is not present to autoplay. Please fix the level design or the tile type to prefill.");
                }
            }
        }

        private readonly List<Tiletype> TILETYPE_TO_PREFILL_RACK = new List<Tiletype> { Tiletype.strawberry, Tiletype.apple, Tiletype.pineapple };

        /// <summary>
        /// Expects at least two values, shown as IC from index 1 and AC from index 0.
        /// </summary>
        private void ShowDifficultyIndex()
        {
            double[] difficultyIndices = _boardTilePopulator.GetDifficultyIndex();
            difficultyIndex.SetText("IC : " + difficultyIndices[1] + ", AC : " + difficultyIndices[0]);
        }

        private void ShowContentID()
        {
            contentIdText.SetText("ContentId - " + _levelManager.GetCurrentContentId());
        }

        private void ShowSeedID()
        {
            seedIdText.SetText($"Seed - {_levelManager.GetSelectedLevelChosenSeed()} \n Diff - {_levelManager.GetDifficultyPreset()}");
        }

        /// <summary>
        /// Maps the app pause callback onto the shared counter, so an app pause during a game-over
        /// pause does not restart timers on resume.
        /// </summary>
        private void GameplayPauseHandler(bool appPaused)
        {
            if (appPaused)
            {
                OnGameplayPaused();
            }
            else
            {
                OnGameplayResumed();
            }
        }

        /// <summary>
        /// Only the first pause source stops things: the idle timer signal goes out and, if a timer
        /// is eligible, the tween, countdown and low-time animation are paused and reset. Later
        /// sources only raise the count.
        /// </summary>
        public void OnGameplayPaused()
        {
            if (_appPauseSourceCount == 0)
            {
                _signalBus.Fire(new SignalPauseIdleTimer());
                if (_gameBoardTimerManager != null && _gameBoardTimerManager.IsTimerEligible())
                {
                    _timerView.ToggleTweenPause(true);
                    _timer.PauseTimer();
                    _timerView.LowOnTimerAnimationReset();
                }
            }
            _appPauseSourceCount++;
        }

        /// <summary>
        /// The count drops before the check, so resuming from 2 sources to 1 keeps everything
        /// paused. Only the last resume restarts the idle timer and the countdown.
        /// </summary>
        public void OnGameplayResumed()
        {
            _appPauseSourceCount--;
            if (_appPauseSourceCount == 0)
            {
                _signalBus.Fire(new SignalResumeIdleTimer());
                if (_gameBoardTimerManager != null && _gameBoardTimerManager.IsTimerEligible())
                {
                    _timerView.ToggleTweenPause(false);
                    _timer.ResumeCountdown();
                }
            }
        }

        /// <summary>
        /// Fades the footer out. On a win it also hides the rack and either the timer (Daily
        /// Challenge) or the level label. Then it waits before opening the outro.
        /// </summary>
        private IEnumerator SetupGamePlayAndTriggerLevelOutro(bool levelWon, int currentLevel, OutroModes outroMode, GameOverMode gameOverMode, GameplayModes gameplayMode)
        {
            SetupGamePlayScreen(false);
            if (levelWon)
            {
                _tileRackFacade.AnimateOut();
                if (_gameplayMode == GameplayModes.DailyChallenge)
                {
                    _timerView.gameObject.SetActive(false);
                }
                else
                {
                    levelNumberHolder.SetActive(false);
                }
            }
            // A pending golden tile trail adds 0.3 s before the holder is hidden and its score
            // settled. A normal win with trails therefore waits 0.3 + 0.4 = 0.7 s before the
            // outro.
            if (_goldenTileScoreHolder != null)
            {
                if (_goldenTileScoreHolder.TrailListCount() > 0)
                {
                    yield return new WaitForSeconds(0.3f);
                }
                _goldenTileScoreHolder.gameObject.SetActive(false);
                _goldenTileScoreHolder.UpdateScoreAndCleanUpGoldenTileTrail();
            }
            yield return new WaitForSeconds(.4f);
            PSScreenManager.OpenLevelOutro(gameplayMode, levelWon, currentLevel, outroMode, gameOverMode, gameplayMode);
        }

        private void SetupGamePlayScreen(bool visibilityState)
        {
            if (!visibilityState)
            {
                footerFadeOut.Play();
            }
            else
            {
                footerFadeIn.Play();
            }
        }

        /// <summary>
        /// Pauses gameplay, with no matching resume on the win path. Level data and clear tracking
        /// are recorded before the ad, and the outro starts from the ad callback.
        /// </summary>
        public void ExecuteGameWinSequence()
        {
            _levelManager.IncrementLevelsWonInCurrentSession();
            _streakSystemManager.EndGameStreakEffect();
            OnGameplayPaused();
            UpdateLevelDataOnGameWin();
            _signalBus.Fire<SignalLevelWon>();
            SendPuzzleClearTracking();
            // The same callback is given for both ad outcomes, so the outro coroutine starts
            // whichever one the ads manager invokes.
            TrySurfaceInterstitialAds(InterstitialAdsTransition.LevelWin,
                () =>
                {
                    StartCoroutine(ChangeOutroModeAndTriggerLevelOutro());
                });
        }

        /// <summary>
        /// Chooses the outro mode: a normal level becomes ChapterComplete when the chapter
        /// milestone is done, and Tutorial uses its own outro. Daily Challenge also sends status
        /// tracking and waits 0.5 s for the sticker animation, for 0.9 s in total before the outro.
        /// </summary>
        private IEnumerator ChangeOutroModeAndTriggerLevelOutro()
        {
            int currentLevel = _levelManager.GetCurrentLevel();
            OutroModes outroMode = OutroModes.NormalOutro;
            switch (_gameplayMode)
            {
                case GameplayModes.NormalGamePlay:
                {
                    if (_levelManager.IsCurrentChapterMilestoneLevelCompleted())
                    {
                        outroMode = OutroModes.ChapterComplete;
                    }

                    break;
                }

                case GameplayModes.Tutorial:
                    outroMode = OutroModes.Tutorial;
                    break;

                case GameplayModes.DailyChallenge:
                    outroMode = OutroModes.NormalOutro;
                    _dailyChallengeUtilities.SendDailyChallengeStatusTracking();
                    _stickerGameplayController.PlayStickerAnimation();
                    yield return new WaitForSeconds(0.5f);
                    break;
                case GameplayModes.BonusLevel:
                    outroMode = OutroModes.NormalOutro;
                    break;
            }

            StartCoroutine(SetupGamePlayAndTriggerLevelOutro(true, currentLevel, outroMode, GameOverMode.None,
                _gameplayMode));
            // Fired right after the outro coroutine starts, so listeners see gameplay end before
            // the outro opens, which is at least 0.4 s later.
            _signalBus.Fire<SignalGamePlayEnded>();
        }

        /// <summary>
        /// Records attempts-to-first-win, fires the puzzle-complete event only on the level's first
        /// clear, and grants zen points on every win.
        /// </summary>
        private void UpdateLevelDataOnGameWin()
        {
            int contentId = _levelManager.GetCurrentLevel();
            _levelManager.SetLevelAttemptsToFirstWin(_levelManager.GetCurrentGroup(),contentId);
            if (_levelManager.IsFirstClearForLevel(contentId))
            {
                GameEvents.FirePuzzleCompleteEvent(contentId);
            }

            ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<ZenGardenManager>().GrantZenPointsOnLevelComplete();
        }

        /// <summary>
        /// Normal and Daily Challenge advance the selected level. Tutorial jumps to the latest
        /// level and switches to normal gameplay, so RestartGame reopens this screen in normal
        /// mode. Bonus levels restart on the same index.
        /// </summary>
        public void ExecuteGameNextPostWin()
        {
            if (_gameplayMode == GameplayModes.NormalGamePlay || _gameplayMode == GameplayModes.DailyChallenge)
            {
                _levelManager.IncrementSelectedLevelIndex();
            }
            else if (_gameplayMode == GameplayModes.Tutorial)
            {
                _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
                _gameplayMode = GameplayModes.NormalGamePlay;
            }

            RestartGame();
        }

        /// <summary>
        /// Unless the chapter milestone is complete, the selected level is reset to the latest
        /// level before returning to the LLP screen.
        /// </summary>
        public void ExecuteGameQuitPostWin()
        {
            if (!_levelManager.IsCurrentChapterMilestoneLevelCompleted())
            {
                _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            }

            ExitGame();
        }

        public void ExecuteGameRetryPostWin()
        {
            RestartGame();
        }

        public void ExecuteGameLostOnTileRackFillSequence()
        {
            ExecuteGameLostSequence(_gameplayMode, GameOverMode.TileRackFill);
        }

        /// <summary>
        /// Loss path: ends the streak effect, adds a pause source, disables all tiles and tracks
        /// the failure before the ad. OnGameReviveCompleted undoes the pause and the tile lock.
        /// </summary>
        public void ExecuteGameLostSequence(GameplayModes gameplayModes, GameOverMode gameModeOver)
        {
            _streakSystemManager.EndGameStreakEffect();
            OnGameplayPaused();
            DisableAllTileInteraction();
            SendPuzzleFailTracking(gameModeOver);
            TrySurfaceInterstitialAds(InterstitialAdsTransition.LevelFail, () =>
            {
                ResumeGamePostAd(gameplayModes, gameModeOver);
            });
        }

        /// <summary>
        /// The outro mode comes from the screen's own mode, while the mode passed in is what the
        /// outro opens with.
        /// </summary>
        private void ResumeGamePostAd(GameplayModes gameplayModes, GameOverMode gameModeOver)
        {
            bool levelWon = false;
            int currentLevel = _levelManager.GetCurrentLevel();
            OutroModes outroMode = _gameplayMode == GameplayModes.Tutorial ? OutroModes.Tutorial : OutroModes.NormalOutro;
            StartCoroutine(SetupGamePlayAndTriggerLevelOutro(
            levelWon, currentLevel, outroMode, gameModeOver, gameplayModes));
        }
        
        public void ExecuteGameLostOnTimerOverSequence()
        {
            ExecuteGameLostSequence(_gameplayMode, GameOverMode.TimerOver);
        }

        /// <summary>
        /// Adds a fail to the level's total before resetting the selected level to the latest one
        /// and leaving.
        /// </summary>
        public void ExecuteGameQuitPostLoss()
        {
            UpdateLevelDataOnGameLost();
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            _signalBus.Fire<SignalGamePlayEnded>();
            ExitGame();
        }

        /// <summary>
        /// Records the fail and ends gameplay before this screen is reopened for another attempt.
        /// </summary>
        public void ExecuteGameRetryPostLoss()
        {
            UpdateLevelDataOnGameLost();
            _signalBus.Fire<SignalGamePlayEnded>();
            RestartGame();
        }

        /// <summary>
        /// Only fades the footer back in; the game stays paused until the revive completes.
        /// </summary>
        public void OnGameReviveStarted()
        {
            SetupGamePlayScreen(true);
        }

        /// <summary>
        /// Clearing game over through the signal lets the guarded handlers run again. The resume
        /// here balances the pause taken in ExecuteGameLostSequence.
        /// </summary>
        public void OnGameReviveCompleted()
        {
            _signalBus.Fire<SignalGameOver>(new SignalGameOver(false));
            if (_goldenTileScoreHolder != null)
            {
                _goldenTileScoreHolder.gameObject.SetActive(true);
            }
            EnableAllTileInteraction();
            OnGameplayResumed();
        }

        /// <summary>
        /// Sends tap coordinates as F and G and the screen size as S, for example "1080_1920".
        /// </summary>
        private void SendScreenTapTracking(int trackF, int trackG)
        {
            Tracking tracking = GetTracking();
            tracking.O = "screen_tap_load";
            tracking.F = trackF.ToString();
            tracking.G = trackG.ToString();
            tracking.S = Screen.width + "_" + Screen.height;
            Track.TrackCounter(tracking);
        }

        /// <summary>
        /// Fired once gameplay is enabled. G carries the track source given to Initialize.
        /// </summary>
        private void SendPuzzleViewTracking()
        {
            Tracking tracking = GetTracking();
            tracking.O = "view";
            tracking.F = GetTrackingF();
            tracking.G = _trackSource;
            tracking.S = TrackingUtils.GetNumberOfTileLeftInLevel();
            Track.TrackCounter(tracking);
        }

        /// <summary>
        /// Bonus levels report "timed" or "untimed" from the level config. Other modes report the
        /// cleared status from TrackingUtils.
        /// </summary>
        private string GetTrackingF()
        {
            BonusLevelUtilities bonusLevelUtilities =
                ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<BonusLevelUtilities>();
            if (_gameplayMode == GameplayModes.BonusLevel)
            {
                BaseLevelConfigData levelConfig = _boardTilePopulator.GetLevelConfig();
                return bonusLevelUtilities.IsTimerEligibleInBonusLevel(levelConfig)
                    ? "timed"
                    : "untimed";
            }
            else
            {
                return TrackingUtils.GetPuzzleClearedStatus();
            }
        }

        /// <summary>
        /// S joins power-ups used and revives used, for example 2 power-ups and 1 revive give
        /// "2_1".
        /// </summary>
        private void SendPuzzleClearTracking()
        {
            Tracking tracking = GetTracking();
            tracking.O = "clear";
            tracking.F = TrackingUtils.GetClearsForLevel();
            tracking.G = TrackingUtils.GetTimeRemainingForDailyChallenge();
            tracking.S = TrackingUtils.GetPowerUpsUsedInLevel() + "_" + _revivesUsed;
            Track.TrackCounter(tracking);
        }

        /// <summary>
        /// Timed modes (Daily Challenge and bonus) report "time" for a timer loss and "slots" for
        /// anything else. Other modes report the cleared status instead.
        /// </summary>
        private void SendPuzzleFailTracking(GameOverMode gameOverMode)
        {
            Tracking tracking = GetTracking();
            tracking.O = "fail";
            switch (_gameplayMode)
            {
                case GameplayModes.DailyChallenge:
                case GameplayModes.BonusLevel:
                    tracking.F = gameOverMode == GameOverMode.TimerOver
                        ? "time"
                        : "slots";
                    break;
                default:
                    tracking.F = TrackingUtils.GetPuzzleClearedStatus();
                    break;
            }

            tracking.S = TrackingUtils.GetNumberOfTileLeftInLevel();
            Track.TrackCounter(tracking);
        }

        /// <summary>
        /// Every tracking event here starts from this base of kingdom, pack/puzzle id and
        /// seed/attempt values, and each sender then fills in O, F, G and S.
        /// </summary>
        private Tracking GetTracking()
        {
            return new Tracking()
            {
                K = TrackingUtils.GetPuzzleKingdomTracking(),
                P = TrackingUtils.GetPackPuzzleId(),
                C = TrackingUtils.GetSeedIdAttemptNumber()
            };
        }

        private void FireLevelLoadStartTracking()
        {
            Tracking tracking = GetTracking();
            tracking.O = Constants.TRACK_LOAD_START;
            Track.TrackCounter(tracking);
        }

        /// <summary>
        /// One Tracking object is reused for two events, first for layer 1 and then for layers 1
        /// and 2; each send overwrites O, F, G and S before it goes out.
        /// </summary>
        private void SendMatchTrackingForLayers()
        {
            //matches_on_top
            Tracking tracking = GetTracking();
            Dictionary<Tiletype, List<Tile.Tile>>
                tilesOnFrontLayer = _tileRegistry.GetTilesInPlayAreaAtLayer(new List<int>
                {
                    1
                });
            string[] trackingValues = GetTrackingValuesForMatchTracking(tilesOnFrontLayer);
            tracking.O = "matches_on_top";
            tracking.F = trackingValues[0];
            tracking.G = trackingValues[1];
            tracking.S = trackingValues[2];
            Track.TrackCounter(tracking);

            tilesOnFrontLayer.Clear();
            //matches_on_top2
            tilesOnFrontLayer = _tileRegistry.GetTilesInPlayAreaAtLayer(new List<int>
            {
                1, 2
            });
            trackingValues = GetTrackingValuesForMatchTracking(tilesOnFrontLayer);
            tracking.O = "matches_on_top2";
            tracking.F = trackingValues[0];
            tracking.G = trackingValues[1];
            tracking.S = trackingValues[2];
            Track.TrackCounter(tracking);
        }

        /// <summary>
        /// Per tile type, count / 3 is how many full triples exist. F sums the triples, G counts
        /// the types with at least one triple, and S totals the tiles.
        /// </summary>
        private string[] GetTrackingValuesForMatchTracking(Dictionary<Tiletype, List<Tile.Tile>>
            layerTiles)
        {
            int matchCountInLayer = 0;
            int matchStringCountInLayer = 0;
            int tilesInLayersCount = 0;
            foreach (var (tileType, tiles) in layerTiles)
            {
                int count = tiles.Count;
                tilesInLayersCount += count;
                // For example, apple 7, strawberry 2 and pineapple 3 give triples 2, 0 and 1, so
                // the result is F "3", G "2" and S "12".
                int matchCount = count / 3;
                matchStringCountInLayer += matchCount;
                if (matchCount > 0)
                {
                    matchCountInLayer++;
                }
            }

            return new string[3] { matchStringCountInLayer.ToString(), matchCountInLayer.ToString(), tilesInLayersCount.ToString() };
        }

        /// <summary>
        /// Raises the animation flag first to block input, then reopens this screen in the current
        /// mode with "outro" as its track source.
        /// </summary>
        private void RestartGame()
        {
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("outro", _gameplayMode);
        }

        /// <summary>
        /// Raises the animation flag first to block input, then opens the LLP screen with the track
        /// source of the last state machine transition.
        /// </summary>
        private void ExitGame()
        {
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            PSScreenManager.ShowLLPScreen( _stateMachineTransitionSource);
        }

        private void DisableAllTileInteraction()
        {
            List<Tile.Tile> tilesInPlayArea = _tileRegistry.GetPlayAreaTiles();
            foreach (var tile in tilesInPlayArea)
            {
                tile.SetTileInteraction(false);
            }
        }

        /// <summary>
        /// Lets each tile re-evaluate its own interactivity instead of turning them all on. The
        /// registry comes from the dependency provider, which is the instance bound in Initialize.
        /// </summary>
        private void EnableAllTileInteraction()
        {
            TileRegistry tileRegistry =
                ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            List<Tile.Tile> tilesInPlayArea = tileRegistry.GetPlayAreaTiles();
            foreach (var tile in tilesInPlayArea)
            {
                tile.HandleInteractability();
            }
        }

        /// <summary>
        /// Counts a fail against the current group and level. Both post-loss choices call it, so it
        /// runs once per lost attempt.
        /// </summary>
        private void UpdateLevelDataOnGameLost()
        {
            int contentId = _levelManager.GetCurrentLevel();
            _levelManager.IncreaseTotalCountFail(_levelManager.GetCurrentGroup(), contentId);
        }

        /// <summary>
        /// Stores the source before firing, so anything reached by this transition sees its source;
        /// a call without one clears it to "".
        /// </summary>
        public void RaiseStateMachineTransition(Transitions transition, string trackSource = "")
        {
            _stateMachineTransitionSource = trackSource;
            _gameBoardStateMachine.Machine.Fire(transition);
        }

        private void UnregisterSignals()
        {
            _signalBus.Unregister<SignalOnAnimationsStartComplete>(OnAnimationsStartCompleteHandler);
            _signalBus.Unregister<SignalTilePlayed>(AddTileToTileMap);
            _signalBus.Unregister<SignalGameBoardTilesCleared>(OnGameBoardTilesCleared);
            _signalBus.Unregister<SignalGameOver>(SignalGameOver);
        }

        /// <summary>
        /// Unbinds every singleton bound in Initialize and removes the app pause handler. Objects
        /// made only in some modes or loaded asynchronously (leaderboard holder, timer view, golden
        /// holder, timer) are null-checked first.
        /// </summary>
        public void Dispose()
        {
            _boardTilePopulator.Dispose();
            _stickerGameplayController.Dispose();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<GameSceneManager>();
            GameEvents.UnregisterFromApplicationPause(GameplayPauseHandler);
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<GameBoardAssetsManager>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<TileRegistry>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<PowerUpManager>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<CommonParticleAssetProvider>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<CommonPrefabAssetProvider>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<IOptimalMoveFinder>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<IdleGameBehaviourManager>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<StreakSystemManager>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<PowerUpToasterProvider>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<TileMarker>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<GameplayStateCacheManager>();
            powerupViewManager.Dispose();
            if (_leaderboardScoreHolder != null)
            {
                _leaderboardScoreHolder.Dispose();
            }

            if (_timerView != null)
            {
                // The timer view was created through the asset provider, so its instance goes back
                // through ReleaseInstance.
                _assetProvider.ReleaseInstance(_timerView.gameObject);
            }

            if (_goldenTileScoreHolder != null)
            {
                _goldenTileScoreHolder.Dispose();
                _assetProvider.ReleaseInstance(_goldenTileScoreHolder.gameObject);
            }
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }

        public int GetRevivesUsed()
        {
            return _revivesUsed;
        }

        public void IncrementRevivesUsed()
        {
            _revivesUsed++;
        }

        public Transform GetWidgetHeaderTransform()
        {
            return widgetTransform;
        }

        public void ChangeBg()
        {
            _gameSceneManager.ChangeBg();
        }

        public void OpenCheat()
        {
            PSScreenManager.ShowPopup<CheatsPopup>();
        }

        public void LevelCompleteCheat()
        {
            RaiseStateMachineTransition(Transitions.GameWin);
        }

        /// <summary>
        /// Fills the rest of the active tier before forcing a win. For example, a tier target of 20
        /// with 14 collected passes 6 to the event manager.
        /// </summary>
        public void GoldenTileMileStoneCompletionCheat()
        {
            if (_goldenTileEventManager != null && _goldenTileEventManager.IsGoldenTileVisibleOnOutro())
            {
                int tierId = _goldenTileEventManager.GetActiveTierId();
                GoldenTileTierConfigData tierData = _goldenTileEventManager.GetTierDataByTierId(tierId);
                int currentGToll = _goldenTileEventManager.GetGoldenTilesCollected();
                int goldenTier = tierData.GoldenTileTierTarget - currentGToll;
                _goldenTileEventManager.GoldenTileMileStoneCompletionCheat(goldenTier);
            }
            LevelCompleteCheat();
        }
        
        /// <summary>
        /// Rebuilds the stopwatch from the current value plus the Daily Challenge extra time. A
        /// negative reading counts as 0, so the added time is measured from zero.
        /// </summary>
        public void IncrementTimer()
        {
            long currentTimerValue = _timer.GetCurrentTimerValue();
            if (currentTimerValue < 0)
                currentTimerValue = 0;
            _timer.Dispose();
            _gameBoardTimerManager.SetupStopWatchTimer(currentTimerValue +
                            _dailyChallengeUtilities.GetExtraTime(false));
        }

        /// <summary>
        /// Reads the stopwatch set up by SetupTimerHeader, which exists only for Daily Challenge
        /// and bonus levels.
        /// </summary>
        public long GetTimeRemaining()
        {
            return _timer.GetCurrentTimerValue();
        }

        /// <summary>
        /// This function get called on click of screen while loading
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Pointer coordinates are cut to whole pixels, for example 540.7 becomes 540.
            SendScreenTapTracking((int)eventData.position.x, (int)eventData.position.y);
        }

        /// <summary>
        /// Loaded under the widget header with a starting score of 0. UpdateBoardTiles starts it
        /// without awaiting, so it can arrive after the board is ready.
        /// </summary>
        private async void LoadLeaderboardScoreHolder()
        {
            _leaderboardScoreHolder =
                (await ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<ObsaRio.AssetManagement.IAssetProvider>()
                    .InstantiateAsync("pf_LeaderboardScoreHolder", widgetTransform, false))
                .GetComponent<LeaderboardScoreHolder>();
            _leaderboardScoreHolder.Initialize(0);
        }

        public void TryShowAutoPopup()
        {
            _gameBoardAutoPopupManager.TriggerAutoPopup(TriggerAutoPopupSurfaceComplete);
        }

        private void TriggerAutoPopupSurfaceComplete()
        {
            RaiseStateMachineTransition(Transitions.TryShowAutoPopupComplete);
        }

        /// <summary>
        /// The completion transition fires as soon as TrySurfaceGameBoardIntro returns; no callback
        /// is waited on.
        /// </summary>
        public void SurfaceLevelIntro()
        {
            GameBoardIntroHandler gameBoardIntroHandler = new GameBoardIntroHandler();
            gameBoardIntroHandler.TrySurfaceGameBoardIntro(_boardTilePopulator.GetLevelConfig(), this);
            RaiseStateMachineTransition(Transitions.SurfaceLevelIntroComplete);
        }

        public TimerViewHandler GetTimerViewHandler()
        {
            return _timerView;
        }

        /// <summary>
        /// Gives the same continuation to the ads manager for both of its callbacks, so play
        /// resumes down the same path in either case.
        /// </summary>
        private void TrySurfaceInterstitialAds(InterstitialAdsTransition transition, Action resumeGame)
        {
            _gameAdsManager.TrySurfaceInterstitialAd(transition, resumeGame, resumeGame);
        }
    }
}
