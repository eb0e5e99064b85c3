/*
 * Shows the leaderboard info popup with a two-stage entrance and exit and reports its view, close
 * and cross events. On entry the container tween runs first, and its completion starts the element
 * sequence and the base intro together. On exit the order is reversed: elements out, then
 * container out, then the base outro. Every tracking record comes from GetTracking, which varies
 * only the event type.
 */
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using UnityEngine;

namespace TripleRoyale.Popup.LeaderBoard
{
    public class LeaderboardHowToPlayPopup : PopupScreen
    {
        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        [SerializeField] private DoTweenAnimationSequencer popupElementsIn;
        [SerializeField] private DoTweenAnimationSequencer popupElementsOut;

        public override void IntroAnimation()
        {
            // The screen manager learns the popup is shown only once the container tween has
            // finished, not when it starts.
            popupIn.onComplete.AddListener(() =>
            {
                popupElementsIn.Play();
                base.IntroAnimation();
            });
            popupIn.PlayTween();
        }

        public override void OutroAnimation(System.Action outroCallback)
        {
            // The nesting makes outroCallback reach the base only after both the element sequence
            // and the container tween have completed.
            popupElementsOut.onComplete.AddListener(() =>
            {
                popupOut.onComplete.AddListener(() =>
                {
                    base.OutroAnimation(outroCallback);
                });
                popupOut.PlayTween();
            });
            popupElementsOut.Play();
        }

        public void ClosePopup()
        {
            // The cross event is sent before CheckHide, while the popup is still on screen.
            Track.TrackCounter(GetTracking("cross"), "");
            CheckHide();
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () => GetTracking("view");
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () => GetTracking("close");
        }

        /// <summary>
        /// Every field is fixed except F, which carries "view", "close" or "cross". P and C are
        /// read at call time from the current pack and puzzle ids.
        /// </summary>
        private Tracking GetTracking(string trackType)
        {
            return new()
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = "lb_info",
                F = trackType,
                G = "",
                S = ""
            };
        }
    }
}
