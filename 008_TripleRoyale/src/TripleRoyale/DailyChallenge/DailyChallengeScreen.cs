/*
 * Drives the daily challenge screen. Initialize resolves the shared managers, binds the asset
 * providers and this screen into the dependency provider, then builds a DailyChallengeStateMachine
 * and fires Start. Each state's action is a public method here that ends by raising the next
 * transition, so loading runs preload, sticker page setup, UI update and the sticker grant check
 * in order before DailyChallengeInitialize makes the screen interactive. The slotted progress bar
 * calls back into this screen, and the countdown timer resets the screen when it elapses. Hide and
 * Dispose undo the bindings made in Initialize.
 */
using WellaLor;
using System;
using System.Collections;
using WELREREN;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge.Popups;
using TripleRoyale.DailyChallenge.RewardPanel;
using TripleRoyale.DailyChallenge.StickerPage;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using TripleRoyale.ParticleEffectSystem;
using TMPro;
using UnityEngine;

namespace TripleRoyale.DailyChallenge
{
    public class DailyChallengeScreen : TweenedScreen, IDisposable
    {
        [SerializeField] private DailyChallengeStickerViewPageController dailyChallengeStickerViewPageController;
        [SerializeField] private ImageTextButtonController playButton;
        [SerializeField] private WELRERENButton closeButton;
        [SerializeField] private WELRERENButton howToPlayButton;
        [SerializeField] private CountDownTimer timer;
        [SerializeField] private WELRERENText timerText;
        [SerializeField] private DailyChallengeSlottedProgressBar progressBar;

        private DailyChallengeStateMachine _stateMachine;
        private Managers.AudioManager _audioManager;
        private string _trackSource;
        private CountDownTimerCore _countDownTimerCore;
        private int _curWeek;
        private Managers.LevelManager _levelManager;
        private Managers.GameModeManager _gameModeManager;
        private CommonParticleAssetProvider _commonParticleAssetProvider;
        private DailyChallengeUtilities _dailyChallengeUtils;
        /// <summary>
        /// Set through SetZoomed; while true, the back button is passed to the sticker page
        /// controller instead of leaving the screen.
        /// </summary>
        private bool _isZoomed;
        /// <summary>
        /// Latches the first back-button navigation to ShowLLPScreen so repeated presses don't
        /// start it again; only Initialize clears it.
        /// </summary>
        private bool _isNavigatingToSagamapScreen;
        /// <summary>
        /// Stays false until the state machine runs DailyChallengeInitialize; until then
        /// HardwareBackButtonPressed ignores presses.
        /// </summary>
        private bool _isInitialized;

        private const string CONTINUE_TO_TEXT = "CONTINUE TO LVL ";
        private const string PLAY_TEXT = "PLAY";
        private const string COMING_SOON_TEXT = "Coming Soon!";
        private string _packId;
        private string _puzzleId;


        /// <summary>
        /// Dependencies are resolved first because the state machine actions and the progress bar
        /// read them; the base screen's result is returned.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            _dailyChallengeUtils = ObsaRio.DependencyManagement.DependencyProvider
                                                          .GetInstanceAsSingle<DailyChallengeUtilities>();
            _gameModeManager = ObsaRio.DependencyManagement.DependencyProvider
                                               .GetInstanceAsSingle<Managers.GameModeManager>();
            _audioManager = ObsaRio.DependencyManagement.DependencyProvider
                                              .GetInstanceAsSingle<Managers.AudioManager>();
            _levelManager = ObsaRio.DependencyManagement.DependencyProvider
                                               .GetInstanceAsSingle<Managers.LevelManager>();
            _commonParticleAssetProvider = ObsaRio.DependencyManagement.DependencyProvider
                                                   .BindInstanceAsSingle<CommonParticleAssetProvider>(new CommonParticleAssetProvider());
            ObsaRio.DependencyManagement.DependencyProvider
                      .BindInstanceAsSingle<DailyChallengeAssetProvider>(new DailyChallengeAssetProvider());
            _commonParticleAssetProvider.Initialize();
            // This screen must be bound before progressBar.Initialize, which resolves
            // DailyChallengeScreen from the dependency provider so it can report reward
            // completion.
            ObsaRio.DependencyManagement.DependencyProvider.BindInstanceAsSingle<DailyChallengeScreen>(this);
            // Expects parameters[0] to hold the tracking source; an empty array throws
            // IndexOutOfRangeException and a null first element throws at ToString.
            _trackSource = parameters[0].ToString();
            _curWeek = _levelManager.GetCurrentGroup();
            _stateMachine = new DailyChallengeStateMachine(this);
            // A passive machine processes fired events only after Start, so Start must come before
            // the RaiseStateMachineEvent call below.
            _stateMachine.Machine.Start();
            dailyChallengeStickerViewPageController.Initialize();
            // The bar is first filled for the current week, then CheckForSlottedProgressBar either
            // hides it or refills it through ReInitializeProgress when the week is in range.
            progressBar.Initialize(_dailyChallengeUtils.GetTotalSticketsCollectedForWeek(_curWeek));
            CheckForSlottedProgressBar(_curWeek);
            // Fires Start, which enters PreloadDailyChallengeAssets and runs PreloadWeekPrefabs;
            // each later state is reached from the callback or action of the one before.
            RaiseStateMachineEvent(Transitions.Start);
            _isNavigatingToSagamapScreen = false;
            _isInitialized = false;
            _packId = Core.TrackingUtils.GetPackId();
            _puzzleId = Core.TrackingUtils.GetPuzzleId();
            return base.Initialize(parameters);

        }
        
        public void UpdateSliderProgress(int groupNumber)
        {
            progressBar.ReInitializeProgress(_dailyChallengeUtils.GetTotalSticketsCollectedForWeek(groupNumber));
        }

        /// <summary>
        /// Shows "Coming Soon!" with no countdown once content has run out; otherwise counts down
        /// to PSUtil.GetEODTimestamp(), labelled "Ends in" before today's challenge is completed
        /// and "Next Sticker in" after.
        /// </summary>
        private void InitializeTimer()
        {
            if (_dailyChallengeUtils.DidReachEndOfContent())
            {
                timerText.SetText(COMING_SOON_TEXT);
                return;
            }

            string timerStringFormat = "Ends in: {0}";

            if (_levelManager.GetIsTodaysDailyChallengeCompleted())
            {
                timerStringFormat = "Next Sticker in: {0}";
            }

            // A new core is created on each call, so every reset starts a fresh countdown and
            // subscribes OnCountDownTimerComplete to it.
            _countDownTimerCore = new CountDownTimerCore(PSUtil.GetEODTimestamp());
            timer.StartCountDown(_countDownTimerCore, timerStringFormat);

            _countDownTimerCore.OnTimerElapsed += OnCountDownTimerComplete;
        }

        /// <summary>
        /// When the countdown elapses, the controller is reset and its latest sticker page removed
        /// before assets reload; ResetDailyChallengeScreen then refreshes the button, the progress
        /// bar and a new timer.
        /// </summary>
        private void OnCountDownTimerComplete()
        {
            dailyChallengeStickerViewPageController.ResetPageController();
            dailyChallengeStickerViewPageController.RemoveLatestStickerPage();
            dailyChallengeStickerViewPageController.ReloadAssetsOnDemand();
            ResetDailyChallengeScreen();
        }

        /// <summary>
        /// Uses the level manager's current group for the progress bar, so a group change since
        /// Initialize is picked up here.
        /// </summary>
        public void ResetDailyChallengeScreen()
        {
            CheckForPlayButton();
            CheckForSlottedProgressBar(_levelManager.GetCurrentGroup());
            InitializeTimer();
        }

        private void CheckForPlayButton()
        {
            // Once today's challenge is done or content has ended, the button leads to normal
            // play; e.g. a latest normal level of 42 gives the label "CONTINUE TO LVL 42".
            if (_levelManager.GetIsTodaysDailyChallengeCompleted() || _dailyChallengeUtils.DidReachEndOfContent())
            {
                playButton.SetButtonState(Common_UI.ButtonController.ButtonState.Active, "ContinueToLvl");
                playButton.SetButtonLabel(CONTINUE_TO_TEXT + _levelManager.GetLatestLevelForNormalChallenge().ToString());
            }
            else
            {
                playButton.SetButtonState(Common_UI.ButtonController.ButtonState.Active, "Play");
            }
        }

        #region Events

        public void RedirectToDailyChallenge()
        {
            // Points the level manager at the latest group and latest level before opening
            // gameplay in DailyChallenge mode.
            _levelManager.SetCurrentGroup(_levelManager.GetLatestGroup());
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            Track.TrackCounter(GetTracking("play"));
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("daily_challenge",
                                                                     GameplayModes.DailyChallenge);
        }
        
        public void RedirectToNormalGame()
        {
            Track.TrackCounter(GetTracking(Constants.TRACK_CONTINUE));
            // The game mode is switched to normal play before the gameplay screen opens, with the
            // latest level selected.
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("daily_challenge",
                                                                     GameplayModes.NormalGamePlay);
        }

        public override void SetViewTracking()
        {
            // The delegate builds the record when invoked, so it reports the pack, puzzle and
            // status values current at that time.
            ViewDelegate = () =>
            {
                return GetTracking("view");
            };
        }

        /// <summary>
        /// Builds one tracking record in which only the action field O varies between calls; pack
        /// and puzzle ids come from Initialize, and the status fields are read fresh on each call.
        /// </summary>
        Tracking GetTracking(string trackO)
        {
            return new Tracking
            { 
                K = "daily_challenge", 
                P = _packId, 
                C = _puzzleId, 
                O = trackO, 
                F = _trackSource, 
                G = Core.TrackingUtils.GetDailyChallengePuzzleStatus(), 
                S = Core.TrackingUtils.GetLatestWeekAndLevelForDailyChallenge() 
            }; 
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () =>
            {
                return GetTracking("close");
            };
        }

        #endregion

        #region State Specific Actions

        public void PreloadWeekPrefabs()
        {
            // Particle assets are preloaded first, then the current group's sticker page assets;
            // the machine moves to InitializeStickerPage only after both callbacks have run.
            _commonParticleAssetProvider.PreloadAssets(() =>
            {
                dailyChallengeStickerViewPageController.PreloadAssets(_levelManager.GetCurrentGroup(), () =>
                {
                    RaiseStateMachineEvent(Transitions.PreloadDailyChallengeAssetsComplete);
                });
            });
        }

        public void InitializeStickerPage()
        {
            dailyChallengeStickerViewPageController.InitializeStickerPage(_levelManager.GetCurrentGroup());
            // Fired inside the current transition's action; the passive machine queues it and runs
            // it once that transition finishes.
            RaiseStateMachineEvent(Transitions.InitializeStickerPageComplete);
        }

        public void UpdateDailyChallengeUI()
        {
            _audioManager.SetupBackgroundMusic();
            InitializeTimer();
            CheckForPlayButton();
            RaiseStateMachineEvent(Transitions.UpdateDailyChallengeUIComplete);
        }

        /// <summary>
        /// A sticker is granted only when the current level is won and its sticker is not yet
        /// collected; otherwise the transition overlay is hidden and DailyChallengeInitialize is
        /// fired from its callback.
        /// </summary>
        public void CheckForStickerGrant()
        {
            int currentGroup = _levelManager.GetCurrentGroup();
            int currentLevel = _levelManager.GetCurrentLevel();
            if (!_dailyChallengeUtils.GetStickerCollected(currentGroup, currentLevel) &&
                _levelManager.IsLevelWon(currentGroup, currentLevel))
            {
                // The grant path fires no transition here, so the machine stays in
                // CheckForStickerGrant until RevealSticker is raised.
                StartCoroutine(GrantSticker(currentGroup, currentLevel));
                return;
            }
            PSScreenManager.HideTransition(() =>
            {
                RaiseStateMachineEvent(Transitions.DailyChallengeInitialize);
            });
        }

        public Transform GetCurrentSlotProgress()
        {
            return progressBar.GetCurrentSlot();
        }

        /// <summary>
        /// Marks the sticker collected before any animation, so a second pass through the check
        /// won't grant it again; then it shows the reward panel and zoomed sticker, and hides the
        /// transition after 0.5 seconds.
        /// </summary>
        private IEnumerator GrantSticker(int groupNumber, int levelNumber)
        {
            _dailyChallengeUtils.SetStickerCollected(groupNumber, levelNumber);
            dailyChallengeStickerViewPageController.ShowRewardPanel();
            dailyChallengeStickerViewPageController.EnterZoomedModeSticker(levelNumber, true);
            yield return new WaitForSeconds(0.5f);
            PSScreenManager.HideTransition();
        }

        public void PostStickerGrantCompleted()
        {
            // Reads the current level again instead of keeping the granted one, so it matches
            // GrantSticker only while the level manager's current level is unchanged.
            var levelNumber = _levelManager.GetCurrentLevel();
            dailyChallengeStickerViewPageController.HideRewardPanel();
            dailyChallengeStickerViewPageController.ExitZoomedModeSticker(levelNumber, true);
        }
        
        public void CheckForRewardGrant()
        {
            // Completion comes from the progress bar, which calls OnCheckForRewardGrantComplete
            // either when no reward box was opened or after its rewards are collected.
            progressBar.IncrementProgressValue();
        }

        public void OnCheckForRewardGrantComplete()
        {
            RaiseStateMachineEvent(Transitions.CheckForRewardGrantComplete);
        }

        public void DailyChallengeInitialize()
        {
            // Listeners are added on each entry into DailyChallengeInitialize; RevealSticker
            // removes them all on the way out, which keeps them from stacking when the state is
            // entered again after a reveal or a reward grant.
            closeButton.onClick.AddListener(OnCloseButtonClicked);
            howToPlayButton.onClick.AddListener(OnHowToPlayClicked);
            CheckForPlayButton();
            playButton.PlayTweenSequence("Ripple");
            dailyChallengeStickerViewPageController.SetStickerInteraction(true);
            _dailyChallengeUtils.TryShowDailyChallengeHowToPlayPopup();
            _isInitialized = true;
        }

        public void RevealSticker()
        {
            closeButton.onClick.RemoveAllListeners();
            howToPlayButton.onClick.RemoveAllListeners();
            playButton.StopTweenSequence("Ripple");
            dailyChallengeStickerViewPageController.SetStickerInteraction(false);
        }

        #endregion
        
        public override void HardwareBackButtonPressed()
        {
            // Presses are ignored until loading finishes; after that they close popups first, then
            // leave zoomed view, and only then leave the screen.
            if (!_isInitialized)
            {
                return;
            }
            
            if (Popups.Count > 0)
            {
                CloseAllPopups();
            }
            else if (_isZoomed)
            {
                dailyChallengeStickerViewPageController.OnHardwareBackClickedInZoomedView();
            }
            else
            {
                if (!_isNavigatingToSagamapScreen)
                {
                    _isNavigatingToSagamapScreen = true;
                    _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
                    PSScreenManager.ShowLLPScreen("daily_challenge");
                }
            }
        }
        
        private void OnCloseButtonClicked()
        {
            Track.TrackCounter("daily_challenge", _packId, _puzzleId, "cross", "", "",
                Core.TrackingUtils.GetLatestWeekAndLevelForDailyChallenge());
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            PSScreenManager.ShowLLPScreen("daily_challenge");
        }
        
        private void OnHowToPlayClicked()
        {
            Track.TrackCounter(GetTracking("info"));
            PSScreenManager.ShowPopup<DailyChallengeHowToPlayPopup>();
        }

        #region State Machine

        public void RaiseStateMachineEvent(Transitions transition)
        {
            // Declined transitions and action exceptions are logged by DailyChallengeStateMachine
            // instead of reaching the caller.
            _stateMachine.Machine.Fire(transition);
        }

        #endregion

        #region Cleanup

        public override void Hide()
        {
            // Only the screen binding is removed here; the asset provider bindings are removed in
            // Dispose.
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<DailyChallengeScreen>();
            base.Hide();
        }

        public void Dispose()
        {
            dailyChallengeStickerViewPageController.Dispose();
            progressBar.Dispose();
            timer.Dispose();
            // Null-conditional because no timer core exists if InitializeTimer never ran or
            // stopped at "Coming Soon!".
            _countDownTimerCore?.Dispose();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<DailyChallengeAssetProvider>();
            ObsaRio.DependencyManagement.DependencyProvider.UnbindInstanceAsSingle<CommonParticleAssetProvider>();
        }

        #endregion


        public void CheckForSlottedProgressBar(int currentWeek)
        {
            // The week must be at least 1 and no later than both the total and the latest group;
            // e.g. with 10 total groups and latest group 3, weeks 1 to 3 show the bar, and weeks 0
            // and 4 hide it.
            if (currentWeek > 0 && currentWeek <= Math.Min(_levelManager.GetTotalGroups(), _levelManager.GetLatestGroup()))
            {
                EnableProgressBar();
                UpdateSliderProgress(currentWeek);
            }
            else
            {
                DisableProgressBar();
            }
        }

        public void EnableProgressBar()
        {
            // Checks activeSelf so SetActive is called only when the state actually changes.
            if (!progressBar.gameObject.activeSelf)
            {
                progressBar.gameObject.SetActive(true);
            }
        }

        public void DisableProgressBar()
        {
            if (progressBar.gameObject.activeSelf)
            {
                progressBar.gameObject.SetActive(false);
            }
        }

        public void SetZoomed(bool isZoomed)
        {
            _isZoomed = isZoomed;
        }
    }
}
