/*
 * Runs the end-of-level popup for a won or lost level in normal, tutorial and daily challenge
 * play, and drives it through a LevelCompletePopupStateMachine. Initialize unpacks the outcome,
 * looks up shared managers, sets up the banner, middle and bottom view handlers, and fixes the
 * tint, cross button and countdown eligibility. Show starts the machine, so Initialize must run
 * first. Public step methods such as UpdateProgressBar, TryGrantChapterCompleteReward and
 * LeaderboardStarFlyAnimation do one animation or reward step and usually end by raising the next
 * transition back into the machine. Hide disposes every child handler.
 */
using System;
using System.Collections;
using Core;
using Extensions.UnityEventExtensions;
using Managers;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using static Signals.LevelOutroSignal;
using SignalBus;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete
{
    /// <summary>
    /// Popup view whose state machine calls back into its public step methods; most of its
    /// decisions branch on _levelWon and _gameplayMode.
    /// </summary>
    public class LevelCompletePopupDailyChallenge : BaseLevelCompletePopup
    {
        /// <summary>
        /// Variant number of the countdown experiment that turns the countdown off entirely,
        /// whatever the gameplay mode.
        /// </summary>
        private const int VARIANT_NO_COUNTDOWN = 0;
        private const string COUNTDOWN_EXPERIMENT = "auto_play";
        /// <summary>
        /// When this experiment's variant is 0, GetReviveStatus limits the player to a single
        /// revive.
        /// </summary>
        private const string INFINITE_REVIVE_EXPERIMENT = "infinite_revive";

        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        [SerializeField] private LevelCompleteBannerViewHandler levelCompleteBannerViewHandler;
        [SerializeField] private LevelCompleteMiddleSectionViewHandler levelCompleteMiddleSectionViewHandler;
        [SerializeField] private RewardPanel rewardPanel;
        [SerializeField] private GiftBox levelCompleteGiftBox;
        [SerializeField] private BottomSectionViewHandler bottomSectionViewHandler;
        [SerializeField] private WELRERENButton crossButton;
        [SerializeField] private GameObject popupUIParent;
        [SerializeField] private WELRERENImage tint;

        /// <summary>
        /// Built fresh by each Initialize call; Show starts its Machine, so Show before Initialize
        /// would hit a null field.
        /// </summary>
        private LevelCompletePopupStateMachine _levelCompletePopupStateMachine;
        private LevelCompleteAutoPopupManager _levelCompleteAutoPopupManager;

        private IAssetProvider _assetProvider;
        private bool _levelWon;
        private int _currentLevel;
        private OutroModes _outroMode;
        private GameOverMode _gameOverMode;
        private GameplayModes _gameplayMode;
        private LevelManager _levelManager;
        private SignalBus.SignalBus _signalBus;
        /// <summary>
        /// Computed once in Initialize, so StartCountDownLevelOutro uses the eligibility from popup
        /// creation even if the experiment or level state changes later.
        /// </summary>
        private bool _isOutroCountDownEligible;
        private LeaderboardManager _leaderboardManager;
        private LeaderboardIconManager _leaderboardIcon;
        /// <summary>
        /// Read once at Initialize and reused in every tracking payload built by GetTracking.
        /// </summary>
        private string _packPuzzleId;

        /// <summary>
        /// Expects at least five parameters in the order won flag, level, outro mode, game over
        /// mode, gameplay mode. The direct casts throw if any parameter has another type. With
        /// fewer than five, it logs an error and returns null without calling base.Initialize.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            if (parameters.Length < 5)
            {
                Debug.LogError("Pass the necessary params :[LevelWon, Current Level, Outro Mode, Game Over Mode, Gameplay Mode]");
                return null;
            }

            _levelCompleteAutoPopupManager = new LevelCompleteAutoPopupManager(this);
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();

            // The outro signal is fired once the argument count check passes, before the
            // parameters are cast.
            _signalBus.Fire(new LevelOutroTrigger());
            _levelWon = (bool)parameters[0];
            _currentLevel = (int)parameters[1];
            _outroMode = (OutroModes)parameters[2];
            _gameOverMode = (GameOverMode)parameters[3];
            _gameplayMode = (GameplayModes)parameters[4];
            _packPuzzleId = Core.TrackingUtils.GetPackPuzzleId();

            // The machine is created here but not started; starting is left to Show.
            _levelCompletePopupStateMachine = new LevelCompletePopupStateMachine(this);

            levelCompleteBannerViewHandler.Initialize(_levelWon);
            levelCompleteMiddleSectionViewHandler.Initialize(this, _levelWon, _currentLevel, _outroMode, _gameOverMode, _gameplayMode);
            bottomSectionViewHandler.Initialize(this, _levelWon, _currentLevel, _outroMode, _gameOverMode, _gameplayMode);
            levelCompleteGiftBox.Initialize();
            
            // Both setup calls read _gameplayMode and _levelWon, so they must stay after the
            // parameters are unpacked.
            SetupCrossButton();
            SetupTint();

            // Cached here because IsCountDownEligible reads _gameplayMode and _currentLevel, which
            // are set just above.
            _isOutroCountDownEligible = IsLevelOutroCountDownEligible();

            // This is async void and is not awaited, so Initialize returns before the icon exists
            // and _leaderboardIcon can stay null for a while; Dispose and
            // GetLeaderboardIconManager must allow for that.
            this.InitializeLeaderboardIcon();
            return base.Initialize(parameters);
        }

        private void SetupTint()
        {
            // A won daily challenge gets a fully clear tint. Every other case, including a lost
            // daily challenge, dims the background with 80% opaque black.
            if (_gameplayMode == GameplayModes.DailyChallenge)
            {
                tint.color = _levelWon ? Color.clear : new Color(0, 0, 0, 0.8f);
            }
            else
            {
                tint.color = new Color(0, 0, 0, 0.8f);
            }
        }

        /// <summary>
        /// The HUD icon is added only in normal gameplay when a leaderboard is live and its state
        /// is Active or Completed. SetAsFirstSibling moves it to the front of popupUIParent's child
        /// list, so later siblings draw over it.
        /// </summary>
        private async void InitializeLeaderboardIcon()
        {
            if (_leaderboardManager.IsAnyLeaderboardLive() &&
                _gameplayMode == GameplayModes.NormalGamePlay)
            {
                var levelLeaderboard = _leaderboardManager.GetLiveLeaderboardManager();
                var leaderboardState = levelLeaderboard.GetLeaderboardState();
                if (leaderboardState == LeaderboardState.Active || leaderboardState == LeaderboardState.Completed)
                {
                    var iconGameObject = await _assetProvider.InstantiateAsync("pf_LeaderBoard_HUD", popupUIParent.transform);
                    _leaderboardIcon = iconGameObject.GetComponent<LeaderboardIconManager>();
                    _leaderboardIcon.Initialize(this);
                    _leaderboardIcon.transform.SetAsFirstSibling();
                }
            }
        }

        private void SetupCrossButton()
        {
            // The cross button is only turned on for a failed daily challenge. In every other case
            // it keeps whatever active state the prefab gives it.
            if (_gameplayMode == GameplayModes.DailyChallenge && !_levelWon)
            {
                crossButton.gameObject.SetActive(true);
                crossButton.onClick.AddListenerOnce(CloseDailyChallenge);
            }
        }

        /// <summary>
        /// Logs a counter with F set to "cross", then leaves the outro for the daily challenge
        /// screen without raising any state machine transition.
        /// </summary>
        private void CloseDailyChallenge()
        {
            Track.TrackCounter(GetTracking("cross"));
            PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>("dp");
        }

        public override void Show()
        {
            // base.Show runs first, then the machine starts and receives its Start transition; the
            // machine must be started before any Fire call.
            base.Show();
            _levelCompletePopupStateMachine.Machine.Start();
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.Start);
        }

        /// <summary>
        /// Every transition, from this class or from outside through the override, goes through
        /// this single Fire call.
        /// </summary>
        public override void RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions transition)
        {
            _levelCompletePopupStateMachine.Machine.Fire(transition);
        }

        public void PlayInitialAnimations()
        {
            SetupPopupSections();
            StartCoroutine(PlayIntroSequence());
        }

        /// <summary>
        /// The banner text and middle section animations wait the full popupIn duration. The slider
        /// and gift box appear only outside daily challenges, and the box starts open if the
        /// current group's chapter reward was already collected. The completion transition is
        /// raised before the banner-in animation starts, so the next state can begin while the
        /// banner is still animating.
        /// </summary>
        private IEnumerator PlayIntroSequence()
        {
            popupIn.PlayTween();
            yield return new WaitForSeconds(popupIn.duration);
            levelCompleteMiddleSectionViewHandler.AnimateBannerText(_levelWon);
            levelCompleteMiddleSectionViewHandler.HandleSectionAnimation(_levelWon);

            var chapterRewardCollected = _levelManager.IsChapterRewardCollected(_levelManager.GetCurrentGroup());
            if (_gameplayMode != GameplayModes.DailyChallenge)
            {
                levelCompleteMiddleSectionViewHandler.PlaySliderIn();

                if (chapterRewardCollected)
                {
                    levelCompleteGiftBox.SetGiftBoxOpen();
                }
                else
                {
                    levelCompleteGiftBox.SetGiftBoxClosed();
                }

                levelCompleteGiftBox.GiftBoxFadeIn();
            }
            
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions
                .PopupInitialAnimationsComplete);

            levelCompleteBannerViewHandler.PlayBannerInAnimation(_levelWon);
        }

        private void SetupPopupSections()
        {
            bottomSectionViewHandler.HandleComponentsVisibility(_levelManager.IsFirstClearForLevel(_currentLevel),
                _levelWon);
            levelCompleteMiddleSectionViewHandler.HandleComponentVisibilty(_levelWon);
        }

        public void PerformZenGardenFlyAnimation()
        {
            levelCompleteMiddleSectionViewHandler.StartLevelOutroZenGardenAnimation(_levelWon, null);
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions
                .ZenGardenFlyAnimationComplete);
        }

        /// <summary>
        /// A won daily challenge raises no transition here. It waits two seconds and switches to
        /// the daily challenge screen, so the machine goes no further on that path.
        /// </summary>
        public void UpdateProgressBar()
        {
            if (_levelWon && _gameplayMode == GameplayModes.DailyChallenge)
            {
                StartCoroutine(ShowTransitionToDailyChallengeScreenAfterDelay());
                return;
            }

            // Only a first clear of a won level animates the slider, and the transition waits for
            // the slider to finish. A replayed or lost level raises the transition at once.
            if (_levelManager.IsFirstClearForLevel(_currentLevel) && _levelWon)
            {
                UpdatedSliderValue(() =>
                {
                    RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions
                        .ProgressBarUpdateComplete);
                });
            }
            else
            {
                RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions
                    .ProgressBarUpdateComplete);
            }
        }

        public void GoldenTilesCollection()
        {
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions
                .GoldTilesCollectionAnimationComplete);
        }

        private IEnumerator ShowTransitionToDailyChallengeScreenAfterDelay()
        {
            yield return new WaitForSeconds(2);
            PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>("dp");
        }

        /// <summary>
        /// Starts the chapter reward sequence or reports NotChapterComplete. On the reward path the
        /// transition comes later, from OnRewardGrantAnimationComplete.
        /// </summary>
        public void TryGrantChapterCompleteReward()
        {
            if (IsChapterCompleteRewardFlow())
            {
                StartCoroutine(GrantChapterCompleteRewards());
            }
            else
            {
                RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.NotChapterComplete);
            }
        }
        
        public void PlayButtonPanelIn()
        {
            bottomSectionViewHandler.PlayButtonPanelIn();
        }

        /// <summary>
        /// When the popup is not eligible, nothing happens and no transition is raised.
        /// </summary>
        public void StartCountDownLevelOutro()
        {
            if (_isOutroCountDownEligible)
            {
                bottomSectionViewHandler.StartCountDownSequence();
            }
        }

        /// <summary>
        /// Uses the LevelManager's current level rather than _currentLevel. Reaching or passing the
        /// end-of-content level always rules out a countdown, before the experiment is checked.
        /// </summary>
        private bool IsLevelOutroCountDownEligible()
        {
            var levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            var currentLevel = levelManager.GetCurrentLevel();
            var endOfContentLevel = levelManager.GetEndOfContentLevel();

            //If the player is on the last level, don't display countdown
            if (currentLevel >= endOfContentLevel)
                return false;

            var outroCountdownEligible = IsCountDownEligible();
            return outroCountdownEligible;
        }

        /// <summary>
        /// True only for a ChapterComplete outro whose current group reward has not been collected
        /// yet, so a collected reward is never granted twice through this flow.
        /// </summary>
        private bool IsChapterCompleteRewardFlow()
        {
            return _outroMode == OutroModes.ChapterComplete &&
                   !_levelManager.IsChapterRewardCollected(_levelManager.GetCurrentGroup());
        }

        /// <summary>
        /// Variant 0 disables the countdown. Otherwise a tutorial always qualifies, normal play
        /// qualifies only when the level is not a replay, and a daily challenge never does. Any
        /// other mode falls through to true.
        /// </summary>
        private bool IsCountDownEligible()
        {
            var variant = ExperimentWrapper.Instance.GetChosenVariant(COUNTDOWN_EXPERIMENT);
            Debug.Log("1.042 - AutoPlay Experiment Variant :" + variant);
            if (variant == VARIANT_NO_COUNTDOWN)
            {
                return false;
            }

            switch (_gameplayMode)
            {
                case GameplayModes.Tutorial:
                    return true;
                case GameplayModes.NormalGamePlay:
                    return !_levelManager.IsLevelReplayed(_currentLevel);
                case GameplayModes.DailyChallenge:
                    return false; 
            }

            return true;
        }

        public void TryShowAutoPopup()
        {
            _levelCompleteAutoPopupManager.TriggerAutoPopup();
        }

        /// <summary>
        /// Returns without invoking the callback when the level was lost. A caller that waits on
        /// the callback would then never continue, but UpdateProgressBar only calls this after a
        /// win.
        /// </summary>
        private async void UpdatedSliderValue(Action callBack = null)
        {
            if (!_levelWon)
            {
                return;
            }

            await levelCompleteMiddleSectionViewHandler.UpdateSlider(GetUpdatedSliderValue());
            callBack?.Invoke();
        }

        /// <summary>
        /// Sequence: the reward panel slides in, then it waits as long as the gift box jump
        /// reports. The middle section is hidden and the panel is loaded with the group rewards.
        /// After a frame the chest opens, and 0.2 seconds later the reward shows. The group reward
        /// is granted only after the panel shows it. The machine moves on only once the player
        /// collects it and the grant animation finishes.
        /// </summary>
        private IEnumerator GrantChapterCompleteRewards()
        {
            rewardPanel.PlayRewardPanelIn();
            yield return new WaitForSeconds(levelCompleteGiftBox.PlayGiftBoxJumpIn());
            levelCompleteMiddleSectionViewHandler.LevelClearTextSetActive(false);
            levelCompleteMiddleSectionViewHandler.HandleOutAnimation();
            levelCompleteMiddleSectionViewHandler.SetComponentVisibility(false);
            rewardPanel.Initialize(_levelManager.GetRewardsOnGroupCompletion(_levelManager.GetCurrentGroup()), "chapter_complete", "tap",
                OnRewardCollected);
            yield return new WaitForEndOfFrame();
            levelCompleteGiftBox.PlayChestBoxOpen();
            yield return new WaitForSeconds(0.2f);
            rewardPanel.InitializeReward();
            _levelManager.TryGrantRewardOnGroupComplete(_levelManager.GetCurrentGroup());
        }

        /// <summary>
        /// Called by the reward panel on collection; chains into the grant animation, whose
        /// completion closes the panel.
        /// </summary>
        private void OnRewardCollected()
        {
            rewardPanel.ShowGrantRewardAnimation(OnRewardGrantAnimationComplete);
        }

        private void OnRewardGrantAnimationComplete()
        {
            rewardPanel.CloseRewardPanel();
            RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.ChapterRewardGrantComplete);
        }

        /// <summary>
        /// Slider progress counts only levels beyond the previous group. For example, if
        /// GetTotalLevels(previousGroup) gives 20 and 27 levels are cleared, the slider gets 7.
        /// With previousGroup 0, nothing is subtracted and the slider gets the full cleared count.
        /// </summary>
        private int GetUpdatedSliderValue()
        {
            var previousGroup = _levelManager.GetPreviousGroup();
            var totalLevelsCoveredInLastGroup = previousGroup == 0 ? 0 : _levelManager.GetTotalLevels(previousGroup);
            return _levelManager.GetTotalLevelsCleared() - totalLevelsCoveredInLastGroup;
        }

        /// <summary>
        /// Banner, button panel and middle section animate out together. base.OutroAnimation, and
        /// with it outroCallback, runs only when the popupOut tween reports completion.
        /// </summary>
        public override void OutroAnimation(Action outroCallback)
        {
            levelCompleteBannerViewHandler.PlayBannerOutAnimation(_levelWon);
            bottomSectionViewHandler.PlayButtonPanelOut();
            levelCompleteMiddleSectionViewHandler.HandleOutAnimation();
            popupOut.onComplete.AddListenerOnce(() => base.OutroAnimation(outroCallback));
            popupOut.PlayTween();
        }

        public override void SetViewTracking()
        {
            // The delegate builds the payload when it is invoked, so the fields reflect state at
            // tracking time, not at registration.
            ViewDelegate = () => GetTracking("view");
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => GetTracking("close");
        }

        /// <summary>
        /// Shared payload builder for view, close and cross tracking. O tells daily challenge
        /// outros apart from other outros, and G records clear or fail from _levelWon.
        /// </summary>
        private Tracking GetTracking(string trackF)
        {
            return new Tracking
            {
                K = "dialog",
                P = _packPuzzleId,
                C = Core.TrackingUtils.GetSeedIdAttemptNumber(),
                O = _gameplayMode == GameplayModes.DailyChallenge? "dp_outro" : "outro",
                F = trackF,
                G = _levelWon ? "clear" : "fail"
            };
        }

        /// <summary>
        /// The cast throws if ParentScreen is not a GameplayScreen.
        /// </summary>
        public void RaiseGamePlayStateMachineEvent(GameBoard.Transitions transition, string trackSource)
        {
            ((GameplayScreen)ParentScreen).RaiseStateMachineTransition(transition, trackSource);
        }

        /// <summary>
        /// Child handlers are disposed before base.Hide runs.
        /// </summary>
        public override void Hide()
        {
            Dispose();
            base.Hide();
        }

        private void Dispose()
        {
            levelCompleteGiftBox.Dispose();
            _levelCompleteAutoPopupManager.Dispose();
            levelCompleteBannerViewHandler.Dispose();
            levelCompleteMiddleSectionViewHandler.Dispose();
            bottomSectionViewHandler.Dispose();
            rewardPanel.Dispose();

            // The icon may be missing if no leaderboard qualified or the async load has not
            // finished.
            if (_leaderboardIcon != null)
            {
                _leaderboardIcon.Dispose();
            }
        }

        /// <summary>
        /// Returns 0 when the top-most tweened screen is not a GameplayScreen, so the revive limit
        /// then counts as unused.
        /// </summary>
        public int GetRevivesUsed()
        {
            var screen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (screen)
            {
                var revivesUsed = screen.GetRevivesUsed();
                return revivesUsed;
            }

            return 0;
        }

        /// <summary>
        /// With the infinite revive variant 0, or outside normal gameplay, a revive is offered only
        /// on a loss with no revive used yet; for example, a lost daily challenge with one revive
        /// used gives false. Otherwise every loss can revive.
        /// </summary>
        public bool GetReviveStatus()
        {
            if (ExperimentWrapper.Instance.GetChosenVariant(INFINITE_REVIVE_EXPERIMENT) == 0 ||
                _gameplayMode != GameplayModes.NormalGamePlay)
            {
                int revivesUsed = GetRevivesUsed();
                return !_levelWon && revivesUsed < 1;
            }

            return !_levelWon;
        }

        public void IncrementRevivesUsed()
        {
            var screen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (screen)
            {
                screen.IncrementRevivesUsed();
            }
        }

        /// <summary>
        /// Left empty, so the hardware back button has no effect while this popup is open.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
        }

        /// <summary>
        /// Returns the anchored position, which is relative to the gift box's anchors, not a world
        /// position.
        /// </summary>
        public Vector3 GetGiftBoxPos()
        {
            return levelCompleteGiftBox.GetComponent<RectTransform>().anchoredPosition;
        }

        /// <summary>
        /// The popup tweens out while another popup covers it and tweens back in when that popup is
        /// removed.
        /// </summary>
        public override void AnimationOnPopupAddedAbove()
        {
            popupOut.PlayTween();
            base.AnimationOnPopupAddedAbove();
        }

        public override void AnimationOnPopupAboveRemoved()
        {
            popupIn.PlayTween();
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

        public void LeaderboardStarFlyAnimation()
        {
            // When the star animation ends, the star is animated out and the machine moves on.
            levelCompleteMiddleSectionViewHandler.AnimateLeaderboardStar(() =>
            {
                levelCompleteMiddleSectionViewHandler.AnimateOutLeaderboardStar();
                
                RaiseLevelOutroStateMachineTransition(LevelCompleteStateMachineTransitions.
                    LeaderboardStarFlyAnimationComplete);
            });
        }

        /// <summary>
        /// A star needs all of: the leaderboard allowing stars, a win or an available revive, a
        /// score above zero, and an Active or Completed leaderboard. Failing any check returns
        /// false.
        /// </summary>
        public bool CanShowLeaderboardStar()
        {
            if (_leaderboardManager.CanShowLeaderboardStars())
            {
                var levelBoard = _leaderboardManager.GetLiveLeaderboardManager();
                if (_levelWon || GetReviveStatus())
                {
                    
                    if (levelBoard.CurrentLevelLeaderboardScore > 0)
                    {
                        var leaderboardState = levelBoard.GetLeaderboardState();
                        return leaderboardState == LeaderboardState.Active ||
                               leaderboardState == LeaderboardState.Completed;
                    }
                }

                return false;
            }

            return false;
        }

        public override LeaderboardIconManager GetLeaderboardIconManager()
        {
            return _leaderboardIcon;
        }
    }
}
