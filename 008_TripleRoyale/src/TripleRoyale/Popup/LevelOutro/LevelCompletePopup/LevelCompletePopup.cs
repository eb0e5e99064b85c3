/*
 * Level outro popup that picks the outro panel, sets up leaderboard stars and golden tile
 * progress, and moves the outro through LevelCompletePopupStateMachineVariant1. Initialize reads
 * the parameters, resolves the managers and makes either the chapter-complete panel or the
 * standard panel the active ILevelOutroPanel, passing it the same parameters. Show starts the
 * machine and fires Start. The public step methods then finish by raising a further transition,
 * either at once or from an animation callback, so a step that never calls back holds the outro in
 * place. Golden tiles from a won level are added to the event totals during Initialize, before any
 * animation.
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WellaLor;
using static Signals.LevelOutroSignal;
using TripleRoyale.BonusLevels;
using Core;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using TripleRoyale.Popup.LevelOutro.GoldenTile;
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup.StateMachine;
using TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1;
using UnityEngine;
using Data.ConfigData.GoldenTile;
using TripleRoyale.GoldenTileEvent;
using Transitions = TripleRoyale.GameBoard.Transitions;

namespace TripleRoyale.Popup.LevelOutro.LevelCompletePopup
{
    public class LevelCompletePopup : BaseLevelCompletePopup
    {
        /// <summary>
        /// Experiment keys read through ExperimentWrapper. A chosen variant of 0 keeps the standard
        /// panel and the one-revive limit. Any other value allows the chapter-complete panel, or
        /// unlimited revives in normal play.
        /// </summary>
        private const string INFINITE_REVIVE_EXPERIMENT = "infinite_revive";
        private const string CHAPTER_COMPLETE_EXPERIMENT = "chapter_complete_flow";

        #region Serialized Fields

        [SerializeField] private Transform leaderBoardParentTransform;
        [SerializeField] private LevelOutroPanelViewHandler levelOutroPanelViewHandler;
        [SerializeField] private ChapterCompletePanelViewHandler chapterCompletePanelViewHandler;
        [SerializeField] private LeaderboardOutroStarHolderView leaderboardOutroStarHolderView;
        [SerializeField] private GoldenTileOutroViewHandler goldenTileOutroViewHandler;
        [SerializeField] private GoldenTileProgressPanel goldenTileProgressPanel;

        #endregion
        
        #region Private Variables
        
        private bool _levelWon;
        private int _currentLevel;
        private string _packPuzzleId;
        private OutroModes _outroMode;
        private Managers.LevelManager _levelManager;
        private ILevelOutroPanel _levelOutroPanel;
        private GameplayModes _gameplayMode;
        private GameSceneManager _gameSceneManager;
        private bool _canShowLeaderboardStar;

        private IAssetProvider _assetProvider;
        private SignalBus.SignalBus _signalBus;
        private LeaderboardManager _leaderboardManager;
        private LeaderboardIconManager _leaderboardIcon;
        private GoldenTileEventManager _goldenTileEventManager;
        private GameplayStateCacheManager _gameplayStateCacheManager;

        private LevelCompleteAutoPopupManager _levelCompleteAutoPopupManager;
        private LevelCompletePopupStateMachineVariant1 _levelCompletePopupStateMachine;

        #endregion
        
        #region Public Functions
        
        public override BaseScreen Initialize(params object[] parameters)
        {
            // With fewer than three parameters, the popup logs an error and returns null without
            // setting anything up.
            if (parameters.Length < 3)
            {
                Debug.LogError("Pass the necessary params :[LevelWon, Current Level, Outro Mode]");
                return null;
            }

            _levelCompleteAutoPopupManager = new LevelCompleteAutoPopupManager(this);
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
            _signalBus.Fire(default(LevelOutroTrigger));
            _levelWon = (bool)parameters[0];
            _currentLevel = (int)parameters[1];
            _outroMode = (OutroModes)parameters[2];
            _gameplayMode = (GameplayModes)parameters[4];
            _packPuzzleId = TrackingUtils.GetPackPuzzleId();
            // Cached only after the fields above are set, because CanShowLeaderboardStar reads
            // _levelWon and, through GetReviveStatus, _gameplayMode.
            _canShowLeaderboardStar = CanShowLeaderboardStar();
            _gameSceneManager = DependencyProvider.GetInstanceAsSingle<GameSceneManager>();
            _levelCompletePopupStateMachine = new LevelCompletePopupStateMachineVariant1(this);

            // Not awaited: the icon prefab loads asynchronously, so _leaderboardIcon can still be
            // null after Initialize returns. That is why the later users of it check for null.
            InitializeLeaderboardIcon();

            // With the experiment on, exactly one of the two panels is active. The
            // chapter-complete one is chosen only while a chapter reward is still uncollected.
            // With the experiment off, the standard panel is activated and the chapter panel's
            // active state is left unchanged.
            if (ExperimentWrapper.Instance.GetChosenVariant(CHAPTER_COMPLETE_EXPERIMENT) != 0)
            {
                var showChapterCompletePanel = IsChapterCompleteRewardFlow();
                chapterCompletePanelViewHandler.gameObject.SetActive(showChapterCompletePanel);
                levelOutroPanelViewHandler.gameObject.SetActive(!showChapterCompletePanel);
                _levelOutroPanel = showChapterCompletePanel ? chapterCompletePanelViewHandler : levelOutroPanelViewHandler;
            }
            else
            {
                levelOutroPanelViewHandler.gameObject.SetActive(true);
                _levelOutroPanel = levelOutroPanelViewHandler;
            }

            _levelOutroPanel.Initialize(this, parameters);
            // SetupView gets a freshly computed star flag rather than the cached
            // _canShowLeaderboardStar.
            leaderboardOutroStarHolderView.SetupView(_levelWon, CanShowLeaderboardStar());
            GoldenTileInitialize();
            return base.Initialize(parameters);
        }

        private void GoldenTileInitialize()
        {
            // Golden tile progress is set up only when the cache flag marks the tile as visible.
            // Otherwise _goldenTileEventManager stays null, and GoldenTilesCollection treats that
            // as nothing to animate.
            if (_gameplayStateCacheManager.IsGoldenTileVisibleOnLevelComplete)
            {
                _goldenTileEventManager = DependencyProvider.GetInstanceAsSingle<GoldenTileEventManager>();
                int currentTierLevel = _goldenTileEventManager.GetActiveTierId();
                // The panel is skipped once the active tier is past the last tier. It is also
                // skipped on a chapter's end level when no tiles were collected.
                if (currentTierLevel <= _goldenTileEventManager.GetTotalTiers() && ShouldGoldenTileProgressBeShownOnMileStoneLevel())
                {
                    goldenTileProgressPanel.gameObject.SetActive(true);
                    GoldenTileTierConfigData tierConfigData = _goldenTileEventManager.GetTierDataByTierId(currentTierLevel);
                    // Stored before any tier increment below, so the cache keeps the tier the
                    // player was on during this level.
                    _gameplayStateCacheManager.OldGoldenTileTierConfigData = tierConfigData;
                    int currentLevelCollectedGoldenTiles = _goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet();
                    int goldenTileCollected = _goldenTileEventManager.GetGoldenTilesCollected();
                    goldenTileProgressPanel.Initialize(goldenTileCollected, tierConfigData.GoldenTileTierTarget);
                    
                    if (_goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet() > 0)
                    {
                        goldenTileOutroViewHandler.gameObject.SetActive(true);
                        goldenTileOutroViewHandler.Initialize(this, _levelWon, currentLevelCollectedGoldenTiles);
                    }

                    // Only a win moves this level's tiles into the collected total. The outro view
                    // above is still shown on a loss when tiles were picked up.
                    if (_levelWon)
                    {
                        _goldenTileEventManager.AddGoldenTilesCollected(currentLevelCollectedGoldenTiles);
                        UpdateGoldenTileProgressTierForAutoGrant(_goldenTileEventManager.GetGoldenTilesCollected(), tierConfigData.GoldenTileTierTarget);
                    }
                }
            }
        }
        
        /// <summary>
        /// True for every level except the group's end level. On the end level it is true only if
        /// this level collected golden tiles.
        /// </summary>
        private bool ShouldGoldenTileProgressBeShownOnMileStoneLevel()
        {
            int currentGroup = _levelManager.GetCurrentGroup();
            int endLevelOfGroup = _levelManager.GetEndLevelForGroup(currentGroup);
            return _levelManager.GetCurrentLevel() != endLevelOfGroup || (_goldenTileEventManager != null && _goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet() > 0);
        }
        
        /// <summary>
        /// Advances at most one tier per call and carries the surplus over. Example: target 10 with
        /// 13 collected raises the tier and resets the count to 3; with 9 collected nothing
        /// changes.
        /// </summary>
        private void UpdateGoldenTileProgressTierForAutoGrant(int tierProgress, int tierTarget)
        {
            if (tierTarget <= tierProgress)
            {
                _goldenTileEventManager.IncrementGoldenTilesEventTier();
                _goldenTileEventManager.ResetGoldenTilesCollectedOnTierUpdate(tierProgress - tierTarget);
            }
        }
        
        /// <summary>
        /// The HUD icon is created only in normal gameplay, with a live leaderboard that is Active
        /// or Completed. It is placed as the first sibling under its parent. Its button stays
        /// disabled until PopupFlowComplete enables it.
        /// </summary>
        private async void InitializeLeaderboardIcon()
        {
            if (_leaderboardManager.IsAnyLeaderboardLive() && _gameplayMode == GameplayModes.NormalGamePlay)
            {
                var leaderboardManager = _leaderboardManager.GetLiveLeaderboardManager();
                if (leaderboardManager.GetLeaderboardState() == LeaderboardState.Active || leaderboardManager.GetLeaderboardState() == LeaderboardState.Completed)
                {
                    _leaderboardIcon = (await _assetProvider.InstantiateAsync("pf_LeaderBoard_HUD",
                        leaderBoardParentTransform, false)).GetComponent<LeaderboardIconManager>();
                    _leaderboardIcon.Initialize(this);
                    _leaderboardIcon.transform.SetAsFirstSibling();
                    _leaderboardIcon.HandleButtonInteraction(false);
                }
            }
        }
        
        public void RemoveLeaderBoardIcon()
        {
            if (_leaderboardIcon != null)
            {
                _leaderboardIcon.Dispose();
                // Disposed first, then its instance is released back to the asset provider that
                // instantiated it.
                _assetProvider.ReleaseInstance(_leaderboardIcon.gameObject);
            }
        }

        public override void Show()
        {
            base.Show();
            // The machine is started before the Start transition is fired on it.
            _levelCompletePopupStateMachine.Machine.Start();
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.Start);
        }

        public override void RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions transition)
        {
            _levelCompletePopupStateMachine.Machine.Fire(transition);
        }

        public void PlayInitialAnimations()
        {
            _levelOutroPanel.PlayIntroAnimations(OnIntroAnimationPlayComplete);
        }

        private void OnIntroAnimationPlayComplete()
        {
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.PopupInitialAnimationsComplete);
        }

        public void UpdateProgressBar()
        {
            _levelOutroPanel.UpdateProgressBar(OnUpdateProgressBarComplete);
        }

        private void OnUpdateProgressBarComplete()
        {
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.ProgressBarUpdateComplete);
        }

        /// <summary>
        /// In the chapter reward flow, the golden tile panel is hidden and the panel's reward
        /// coroutine runs on this component. The next transition must then come from the panel.
        /// Otherwise NotChapterComplete fires at once.
        /// </summary>
        public void TryGrantChapterCompleteReward()
        {
            if (IsChapterCompleteRewardFlow())
            {
                goldenTileProgressPanel.gameObject.SetActive(false);
                StartCoroutine(_levelOutroPanel.GrantChapterCompleteRewards());
            }
            else
            {
                RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.NotChapterComplete);
            }
        }

        private bool IsChapterCompleteRewardFlow()
        {
            // True only for a ChapterComplete outro whose current group reward has not been
            // collected yet.
            var isChapterCompleteRewardFlow = _outroMode == OutroModes.ChapterComplete && !_levelManager.IsChapterRewardCollected(_levelManager.GetCurrentGroup());
            return isChapterCompleteRewardFlow;
        }

        public void TryShowAutoPopup()
        {
            _levelCompleteAutoPopupManager.TriggerAutoPopup();
        }

        /// <summary>
        /// Adds a 0.5 s hold after the scene background change; the chapter panel starts this
        /// without waiting for it.
        /// </summary>
        public IEnumerator ChapterChangeBackgroundImage()
        {
            yield return _gameSceneManager.ChangeBackground();
            yield return new WaitForSeconds(0.5f);
        }

        public override void OutroAnimation(System.Action outroCallback)
        {
            _levelOutroPanel.PlayOutroAnimations(outroCallback);
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () => GetTracking("view");
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => GetTracking("close");
        }

        private Tracking GetTracking(string trackF)
        {
            // One record serves both view and close events, and only F differs between them. G
            // records the result, and O records the gameplay mode's outro name.
            var tracking = new Tracking
            {
                K = "dialog",
                P = _packPuzzleId,
                C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = GetTrackForOutro(),
                F = trackF,
                G = _levelWon ? "clear" : "fail",
                S = GetTrackS()
            };
            return tracking;
        }

        private string GetTrackS()
        {
            // For bonus levels, S joins the latest normal chapter and level with an underscore:
            // chapter 3, level 42 gives 3_42. Every other mode sends an empty string.
            if (_gameplayMode == GameplayModes.BonusLevel)
            {
                return _levelManager.GetLatestChapterForNormalChallenge() + "_" + _levelManager.GetLatestLevelForNormalChallenge();
            }
            return string.Empty;
        }
        
        private string GetTrackForOutro()
        {
            switch (_gameplayMode)
            {
                case GameplayModes.DailyChallenge:
                    return "dp_outro";
                case GameplayModes.BonusLevel:
                    return "bonus_level_outro";
                default:
                    return "outro";
            }
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException when ParentScreen is any screen other than
        /// a GameplayScreen.
        /// </summary>
        public void RaiseGamePlayStateMachineEvent(Transitions transition, string trackSource)
        {
            ((GameplayScreen)ParentScreen).RaiseStateMachineTransition(transition, trackSource);
        }

        public override void Hide()
        {
            // Resources are released before the base hide runs.
            Dispose();
            base.Hide();
        }

        private void Dispose()
        {
            leaderboardOutroStarHolderView.Dispose();
            _levelCompleteAutoPopupManager.Dispose();
            _levelOutroPanel.Dispose();
            goldenTileProgressPanel.Dispose();
            RemoveLeaderBoardIcon();
        }
        
        public int GetRevivesUsed()
        {
            // Revives are counted on the top-most tweened screen. When that screen is not a
            // GameplayScreen, the count is 0.
            var gameplayScreen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (gameplayScreen)
            {
                return gameplayScreen.GetRevivesUsed();
            }

            return 0;
        }
        
        public bool GetReviveStatus()
        {
            // With the infinite revive experiment off, or outside normal gameplay, a revive is
            // offered only on a loss with no revive used yet. Otherwise every loss qualifies, and
            // a win never does.
            if (ExperimentWrapper.Instance.GetChosenVariant(INFINITE_REVIVE_EXPERIMENT) == 0 || _gameplayMode != GameplayModes.NormalGamePlay)
            {
                var revivesUsed = GetRevivesUsed();
                return !_levelWon  && revivesUsed < 1;
            }

            return !_levelWon;
        }

        public void IncrementRevivesUsed()
        {
            var gameplayScreen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (gameplayScreen)
            {
                gameplayScreen.IncrementRevivesUsed();
            }
        }

        /// <summary>
        /// The active panel tweens out while another popup covers this one, and tweens back in when
        /// that popup is removed.
        /// </summary>
        public override void AnimationOnPopupAddedAbove()
        {
            _levelOutroPanel.PlayPopupOut();
            base.AnimationOnPopupAddedAbove();
        }

        public override void AnimationOnPopupAboveRemoved()
        {
            _levelOutroPanel.PlayPopupIn();
            base.AnimationOnPopupAboveRemoved();
        }

        public void OpenSettingsPopup()
        {
            PSScreenManager.ShowPopup<SettingsPopup>(SettingsMode.Outro);
        }

        public override bool HasLevelWon()
        {
            return _levelWon;
        }

        public void HandleSectionAnimation(bool isWon)
        {
            if (_canShowLeaderboardStar)
            {
                leaderboardOutroStarHolderView.SetupStarHolder(this, _leaderboardManager.GetLiveLeaderboardManager(),
                    isWon);
            }
        }
        
        /// <summary>
        /// The star fly animation runs only on a win with stars allowed. AnimateOutLeaderboardStar
        /// runs afterwards in both cases and raises LeaderboardStarFlyAnimationComplete, so the
        /// machine advances even when nothing animates.
        /// </summary>
        public void LeaderboardStarFlyAnimation()
        {
            AnimateLeaderboardStar(AnimateOutLeaderboardStar);
        }

        private void AnimateLeaderboardStar(System.Action callback)
        {
            if (_levelWon && _canShowLeaderboardStar)
            {
                StartCoroutine(leaderboardOutroStarHolderView.AnimateStarHolder(callback));
            }
            else
            {
                callback?.Invoke();
            }
        }
        
        private void AnimateOutLeaderboardStar()
        {
            if (_canShowLeaderboardStar)
            {
                leaderboardOutroStarHolderView.StarHolderAnimateOut();
            }
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions
                .LeaderboardStarFlyAnimationComplete);
        }
        
        /// <summary>
        /// Stars need all of these: leaderboard stars enabled, a win or an available revive, a
        /// positive score for this level, and a live leaderboard that is Active or Completed.
        /// </summary>
        public bool CanShowLeaderboardStar()
        {
            if (_leaderboardManager.CanShowLeaderboardStars())
            {
                var liveLeaderboardManager = _leaderboardManager.GetLiveLeaderboardManager();
                if ((_levelWon || GetReviveStatus()) && liveLeaderboardManager.CurrentLevelLeaderboardScore > 0)
                {
                    return (liveLeaderboardManager.GetLeaderboardState() == LeaderboardState.Active) 
                           || (liveLeaderboardManager.GetLeaderboardState() == LeaderboardState.Completed);
                }
                return false;
            }
            return false;
        }
        
        public bool CanShowGoldenTileBoard()
        {
            return _gameplayStateCacheManager.IsGoldenTileVisibleForLevel;
        }

        public override LeaderboardIconManager GetLeaderboardIconManager()
        {
            return _leaderboardIcon;
        }

        /// <summary>
        /// Every branch ends in GoldTilesCollectionAnimationComplete. It fires at once when there
        /// is no golden tile manager, on a win with no tiles, and on a loss. On a win with tiles it
        /// fires only after the progress fill.
        /// </summary>
        public void GoldenTilesCollection()
        {
            if (_goldenTileEventManager == null)
            {
                RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.GoldTilesCollectionAnimationComplete);
                return;
            }

            if (_levelWon)
            {
                if (_goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet() > 0)
                {
                    goldenTileOutroViewHandler.ShowGoldenTileHolder();
                    StartCoroutine(goldenTileOutroViewHandler.PlayTileCollectionAnimation(GoldenTileCollectionAnimationComplete, DisableGoldenTileOutroPanel));
                }
                else
                {
                    RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.GoldTilesCollectionAnimationComplete);
                }
            }
            else
            {
                // On a loss, the holder shows this level's tiles when some were collected. With a
                // live leaderboard, this happens only if the level's leaderboard score is not
                // positive.
                if (_leaderboardManager.IsAnyLeaderboardLive())
                {
                    if (_goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet() > 0 && _leaderboardManager.GetLiveLeaderboardManager().CurrentLevelLeaderboardScore <= 0)
                    {
                        goldenTileOutroViewHandler.ShowGoldenTileHolder();
                    }
                    
                }
                else if (_goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet() > 0)
                {
                    goldenTileOutroViewHandler.ShowGoldenTileHolder();
                }
                
                RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.GoldTilesCollectionAnimationComplete);
            }
        }

        public void GoldenTileIconPulsate()
        {
            goldenTileProgressPanel.GoldenTileIconPulsate();
        }

        /// <summary>
        /// The progress bar fills by this level's tile count before the transition fires.
        /// </summary>
        private void GoldenTileCollectionAnimationComplete()
        {
            goldenTileProgressPanel.StartProgressFill(
                _goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet(), () =>
                {
                    RaiseLevelOutroStateMachineTransition(
                        LevelCompleteStateMachineTransitions.GoldTilesCollectionAnimationComplete);
                });
        }

        /// <summary>
        /// The holder is deactivated only after its close animation has finished.
        /// </summary>
        private void DisableGoldenTileOutroPanel()
        {
            goldenTileOutroViewHandler.CloseGoldenTileHolder(() =>
            {
                goldenTileOutroViewHandler.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Re-enables the leaderboard icon button that was disabled when the icon was created, then
        /// lets the active panel finish the outro.
        /// </summary>
        public void PopupFlowComplete()
        {
            if (_leaderboardIcon!=null)
            {
                _leaderboardIcon.HandleButtonInteraction(true);
            }
            _levelOutroPanel.OnChapterCompleteFlowComplete();
        }

        /// <summary>
        /// Left empty, so the hardware back button does nothing while this popup is open.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            
        }

        public override bool IsLevelEligibleToSurfaceBonusLevel()
        {
            return DependencyProvider.GetInstanceAsSingle<BonusLevelUtilities>().IsLevelEligibleToSurfaceBonusLevel(_currentLevel);
        }

        #endregion
        
    }
}
