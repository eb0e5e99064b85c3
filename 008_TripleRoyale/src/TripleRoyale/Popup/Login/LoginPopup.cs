/*
 * Login prompt popup shown after a level. Initialize expects two parameters, a tracking string and
 * a completion Action, and it records this showing in persisted state that
 * LoginPopupSurfacingManager uses for its cap and cooldown. Tapping Facebook login switches to a
 * sync view with animated dots. Success shows the done text and failure shows a failure or
 * no-internet message; both then wait two seconds in ClosePopupAfterDelay. After the wait, the
 * popup opens the LLP screen if the out-of-sync resolution is undecided and otherwise invokes the
 * completion callback, then hides itself.
 */
using System;
using System.Collections;
using Data.Persistence;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using WellaLor;
using TripleRoyale.Common_UI;
using UnityEngine;
using UnityEngine.UI;
using UserLogin;
using WELRERENText = WELREREN.WELRERENText;

namespace TripleRoyale.Popup.Login
{
    public class LoginPopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        [SerializeField] private GameObject buttonContainer;
        [SerializeField] private GameObject syncTextContainer;
        [SerializeField] private WELRERENText syncHeader;
        [SerializeField] private WELRERENText syncSubHeader;
        [SerializeField] private WELREREN.WELRERENImage characterImage;
        [SerializeField] private Sprite loggedInCompleteCharacterSprite;
        [SerializeField] private WELRERENButton closeButton;
        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;

        /// <summary>
        /// Texts shown in the sync view for the in-progress, done and failed states.
        /// </summary>
        private const string SYNC_IN_PROGRESS_HEADER_TEXT = "Please Wait!";
        private const string SYNC_IN_PROGRESS_SUB_HEADER_TEXT = "Loggin In.";
        private const string SYNC_DONE_HEADER_TEXT = "YAY!";
        private const string SYNC_DONE_SUB_HEADER_TEXT = "Logged in with Facebook.";
        private const string SYNC_FAILED_HEADER_TEXT = "OOPS !";
        private const string SYNC_FAILED_SUB_HEADER_TEXT = "Log In Failed.";

        private const string NO_INTERNET_FAILED_SUB_HEADER_TEXT = "Please connect to Internet.";

        private string _trackF;
        private Action _triggerAutoPopupSurfaceComplete;

        /// <summary>
        /// parameters[0] must be a string and parameters[1] an Action; the direct casts throw on
        /// any other type. UpdateData runs on every Initialize, so each showing counts toward the
        /// cap.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            closeButton.onClick.AddListener(OnClickCloseButton);
            _trackF = (string)parameters[0];
            _triggerAutoPopupSurfaceComplete = (Action)parameters[1];
            UpdateData();
            return base.Initialize(parameters);
        }

        /// <summary>
        /// The base intro runs only after the popupIn tween completes.
        /// </summary>
        public override void IntroAnimation()
        {
            popupIn.isOnCompleteEvent = true;
            popupIn.onComplete.AddListener(IntroFromBase);
            popupIn.PlayTween();
            return;

            void IntroFromBase()
            {
                base.IntroAnimation();
            }
        }

        /// <summary>
        /// outroCallback reaches the base outro only after the popupOut tween completes.
        /// </summary>
        public override void OutroAnimation(Action outroCallback)
        {
            popupOut.isOnCompleteEvent = true;
            popupOut.onComplete.AddListener(OutroFromBase);
            popupOut.PlayTween();
            return;

            void OutroFromBase()
            {
                base.OutroAnimation(outroCallback);
            }
        }

        private void OnClickCloseButton()
        {
            SendTracking("cross");
            CheckHide();
        }

        /// <summary>
        /// The hardware back button sends the same "cross" event and hide as the close button
        /// before the base handling runs.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            OnClickCloseButton();
            base.HardwareBackButtonPressed();
        }

        /// <summary>
        /// The sync view is shown before the login request, so the buttons are already hidden while
        /// login is pending.
        /// </summary>
        public void OnClickFacebookLogin()
        {
            SendTracking(Constants.TRACK_FB_CONNECT);
            SetSyncInProgressVisualState();
            LoginManager.Instance.PerformFbLogin( OnLoginSuccess , OnLoginFailure);
        }

        private void OnLoginFailure()
        {
            StopCoroutine(nameof(SyncInProgressThreeDotAnimation));
            var hasInternet = ConnectionWrapper.IsInternetConnected();
            syncHeader.text = SYNC_FAILED_HEADER_TEXT;
            // The failure text depends on connectivity at the moment of failure: no connection
            // shows the connect-to-internet message instead of the generic one.
            syncSubHeader.text = hasInternet ?
                SYNC_FAILED_SUB_HEADER_TEXT
                : NO_INTERNET_FAILED_SUB_HEADER_TEXT;
            // Started by name so it can be referred to as a string. The in-progress dot coroutine
            // is stopped above, so it cannot overwrite the failure message.
            StartCoroutine(nameof(ClosePopupAfterDelay));
        }

        private void OnLoginSuccess()
        {
            Debug.Log("Facebook login done.");
            PostFacebookLoginComplete();
        }

        private void PostFacebookLoginComplete()
        {
            TriggerSyncCompleteSequence();
        }

        private void SetSyncInProgressVisualState()
        {
            // The logged-in character sprite is set as soon as sync starts, before the outcome is
            // known.
            characterImage.sprite = loggedInCompleteCharacterSprite;
            buttonContainer.gameObject.SetActive(false);
            syncHeader.text = SYNC_IN_PROGRESS_HEADER_TEXT;
            syncSubHeader.text = SYNC_IN_PROGRESS_SUB_HEADER_TEXT;
            syncTextContainer.gameObject.SetActive(true);
            // Started by name so the StopCoroutine calls on success and failure can stop it by the
            // same name.
            StartCoroutine(nameof(SyncInProgressThreeDotAnimation));
        }

        private void SetSyncCompleteVisualState()
        {
            StopCoroutine(nameof(SyncInProgressThreeDotAnimation));
            syncHeader.text = SYNC_DONE_HEADER_TEXT;
            syncSubHeader.text = SYNC_DONE_SUB_HEADER_TEXT;
        }

        /// <summary>
        /// Shared by the success and failure paths. When the resolution is undecided, the LLP
        /// screen opens in place of the completion callback.
        /// </summary>
        private IEnumerator ClosePopupAfterDelay()
        {
            yield return new WaitForSeconds(2f);
            
            if (DependencyProvider.GetInstanceAsSingle<OutOfSyncManager>().GetResolutionState() == OutOfSyncManager.ResolutionState.UnDecided)
            {
                PSScreenManager.ShowLLPScreen(Constants.TRACK_FB_CONNECT);
            }
            else
            {
                _triggerAutoPopupSurfaceComplete?.Invoke();
            }
            CheckHide();
        }

        /// <summary>
        /// Loops until stopped, with one step per second: "Loggin In." then one, two and three
        /// extra dots, then it resets. Each cycle takes four seconds.
        /// </summary>
        private IEnumerator SyncInProgressThreeDotAnimation()
        {
            while (true)
            {
                syncSubHeader.text = SYNC_IN_PROGRESS_SUB_HEADER_TEXT;
                yield return new WaitForSeconds(1);
                syncSubHeader.text = syncSubHeader.text + ".";
                yield return new WaitForSeconds(1);
                syncSubHeader.text = syncSubHeader.text + ".";
                yield return new WaitForSeconds(1);
                syncSubHeader.text = syncSubHeader.text + ".";
                yield return new WaitForSeconds(1);
            }
        }

        private void TriggerSyncCompleteSequence()
        {
            SetSyncCompleteVisualState();
            StartCoroutine(nameof(ClosePopupAfterDelay));
        }

        /// <summary>
        /// Increments the persisted appearance count (for example, 1 becomes 2) and stores today's
        /// day number. The surfacing cooldown is measured from that day.
        /// </summary>
        private void UpdateData()
        {
            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            var currentLoginPopupSeenCount = gameStateManager.GetLoginPopupAppearanceCount();
            gameStateManager.SetLoginPopupAppearanceCount(currentLoginPopupSeenCount + 1);
            gameStateManager.SetLastSeenLoginPopupDay(PSUtil.GetAbsoluteDayFromEpoch());
        }
        
        public override void SetViewTracking()
        {
            // Hands GetTracking to the base class to build the view event. The close event uses
            // the same builder below.
            ViewDelegate = GetTracking;
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = GetTracking;
        }
        
        private void SendTracking(string trackF)
        {
            Tracking tracking = GetTracking();

            // Only explicit clicks set F; the view and close events from the delegates leave it
            // unset.
            tracking.F = trackF;
            Track.TrackCounter(tracking);
        }

        private Tracking GetTracking()
        {
            return new Tracking
            {
                K = "dialog",
                P = Core.TrackingUtils.GetPackPuzzleId(),
                C = Core.TrackingUtils.GetSeedIdAttemptNumber(),
                O = "login"
            };
        }

        public override bool CheckHide()
        {
            // Removes the close button listener before the base hide, so a later tap cannot send
            // tracking or hide again through this handler.
            Dispose();
            return base.CheckHide();
        }
        private void Dispose()
        {
            closeButton.onClick.RemoveAllListeners();
        }
    }
}
