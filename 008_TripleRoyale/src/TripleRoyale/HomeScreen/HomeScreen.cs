/*
 * Drives the home screen's setup as a chain of steps run by HomeScreenStateMachine. Initialize
 * stores the view source, creates the state machine, binds an asset provider singleton and finds
 * the scene manager, then starts the machine and fires the first transition. Each public step does
 * its work and fires the next transition, either from its own body or from a completion callback.
 * This way asset, background and popup loading finish before the next step begins. Button handlers
 * and overrides send tracking events, and Hide stops particles and unbinds the asset provider.
 */
using System;
using System.Collections.Generic;
using Core;
using DS.CommonUI;
using ObsaRio.DependencyManagement;
using WellaLor;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.GameBoard;
using TripleRoyale.LLPScene;
using TripleRoyale.Mascot;
using TripleRoyale.Popup;
using UnityEngine;

namespace TripleRoyale.HomeScreen
{
    public class HomeScreen : LLPScreen, IDisposable
    {
        [SerializeField] private CurrentMaxSlider progressBar;
        [SerializeField] private GameObject progressBarHolder;
        [SerializeField] private GameObject eocTextHolder;
        [SerializeField] private ParticlePlayer particlePlayer;

        private MascotManager _mascotManager;
        private HomeScreenStateMachine _homeScreenStateMachine;
        private LLPScreenAssetProvider _llpScreenAssetProvider;
        private LLPSceneManager _llpSceneManager;
        private Managers.LevelManager _levelManager;

        /// <summary>
        /// Play button label while content remains; for example, latest level 14 gives "Level 14".
        /// </summary>
        private readonly string LEVEL_FORMAT = "Level {0}";
        /// <summary>
        /// Taken from the first Initialize parameter and sent with the home view tracking event. It
        /// stays null when no parameter is given.
        /// </summary>
        private string _viewSource;

        private const string EOC_PLAY_BUTTON_TEXT = "Stay tuned!";

        public override BaseScreen Initialize(params object[] parameters)
        {
            PopulateParameters(parameters);
            MakeInstances();
            GetDependencies();

            // Runs last because it needs the state machine from MakeInstances and the scene
            // manager from GetDependencies.
            InitialiseScreen();

            return base.Initialize(parameters);
        }

        private void PopulateParameters(IReadOnlyList<object> parameters)
        {
            if (parameters.Count > 0)
            {
                // A first parameter that is not a string makes this cast throw.
                _viewSource = (string) parameters[0];
            }
            else
            {
                // The missing source is only logged; initialisation continues and the view event
                // is later sent with a null source.
                Debug.LogError("Please send a view source while opening Home Screen!");
            }
        }

        private void MakeInstances()
        {
            _homeScreenStateMachine = new HomeScreenStateMachine(this);
            // Bound as a singleton so it can be resolved elsewhere; Dispose unbinds it when the
            // screen hides.
            _llpScreenAssetProvider =
                DependencyProvider.BindInstanceAsSingle(new LLPScreenAssetProvider());
        }

        private void GetDependencies()
        {
            // Looked up among the scene's objects rather than through the dependency provider.
            _llpSceneManager = FindObjectOfType<LLPSceneManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
        }

        private void InitialiseScreen()
        {
            _llpSceneManager.Initialize();
            // The machine is started first and then given the Start event, which moves it from
            // Idle into PreloadAssets.
            _homeScreenStateMachine.Machine.Start();
            RaiseStateMachineEvent(HomeScreenTransitions.Start);
        }

        private void RaiseStateMachineEvent(HomeScreenTransitions transition)
        {
            _homeScreenStateMachine.Machine.Fire(transition);
        }

        /// <summary>
        /// This Method Is Public To Allow The State Machine To Access This
        /// </summary>
        public void PreloadAssets()
        {
            _llpScreenAssetProvider.Initialize();

            Transform llpScreenTransform = _llpSceneManager.GetSceneHolderTransform();
            // Loads the mascot first, then the trunk inside the mascot's callback, and the machine
            // advances only after both. The mascot manager stored here is the one StartAnimations
            // later uses.
            _llpScreenAssetProvider.InstantiateMascot(llpScreenTransform, mascotManager =>
            {
                _mascotManager = mascotManager;

                _llpScreenAssetProvider.InstantiateTrunk(llpScreenTransform, () =>
                    RaiseStateMachineEvent(HomeScreenTransitions.PreloadAssetsComplete));
            });
        }

        public void LoadBackgroundImage()
        {
            // Loads background index 0; the machine advances only from the load callback.
            _llpSceneManager.LoadBackground(0, () =>
                RaiseStateMachineEvent(HomeScreenTransitions.LoadBackgroundImageComplete));
        }

        public void InitializeProgressBar()
        {
            var currentGroup = _levelManager.GetLatestGroup();
            var startLevelInGroup = _levelManager.GetStartLevelForGroup(currentGroup);
            var endLevelInGroup = _levelManager.GetEndLevelForGroup(currentGroup);
            // Progress is the number of levels already done in the current group. For example, a
            // group of levels 11 to 20 with latest level 14 gives progress 3 out of a maximum of
            // 10.
            var currentProgress = _levelManager.GetLatestLevel() - startLevelInGroup;
            var maxProgress = (endLevelInGroup - startLevelInGroup) + 1;
            progressBar.Setup(currentProgress, maxProgress);
            RaiseStateMachineEvent(HomeScreenTransitions.ProgressBarInitialisationComplete);
        }

        public void InitializeButtons()
        {
            SetupPlayButton();
            SetupSettingsButton();
            // The daily challenge button reflects connectivity at this moment only.
            UpdateDailyChallengeButtonUI(ConnectionWrapper.IsInternetConnected(false));
            RaiseStateMachineEvent(HomeScreenTransitions.ButtonInitialisationComplete);
        }

        private void SetupPlayButton()
        {
            playButton.SetButtonState(ButtonState.Active, "Play_Active");
            playButton.PlayTweenSequence(LLPPlayButtonTweenSequences.Ripple.ToString());
        }

        public void OnPlayButtonClicked()
        {
            var levelNo = _levelManager.GetLatestLevel();
            // Play always opens the latest level, which is marked as selected before the gameplay
            // screen shows.
            _levelManager.SetSelectedLevelIndex(levelNo);
            var screenParameter = new object[]
            {
                "home",
                GameplayModes.NormalGamePlay
            };
            // Parameters are the "home" view source and normal gameplay mode.
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>(screenParameter);
            Track.TrackCounter("home", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "play", "", "", "", "", "", "");
        }

        /// <summary>
        /// This Method Is Public To Allow The State Machine To Access This
        /// </summary>
        public void CheckForEndOfContent()
        {
            SetEndOfContentVisuals(_levelManager.IsEndOfContentReached());
            RaiseStateMachineEvent(HomeScreenTransitions.EndOfContentCheckComplete);
        }

        private void SetEndOfContentVisuals(bool endOfContent)
        {
            // At end of content, the message replaces the progress bar and the play button shows
            // the stay-tuned text instead of a level.
            eocTextHolder.SetActive(endOfContent);
            progressBarHolder.SetActive(!endOfContent);
            playButton.SetButtonLabel(endOfContent
                ? EOC_PLAY_BUTTON_TEXT
                : string.Format(LEVEL_FORMAT, _levelManager.GetLatestLevel()));
        }

        /// <summary>
        /// This Method Is Public To Allow The State Machine To Access This
        /// </summary>
        public void StartAnimations()
        {
            // Relies on PreloadAssets having stored the mascot manager, which the state order
            // ensures.
            _mascotManager.PlayMascotIdleAnimation();
            particlePlayer.PlayParticles();
            RaiseStateMachineEvent(HomeScreenTransitions.StartAnimationsComplete);
        }

        public void SurfaceAutoPopup()
        {
            // The manager's completion callback is what moves the machine to its final step.
            AutoPopupManager autoPopupManager = new AutoPopupManager(() =>
            {
                RaiseStateMachineEvent(HomeScreenTransitions.AutoPopupSurfacingComplete);
            });
            autoPopupManager.SurfaceAutoPopup();
        }

        /// <summary>
        /// This Method Is Public To Allow The State Machine To Access This
        /// </summary>
        public void OnHomeScreenInitializationComplete()
        {
            // The view event is sent only once the transition has been hidden.
            PSScreenManager.HideTransition(() => { SendHomeViewTracking(); });
        }

        private void SendHomeViewTracking()
        {
            Track.TrackCounter("home", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "view",
                _viewSource, "", "", "", "", "");
        }

        public void OnProgressBarTap()
        {
            Track.TrackCounter("home", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "progress_bar_tap", "", "", "", "", "", "");
        }

        /// <summary>
        /// Left empty; the home view is tracked from SendHomeViewTracking instead.
        /// </summary>
        public override void SetViewTracking()
        {
        }

        public override void SetCloseTracking()
        {
        }

        protected override void SendDailyChallengeTracking()
        {
            Track.TrackCounter("home", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "daily_challenge", "",
                "", Core.TrackingUtils.GetDailyChallengeStatus(), "", "", "");
        }

        protected override void SendSettingsButtonTracking()
        {
            Track.TrackCounter("home", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "settings", "", "", "", "", "",
                "");
        }

        protected override void HardwareButtonAction()
        {
            var screenParameters = new object[]
            {
                ExitPopupEnum.GameQuit,
                "home"
            };
            // The back button opens the quit exit popup rather than navigating.
            PSScreenManager.ShowPopup<ExitPopup>(screenParameters);
        }

        public override void Hide()
        {
            // Cleanup runs before base.Hide.
            Dispose();
            base.Hide();
        }

        public void Dispose()
        {
            particlePlayer.StopParticles();
            UnBindInstances();
        }

        private static void UnBindInstances()
        {
            DependencyProvider.UnbindInstanceAsSingle<LLPScreenAssetProvider>();
        }
    }
}
