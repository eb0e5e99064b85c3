/*
 * Drives the bottom button panel of the level outro popup: it decides which buttons appear, how
 * they are labelled and animated, and what each tap does. Initialize must run first; it resolves
 * dependencies, records the outcome and mode, subscribes to connectivity changes and configures
 * the buttons, partly asynchronously while the daily challenge download check is awaited.
 * PlayButtonPanelIn, StartCountDownSequence and PlayButtonPanelOut then animate the panel, arm
 * auto-tap countdowns and remove it. Click handlers report tracking and hand control to the
 * popup's state machine or the screen manager. Dispose undoes the event subscriptions, download
 * registrations, timers and the loaded banner.
 */
namespace TripleRoyale.Popup.LevelOutro.LevelCompletePopup
{
    using Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Data.Download;
    using Data.Download.ObsaRio;
    using DailyChallenge.Utilities;
    using DG.Tweening;
    using Managers;
    using ObsaRio.AudioManagement;
    using ObsaRio.DependencyManagement;
    using WELREREN;
    using Signals;
    using static Signals.GameBoardSignals;
    using static Signals.LevelOutroSignal;
    using TMPro;
    using TripleRoyale.Common_UI;
    using TripleRoyale.Common_UI.ButtonController;
    using TripleRoyale.DailyChallenge;
    using TripleRoyale.GameBoard;
    using TripleRoyale.Popup.LevelOutro.LevelComplete;
    using TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1;
    using UnityEngine.UI;
    using Transitions = TripleRoyale.GameBoard.Transitions;

    internal class BottomSectionViewHandlerVariant1 : MonoBehaviour, IDisposable
    {
        const string NEXT_BUTTON_LABEL = "NEXT LEVEL";
        const string MAP_BUTTON_LABEL = "HOME";
        const string TUTORIAL_NEXT_LABLE_TEXT = "LEVEL {0}";
        const string DAILY_CHALLENGE_UNLOCK_LEVEL = "Unlocks after level {0}";
        const string CONTINUE_TO_NORMAL_LEVEL = "Continue to level {0}";
        const string BONUS_LEVEL_BUTTON_KEY = "Bonus_Level";
        const string SKIP_LEVEL_BUTTON_KEY = "Skip_Level";
        const string BONUS_LEVEL_NEXT = "Level {0}";
        /// <summary>
        /// The settings button is shown only from this current level on: at level 15 it stays
        /// hidden, at level 16 it appears.
        /// </summary>
        const int SETTINGS_BUTTON_SURFACE_LEVEL = 16;
        private const string COUNTDOWN_EXPERIMENT = "auto_play";
        const string EXP_NAME = "map_on_outro";
        
        private const string COOLDOWN_RUNTIME_VALUE_VAR_1 = "bct";
        private const string COOLDOWN_RUNTIME_VALUE_VAR_2 = "ctv2";
      
        private const string COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_1 = "3:3";
        private const string COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_2 = "5:3";
        /// <summary>
        /// Used for both countdown entries when the runtime list comes back with fewer than two
        /// values.
        /// </summary>
        private const int DEFAULT_COOLDOWN_TIME = 4;

        [SerializeField] WELRERENText dailyChallengeText;
        [SerializeField] ImageTextButtonController primaryButton;
        [SerializeField] ImageTextButtonController secondaryButton;
        [SerializeField] ImageTextButtonController tertiaryButton;
        [SerializeField] ImageTextButtonController dailyChallengeButton;
        [SerializeField] WELRERENButton settingsButton;
        [SerializeField] GameObject progressBar;
        [SerializeField] ButtonCountDownHandler primaryButtonCountDownHandler;
        [SerializeField] ButtonCountDownHandler secondaryButtonCountDownHandler;
        [SerializeField] GameObject noInternetJewel;

        bool _levelWon;
        LevelCompletePopup _levelCompletePopup;
        OutroModes _outroMode;
        GameOverMode _gameOverMode;
        GameplayModes _gameplayMode;
        int _currentLevel;
        LevelManager _levelManager;
        IAudioPlayerFacade _audioPlayerFacade;
        LevelCompleteReviveHandlerVariant1 _levelCompleteReviveViewHandler;
        CommonPrefabAssetProvider _commonPrefabAssetProvider;
        int _expVar;
        SignalBus.SignalBus _signalBus;
        GameModeManager _gameModeManager;
        DailyChallengeUtilities _dailyChallengeUtilities;
        GameObject _adBanner;
        CountDownTimer _countDownTimer;
        /// <summary>
        /// TAP by default; a countdown sets AUTO just before it fires the button's click, so the
        /// click tracking reports "auto" instead of "tap".
        /// </summary>
        ButtonTapMode _buttonTapMode;
        /// <summary>
        /// Read from the popup once in Initialize; it selects the revive layout, the outro sound
        /// and which button gets the loss countdown.
        /// </summary>
        bool _reviveStatus;
        /// <summary>
        /// Becomes true once the daily challenge button has been shown; connectivity changes
        /// refresh the button only after that, and download callbacks are only unregistered after
        /// that.
        /// </summary>
        bool _shouldShowDailyChallengeButton;
        bool _dailyChallengeRequiresDownload;
        bool _dailyChallengeInteractableStatus;
        string _packPuzzleId;
        /// <summary>
        /// Set on the first Retry or Revive tap to ignore further taps on either; cleared only when
        /// the revive handler reports a failed revive.
        /// </summary>
        bool _isRetryOrReviveDone;
        /// <summary>
        /// -1 means no week is registered with the content downloader; any other value is the group
        /// registered for download completion.
        /// </summary>
        int _dailyChallengeWeekToDownload = -1;
        
        public void Initialize(LevelCompletePopup levelCompletePopup, bool levelWon, int currentLevel, OutroModes outroModes, GameOverMode gameOverMode, GameplayModes gameplayModes)
        {
            _buttonTapMode = ButtonTapMode.TAP;
            // Subscribed before anything else so a connectivity change can refresh the daily
            // challenge button; Dispose removes this handler.
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChangedListener;
            LevelCompleteDependencies();

            _currentLevel = currentLevel;
            _outroMode = outroModes;
            _levelWon = levelWon;
            _gameOverMode = gameOverMode;
            _gameplayMode = gameplayModes;
            _levelCompletePopup = levelCompletePopup;
            // A new revive handler is built for every outro, won or lost, because Dispose, the
            // failure handler and the free-revive checks use it unconditionally.
            _levelCompleteReviveViewHandler = new LevelCompleteReviveHandlerVariant1();
            _expVar = ExperimentWrapper.Instance.GetChosenVariant(EXP_NAME);
            settingsButton.gameObject.SetActive(value: false);
            if (!_levelWon)
            {
                // On a loss the handler is initialised here; when revive is available,
                // SetupPopupButtons initialises it again after attaching the availability
                // listener, so any availability change raised during that call reaches
                // OnReviveStateChanged.
                _levelCompleteReviveViewHandler.Initialise(_gameOverMode, _levelCompletePopup, _gameplayMode, _levelWon);
            }

            // Read after the revive handler is set up, because SetupPopupButtons and
            // PlayLevelOutroAudio below both branch on it.
            _reviveStatus = _levelCompletePopup.GetReviveStatus();
            _levelCompleteReviveViewHandler.OnReviveFailed += OnReviveFailed;
           
            // All three buttons start deactivated; SetupPopupButtons and OnReviveStateChanged
            // switch on only the ones the outcome needs.
            primaryButton.SetButtonActivated(isActive: false);
            
            secondaryButton.SetButtonActivated(isActive: false);
            tertiaryButton.SetButtonActivated(isActive: false);
           
            _packPuzzleId = TrackingUtils.GetPackPuzzleId();
            // SetupPopupButtons is async void, so it runs up to its first await and then returns;
            // the audio and settings calls below can run before the daily challenge button has
            // been decided.
            SetupPopupButtons();
            PlayLevelOutroAudio();
            HandleSettingsButtonInteraction(isInteractable: false);
        }

        void LevelCompleteDependencies()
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
            StartCoroutine(ButtonAnimationCoroutine());
            HandleSettingsButtonSurfacing();
        }

        /// <summary>
        /// Chooses the entrance animation from the outcome; on a win the branches are tested in
        /// order, so the daily challenge case wins over chapter complete, which wins over replay,
        /// with the first-clear animation as the fallback that also covers replaying the
        /// end-of-content level.
        /// </summary>
        IEnumerator ButtonAnimationCoroutine()
        {
            if (_levelWon)
            {
                // Same conditions as TryShowDailyChallengeButtonOnOutro: the experiment variant is
                // not 0, normal gameplay, enough levels cleared, today's challenge not done and no
                // bonus level offered.
                if (ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0
                    && _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay
                    && _levelManager.GetTotalLevelsCleared() >= _dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing(false)
                    && !_levelManager.GetIsTodaysDailyChallengeCompleted()
                    && !_levelCompletePopup.IsLevelEligibleToSurfaceBonusLevel())
                {
                    LevelClearedShowDailyChallengeButton(_dailyChallengeInteractableStatus);
                }
                else if (_outroMode == OutroModes.ChapterComplete && _levelManager.IsFirstClearForLevel(_currentLevel)
                    && _levelManager.GetEndOfContentLevel() != _currentLevel && _expVar == 0)
                {
                    // Waiting here keeps this coroutine running until the secondary button has
                    // entered, so StopAllCoroutines in Dispose can still cancel that entrance.
                    yield return StartCoroutine(ChapterCompleteButtonAnimation());
                }
                else if (!_levelManager.IsFirstClearForLevel(_currentLevel) && (_levelManager.GetEndOfContentLevel() != _currentLevel))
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

        void LevelClearedShowDailyChallengeButton(bool secondaryButtonInteraction)
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
            });
            secondaryButton.PlayTweenSequence("In");
        }

        void HandleSettingsButtonSurfacing()
        {
            settingsButton.gameObject.SetActive(_levelManager.GetCurrentLevel() >= SETTINGS_BUTTON_SURFACE_LEVEL);
        }

        public void HandleSettingsButtonInteraction(bool isInteractable)
        {
            if (settingsButton == null)
            {
                return;
            }
            settingsButton.interactable = isInteractable;
        }

        void LevelClearedFirstTimeButtonAnimation()
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
                TrackingUtils.SendDebugTracking("primary_button");
            });
        }

        void LevelClearedOnReplayButtonAnimation()
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
                TrackingUtils.SendDebugTracking("primary_button");
                secondaryButton.PlayTweenSequence("In");
            });
        }

        /// <summary>
        /// A usable revive (known revive status with internet, or a free revive) and a daily
        /// challenge loss without revive both ripple the primary button; every other loss moves the
        /// ripple to the secondary button after it enters.
        /// </summary>
        void LevelLostButtonAnimation()
        {
            if ((_reviveStatus && ConnectionWrapper.IsInternetConnected())
                || _levelCompleteReviveViewHandler.IsFreeReviveAvailable())
            {
                primaryButton.PlayTweenSequence("In", () =>
                {
                    primaryButton.PlayTweenSequence("Ripple");
                    TrackingUtils.SendDebugTracking("primary_button");
                    secondaryButton.PlayTweenSequence("In");
                });
            }
            else if(!_reviveStatus && _gameplayMode == GameplayModes.DailyChallenge)
            {
                primaryButton.PlayTweenSequence("In", () =>
                {
                    primaryButton.PlayTweenSequence("Ripple");
                    TrackingUtils.SendDebugTracking("primary_button");
                    secondaryButton.PlayTweenSequence("In");
                });
            }
            else
            {
                primaryButton.PlayTweenSequence("In", () =>
                {
                    TrackingUtils.SendDebugTracking("primary_button");                   
                    secondaryButton.PlayTweenSequence("In", () =>
                    {
                        secondaryButton.PlayTweenSequence("Ripple");
                    });
                });
            }

            // Bonus-level losses also bring in the tertiary button, independently of the primary
            // and secondary sequences above.
            if (_gameplayMode == GameplayModes.BonusLevel) tertiaryButton.PlayTweenSequence("In");
        }

        IEnumerator ChapterCompleteButtonAnimation()
        {
            primaryButton.PlayTweenSequence("In", () =>
            {
                primaryButton.PlayTweenSequence("Ripple");
                TrackingUtils.SendDebugTracking("primary_button");
            });

            // The secondary button enters two seconds after the primary button's entrance is
            // started.
            yield return new WaitForSeconds(2f);
            if (secondaryButton == null)
            {
                TrackingUtils.SendDebugTracking("secondary_button", "fail");
            }

            secondaryButton.PlayTweenSequence("In");
        }

        /// <summary>
        /// Async void, called from OnReviveStateChanged; the banner prefab is loaded under the
        /// primary button's mid holder only once, and later calls reuse it and only update its
        /// text.
        /// </summary>
        async void AddAdsBanner()
        {
            if (_adBanner == null)
            {
                _adBanner = await _commonPrefabAssetProvider.GetPrefab(
                "Assets/Prefab/AdBanner.prefab",
                primaryButton.GetMidHolder
            );
            }
            
            // When a free revive is available the banner text is set to FREE; otherwise it keeps
            // whatever the prefab shows.
            if (_levelCompleteReviveViewHandler.IsFreeReviveAvailable())
            {
                _adBanner.GetComponent<BannerController>().SetBannerText("FREE");
            }
        }

        /// <summary>
        /// Only buttons whose GameObject is active play their Out sequence, so deactivated buttons
        /// are not animated.
        /// </summary>
        public void PlayButtonPanelOut()
        {
            settingsButton.gameObject.SetActive(false);

            if (primaryButton.gameObject.activeSelf)
            {
                primaryButton.PlayTweenSequence("Out");
           }

            if (secondaryButton.gameObject.activeSelf)
            {
               
                secondaryButton.PlayTweenSequence("Out");
            }

            if (tertiaryButton.gameObject.activeSelf)
            {
                tertiaryButton.PlayTweenSequence("Out");
            }
        }

        /// <summary>
        /// Label for the primary button after a win: a tutorial outro shows the latest level, e.g.
        /// latest level 5 gives "LEVEL 5"; clearing the end-of-content level gives HOME; anything
        /// else gives NEXT LEVEL.
        /// </summary>
        string GetButton1TextOnWin()
        {
            if (_outroMode == OutroModes.Tutorial)
            {
                return string.Format(TUTORIAL_NEXT_LABLE_TEXT, _levelManager.GetLatestLevel());
            }
            else if (_levelManager.GetEndOfContentLevel() == _currentLevel)
            {
                return MAP_BUTTON_LABEL;
            }

            return NEXT_BUTTON_LABEL;
        }

        async void SetupPopupButtons()
        {
            if (_levelWon)
            {
                // A daily challenge win gets no primary button; the daily challenge button or the
                // secondary map button set below fill the panel instead.
                if(_gameplayMode != GameplayModes.DailyChallenge)
                {
                    ActivatePrimaryButton();
                }
                
                // Connectivity is sampled once here; later changes go through
                // OnInternetConnectivityChangedListener.
                bool isDailyChallengeButtonActivated = await TryShowDailyChallengeButtonOnOutro(ConnectionWrapper.IsInternetConnected());
                dailyChallengeButton.SetButtonActivated(isDailyChallengeButtonActivated);

                if (isDailyChallengeButtonActivated)
                {
                    dailyChallengeButton.PlayTweenSequence("In");
                }

                // If a daily challenge win cannot surface the daily challenge button, a 500-wide
                // secondary map button is the way out of the outro.
                if (!isDailyChallengeButtonActivated && _gameplayMode == GameplayModes.DailyChallenge)
                {
                    secondaryButton.SetButtonActivated(isActive: true);
                    secondaryButton.SetButtonState(ButtonState.Active, "Map_Blue");
                    secondaryButton.SetButtonWidth(500);
                }
            }
            else
            {
                // With revive available the revive handler decides the button states through
                // OnReviveStateChanged; without it the primary button becomes a plain retry.
                if (_reviveStatus)
                {
                    _levelCompleteReviveViewHandler.OnReviveAvailabilityChange += OnReviveStateChanged;
                    _levelCompleteReviveViewHandler.Initialise(_gameOverMode, _levelCompletePopup, _gameplayMode, _levelWon);
                }
                else
                {
                    primaryButton.SetButtonActivated(isActive: true);
                    primaryButton.SetButtonState(ButtonState.Active, "Retry_Green");
                    if (_gameplayMode == GameplayModes.DailyChallenge)
                    {

                        // A daily challenge loss without revive adds a wide continue button whose
                        // label names the latest normal level, e.g. latest normal level 42 gives
                        // "Continue to level 42".
                        secondaryButton.SetButtonActivated(isActive: true);
                        secondaryButton.SetButtonWidth(714);
                        secondaryButton.SetButtonState(ButtonState.Active, "ContinueToLvl");
                        secondaryButton.SetButtonLabel(string.Format(CONTINUE_TO_NORMAL_LEVEL, _levelManager.GetLatestLevelForNormalChallenge()));
                    }
                }
               // On a loss the daily challenge button is always off.
               dailyChallengeButton.SetButtonActivated(isActive: false);
                if (_gameplayMode == GameplayModes.BonusLevel)
                {
                    tertiaryButton.SetButtonActivated(isActive: true);
                    tertiaryButton.SetButtonState(ButtonState.Active, SKIP_LEVEL_BUTTON_KEY);
                }
            }
        }

        void ActivatePrimaryButton()
        {
            primaryButton.SetButtonActivated(isActive: true);

            // Finishing a bonus level switches the game mode back to normal as soon as the button
            // is configured, not on tap, and the label points to the latest normal level.
            if (_gameplayMode == GameplayModes.BonusLevel)
            {
                _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
                primaryButton.SetButtonState(ButtonState.Active, "Bonus_Level_Next");
                primaryButton.SetButtonLabel(string.Format(BONUS_LEVEL_NEXT, _levelManager.GetLatestLevel()));
                SendPrimaryButtonViewTracking("next");
            }
            else
            {
                // A level eligible for the bonus level replaces the next/map button with the bonus
                // level button.
                if (_levelCompletePopup.IsLevelEligibleToSurfaceBonusLevel())
                {
                    SendPrimaryButtonViewTracking("bonus_level");
                    primaryButton.SetButtonState(ButtonState.Active, BONUS_LEVEL_BUTTON_KEY);
                }
                else
                {
                    string button1Content = GetButton1TextOnWin();
                    // The end-of-content level gets the map state and tracking; other levels get
                    // next.
                    primaryButton.SetButtonState(ButtonState.Active, _levelManager.GetEndOfContentLevel() == _currentLevel ? "Map_Green" : "Next");
                    primaryButton.SetButtonLabel(button1Content);
                    SendPrimaryButtonViewTracking(_levelManager.GetEndOfContentLevel() == _currentLevel ? "map" : "next");
                }
            }
        }

        public void OnClickNormalChallenge()
        {
            // All DOTween tweens are killed before leaving, so panel animations do not keep
            // running into the next screen.
            DOTween.KillAll();
            // The signal value true is sent on every button that leaves the outro for another
            // screen.
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("daily_challenge", GameplayModes.NormalGamePlay);
            SendClickTracking(Constants.TRACK_CONTINUE, TrackingUtils.GetDailyChallengeStatus());
        }

        /// <summary>
        /// Arms an auto-tap countdown from two runtime values: index 0 is used after a win, index 1
        /// after a loss. For example, with values [5, 0] a win counts 5 on the primary button and a
        /// loss arms nothing, since a value of 0 or less skips the countdown. A list with fewer
        /// than two entries is replaced by [4, 4].
        /// </summary>
        public void StartCountDownSequence()
        {
            List<int> runtimeValues = GetRuntimeValueForOutroCountDown();
            if (runtimeValues.Count < 2)
            {
                Debug.LogError("Runtime Value is not received properly");
                runtimeValues.Clear();
                for (var i = 0; i < 2; i++)
                {
                    runtimeValues.Add(DEFAULT_COOLDOWN_TIME);
                }
            }

            if (_levelWon)
            {
                if (runtimeValues[0] > 0)
                {
                    InitialisePrimaryButtonCountdown(runtimeValues[0]);
                }
            }
            else if (_reviveStatus)
            {
                if (runtimeValues[1] > 0)
                {
                    InitialiseSecondaryButtonCountdown(runtimeValues[1]);
                }
            }
            else if (runtimeValues[1] > 0)
            {
                InitialisePrimaryButtonCountdown(runtimeValues[1]);
            }
        }

        /// <summary>
        /// Variant 2 of the countdown experiment reads its own key and default pair; variant 1,
        /// variant 0 and any unknown variant share the variant 1 pair.
        /// </summary>
        List<int> GetRuntimeValueForOutroCountDown()
        {
            int chosenVariant = ExperimentWrapper.Instance.GetChosenVariant(COUNTDOWN_EXPERIMENT);
            List<int> durations;
            switch (chosenVariant)
            {
                case 1:
                    durations = RuntimeWrapper.GetRuntimeAsList<int>(COOLDOWN_RUNTIME_VALUE_VAR_1, COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_1);
                    break;
                case 2:
                    durations = RuntimeWrapper.GetRuntimeAsList<int>(COOLDOWN_RUNTIME_VALUE_VAR_2, COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_2);
                    break;
                case 0:
                default:
                    durations = RuntimeWrapper.GetRuntimeAsList<int>(COOLDOWN_RUNTIME_VALUE_VAR_1, COOLDOWN_DEFAULT_RUNTIME_VALUE_VAR_1);
                    break;
            }
           
            return durations;
        }

        private void InitialisePrimaryButtonCountdown(int cooldownTime)
        {
            // When the countdown ends it marks the tap mode as AUTO first, so the click handler
            // that OnClick triggers tracks the click as automatic.
            primaryButtonCountDownHandler.Initialise(()=> { _buttonTapMode = ButtonTapMode.AUTO; primaryButton.OnClick(); },cooldownTime);
        }

        private void InitialiseSecondaryButtonCountdown(int cooldownTime)
        {
            secondaryButtonCountDownHandler.Initialise(()=> { _buttonTapMode = ButtonTapMode.AUTO; secondaryButton.OnClick(); }, cooldownTime);
        }

        /// <summary>
        /// Returns true whenever the daily challenge button is shown, whether active or
        /// deactivated, and false for bonus levels or when the surfacing conditions fail. It is
        /// called again on connectivity changes after a first true result, re-checking the download
        /// need and the active or deactivated state each time.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> TryShowDailyChallengeButtonOnOutro(bool connected)
        {
            if (_gameplayMode == GameplayModes.BonusLevel) 
            {
                return false;
            }
            
            int levelNoForDailyChallengeSurfacing = _dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing(false);
            int totalLevelsCleared = _levelManager.GetTotalLevelsCleared();

            if (ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0
                && _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay
                && (totalLevelsCleared >= levelNoForDailyChallengeSurfacing)
                && !_levelManager.GetIsTodaysDailyChallengeCompleted()
                && !_levelCompletePopup.IsLevelEligibleToSurfaceBonusLevel())
            {
                dailyChallengeButton.SetButtonActivated(isActive: true);
                // Set before the await below, so ButtonAnimationCoroutine sees true only if it
                // runs after this point.
                _dailyChallengeInteractableStatus = true;
                dailyChallengeText.gameObject.SetActive(true);

                var dailyChallengeContentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
                var latestGroup = _levelManager.GetLatestGroupForDailyChallenge();
                // The first real await in SetupPopupButtons; Initialize has already returned by
                // the time this completes unless the result is immediate.
                _dailyChallengeRequiresDownload = await dailyChallengeContentDownloader.DoesContentRequireDownload(latestGroup);

                // The button is deactivated when offline, or when the daily challenge was never
                // opened and is not unlocked yet; the no-internet jewel shows only in the offline
                // case.
                if (!connected || (_dailyChallengeUtilities.GetDailyChallengeFirstOpened() == 0 && !_dailyChallengeUtilities.IsDailyChallengeUnlocked()))
                {
                    noInternetJewel.SetActive(!connected);
                    dailyChallengeButton.SetButtonState(ButtonState.Deactivated, "DC_Deactivated");
                    // The unlock hint is written only when online; offline, the text keeps
                    // whatever it showed before.
                    if (connected)
                    {
                        dailyChallengeText.text = string.Format(DAILY_CHALLENGE_UNLOCK_LEVEL, _dailyChallengeUtilities.GetDailyChallengeUnlockLevel());
                    }
                }
                else
                {
                    noInternetJewel.SetActive(false);
                    dailyChallengeButton.SetButtonState(ButtonState.Active, "DC_Active");
                    // When the week's content still needs downloading, completion is registered
                    // and the group remembered so the registration can be removed later.
                    if (_dailyChallengeRequiresDownload)
                    {
                        dailyChallengeContentDownloader.RegisterForWeekContentDownload(latestGroup, OnDailyChallengeContentDownloadComplete);
                        _dailyChallengeWeekToDownload = latestGroup;
                    }

                    // The timer text on the same object counts down to the end-of-day timestamp.
                    SetupCountdownTimer();
                }
                
                _shouldShowDailyChallengeButton = true;
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fires when the registered week's content finishes downloading; it only removes the
        /// registration.
        /// </summary>
        void OnDailyChallengeContentDownloadComplete(object key)
        {
            UnregisterDailyChallengeCallbacks();
        }

        /// <summary>
        /// Also called from Dispose; the two guards make it do nothing unless the button was shown
        /// and a download was pending, and the flag is cleared first so a second call returns
        /// early.
        /// </summary>
        void UnregisterDailyChallengeCallbacks()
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

            var dailyChallengeContentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
            // -1 means nothing was registered; after unregistering the field goes back to -1.
            if (_dailyChallengeWeekToDownload != -1)
            {
                dailyChallengeContentDownloader.UnregisterForWeekContentDownload(_dailyChallengeWeekToDownload, OnDailyChallengeContentDownloadComplete);
                _dailyChallengeWeekToDownload = -1;
            }
        }

        /// <summary>
        /// Async void, because it is an event handler on ConnectionWrapper; Dispose unsubscribes
        /// it.
        /// </summary>
        async void OnInternetConnectivityChangedListener(bool connected)
        {
            await ShowDailyChallengeOnOutro(connected);
        }

        async System.Threading.Tasks.Task ShowDailyChallengeOnOutro(bool connected)
        {
            // Refreshes only a daily challenge button that was already surfaced, so a connection
            // change never adds the button to an outro that did not show it.
            if(_shouldShowDailyChallengeButton)
            {
                await TryShowDailyChallengeButtonOnOutro(connected);
            }
        }
        void SetupCountdownTimer()
        {
            // The CountDownTimer component is expected on the daily challenge text object; it is
            // stored so Dispose can stop it.
            _countDownTimer = dailyChallengeText.gameObject.GetComponent<CountDownTimer>();
            string timerText = "Ends in: {0}";
            CountDownTimerCore core = new CountDownTimerCore(PSUtil.GetEODTimestamp());
            _countDownTimer.StartCountDown(core, timerText, "", true);
        }

        public void OnClickDailyChallenge()
        {
            DOTween.KillAll();
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
            // Inside the daily challenge mode the player returns to the daily challenge screen;
            // from other modes the direct daily challenge flow is opened.
            if (_gameplayMode == GameplayModes.DailyChallenge)
            {
                PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>("outro");
            }
            else
            {
                _dailyChallengeUtilities.OpenDailyChallengeDirectFlow("outro");
            }

            SendClickTracking("daily_challenge", TrackingUtils.GetDailyChallengeStatus());
        }

        private void PlayLevelOutroAudio()
        {
            // Revive availability takes precedence: a losing outro with revive plays the
            // retry-loss sound instead of the plain loss sound.
            if (_reviveStatus)
            {
                _audioPlayerFacade.PlayOneShot("game_lose_retry", AudioMixerType.SFX);
                return;
            }
            _audioPlayerFacade.PlayOneShot(_levelWon ? "game_win" : "game_lose", AudioMixerType.SFX);
        }

        /// <summary>
        /// Called by the revive handler whenever revive availability changes; it activates both
        /// buttons and refreshes the banner on each call.
        /// </summary>
        private void OnReviveStateChanged(bool isAdsAvailable, string buttonLabel, bool isFree)
        {
            primaryButton.SetButtonActivated(isActive: true);
            AddAdsBanner();
            // Revive is active when it is free or an ad can be shown; otherwise the button stays
            // visible but deactivated, with the handler's label.
            if (isFree || isAdsAvailable)
            {
                primaryButton.SetButtonState(ButtonState.Active, "Revive_Active");
            }
            else
            {
                primaryButton.SetButtonState(ButtonState.Deactivated, "Revive_Deactivated");
            }
            primaryButton.SetButtonLabel(buttonLabel);

            secondaryButton.SetButtonActivated(isActive: true);
            secondaryButton.SetButtonWidth(500);
            
            // The retry state key is Retry_Blue while revive is usable and Retry_Green when it is
            // not.
            if (isAdsAvailable || isFree)
            {
                secondaryButton.SetButtonState(ButtonState.Active, "Retry_Blue");
            }
            else
            {
                secondaryButton.SetButtonState(ButtonState.Active, "Retry_Green");
            }
        }


        public void OnClickMap()
        {
            DOTween.KillAll();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(isAnimationOnGoing: true));

            // AUTO is set only by a countdown callback, so a manual tap always tracks as "tap".
            var tapMode = _buttonTapMode.Equals(ButtonTapMode.AUTO) ? "auto" : "tap";

            SendClickTracking("map", tapMode);

            // The origin passed with GameQuit distinguishes a chapter-complete outro from an
            // ordinary level outro.
            string origin = _outroMode != OutroModes.ChapterComplete ? "level_outro" : "chapter_complete";

            // CheckHide runs before the state machine event in Map, Retry and Next.
            _levelCompletePopup.CheckHide();
            _levelCompletePopup.RaiseGamePlayStateMachineEvent(Transitions.GameQuit, origin);
        }

        public void OnClickRevive()
        {
            // The shared flag also blocks Retry; only OnReviveFailed clears it, so after a
            // successful revive both buttons stay inert.
            if (_isRetryOrReviveDone) return;
            _isRetryOrReviveDone = true;
            _levelCompleteReviveViewHandler.OnClickRevive();
        }
        
        /// <summary>
        /// Re-enables Retry and Revive after a failed revive, so the player can try either again.
        /// </summary>
        private void OnReviveFailed()
        {
            _isRetryOrReviveDone = false;
        }

        public void OnClickRetry()
        {
            if (_isRetryOrReviveDone) return;
            _isRetryOrReviveDone = true;
            DOTween.KillAll();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(isAnimationOnGoing: true));

            var tapMode = _buttonTapMode.Equals(ButtonTapMode.AUTO) ? "auto" : "tap";

            SendClickTracking("retry", tapMode);
            // The puzzle tracking adds the current count of play-area tiles as its last value.
            SendClickTrackingForPuzzle("retry");

            _levelCompletePopup.CheckHide();
            _levelCompletePopup.RaiseGamePlayStateMachineEvent(Transitions.RetryLevel, "level_outro");
        }
        
        public void OnClickNext()
        {
            // Next switches back to normal gameplay before leaving and, unlike Retry, has no
            // double-tap guard.
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            DOTween.KillAll();
            _signalBus.Fire(new SignalOnAnimationsStartComplete(isAnimationOnGoing: true));

            var tapMode = _buttonTapMode.Equals(ButtonTapMode.AUTO) ? "auto" : "tap";
            SendClickTracking("next", tapMode);

            _levelCompletePopup.CheckHide();
            _levelCompletePopup.RaiseGamePlayStateMachineEvent(Transitions.NextLevel, "level_outro");
        }
        
        public void OnClickBonusLevel()
        {
            SendClickTracking("bonus_level", "bonus_level");
           _gameModeManager.ChangeGameMode(GameplayModes.BonusLevel);
            // Bonus, skip and next-from-bonus all select the latest level index before opening the
            // gameplay screen, each with its own origin string and target mode.
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("outro", GameplayModes.BonusLevel);
        }

        public void OnClickSkip()
        {
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "skip", "outro");
            SendClickTracking("skip", "");
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("bonus_skip", GameplayModes.NormalGamePlay);
        }

        public void OpenLatestLevelInBonusLevel()
        {
            SendClickTracking("next", "");
            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("bonus_level_outro", GameplayModes.NormalGamePlay);
        }

        /// <summary>
        /// Dialog click tracking: the outro kind from GetTrackForOutro, the clicked action, clear
        /// or fail from the outcome, and an optional extra value such as the tap mode.
        /// </summary>
        void SendClickTracking(string trackF, string trackS = "")
        {
            // Uses the pack and puzzle id captured in Initialize, while
            // SendPrimaryButtonViewTracking reads it fresh each time.
            Track.TrackCounter("dialog",  _packPuzzleId, TrackingUtils.GetSeedIdAttemptNumber(), GetTrackForOutro(), trackF, _levelWon ? "clear" : "fail", trackS);
        }
        
        void SendClickTrackingForPuzzle(string trackO)
        {
            TileRegistry tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), _packPuzzleId, TrackingUtils.GetSeedIdAttemptNumber(), trackO, "", "", tileRegistry.GetPlayAreaTiles().Count.ToString());
        }
        
        void SendPrimaryButtonViewTracking(string trackG)
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "outro_primary_button", "view", _levelWon ? "clear" : "fail", trackG);
        }

        /// <summary>
        /// Daily challenge outros track as dp_outro, bonus levels as bonus_level_outro, and every
        /// other mode as outro.
        /// </summary>
        string GetTrackForOutro()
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
        /// Undoes what Initialize and the later setup created: event handlers, the pending download
        /// registration, both button countdowns, the end-of-day timer, running coroutines, the
        /// loaded banner and the revive handler.
        /// </summary>
        public void Dispose()
        {
            _levelCompleteReviveViewHandler.OnReviveFailed -= OnReviveFailed;
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChangedListener;
            UnregisterDailyChallengeCallbacks();
            primaryButtonCountDownHandler.Dispose();
            secondaryButtonCountDownHandler.Dispose();
            if (_countDownTimer != null)
            {
                _countDownTimer.Dispose();
            }
            StopAllCoroutines();
            
            // The banner is handed back to the asset provider it came from and the field cleared
            // below, so AddAdsBanner would load a new one.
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
        }

        /// <summary>
        /// The progress bar is hidden for daily challenge and bonus levels; in other modes it shows
        /// unless the level was lost with a leaderboard star available, or the current level is a
        /// replay.
        /// </summary>
        public void HandleComponentsVisibility()
        {
            var mode = _gameplayMode;

            if (mode == GameplayModes.DailyChallenge || mode == GameplayModes.BonusLevel)
            {
                progressBar.SetActive(false);
              }
            else
            {
                progressBar.SetActive(true);
                if ((!_levelWon && _levelCompletePopup.CanShowLeaderboardStar()) || _levelManager.IsLevelReplayed(_levelManager.GetCurrentLevel()))
                {
                    progressBar.SetActive(false);
                }
            }
        }
    }
}
