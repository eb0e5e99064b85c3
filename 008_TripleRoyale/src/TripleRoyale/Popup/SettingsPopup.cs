/*
 * Runs the settings popup, which lays itself out differently over gameplay than over other
 * screens. It ties the sound, music and haptic toggles to stored preferences and sends button
 * presses to tracking, interstitial ads, screen transitions or the account login. Initialize reads
 * the open parameters, fetches shared services, picks the layout and pauses the countdown timer,
 * and the CheckHide override fires the matching resume. Audio assets are preloaded under a handle
 * that Dispose releases once the outro sequence finishes. Replay, map and daily challenge actions
 * track first, then try an interstitial ad and continue in one callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ads;
using Core;
using Data.Persistence;
using Data.Persistence.PersistenceManagers;
using ObsaRio.AssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using WellaLor;
using common_infra.Unity.UI.ScreenManager.Engine;
using Signals;
using static Signals.LevelOutroSignal;
using static Signals.SignalAudio;
using SignalBus;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge;
using TripleRoyale.GameBoard;
using TripleRoyale.Popup.RewardView;
using UnityEngine;
using UnityEngine.Events;
using Extensions.UnityEventExtensions;
using Managers;
using WELREREN;
using TMPro;
using UnityEngine.UI;
using Ads.AdmonAds.InterstitialAds;
using Transitions = TripleRoyale.GameBoard.Transitions;

namespace TripleRoyale.Popup
{
    public class SettingsPopup : PopupScreen
    {
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private WELRERENButton closeButton;
        [SerializeField] private RectTransform popupBackground;
        [SerializeField] private ImageTextButtonController tutorialButton;
        [SerializeField] private ImageTextButtonController facebookButton;
        [SerializeField] private ImageTextButtonController button1GamePlayScreen;
        [SerializeField] private ImageTextButtonController button2GamePlayScreen;
        [SerializeField] private GameObject howToPlayButtonHolder;
        [SerializeField] private WELRERENToggle sfxToggle;
        [SerializeField] private WELRERENToggle musicToggle;
        [SerializeField] private WELRERENToggle hapticToggle;
        [SerializeField] private GameObject gamePlayScreenButtonHolder;
        [SerializeField] private GameObject progressionScreenButtonHolder;
        [SerializeField] private GameObject loggedInVisual;
        [SerializeField] private GameObject notLoggedInVisual;

        [SerializeField] private WELRERENText versionText;
        [SerializeField] private WELRERENText trackingIDText;
        [SerializeField] private WELRERENText logInStatusText;

        private GameStateManager _gameStateManager;
        /// <summary>
        /// Set only from the first open parameter. It chooses the tracking source and, together
        /// with the parent screen, whether closing unpauses gameplay.
        /// </summary>
        private SettingsMode _settingsMode;
        private string _trackSource;
        private SignalBus.SignalBus _signalBus;
        private IAssetProvider _assetProvider;
        private IAudioPlayerFacade _audioPlayerFacade;
        /// <summary>
        /// Filled in by the preload callback and stays 0 until that callback runs; Dispose passes
        /// whatever value it holds at that moment.
        /// </summary>
        private int _releaseHandle;
        /// <summary>
        /// Optional second open parameter, sent as a string in the replay and quit counters.
        /// </summary>
        private int _playAreaTilesCount;
        /// <summary>
        /// Optional third open parameter, copied into S of the dialog tracking.
        /// </summary>
        private string _trackS;
        private const string SETTINGS_POPUP_ASSETS = "settings_popup";

        private const string EMAIL_ISSUE = "WTS";
        private const string EMAIL_SUBJECT = "Need some help on Tile Match";

        private const string SYNC_IN_PROGRESS = "Logging in.";
        private const string SYNC_SUCCESS_TEXT = "Logged in with Facebook";
        private const string SYNC_FAILED_TEXT = "Log In Failed.";
        private const string NO_INTERNET_FAILED_SUB_HEADER_TEXT = "Please connect to Internet.";

        /// <summary>
        /// Background heights for the two layouts chosen in Initialize. The gameplay height is set
        /// together with showing the how-to-play and gameplay button holders.
        /// </summary>
        private const int SETTINGS_POPUP_HEIGHT_GAMEPLAY_SCREEN = 1265;
        private const int SETTINGS_POPUP_HEIGHT_HOME_SCREEN = 1111;

        private GameAdsManager _gameAdsManager;

        /// <summary>
        /// Assigned only in the gameplay layout branch, which is also the only place that calls
        /// SpawnAdTagInButton, so it is set before it is used.
        /// </summary>
        private CommonPrefabAssetProvider _commonPrefabAssetProvider;

        public override BaseScreen Initialize(params object[] parameters)
        {
            // Parameters are positional: [0] a SettingsMode, [1] an int tile count, [2] a string
            // for tracking. Casting a value of another type throws. For example, (Gameplay, 42)
            // sets the mode and the tile count and leaves _trackS null.
            if (parameters.Length != 0)
            {
                _settingsMode = (SettingsMode)parameters[0];
                _trackSource = GetTrackingSource();

                // An empty source comes from the default branch of GetTrackingSource, which means
                // the mode has no mapping.
                if (string.IsNullOrEmpty(_trackSource))
                {
                    Debug.LogError("WARNING : Tracking source not set properly. Check SettingsMode.");
                }
            }
            else
            {
                Debug.LogError("WARNING : PLEASE SEND THE POPUP OPEN SOURCE");
            }

            if (parameters.Length > 1)
            {
                _playAreaTilesCount = (int)parameters[1];
            }

            if (parameters.Length > 2)
            {
                _trackS = (string)parameters[2];
            }

            // Services are fetched on every open, before the layout code below uses
            // _gameAdsManager.
            _gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();

            // The layout follows the screen on top of the stack, not _settingsMode. A popup opened
            // in Gameplay mode over another screen therefore still gets the home layout.
            if (PSScreenManager.GetTopMostTweenedScreen() is GameplayScreen)
            {
                _commonPrefabAssetProvider = DependencyProvider.GetInstanceAsSingle<CommonPrefabAssetProvider>();
                popupBackground.sizeDelta = new Vector2(popupBackground.sizeDelta.x, SETTINGS_POPUP_HEIGHT_GAMEPLAY_SCREEN);
                howToPlayButtonHolder.SetActive(true);
                gamePlayScreenButtonHolder.SetActive(true);
                progressionScreenButtonHolder.SetActive(false);

                // Button 1 becomes Replay only when the source equals the value that Gameplay mode
                // maps to. Otherwise button 1 is Home and button 2 is Tutorial.
                if (_trackSource == TrackingUtils.GetPuzzleKingdomTracking())
                {
                    button1GamePlayScreen.SetButtonState(ButtonState.Active, "Replay");
                    SpawnAdTagInButton(button1GamePlayScreen.GetMidHolder, InterstitialAdsTransition.Replay);

                    // Button 2 is set only for the sources checked here; for any other source this
                    // method leaves it unset.
                    if (_trackSource == "puzzle" || _trackSource == "bonus_level")
                    {
                        button2GamePlayScreen.SetButtonState(ButtonState.Active, "Home");
                        SpawnAdTagInButton(button2GamePlayScreen.GetMidHolder, InterstitialAdsTransition.Home);
                    }
                    else if (_trackSource == "dp")
                    {
                        button2GamePlayScreen.SetButtonState(ButtonState.Active, "DailyChallenge");
                        // The daily challenge button checks ad eligibility with the Home
                        // transition, the same one OpenDailyChallenge uses.
                        SpawnAdTagInButton(button2GamePlayScreen.GetMidHolder, InterstitialAdsTransition.Home);
                    }
                }
                else
                {
                    button1GamePlayScreen.SetButtonState(ButtonState.Active, "Home");
                    SpawnAdTagInButton(button1GamePlayScreen.GetMidHolder, InterstitialAdsTransition.Home);
                    button2GamePlayScreen.SetButtonState(ButtonState.Active, "Tutorial");
                }
            }
            else
            {
                tutorialButton.SetButtonState(ButtonState.Active, "Tutorial");
                facebookButton.SetButtonState(ButtonState.Active, "Facebook");
                popupBackground.sizeDelta = new Vector2(popupBackground.sizeDelta.x, SETTINGS_POPUP_HEIGHT_HOME_SCREEN);
                howToPlayButtonHolder.SetActive(false);
                gamePlayScreenButtonHolder.SetActive(false);
                progressionScreenButtonHolder.SetActive(true);
                // Login status is read once here. ShowLogInStartedVisual switches these visuals
                // later, when a login starts.
                bool isUserFbConnected = UserLogin.LoginManager.Instance.IsUserFbConnected();
                loggedInVisual.SetActive(isUserFbConnected);
                notLoggedInVisual.SetActive(!isUserFbConnected);
            }

            versionText.text = "Version: \n " + Application.version;
            trackingIDText.text = "User ID:\n " + UserWrapper.Instance.TrackingId;

            // Each toggle starts from the stored preference and calls its handler on change. The
            // handler saves, broadcasts and tracks the new value.
            sfxToggle.Initialise(_gameStateManager.GetSfxPreference(), OnSfxSettingChanged);
            musicToggle.Initialise(_gameStateManager.GetMusicPreference(), OnMusicSettingChanged);
            hapticToggle.Initialise(_gameStateManager.GetHapticPreference(), OnHapticSettingChanged);
            // Preloading is asynchronous, and Initialize does not wait for the handle.
            PreloadAssets();

            // Pauses the countdown timer while the popup is open; CheckHide fires the matching
            // resume.
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));

            return base.Initialize(parameters);
        }

        /// <summary>
        /// Because this is async void, the caller does not wait. The ad tag prefab may appear after
        /// the popup is shown, and nothing is spawned when the ads manager reports the transition
        /// as not eligible.
        /// </summary>
        private async void SpawnAdTagInButton(Transform adTagHolder, InterstitialAdsTransition transition)
        {
            if (_gameAdsManager.IsInterstitialAdEligible(transition))
            {
                await _commonPrefabAssetProvider.GetPrefab("Assets/Prefab/AdBanner.prefab", adTagHolder);
            }
        }

        #region Tracking & Settings
        /// <summary>
        /// Maps the open mode to a tracking source: Sagamap gives "home", Gameplay gives the value
        /// from TrackingUtils, Outro gives "level_outro", and any other mode gives an empty string.
        /// </summary>
        private string GetTrackingSource()
        {
            switch (_settingsMode)
            {
                case SettingsMode.Sagamap:
                    return "home";
                case SettingsMode.Gameplay:
                    return TrackingUtils.GetPuzzleKingdomTracking();
                case SettingsMode.Outro:
                    return "level_outro";
                default:
                    return "";
            }
        }

        public void CopyTrackID()
        {
            // Copies the label as displayed, so the "User ID:" prefix and the line break are
            // copied along with the ID.
            GUIUtility.systemCopyBuffer = trackingIDText.text;
        }

        private void PreloadAssets()
        {
            // The success callback stores the handle needed to release these clips; load errors
            // are only logged.
            _assetProvider.PreloadAssetsAsync<AudioClip>(SETTINGS_POPUP_ASSETS,
                i => { _releaseHandle = i; }, Debug.LogException);
        }
        
        public override void IntroAnimation()
        {
            popupIn.Play();
            base.IntroAnimation();
        }

        public override void OutroAnimation(Action outroCallback)
        {
            // The base outro callback and Dispose wait until the out sequence completes, so assets
            // are released only after the popup has animated away.
            popupOut.onComplete.AddListenerOnce(() =>
            {
                base.OutroAnimation(outroCallback);
                Dispose();
            });
            
            popupOut.Play();
        }

        public override void OnShowComplete()
        {
            base.OnShowComplete();
            // Close is wired here, after the show completes, so taps during the intro are not
            // handled by this listener.
            closeButton.onClick.AddListener(CloseSettings);
        }

        public override void HardwareBackButtonPressed()
        {
            CloseSettings();
        }
        #endregion

        #region tracking

        public override void SetViewTracking()
        {
            // The base class reads these delegates. The view and close events differ only in F.
            ViewDelegate = GetViewTracking;
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = GetCloseTracking;
        }

        private Tracking GetViewTracking()
        {
            Tracking tracking = GetTracking();
            tracking.F = "view";
            return tracking;
        }

        private Tracking GetCloseTracking()
        {
            Tracking tracking = GetTracking();
            tracking.F = "close";
            return tracking;
        }

        /// <summary>
        /// Pack and puzzle IDs are read when the event is built, so each event reflects the current
        /// level.
        /// </summary>
        private Tracking GetTracking()
        {
            return new Tracking()
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = "settings",
                G = _trackSource,
                S = _trackS
            };
        }

        /// <summary>
        /// Toggle events carry the setting name in place of the button action and "on" or "off" in
        /// place of the open source.
        /// </summary>
        private void SendToggleTracking(string trackF, string trackG)
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "settings", trackF, trackG);
        }

        /// <summary>
        /// Button events put the given first argument in front and always add the open source.
        /// </summary>
        private void SendButtonTracking(string trackF, string trackK)
        {
            Track.TrackCounter(trackK, TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "settings", trackF, _trackSource);
        }

        private void SendReplayClickTracking()
        {
            SendButtonTracking("retry", "dialog");
            // The extra counter is sent only when the source matches the Gameplay tracking value.
            // It includes the remaining challenge time and the tile count passed at open.
            if (_trackSource == TrackingUtils.GetPuzzleKingdomTracking())
            {
                Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), Constants.TRACK_REPLAY, "", TrackingUtils.GetTimeRemainingForDailyChallenge(), _playAreaTilesCount.ToString());
            }
        }

        private void SendMapClickTracking()
        {
            SendButtonTracking("map", "dialog");
            if (_trackSource == TrackingUtils.GetPuzzleKingdomTracking())
            {
                // Map and daily challenge both report the quit constant on this second counter.
                Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), Constants.TRACK_QUIT, "", TrackingUtils.GetTimeRemainingForDailyChallenge(), _playAreaTilesCount.ToString());
            }
        }

        private void SendDCClickTracking()
        {
            SendButtonTracking("daily_challenge", "dialog");
            if (_trackSource == TrackingUtils.GetPuzzleKingdomTracking())
            {
                Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), Constants.TRACK_QUIT, "", TrackingUtils.GetTimeRemainingForDailyChallenge(), _playAreaTilesCount.ToString());
            }
        }
        #endregion

        #region button events
        private void CloseSettings()
        {
            _audioPlayerFacade.PlayOneShot("popup_close", AudioMixerType.SFX);

            // Unpauses the game only when the popup was opened in Gameplay mode over a gameplay
            // screen; otherwise it just hides.
            if (ParentScreen is GameplayScreen &&
                _settingsMode == SettingsMode.Gameplay)
            {
                ((GameplayScreen)ParentScreen).RaiseStateMachineTransition(Transitions.GameUnPause, "");
            }

            CheckHide();
        }

        private void Dispose()
        {
            // Called only from the outro completion callback, after the out sequence has played.
            _assetProvider.ReleasePreloadedAssets(_releaseHandle);
            button1GamePlayScreen.Dispose();
            button2GamePlayScreen.Dispose();
            tutorialButton.Dispose();
            facebookButton.Dispose();
        }

        public void OnReplay()
        {
            SendReplayClickTracking();
            // Tracking happens first. Hiding and the retry wait until the ad attempt finishes.
            TrySurfaceInterstitialAds(InterstitialAdsTransition.Replay, ExecutePostAdsLogic);
        }

        private void ExecutePostAdsLogic()
        {
            // Hiding first fires the timer resume before the retry transition is raised.
            CheckHide();

            if (ParentScreen is GameplayScreen)
            {
                ((GameplayScreen)ParentScreen).RaiseStateMachineTransition(Transitions.RetryLevel, "settings");
            }
        }

        public void OpenMap()
        {
            SendMapClickTracking();

            TrySurfaceInterstitialAds(InterstitialAdsTransition.Home, PostHomeInterstitialAds);
        }

        private void PostHomeInterstitialAds()
        {
            if (ParentScreen is GameplayScreen)
            {
                ((GameplayScreen)ParentScreen).RaiseStateMachineTransition(Transitions.GameQuit, "settings");
            }
        }

        public void OpenDailyChallenge()
        {
            SendDCClickTracking();

            TrySurfaceInterstitialAds(InterstitialAdsTransition.Home, () =>
            {
                // Shows the daily challenge screen directly, with no gameplay state transition.
                PSScreenManager.ShowScreenWithTransition<DailyChallengeScreen>("settings");
            });
        }

        public void OpenSupportCenter()
        {
            SendButtonTracking(Constants.TRACK_SUPPORT, "dialog");

            UserPrivacy.SupportCenter.OpenHelpCenter();
        }

        public void ShowPrivacyPolicy()
        {
            SendButtonTracking("privacy_policy", "dialog");

            // The page address reaches WebViewPopup as its first open parameter.
            PSScreenManager.ShowPopup<WebViewPopup>("https://tilegame.example/privacy");
        }

        public void ShowTermsAndConditions()
        {
            SendButtonTracking(Constants.TRACK_TERMS, "dialog");

            PSScreenManager.ShowPopup<WebViewPopup>("https://tilegame.example/terms-of-service");
        }

        public void ShowTutorial()
        {
            SendButtonTracking(Constants.TRACK_TUTORIAL, "dialog");
            // The game mode is switched before the gameplay screen is shown, so the screen opens
            // in tutorial mode.
            DependencyProvider.GetInstanceAsSingle<GameModeManager>().ChangeGameMode(GameplayModes.Tutorial);
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("home", GameplayModes.Tutorial);
        }

        public void ShowHowToPlay()
        {
            SendButtonTracking(Constants.TRACK_HOW_TO_PLAY, "dialog");
            PSScreenManager.ShowPopup<HowToPlayPopup>();
        }

        public void ConnectToFacebook()
        {
            // The started visual runs first, so the status text animates while the login request
            // is pending.
            ShowLogInStartedVisual();
            SendButtonTracking(Constants.TRACK_FB_CONNECT, "dialog");
            UserLogin.LoginManager.Instance.PerformFbLogin(OnFacebookLoginSuccess, OnFacebookLoginFailure);
        }

        public void WriteToUs()
        {
            MailUtils.SendMail(EMAIL_ISSUE, "", EMAIL_SUBJECT);
        }

        private void TrySurfaceInterstitialAds(InterstitialAdsTransition transition, Action postAdSequence)
        {
            // The same action is passed for both callbacks, so the follow-up runs whichever one
            // the ads manager invokes.
            _gameAdsManager.TrySurfaceInterstitialAd(transition, postAdSequence, postAdSequence);
        }

        private void OnFacebookLoginSuccess()
        {
            OutOfSyncManager outOfSyncManager = DependencyProvider.GetInstanceAsSingle<OutOfSyncManager>();

            // The extra screen opens only while the resolution state is UnDecided; the status
            // visuals update either way.
            if(outOfSyncManager.GetResolutionState() == OutOfSyncManager.ResolutionState.UnDecided)
            {
                PSScreenManager.ShowLLPScreen(Constants.TRACK_FB_CONNECT);
            }
            
            ShowLogInCompletedVisuals(true);
        }

        private void OnFacebookLoginFailure()
        {
            ShowLogInCompletedVisuals(false);
        }

        private void ShowLogInStartedVisual()
        {
            loggedInVisual.SetActive(true);
            notLoggedInVisual.SetActive(false);
            StartCoroutine("SyncInProgressThreeDotAnimation");
        }

        private void ShowLogInCompletedVisuals(bool loginStatus)
        {
            // Login callbacks can arrive after the popup is destroyed. Unity's overloaded ==
            // reports a destroyed object as null, and returning here avoids touching its
            // components.
            if (this == null)
            {
                Debug.LogError("Popup has been closed.");
                return;
            }

            // Stopping by name works because the animation was started with the string overload.
            StopCoroutine("SyncInProgressThreeDotAnimation");
            // Success shows the success text. A failure with internet shows the failed text, and a
            // failure without internet asks the user to connect.
            logInStatusText.text = loginStatus ? SYNC_SUCCESS_TEXT : ConnectionWrapper.IsInternetConnected(false)? SYNC_FAILED_TEXT : NO_INTERNET_FAILED_SUB_HEADER_TEXT;

            if (loginStatus)
            {
                // Only a successful login closes the popup, one second later. A failure leaves it
                // open with the message.
                StartCoroutine("ClosePopupAfterDelay");
            }
        }

        private IEnumerator ClosePopupAfterDelay()
        {
            yield return new WaitForSeconds(1);
            CheckHide();
        }

        private IEnumerator SyncInProgressThreeDotAnimation()
        {
            // Loops until stopped. One cycle shows one, two, three and then four dots, a second
            // each, so four seconds in all.
            while (true)
            {
                logInStatusText.text = SYNC_IN_PROGRESS;
                yield return new WaitForSeconds(1);
                logInStatusText.text += ".";
                yield return new WaitForSeconds(1);
                logInStatusText.text += ".";
                yield return new WaitForSeconds(1);
                logInStatusText.text += ".";
                yield return new WaitForSeconds(1);
            }
        }

        private void OnSfxSettingChanged(bool value)
        {
            // Only the sound toggle plays a click; the music and haptic toggles change silently.
            _audioPlayerFacade.PlayOneShot("toggle_switch", AudioMixerType.SFX);
            // Saves first, then signals listeners, then tracks; the other two handlers use the
            // same order.
            _gameStateManager.SetSfxPreference(value);
            _signalBus.Fire(new SignalSfxState(value));
            SendToggleTracking("sound", value ? "on" : "off");
        }

        private void OnMusicSettingChanged(bool value)
        {
            _gameStateManager.SetMusicPreference(value);
            _signalBus.Fire(new SignalMusicState(value));
            SendToggleTracking("music", value ? "on" : "off");
        }


        private void OnHapticSettingChanged(bool value)
        {
            _gameStateManager.SetHapticPreference(value);
            _signalBus.Fire(new SignalHaptic(value));
            SendToggleTracking("vibration", value ? "on" : "off");
        }
        #endregion

        /// <summary>
        /// Every close that goes through here resumes the countdown timer paused in Initialize,
        /// before the base hide runs.
        /// </summary>
        public override bool CheckHide()
        {
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(false));
            return base.CheckHide();
        }
    }
}
