/*
 * A star-rating popup shown inside the game. The player taps a star, and every star up to and
 * including the tapped one is filled. The submit button stays disabled until the first tap. Submit
 * and discard both send a tracking counter and then hide the popup. The intro and outro tweens
 * chain into the base screen's animation handling through one-shot or completion listeners. Every
 * tracking event starts from the same base record tagged with the internal rate-us origin.
 */
using System;
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using WellaLor;
using UnityEngine;
using Extensions.UnityEventExtensions;

namespace TripleRoyale.Popup.RateUs
{
    public class InHouseReviewWidget : PopupScreen
    {
        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        
        [SerializeField] private Sprite starFilled;
        [SerializeField] private Sprite starEmpty;

        [SerializeField] private Color32 enabledButtonColor;
        [SerializeField] private Color32 disabledButtonColor;
        
        [SerializeField] private WELREREN.WELRERENImage[] stars;
        [SerializeField] private WELREREN.WELRERENText discardButtonText;
        [SerializeField] private Common_UI.WELRERENButton submitButton;
        private const string DISCARD_BUTTON_SECONDARY_TEXT = "Cancel";
        private int _starsRated;
        private string _trackSource;

        /// <summary>
        /// The first parameter, if one is given, is taken as the track source string. The rating is
        /// reset and submit is disabled so that each opening starts unrated.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            if (parameters.Length > 0)
            {
                _trackSource = (string)parameters[0];
            }
            _starsRated = 0;
            HandleSubmitButtonInteractability(false);
            return base.Initialize(parameters);
        }

        /// <summary>
        /// The star index is zero-based. For example, tapping starIndex 2 fills stars 0 to 2,
        /// leaves the rest empty and stores a rating of 3. Every tap enables submit and sends a
        /// select event carrying the new rating.
        /// </summary>
        public void OnStarButtonClicked(int starIndex)
        {
            HandleSubmitButtonInteractability(true);
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].sprite = i <= starIndex ? starFilled : starEmpty;
            }
            _starsRated = starIndex + 1;
            UpdateDiscardButtonUI();
            SendStarSelectTracking();
        }

        /// <summary>
        /// After the first rating, the discard button's label switches to "Cancel".
        /// </summary>
        private void UpdateDiscardButtonUI()
        {
            discardButtonText.text = DISCARD_BUTTON_SECONDARY_TEXT;
        }

        /// <summary>
        /// Toggles whether the submit button can be clicked and changes its tint to match, so the
        /// two always agree.
        /// </summary>
        private void HandleSubmitButtonInteractability(bool isInteractable)
        {
            submitButton.interactable = isInteractable;
            GiveSubmitButtonColor(isInteractable ? enabledButtonColor : disabledButtonColor);
        }

        /// <summary>
        /// Selectable.colors returns a ColorBlock struct, so the copy is edited and then assigned
        /// back. Only the normal, highlighted and selected colors change; pressed and disabled keep
        /// their inspector values.
        /// </summary>
        private void GiveSubmitButtonColor(Color32 color)
        {
            var colors = submitButton.colors;
            colors.normalColor = color;
            colors.highlightedColor = color;
            colors.selectedColor = color;
            submitButton.colors = colors;
        }
        
        /// <summary>
        /// Submit can only be reached after a star tap has enabled the button, so the rating sent
        /// is between 1 and the number of stars.
        /// </summary>
        public void OnClickSubmit()
        {
            SendSubmitButtonTracking();
            Hide();
        }

        public void OnClickDiscard()
        {
            SendNotNowTracking();
            Hide();
        }

        /// <summary>
        /// IntroAnimationWithOutStart runs once, when popupIn finishes, rather than when the tween
        /// starts.
        /// </summary>
        public override void IntroAnimation()
        {
            popupIn.isOnCompleteEvent = true;
            popupIn.onComplete.AddListenerOnce(IntroAnimationWithOutStart);
            popupIn.PlayTween();
        }

        /// <summary>
        /// The base outro, and with it outroCallback, is delayed until popupOut has completed.
        /// </summary>
        public override void OutroAnimation(Action outroCallback)
        {
            popupOut.isOnCompleteEvent = true;
            popupOut.onComplete.AddListenerOnce(() =>
            {
                base.OutroAnimation(outroCallback);
            });
            
            popupOut.PlayTween();
        }

        private void SendSubmitButtonTracking()
        {
            var tracking = GetBaseTracking();
            tracking.F = Constants.TRACK_SUBMIT;
            tracking.G = _starsRated.ToString();
            Track.TrackCounter(tracking,Constants.GA_BETA);
        }

        /// <summary>
        /// The not-now event carries only the action and no rating.
        /// </summary>
        private void SendNotNowTracking()
        {
            var tracking = GetBaseTracking();
            tracking.F = Constants.TRACK_NOT_NOW;
            Track.TrackCounter(tracking,Constants.GA_BETA);
        }

        private void SendStarSelectTracking()
        {
            var tracking = GetBaseTracking();
            tracking.F = Constants.TRACK_SELECT;
            tracking.G = _starsRated.ToString();
            Track.TrackCounter(tracking,Constants.GA_BETA);
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () =>
            {
                var tracking = GetBaseTracking();
                tracking.F = "view";

                return tracking;
            };
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () =>
            {
                var tracking = GetBaseTracking();
                tracking.F = "close";
                return tracking;
            };
        }

        /// <summary>
        /// The shared tracking fields (kind, pack, puzzle, internal rate-us origin) live here; each
        /// caller then fills in F and, where it applies, G.
        /// </summary>
        private Tracking GetBaseTracking()
        {
            return new Tracking()
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = Constants.TRACK_RATE_US_INTERNAL,
            };
        }
    }
}
