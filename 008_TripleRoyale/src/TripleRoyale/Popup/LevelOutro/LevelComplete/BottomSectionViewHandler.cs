/*
 * Runs the bottom button panel of the level outro popup. It picks which buttons show and in what
 * state and label, animates them in and out, arms optional auto-tap countdowns, and turns taps
 * into game-mode switches, screen transitions or gameplay state-machine events, each with
 * tracking. Initialize must run first: it resolves the singletons, stores the outcome and modes,
 * subscribes to connectivity and revive-failure events, then sets up the buttons (partly async)
 * and plays audio. PlayButtonPanelIn and StartCountDownSequence then read the same stored outcome
 * and flags to choose animations and countdown targets. Dispose unsubscribes everything and
 * releases the ad banner and buttons.
 */
using System;
using System.Collections;
using Coffee.UIParticle;
using Core;
using Cysharp.Threading.Tasks;
using Data.Download;
using DG.Tweening;
using Managers;
using WELREREN;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using static Signals.GameBoardSignals;
using static Signals.LevelOutroSignal;
using UnityEngine;
using UnityEngine.UI;
using SignalBus;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Transitions = TripleRoyale.GameBoard.Transitions;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete
{
    internal class BottomSectionViewHandler : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// MAP_BUTTON_LABEL is used on a win only when the current level equals LevelManager's
        /// end-of-content level; otherwise NEXT_BUTTON_LABEL is used.
        /// </summary>
        private const string NEXT_BUTTON_LABEL = "NEXT LEVEL";
        private const string MAP_BUTTON_LABEL = "HOME";
        private const string RETRY_BUTTON_LABEL = "RETRY";
        
        private const string DAILY_CHALLENGE_BUTTON_LABEL = "<sprite name=SpriteAsset_5> DAILY CHALLENGE";
        private const string DAILY_CHALLENGE_BUTTON_LOCK_LABEL = "<sprite name=SpriteAsset_4> DAILY CHALLENGE";
        
        /// <summary>
        /// Format strings whose {0} is filled with a level number, e.g. CONTINUE_TO_NORMAL_LEVEL
        /// with latest normal level 37 gives "Continue to level 37".
        /// </summary>
        private const string TUTORIAL_NEXT_LABLE_TEXT = "LEVEL {0}";
        private const string DAILY_CHALLENGE_UNLOCK_LEVEL = "Unlocks after level {0}";
        private const string CONTINUE_TO_NORMAL_LEVEL = "Continue to level {0}";
        /// <summary>
        /// The settings button shows from this level upward: level 15 hides it, level 16 shows it.
        /// </summary>
        private const int SETTINGS_BUTTON_SURFACE_LEVEL = 16;

        /// <summary>
        /// Experiment names read through ExperimentWrapper: the auto_play variant picks which
        /// runtime key feeds the countdowns, and the map_on_outro variant is stored in _expVar,
        /// where only variant 0 allows the chapter-complete animation.
        /// </summary>
        private const string COUNTDOWN_EXPERIMENT="auto_play";
        private const string EXP_NAME = "map_on_outro";

        [SerializeField] private WELRERENText dailyChallengeText;
        [SerializeField] private ImageTextButtonController primaryButton;
        [SerializeField] private ImageTextButtonController secondaryButton;
        [SerializeField] private GameObject settingsButton;
        [SerializeField] private GameObject homeButton;
        [SerializeField] private GameObject progressBar;
        [SerializeField] private ButtonCountDownHandler primaryButtonCountDownHandler;
        [SerializeField] private ButtonCountDownHandler secondaryButtonCountDownHandler;
        [SerializeField] private GameObject noInternetJewel;

        /// <summary>
        /// Runtime keys and their default values for the countdown lengths; DEFAULT_COOLDOWN_TIME
        /// fills both entries when fewer than two values come back.
        /// </summary>
        private const string COOLDOWN_RUNTIME_VALUE_VAR_1 = "bct";
        private const string COOLDOWN_RUNTIME_VALUE_VAR_2 = "ctv2";
        private const string COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_1 = "3:3";
        private const string COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_2 = "5:3";
        private const int DEFAULT_COOLDOWN_TIME = 4;

        private bool _levelWon;
        private LevelCompletePopupDailyChallenge _levelCompletePopupDailyChallenge;
        private OutroModes _outroMode;
        private GameOverMode _gameOverMode;
        private GameplayModes _gameplayMode;
        private int _currentLevel;
        private LevelManager _levelManager;
        private IAudioPlayerFacade _audioPlayerFacade;
        private LevelCompleteReviveHandler _levelCompleteReviveViewHandler;
        private CommonPrefabAssetProvider _commonPrefabAssetProvider;
        private int _expVar;
        /// <summary>
        /// -1 means no week is registered for a content-download callback;
        /// UnregisterDailyChallengeCallbacks resets it to -1 after unregistering.
        /// </summary>
        private int _dailyChallengeWeekToDownload = -1;
        private SignalBus.SignalBus _signalBus;
        private GameModeManager _gameModeManager;
        private DailyChallengeUtilities _dailyChallengeUtilities;
        private GameObject _adBanner;
        private CountDownTimer _countDownTimer;
        /// <summary>
        /// Reset to TAP in Initialize and switched to AUTO by the countdown callbacks, so click
        /// tracking can tell auto-fired clicks from real taps.
        /// </summary>
        private ButtonTapMode _buttonTapMode;
        private bool _reviveStatus;
        /// <summary>
        /// Set once the daily challenge conditions pass; it gates both connectivity re-checks and
        /// download-callback cleanup.
        /// </summary>
        private bool _shouldShowDailyChallengeButton;
        private bool _dailyChallengeRequiresDownload;
        private bool _dailyChallengeInteractableStatus;
        private string _packPuzzleId;
        /// <summary>
        /// Shared by retry and revive so only one of them can go through per outro; OnReviveFailed
        /// clears it to allow another attempt.
        /// </summary>
        private bool _isRetryOrReviveDone = false;

        public void Initialize(LevelCompletePopupDailyChallenge levelCompletePopupDailyChallenge, bool levelWon,
            int currentLevel, OutroModes outroModes, GameOverMode gameOverMode, GameplayModes gameplayModes)
        {
            _buttonTapMode = ButtonTapMode.TAP;
            // Subscribed before any button setup so connectivity changes during the async daily
            // challenge check are not missed; Dispose removes this subscription.
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChangedListener;
            
            // Must run before every other step, since nearly all later calls go through the
            // resolved managers.
            LevelCompleteDependencies();
            _currentLevel = currentLevel;
            _outroMode = outroModes;
            _levelWon = levelWon;
            _gameOverMode = gameOverMode;
            _gameplayMode = gameplayModes;
            _levelCompletePopupDailyChallenge = levelCompletePopupDailyChallenge;
            // A fresh revive handler is made per Initialize, so events and state never carry over
            // between outros.
            _levelCompleteReviveViewHandler = new LevelCompleteReviveHandler();
            _expVar = ExperimentWrapper.Instance.GetChosenVariant(EXP_NAME);

            settingsButton.SetActive(false);
            homeButton.SetActive(false);
            
            // On a win the revive handler is left uninitialised but is still used for the failure
            // subscription and Dispose.
            if (!_levelWon)
            {
                _levelCompleteReviveViewHandler.Initialise(_gameOverMode, _levelCompletePopupDailyChallenge, _gameplayMode, _levelWon);
            }
            // Read after the revive handler is initialised on a loss; it decides revive layouts,
            // the countdown target and the outro sound.
            _reviveStatus = _levelCompletePopupDailyChallenge.GetReviveStatus();
            _levelCompleteReviveViewHandler.OnReviveFailed += OnReviveFailed;
            
            // Both buttons start deactivated so that only the ones SetupPopupButtons turns on for
            // this outcome become active.
            primaryButton.SetButtonActivated(false);
            secondaryButton.SetButtonActivated(false);

            // Cached once so every click-tracking call in this panel reports the same pack puzzle
            // id.
            _packPuzzleId = TrackingUtils.GetPackPuzzleId();
            
            // SetupPopupButtons is async void, so it returns at its first await and the audio
            // plays before the daily challenge download check finishes.
            SetupPopupButtons();
            PlayLevelOutroAudio();
        }

        /// <summary>
        /// Resolves shared singletons through DependencyProvider into fields used by the rest of
        /// the handler.
        /// </summary>
        private void LevelCompleteDependencies()
        {
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _commonPrefabAssetProvider = DependencyProvider.GetInstanceAsSingle<CommonPrefabAssetProvider>();
        }

        public void PlayButtonPanelIn()
        {
            // Starting by name lets StopAllCoroutines in Dispose halt the animation; nameof keeps
            // the string in step with the method name.
            StartCoroutine(nameof(ButtonAnimationCoroutine));
        }

        private IEnumerator ButtonAnimationCoroutine()
        {
            // Utility buttons are shown or hidden immediately, before any tween starts.
            HandleSettingsButtonSurfacing();
            HandleHomeButtonSurfacing();
            
            if (_levelWon)
            {
                // Mirrors the test in TryShowDailyChallengeButtonOnOutro so the entrance matches
                // the buttons that setup activated; branch order matters because this check wins
                // over chapter, replay and first-clear cases.
                if(ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0 && 
                   _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay &&
                   _levelManager.GetTotalLevelsCleared() >= _dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing(false) &&
                   !_levelManager.GetIsTodaysDailyChallengeCompleted())
                {
                    LevelClearedShowDailyChallengeButton(_dailyChallengeInteractableStatus);
                }
                else if (_outroMode == OutroModes.ChapterComplete &&
                         _levelManager.IsFirstClearForLevel(_currentLevel) &&
                         _levelManager.GetEndOfContentLevel() != _currentLevel && _expVar==0)
                {
                    // Waiting on the nested coroutine keeps this coroutine alive through the
                    // chapter animation's two-second pause.
                    yield return StartCoroutine(nameof(ChapterCompleteButtonAnimation));
                }
                else if (!_levelManager.IsFirstClearForLevel(_currentLevel) &&
                         _levelManager.GetEndOfContentLevel() != _currentLevel)
                {
                    LevelClearedOnReplayButtonAnimation();
                }
                else
                {
                    LevelClearedFirstTimeButtonAnimation();
                }
            }
            else
            {
                LevelLostButtonAnimation();
            }
        }

        /// <summary>
        /// The home button appears only while playing the daily challenge mode.
        /// </summary>
        private void HandleHomeButtonSurfacing()
        {
            if (_gameplayMode == GameplayModes.DailyChallenge)
            {
                homeButton.SetActive(true);
            }
            else
            {
                homeButton.SetActive(false);
            }
        }

        /// <summary>
        /// The primary button ripples once it has entered, while the secondary button, which holds
        /// the daily challenge entry here, enters at the same time.
        /// </summary>
        private void LevelClearedShowDailyChallengeButton(bool secondaryButtonInteraction)
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
            });
            
            secondaryButton.PlayTweenSequence("In");
        }

        private void HandleSettingsButtonSurfacing()
        {
            // Reads the level from LevelManager rather than the _currentLevel given to Initialize.
            settingsButton.SetActive(_levelManager.GetCurrentLevel() >= SETTINGS_BUTTON_SURFACE_LEVEL);
        }

        /// <summary>
        /// Only the primary button is tweened in; the ripple and debug tracking wait until its
        /// entrance completes.
        /// </summary>
        private void LevelClearedFirstTimeButtonAnimation()
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
                TrackingUtils.SendDebugTracking("primary_button", "", "", "");
            });
        }

        /// <summary>
        /// The secondary button enters only after the primary's entrance finishes, so the two
        /// appear in sequence.
        /// </summary>
        private void LevelClearedOnReplayButtonAnimation()
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
                TrackingUtils.SendDebugTracking("primary_button", "", "", "");
                secondaryButton.PlayTweenSequence("In");
            });
        }

        /// <summary>
        /// Picks which button ripples after a loss. Example: revive status true but offline with no
        /// free revive fails the first test and, because the second needs no revive status, falls
        /// to the last branch where the secondary button ripples instead of the primary.
        /// </summary>
        private void LevelLostButtonAnimation()
        {
            // Revive counts as possible when it is allowed and the device is online, or whenever a
            // free revive is available regardless of connectivity.
            if ((_reviveStatus && ConnectionWrapper.IsInternetConnected(false)) ||
                _levelCompleteReviveViewHandler.IsFreeReviveAvailable())
            {
                primaryButton.PlayTweenSequence("In", () =>
                {
                    primaryButton.PlayTweenSequence("Ripple");
                    TrackingUtils.SendDebugTracking("primary_button", "", "", "");
                    secondaryButton.PlayTweenSequence("In");
                });
            }
            else if (!_reviveStatus && _gameplayMode == GameplayModes.DailyChallenge)
            {
                primaryButton.PlayTweenSequence("In", () =>
                {
                    primaryButton.PlayTweenSequence("Ripple");
                    TrackingUtils.SendDebugTracking("primary_button", "", "", "");
                    secondaryButton.PlayTweenSequence("In");
                });
            }
            else
            {
                primaryButton.PlayTweenSequence("In", () =>
                {
                    TrackingUtils.SendDebugTracking("primary_button", "", "", "");
                    secondaryButton.PlayTweenSequence("In",() =>
                    {
                        secondaryButton.PlayTweenSequence("Ripple");
                    });
                });
            }
        }

        /// <summary>
        /// Enters the primary button, then waits two seconds of scaled game time before bringing in
        /// the secondary button.
        /// </summary>
        private IEnumerator ChapterCompleteButtonAnimation()
        {
            primaryButton.PlayTweenSequence("In" ,() =>
            {
                primaryButton.PlayTweenSequence("Ripple");
                TrackingUtils.SendDebugTracking("primary_button", "", "", "");
            });
            yield return new WaitForSeconds(2f);
            
            if (secondaryButton == null)
            {
                TrackingUtils.SendDebugTracking("secondary_button", "fail", "", "");
            }
            
            secondaryButton.PlayTweenSequence("In");
        }

        /// <summary>
        /// Loads the ad banner prefab under the primary button's mid holder only once and reuses
        /// the cached instance on later revive-state changes; Dispose releases it. A free revive
        /// relabels the banner.
        /// </summary>
        private async void AddAdsBanner()
        {
            if (_adBanner == null)
            {
                _adBanner = await _commonPrefabAssetProvider.GetPrefab("Assets/Prefab/AdBanner.prefab", primaryButton.GetMidHolder);
            }

            if(_levelCompleteReviveViewHandler.IsFreeReviveAvailable())
            {
                _adBanner.GetComponent<BannerController>().SetBannerText("FREE");
            }
        }

        /// <summary>
        /// Settings hides at once; only buttons whose GameObject is active play the exit tween, so
        /// buttons never shown stay untouched.
        /// </summary>
        public void PlayButtonPanelOut()
        {
            settingsButton.SetActive(false);
            if (primaryButton.gameObject.activeSelf)
            {
                primaryButton.PlayTweenSequence("Out");
            }
            if (secondaryButton.gameObject.activeSelf)
            {
                secondaryButton.PlayTweenSequence("Out");
            }
        }

        /// <summary>
        /// Tutorial outros name the next level, e.g. latest level 5 gives "LEVEL 5"; otherwise the
        /// end-of-content level gets HOME and any other level gets NEXT LEVEL.
        /// </summary>
        private string GetButton1TextOnWin()
        {
            if (_outroMode == OutroModes.Tutorial)
            {
                return string.Format(TUTORIAL_NEXT_LABLE_TEXT, _levelManager.GetLatestLevel());
            }
            
            return _levelManager.GetEndOfContentLevel() == _currentLevel? MAP_BUTTON_LABEL : NEXT_BUTTON_LABEL;
        }

        /// <summary>
        /// On a win, the primary is set up outside daily challenge mode, then the daily challenge
        /// check decides whether the secondary becomes the challenge entry or, in normal play, a
        /// 500-wide map button. On a loss, the layout depends on whether revive is allowed.
        /// </summary>
        private async void SetupPopupButtons()
        {
            if (_levelWon)
            {
                if (_gameplayMode != GameplayModes.DailyChallenge)
                {
                    ActivatePrimaryButton();
                }
                
                // Awaits the download check without blocking the main thread. The method also
                // sets _shouldShowDailyChallengeButton, which later connectivity changes depend
                // on.
                var isDailyChallengeButtonVisibleOnOutro = await TryShowDailyChallengeButtonOnOutro(ConnectionWrapper.IsInternetConnected(false));
                if (!isDailyChallengeButtonVisibleOnOutro && _gameplayMode == GameplayModes.NormalGamePlay)
                {
                    secondaryButton.SetButtonActivated(true);
                    secondaryButton.SetButtonState(ButtonState.Active, "Map_Blue");
                    secondaryButton.SetButtonWidth(500);
                }
            }
            else
            {
                if (_reviveStatus)
                {
                    // Subscribes before calling Initialise so an availability change raised during
                    // initialisation still reaches OnReviveStateChanged.
                    _levelCompleteReviveViewHandler.OnReviveAvailabilityChange += OnReviveStateChanged;
                    _levelCompleteReviveViewHandler.Initialise(_gameOverMode, _levelCompletePopupDailyChallenge, _gameplayMode, _levelWon);
                }
                else
                {
                    // Without revive the primary becomes retry; daily challenge mode adds a wider
                    // secondary that offers the latest normal level.
                    primaryButton.SetButtonActivated(true);
                    primaryButton.SetButtonState(ButtonState.Active, "Retry_Green");
                    
                    if (_gameplayMode == GameplayModes.DailyChallenge)
                    {
                        secondaryButton.SetButtonActivated(true);
                        secondaryButton.SetButtonWidth(714);
                        secondaryButton.SetButtonState(ButtonState.Active, "ContinueToLvl");
                        secondaryButton.SetButtonLabel(string.Format(CONTINUE_TO_NORMAL_LEVEL, _levelManager.GetLatestLevelForNormalChallenge()));
                    }
                }
            }
        }

        /// <summary>
        /// The state key and the label both follow the same end-of-content test, so a final level
        /// shows Map_Green with HOME and any other shows Next.
        /// </summary>
        private void ActivatePrimaryButton()
        {
            primaryButton.SetButtonActivated(true);
            string button1Text = GetButton1TextOnWin(); 
            primaryButton.SetButtonState(ButtonState.Active, _levelManager.GetEndOfContentLevel()==_currentLevel?"Map_Green":"Next");
            primaryButton.SetButtonLabel(button1Text);
        }

        /// <summary>
        /// Stops every running DOTween tween and pauses countdown timers through the signal bus
        /// before switching to normal play and moving to the gameplay screen.
        /// </summary>
        public void OnClickNormalChallenge()
        {
            DOTween.KillAll();
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
            
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            PSScreenManager.ShowScreenWithTransition<GameBoard.GameplayScreen>("daily_challenge", GameplayModes.NormalGamePlay);
            
            SendClickTracking(Constants.TRACK_CONTINUE, Core.TrackingUtils.GetDailyChallengeStatus());
        }
        /// <summary>
        /// Arms the auto-tap countdown. Example with values [3, 5]: a win counts 3 on the primary;
        /// a loss with revive counts 5 on the secondary (retry); a loss without revive counts 5 on
        /// the primary (retry).
        /// </summary>
        public void StartCountDownSequence()
        {
           List<int> runtimeVal = GetRuntimeValueForOutroCountDown();
            
            // Fewer than two values would make the indexing below throw, so the list is refilled
            // with two copies of DEFAULT_COOLDOWN_TIME, giving [4, 4].
            if (runtimeVal.Count < 2)
            {
                Debug.LogError("Runtime Value is not received properly");
                runtimeVal.Clear();

                for (int i = 0; i < 2; i++)
                {
                    runtimeVal.Add(DEFAULT_COOLDOWN_TIME);
                }
            } 
            
            if (_levelWon)
            { 
                // A value of zero or less leaves that button without a countdown.
                if(runtimeVal[0]>0)
                {
                    InitialisePrimaryButtonCountdown(runtimeVal[0]);
                }
            }
            else
            {
                if (_reviveStatus)
                {
                    
                    if(runtimeVal[1]>0)
                    {
                        InitialiseSecondaryButtonCountdown(runtimeVal[1]);
                    }
                }
                else
                {
                    if(runtimeVal[1]>0)
                    {
                        InitialisePrimaryButtonCountdown(runtimeVal[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Variant 2 reads the second key; variant 1 and every other variant read the first key
        /// with its own default. The empty list created first is replaced in every branch.
        /// </summary>
        private List<int> GetRuntimeValueForOutroCountDown()
        {
            var result=ExperimentWrapper.Instance.GetChosenVariant(COUNTDOWN_EXPERIMENT);
            var cooldownTime = new List<int>();
            switch (result)
            {
                case 1:
                    cooldownTime = RuntimeWrapper.GetRuntimeAsList<int>(COOLDOWN_RUNTIME_VALUE_VAR_1,COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_1);
                    break;
                case 2:
                    cooldownTime = RuntimeWrapper.GetRuntimeAsList<int>(COOLDOWN_RUNTIME_VALUE_VAR_2,COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_2);
                    break;
                default:
                    cooldownTime = RuntimeWrapper.GetRuntimeAsList<int>(COOLDOWN_RUNTIME_VALUE_VAR_1 ,COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_1);
                    break;
                
            }
            

            return cooldownTime;
        }

        /// <summary>
        /// When the countdown ends, the tap mode is set to AUTO before the click is invoked, so the
        /// click handler's tracking reports "auto".
        /// </summary>
        private void InitialisePrimaryButtonCountdown(int cooldownTime)
        {
            primaryButtonCountDownHandler.Initialise(() =>
            {
                _buttonTapMode = ButtonTapMode.AUTO;
                primaryButton.OnClick();
            }, cooldownTime);
        }

        private void InitialiseSecondaryButtonCountdown(int cooldownTime)
        {
            secondaryButtonCountDownHandler.Initialise(() =>
            {
                _buttonTapMode = ButtonTapMode.AUTO;
                secondaryButton.OnClick();
            }, cooldownTime);
        }

        /// <summary>
        /// Returns true whenever the daily challenge conditions pass, whether the button ends up
        /// locked or active, and false without touching any button otherwise. Offline, or never
        /// opened and not unlocked, gives a deactivated button; otherwise it becomes active,
        /// registers any needed download and starts the end-of-day countdown.
        /// </summary>
        private async Task<bool> TryShowDailyChallengeButtonOnOutro(bool connected)
        {
            int levelSurfacingNumber = _dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing(false);
            int totalLevelCleared = _levelManager.GetTotalLevelsCleared();
            if (ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0 &&
                _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay &&
                totalLevelCleared >= levelSurfacingNumber &&
                !_levelManager.GetIsTodaysDailyChallengeCompleted())
            {
                // Show Daily Challenge button on outro
                secondaryButton.SetButtonActivated(true);
                _dailyChallengeInteractableStatus = true;

                dailyChallengeText.gameObject.SetActive(true);

                var dailyChallengeContentDownloader =
                    DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
                int latestGroup = _levelManager.GetLatestGroupForDailyChallenge();
                // The button state below is applied only after this download check completes.
                _dailyChallengeRequiresDownload = await dailyChallengeContentDownloader.DoesContentRequireDownload(latestGroup);
                
                // Example: online but first-opened is 0 and not unlocked takes this branch, hides
                // the jewel and shows the unlock-level text; offline shows the jewel and leaves
                // the text as it was.
                if (!connected || (_dailyChallengeUtilities.GetDailyChallengeFirstOpened() == 0 &&
                                   !(_dailyChallengeUtilities.IsDailyChallengeUnlocked())))
                {
                    noInternetJewel.SetActive(!connected);
                    secondaryButton.SetButtonState(ButtonState.Deactivated, "DC_Deactivated");

                    if (connected)
                    {
                        dailyChallengeText.text = string.Format(DAILY_CHALLENGE_UNLOCK_LEVEL, _dailyChallengeUtilities.GetDailyChallengeUnlockLevel());
                    }
                }
                else
                {
                    noInternetJewel.SetActive(false);
                    secondaryButton.SetButtonState(ButtonState.Active, "DC_Active");
                    
                    if (_dailyChallengeRequiresDownload)
                    {
                        dailyChallengeContentDownloader.RegisterForWeekContentDownload(latestGroup, OnDailyChallengeContentDownloadComplete);
                        // The registered week is kept so it can be unregistered on completion or
                        // on Dispose.
                        _dailyChallengeWeekToDownload = latestGroup;
                    }
                    
                    SetupCountdownTimer();
                }
                // Set only after the button is configured, so connectivity re-checks run only for
                // outros where the challenge button was shown.
                _shouldShowDailyChallengeButton = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Completion of the week download only removes the callback registration.
        /// </summary>
        private void OnDailyChallengeContentDownloadComplete(object key)
        {
            UnregisterDailyChallengeCallbacks();
        }
        
        /// <summary>
        /// Does nothing unless the button was shown and a download is still pending; clearing the
        /// flag first makes repeat calls, from completion and then Dispose, harmless.
        /// </summary>
        private void UnregisterDailyChallengeCallbacks()
        {
            if (!_shouldShowDailyChallengeButton)
            {
                return;
            }
            
            if (!_dailyChallengeRequiresDownload)
            {
                return;
            }

            _dailyChallengeRequiresDownload = false;
            var dailyChallengeContentDownloader =
                DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
            
            if (_dailyChallengeWeekToDownload != -1)
            {
                dailyChallengeContentDownloader.UnregisterForWeekContentDownload(_dailyChallengeWeekToDownload,
                    OnDailyChallengeContentDownloadComplete);
                _dailyChallengeWeekToDownload = -1;
            }
        }

        /// <summary>
        /// async void because it is an event handler; it awaits the re-check so the update happens
        /// after the download query returns.
        /// </summary>
        private async void OnInternetConnectivityChangedListener(bool connected)
        {
            await ShowDailyChallengeOnOutro(connected);
        }

        /// <summary>
        /// A connectivity change can only refresh a button that already passed the conditions; it
        /// never makes one appear that was not shown at setup.
        /// </summary>
        private async Task ShowDailyChallengeOnOutro(bool connected)
        {
            if (!_shouldShowDailyChallengeButton)
            {
                return;
            }

            await TryShowDailyChallengeButtonOnOutro(connected);
        }
        
        /// <summary>
        /// The timer sits on the same GameObject as dailyChallengeText and counts down to PSUtil's
        /// end-of-day timestamp, shown through the "Ends in" format.
        /// </summary>
        private void SetupCountdownTimer()
        {
            _countDownTimer = dailyChallengeText.gameObject.GetComponent<CountDownTimer>();
            string endsInText = "Ends in: {0}";

            var countdownCore = new CountDownTimerCore(PSUtil.GetEODTimestamp());
            _countDownTimer.StartCountDown(countdownCore, endsInText, "",true);
        }

        /// <summary>
        /// Already in daily challenge mode it goes straight to the daily challenge screen;
        /// otherwise it opens through the utilities' direct flow, both tagged "outro".
        /// </summary>
        public void OnClickDailyChallenge()
        {
            DOTween.KillAll();
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));

            if (_gameplayMode == GameplayModes.DailyChallenge)
            {
                PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>("outro");
            }
            else
            {
                _dailyChallengeUtilities.OpenDailyChallengeDirectFlow("outro");
            }
            
            SendClickTracking("daily_challenge", Core.TrackingUtils.GetDailyChallengeStatus());
        }

        /// <summary>
        /// Revive status is checked first, so a retry-style sound plays whenever revive is allowed;
        /// otherwise the outcome chooses the win or lose sound.
        /// </summary>
        private void PlayLevelOutroAudio()
        {
            if(_reviveStatus)
            {
                _audioPlayerFacade.PlayOneShot("game_lose_retry", AudioMixerType.SFX);
            }
            else
            {
                _audioPlayerFacade.PlayOneShot(_levelWon ? "game_win" : "game_lose",
                    AudioMixerType.SFX);
            }
            
        }

        /// <summary>
        /// Called by the revive handler whenever revive availability changes. The primary becomes
        /// revive, active when free or an ad is available and deactivated otherwise; the secondary
        /// retry turns blue when revive is usable and green when it is not, so the usable action
        /// stands out.
        /// </summary>
        private void OnReviveStateChanged(bool isAdsAvailable, string buttonLabel, bool isFree)
        {
            primaryButton.SetButtonActivated(true);
            AddAdsBanner();

            if (isFree || isAdsAvailable)
            {
                primaryButton.SetButtonState(ButtonState.Active, "Revive_Active");
            }
            else
            {
                primaryButton.SetButtonState(ButtonState.Deactivated,"Revive_Deactivated");
            }
            
            primaryButton.SetButtonLabel(buttonLabel);
            
            secondaryButton.SetButtonActivated(true);
            secondaryButton.SetButtonWidth(500);
            
            if (isAdsAvailable || isFree)
            {
                secondaryButton.SetButtonState(ButtonState.Active, "Retry_Blue");
            }
            else
            {
                secondaryButton.SetButtonState(ButtonState.Active, "Retry_Green");
            }
        }

        /// <summary>
        /// Kills tweens, tracks whether the click was tapped or auto-fired, hides the popup and
        /// raises GameQuit tagged "chapter_complete" or "level_outro".
        /// </summary>
        private void OnClickMap()
        {
            DOTween.KillAll();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));

            string tap = _buttonTapMode == ButtonTapMode.AUTO ? "auto" : "tap";

            SendClickTracking("map", tap);
            string gameOverMode = _outroMode != OutroModes.ChapterComplete ? "level_outro" : "chapter_complete";

            _levelCompletePopupDailyChallenge.CheckHide();
            _levelCompletePopupDailyChallenge.RaiseGamePlayStateMachineEvent(Transitions.GameQuit, gameOverMode);
        }

        /// <summary>
        /// Ignored while a retry or revive is already in progress; a failed revive clears the flag
        /// through OnReviveFailed.
        /// </summary>
        public void OnClickRevive()
        {
            if (_isRetryOrReviveDone)
            {
                return; 
            }

            _isRetryOrReviveDone = true;
            _levelCompleteReviveViewHandler.OnClickRevive();
        }

        private void OnReviveFailed()
        {
            _isRetryOrReviveDone = false;
        }

        /// <summary>
        /// Uses the same one-shot guard as revive, then records both a dialog counter and a puzzle
        /// counter before raising RetryLevel.
        /// </summary>
        public void OnClickRetry()
        {
            if (_isRetryOrReviveDone)
            {
                return; 
            }

            _isRetryOrReviveDone = true;
            DOTween.KillAll();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));

            string tap = _buttonTapMode == ButtonTapMode.AUTO ? "auto" : "tap";
            SendClickTracking("retry", tap);
            SendClickTrackingForPuzzle("retry");

            string gameOverMode = "level_outro";

            _levelCompletePopupDailyChallenge.CheckHide();
            _levelCompletePopupDailyChallenge.RaiseGamePlayStateMachineEvent(Transitions.RetryLevel, gameOverMode);
        }

        /// <summary>
        /// Switches to normal play before raising NextLevel, so the next level loads in normal mode
        /// even after a daily challenge outro.
        /// </summary>
        public void OnClickNext()
        {
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            DOTween.KillAll();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));

            string tap = _buttonTapMode == ButtonTapMode.AUTO ? "auto" : "tap";
            SendClickTracking("next", tap);

            _levelCompletePopupDailyChallenge.CheckHide();
            _levelCompletePopupDailyChallenge.RaiseGamePlayStateMachineEvent(Transitions.NextLevel, "level_outro");
        }

        /// <summary>
        /// The screen field is "dp_outro" in daily challenge mode and "outro" otherwise, and the
        /// outcome field is "clear" or "fail" from the stored win flag.
        /// </summary>
        private void SendClickTracking(string trackF, string trackS = "")
        {
            Track.TrackCounter("dialog",
                _packPuzzleId,
                TrackingUtils.GetSeedIdAttemptNumber(),
                _gameplayMode == GameplayModes.DailyChallenge ? "dp_outro" : "outro",
                trackF,
                _levelWon ? "clear" : "fail",
                trackS, "", "", ""
            );
        }

        /// <summary>
        /// Adds the current number of play-area tiles, as text, to the puzzle counter.
        /// </summary>
        private void SendClickTrackingForPuzzle(string trackO)
        {
            var puzzle = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            Track.TrackCounter(
                TrackingUtils.GetPuzzleKingdomTracking(),
                _packPuzzleId,
                TrackingUtils.GetSeedIdAttemptNumber(),
                trackO,
                "", "", puzzle.GetPlayAreaTiles().Count.ToString(), "", "", ""
            );
        }

        /// <summary>
        /// Unsubscribes the connectivity and revive events, removes any pending download callback,
        /// disposes both countdown handlers and the timer, stops the animation coroutine, releases
        /// the banner, then disposes the revive handler and both buttons.
        /// </summary>
        public void Dispose()
        {
            _levelCompleteReviveViewHandler.OnReviveFailed -= OnReviveFailed;
            GameEvents.Log("Starting Dispose of BottomSectionViewHandler");
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChangedListener;
            UnregisterDailyChallengeCallbacks();
            primaryButtonCountDownHandler.Dispose();
            secondaryButtonCountDownHandler.Dispose();

            if (_countDownTimer != null)
            {
                _countDownTimer.Dispose();
            }

            GameEvents.Log("Disposed ButtonCountDownHandlers in BottomSectionViewHandler");
            StopAllCoroutines();
            
            if (_adBanner != null)
            {
                _commonPrefabAssetProvider?.ReleaseAssetInstance(_adBanner);
            }
            
            if (_levelCompleteReviveViewHandler != null)
            {
                _levelCompleteReviveViewHandler.Dispose();
                _levelCompleteReviveViewHandler.OnReviveAvailabilityChange -= OnReviveStateChanged;
            }

            _adBanner = null;
            
            primaryButton.Dispose();
            secondaryButton.Dispose();
            GameEvents.Log("Disposed Buttons in BottomSectionViewHandler");
        }

        /// <summary>
        /// The progress bar appears only on a first-time win.
        /// </summary>
        public void HandleComponentsVisibility(bool isFirstWin, bool isLevelWon)
        {
            progressBar.SetActive(isFirstWin && isLevelWon);
        }

        /// <summary>
        /// Kills tweens, pauses countdown timers and switches back to normal play before showing
        /// the home screen with source "daily_challenge".
        /// </summary>
        public void ReturnToHomeScreen()
        {
            DOTween.KillAll();
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
            
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);

            PSScreenManager.ShowLLPScreen("daily_challenge");
        }
    }
}
