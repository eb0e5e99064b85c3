/*
 * Shows an intro popup for a live leaderboard event, counting down to the event's end time.
 * Initialize must receive a close callback as its first parameter and fetches the live leaderboard
 * manager before the visuals start, because the countdown reads from it. The "LetsGo" button leads
 * to OpenLeaderBoardPopup, which logs the event, asks for the main LeaderboardPopup and then hides
 * this one. Hiding always runs the stored callback before the base hide. The hardware back button
 * does nothing, so this popup leaves only through CheckHide.
 */
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using WellaLor;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.Leaderboard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using UnityEngine;

namespace TripleRoyale.Popup.LeaderBoard
{
    public class LeaderboardIntroPopup : PopupScreen
    {
        [SerializeField] private ParticlePlayer butterFlyParticle;
        [SerializeField] private CountDownTimer countDownTimer;
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer watchAnimation;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private ImageTextButtonController button;

        private System.Action _onPopupClosed;
        private LiveLeaderboardManager _liveLeaderboardManager;
        
        public override BaseScreen Initialize(params object[] parameters)
        {
            // parameters[0] must be a System.Action or null. Any other type throws on the cast,
            // and an empty array throws on the index.
            _onPopupClosed = (System.Action)parameters[0];
            // The live manager has to be assigned before UpdateVisuals runs, because UpdateTimer
            // reads the event end time from it.
            _liveLeaderboardManager = ObsaRio.DependencyManagement.DependencyProvider
                .GetInstanceAsSingle<LeaderboardManager>().GetLiveLeaderboardManager();
            
            button.SetButtonState(ButtonState.Active, "LetsGo");
            UpdateVisuals();
            return base.Initialize(parameters);
        }

        private void UpdateVisuals()
        {
            butterFlyParticle.PlayParticles();
            watchAnimation.Play();
            UpdateTimer();
        }

        private void UpdateTimer()
        {
            // The countdown target comes from the live event, so the timer is accurate only if the
            // manager's end time is set when the popup opens.
            countDownTimer.StartCountDown(_liveLeaderboardManager.GetEventEndTime());
        }

        public void OpenLeaderBoardPopup()
        {
            Track.TrackCounter(GetBaseTracking("okay"), "");
            // The leaderboard popup is requested, with "intro" passed as its parameter, before
            // this popup starts hiding. As a result, _onPopupClosed runs after that request.
            PSScreenManager.ShowPopup<LeaderboardPopup>("intro");
            CheckHide();
        }

        public override void IntroAnimation()
        {
            // The base intro is deferred until the entrance sequence completes.
            popupIn.onComplete.AddListener(() =>
            {
                base.IntroAnimation();
            });
            popupIn.Play();
        }

        public override void OutroAnimation(System.Action outroCallback)
        {
            // outroCallback is passed to the base only after the exit sequence has finished
            // playing.
            popupOut.onComplete.AddListener(() =>
            {
                base.OutroAnimation(outroCallback);
            });
            popupOut.Play();
        }

        /// <summary>
        /// The empty override blocks the back button from closing the popup.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            //disable
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () => GetBaseTracking("view");
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => GetBaseTracking("close");
        }

        /// <summary>
        /// Unlike the info popup, P and C here carry the combined pack-puzzle id and the
        /// seed-attempt id. O marks the event as coming from the intro dialog.
        /// </summary>
        private Tracking GetBaseTracking(string trackF)
        {
            return new()
            {
                K = "dialog",
                P = TrackingUtils.GetPackPuzzleId(),
                C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = "lb_intro",
                F = trackF
            };
        }

        public override bool CheckHide()
        {
            Dispose();
            // The callback runs on every path that calls CheckHide, including
            // OpenLeaderBoardPopup, and it runs before the base hide.
            _onPopupClosed?.Invoke();
            return base.CheckHide();
        }

        private void Dispose()
        {
        }
    }
}
