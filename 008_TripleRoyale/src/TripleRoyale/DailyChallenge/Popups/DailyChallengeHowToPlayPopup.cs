/*
 * A popup that explains the daily challenge. The close button and the tap-anywhere handler both
 * send a tracking counter and then request hiding. View and close tracking are supplied lazily as
 * delegates that build the record when asked. The outro plays the out-tween and hands over to the
 * base outro only when that tween completes.
 */
using DG.Tweening;
using Extensions.UnityEventExtensions;
using ObsaRio.AssetManagement;
using Core;
using WellaLor;
using TripleRoyale.DailyChallenge.Utilities;
using UnityEngine;
using UnityEngine.UI;
using TripleRoyale.Common_UI;

namespace TripleRoyale.DailyChallenge.Popups
{
    public class DailyChallengeHowToPlayPopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        [SerializeField] private WELRERENButton closeButton;
        public override BaseScreen Initialize(params object[] parameters)
        {
            // The listener is added on every Initialize call, and the base Initialize receives
            // none of the parameters.
            closeButton.onClick.AddListener(OnClickCloseButton);
            return base.Initialize();
        }

        public void OnClickTapAnyWhere()
        {
            Track.TrackCounter(GetTracking(Constants.TRACK_CONTINUE), "");
            CheckHide();
        }

        private void OnClickCloseButton()
        {
            Track.TrackCounter(GetTracking("cross"), "");
            CheckHide();
        }

        public override void SetViewTracking()
        {
            ViewDelegate = (() => GetTracking("view"));
        }

        /// <summary>
        /// Builds the tracking record shared by all events from this popup. Only the F field
        /// varies: continue, cross, view or close.
        /// </summary>
        private Tracking GetTracking(string trackType)
        {
            return new Tracking
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = "dc_info",
                F = trackType,
                G = "",
                S = TrackingUtils.GetLatestWeekAndLevelForDailyChallenge()
            };
        }

        public override void IntroAnimation()
        {
            popupIn.PlayTween();
            base.IntroAnimation();
        }

        public override void OutroAnimation(System.Action outroCallback)
        {
            // The base outro and Dispose wait for the out-tween's completion, so the screen is not
            // closed while the tween is still running.
            popupOut.onComplete.AddListenerOnce(() =>
            {
                base.OutroAnimation(outroCallback);
                Dispose();
            });
            popupOut.PlayTween();
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = (() => GetTracking("close"));
        }

        private void Dispose()
        {
        }
    }
}
