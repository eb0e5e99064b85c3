/*
 * Runs the saga map screen's setup as a chain of steps driven by SagamapStateMachine. The steps
 * preload assets, build the scroll view and scroll to the current level, load the background,
 * update the play button, check chapter completion, surface auto popups and finally enable input.
 * Each step is a public method the machine calls, and each ends, directly or from a completion
 * callback, by firing the transition that starts the next step. Map scrolling and node clicks stay
 * off until the last step, and Hide disposes the scroll view, the scene manager and the asset
 * provider binding.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using ObsaRio.DependencyManagement;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using Core;
using TripleRoyale.GameBoard;
using TripleRoyale.LLPScene;
using TripleRoyale.Popup;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TripleRoyale.Sagamap
{
    public class SagamapScreen : LLPScreen, IDisposable
    {
        #region Private fields

        [SerializeField] private SagamapScrollView sagamapScrollView;
        [SerializeField] private TMPGroupBatcher tmpGroupBatcher;
        
        private SagamapStateMachine _stateMachine;
        private LLPSceneManager _llpSceneManager;
        private Managers.LevelManager _levelManager;
        private LLPScreenAssetProvider _llpScreenAssetProvider;

        private string _viewSource;
        
        #endregion

        #region Constants

        /// <summary>
        /// Normalized scroll offsets for the five node positions on a path piece, indexed by level
        /// modulo NodesOnPath.
        /// </summary>
        private readonly float[] _nodePositionsOnScroll = new[] { 0.693f, 0.345f, 0.39f, 0.532f, 0.542f };
        private const int NodesOnPath = 5;
        /// <summary>
        /// For example, latest level 12 gives the label "LEVEL 12".
        /// </summary>
        private readonly string LEVEL_FORMAT = "LEVEL {0}"; // {0} => Replaced by Latest Level
        #endregion

        /// <summary>
        /// Order matters: dependencies and the state machine must exist before InitializeMap starts
        /// the chain, and the asset provider is bound here before any node resolves it.
        /// </summary>
        public override WellaLor.BaseScreen Initialize(params object[] parameters)
        {
            PopulateParameters(parameters);
            GetDependencies();
            MakeInstances();
            InitializeMap(); 
            return base.Initialize(parameters);
        }

        /// <summary>
        /// The first parameter must be the view source string used in view tracking. With no
        /// parameters an error is logged, the source stays null and the play button scale is not
        /// reset; a non-string value makes the cast throw.
        /// </summary>
        private void PopulateParameters(params object[] parameters)
        {
            if (parameters.Length == 0)
            {
                Debug.LogError("Please send a view source while opening Sagamap!");
                return;
            }
            
            _viewSource = (string) parameters[0];
            playButton.transform.localScale = Vector3.one;
        }

        private void MakeInstances()
        {
            _stateMachine = new SagamapStateMachine(this);
        }

        private void GetDependencies()
        {
            _llpSceneManager = FindObjectOfType<LLPSceneManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            // Binds a new asset provider as the shared instance that nodes resolve in their own
            // Initialize; Dispose unbinds it.
            _llpScreenAssetProvider = DependencyProvider.BindInstanceAsSingle(new LLPScreenAssetProvider());
        }
        
        private void RaiseStateMachineEvent(Transitions transition)
        { 
            _stateMachine.Machine.Fire(transition);
        }

        private void InitializeMap()
        {
            _llpSceneManager.Initialize();
            // The machine is started before its first event, and firing Start moves it out of Idle
            // and runs PreloadSagamapAssets.
            _stateMachine.Machine.Start();
            RaiseStateMachineEvent(Transitions.Start);
        }

        public void PreloadSagamapAssets()
        {
            _llpScreenAssetProvider.Initialize();
            _llpScreenAssetProvider.PreloadSagMapAssets((() =>
            {
                RaiseStateMachineEvent(Transitions.PreloadSagamapAssetsComplete);
            }));
        }
        
        /// <summary>
        /// Resets the selected level to the latest level and builds the scroll view for the latest
        /// group's level count; PostScrollViewSetupComplete runs once the items exist.
        /// </summary>
        public void InitializeScrollView()
        {
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            var group = _levelManager.GetLatestGroup();
            var totalLevelInGroup = _levelManager.GetTotalLevels(group);
            sagamapScrollView.Initialize();
            sagamapScrollView.InitDataList(totalLevelInGroup, PostScrollViewSetupComplete);
        }

        /// <summary>
        /// The offset depends on where the current level sits on its path piece: level 7 gives 7 %
        /// 5 = 2 and an offset of 0.39. Scrolling and node clicks stay off until
        /// OnSagaMapInitialized.
        /// </summary>
        private void PostScrollViewSetupComplete()
        {
            var current = _levelManager.GetCurrentLevel();
            var id = current % NodesOnPath;
            
            sagamapScrollView.ScrollToIndex(current, _nodePositionsOnScroll[id]);
            sagamapScrollView.ToggleInteraction(false);
            SetSagaMapNodeInteraction(false);
            tmpGroupBatcher.Initialize();
            RaiseStateMachineEvent(Transitions.InitializeScrollViewComplete);
        }
        
        public void LoadBackgroundImage()
        {
            _llpSceneManager.LoadBackground(-1, () =>
            {
                RaiseStateMachineEvent(Transitions.LoadBackgroundImageComplete);
            });
        }
        
        public void CheckForChapterCompletion()
        {
            SetLevelCtaInteraction(true);
            RefreshInformationOnScreen();
            RaiseStateMachineEvent(Transitions.CheckForChapterCompletionRewardsComplete);
        }

        private void SendChapterCompleteAnimationTracking(int currentChapter)
        {
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "chapter_complete", currentChapter.ToString());
        }
        
        public void UpdateSagamapUI()
        {
            SetLevelCtaInteraction(false);
            RefreshInformationOnScreen();
            RaiseStateMachineEvent(Transitions.UpdateSagamapUIComplete);
            // The next transition is fired before the screen transition is hidden; view tracking
            // is sent only once the hide completes.
            PSScreenManager.HideTransition(() =>
            {
                SendSagamapViewTracking();
            });
        }
        
        private void SendSagamapViewTracking()
        {
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "view", _viewSource);
        }

        /// <summary>
        /// The next transition fires from the popup manager's completion callback, so the chain
        /// waits for the auto popups to finish.
        /// </summary>
        public void SurfaceAutoPopup()
        {
            var autoPopupManager = new AutoPopupManager(() =>
            {
                RaiseStateMachineEvent(Transitions.AutoPopupSurfaceComplete);
            });
            autoPopupManager.SurfaceAutoPopup();
        }
        
        public void OnSagaMapInitialized()
        {
            sagamapScrollView.ToggleInteraction(true);
            SetSagaMapNodeInteraction(true);
            
            playButton.SetButtonState(ButtonState.Active, "Play_Active");
            playButton.PlayTweenSequence(AnimationTypes.Ripple.ToString());
            UpdateDailyChallengeButtonUI(ConnectionWrapper.IsInternetConnected());
            SetupSettingsButton();
        }
        
        /// <summary>
        /// Node clicks are disabled first so that a node cannot open a second gameplay screen while
        /// this one is opening.
        /// </summary>
        public void OnPlayButtonClicked()
        {
            SetSagaMapNodeInteraction(false);
            _levelManager.SetSelectedLevelIndex(_levelManager.GetLatestLevel());
            PSScreenManager.ShowScreenWithTransition<GameplayScreen>("home", GameplayModes.NormalGamePlay);
            
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "play");
        }
        
        /// <summary>
        /// Rebuilds the path list for the latest group and then pushes it into the scroll view; the
        /// two calls must run in this order.
        /// </summary>
        private void RefreshScrollView()
        {
            var group = _levelManager.GetLatestGroup();
            var totalLevelInGroup = _levelManager.GetTotalLevels(group);
            sagamapScrollView.UpdateDataList(totalLevelInGroup);
            sagamapScrollView.OnDataListUpdated();
        }
        
        private void SetSagaMapNodeInteraction(bool interaction)
        {
            SagamapNodeViewHandler.NodeInteractable = interaction;
        }
        
        private void RefreshInformationOnScreen()
        {
            playButton.SetButtonLabel(string.Format(LEVEL_FORMAT, _levelManager.GetLatestLevel()));
        }

        public override void SetViewTracking()
        {
            
        }

        public override void SetCloseTracking()
        {
        }

        protected override void SendDailyChallengeTracking()
        {
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "daily_challenge", string.Empty, string.Empty, TrackingUtils.GetDailyChallengeStatus());
        }

        protected override void SendSettingsButtonTracking()
        {
            Track.TrackCounter("sagamap", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(),
                "settings");
        }

        protected override void HardwareButtonAction()
        {
            PSScreenManager.ShowPopup<ExitPopup>(ExitPopupEnum.GameQuit, "sagamap");
        }

        /// <summary>
        /// Dispose runs before the base hide.
        /// </summary>
        public override void Hide()
        {
            Dispose();
            base.Hide();
        }

        public void Dispose()
        {
            sagamapScrollView.Dispose();
            DependencyProvider.UnbindInstanceAsSingle<LLPScreenAssetProvider>();
            _llpSceneManager.Dispose();
        }
    }
}
