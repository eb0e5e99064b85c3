/*
 * Drives the star-rating panel inside RateUsPopup. Initialise resets the rating to zero stars.
 * Each star click sends tracking, stores the star count and redraws the stars, emoticon,
 * description and submit button. It then routes the rating: 4–5 stars play the popup's in
 * animation and activate submit, while 1–3 stars invoke the negative callback and deactivate
 * submit. Submit passes the current star count to the positive callback.
 */
using System;
using System.Collections.Generic;
using WELREREN;
using TMPro;
using TripleRoyale.Common_UI.ButtonController;
using UnityEngine;

namespace TripleRoyale.Popup.RateUs
{
    public class RateUsUIController : MonoBehaviour
    {
        [SerializeField] private WELRERENText lowerRatingText;
        [SerializeField] private WELRERENText higherRatingText;
        [SerializeField] private WELRERENText notRatedText;
        [SerializeField] private ImageTextButtonController submitButton;
        [SerializeField] private GameObject[] imageFeedback;
        [SerializeField] private GameObject[] starFills;
        [SerializeField] private TweenAnimation[] starInAnimations;
        [SerializeField] private TweenAnimation[] starOutAnimations;
        
        private int _starsSelected;
        private Action<int> _handleNegativeStarsSelection;
        private Action<int> _onPositiveFeedback;
        /// <summary>
        /// Has keys 1–5 only. UpdateDescription looks it up only for those counts, so zero never
        /// indexes it.
        /// </summary>
        private readonly Dictionary<int, string> _ratingDescription = new Dictionary<int, string>
        {
            { 1, "It's terrible!"},
            { 2, "Somewhat meh." },
            { 3, "Can be better!"},
            { 4, "Pretty Good!" },
            { 5, "Thank you so much!"}
        };
        private RateUsPopup _rateUsPopup;
        
        public void Initialise(Action<int> onNegativeFeedback, Action<int> onPositiveFeedback, RateUsPopup rateUsPopup)
        {
            _rateUsPopup = rateUsPopup;
            _handleNegativeStarsSelection = onNegativeFeedback;
            _onPositiveFeedback = onPositiveFeedback;
            _starsSelected = 0;
            UpdateVisuals();
        }

        /// <summary>
        /// index is the star count, not a zero-based slot: index 3 fills stars 0–2. Tracking
        /// records the popup's appearance number in G and the count in S.
        /// </summary>
        public void OnStarClick(int index)
        {
            SendTracking(Constants.TRACK_RATE_US, "click", _rateUsPopup.GetAppearanceNumber().ToString(),
                index.ToString());
            _starsSelected = index;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            UpdateStars();
            UpdateEmoticons();
            UpdateDescription();
            UpdateButtonState();
            AnimatePopup();
        }

        private void AnimatePopup()
        {
            // Zero stars matches neither case, so Initialise triggers no callback and no popup
            // animation.
            switch (_starsSelected)
            {
                case >= 4 and <= 5:
                    _rateUsPopup.PlayPopupIn();
                    submitButton.SetButtonActivated(true);
                    break;
                case >= 1 and <= 3:
                    _handleNegativeStarsSelection?.Invoke(_starsSelected);
                    submitButton.SetButtonActivated(false);
                    break;
            }
        }

        private void UpdateStars()
        {
            // starInAnimations and starOutAnimations are indexed by starFills positions, so both
            // must be at least as long as starFills.
            for (var i = 0; i < starFills.Length; i++)
            {
                if (i < _starsSelected)
                    starInAnimations[i].PlayTween();
                else
                    starOutAnimations[i].PlayTween();
            }
        }

        private void UpdateButtonState()
        {
            // Submit looks deactivated only at zero stars. The activation set in AnimatePopup
            // separately disables it for 1–3 stars.
            if (_starsSelected == 0)
                submitButton.SetButtonState(ButtonState.Deactivated, "Submit_Deactivated");
            else
                submitButton.SetButtonState(ButtonState.Active, "Submit_Active");
        }

        private void UpdateEmoticons()
        {
            for (var i = 0; i < imageFeedback.Length; i++)
            {
                // The emoticon at index equal to the star count is the one shown, so element 0 is
                // the unrated face and 4 stars shows element 4.
                imageFeedback[i].SetActive(i == _starsSelected);
            }
        }

        private void UpdateDescription()
        {
            lowerRatingText.gameObject.SetActive((_starsSelected <= 3) && _starsSelected >= 1);
            higherRatingText.gameObject.SetActive((_starsSelected >= 4) && _starsSelected <= 5);
            notRatedText.gameObject.SetActive(_starsSelected == 0);
            switch (_starsSelected)
            {
                case <= 3 and >= 1:
                    lowerRatingText.text = _ratingDescription[_starsSelected];
                    break;
                case >= 4 and <= 5:
                    higherRatingText.text = _ratingDescription[_starsSelected];
                    break;
            }
        }

        public void OnClickSubmit()
        {
            // Passes the current count whether or not it came from a positive rating.
            _onPositiveFeedback?.Invoke(_starsSelected);
        }

        private void SendTracking(string trackO, string trackF, string trackG, string trackS)
        {
            Tracking tracking = GetBaseTracking();

            tracking.O = trackO;
            tracking.F = trackF;
            tracking.G = trackG;
            tracking.S = trackS;

            Track.TrackCounter(tracking);
        }
        
        private Tracking GetBaseTracking()
        {
            return new Tracking
            {
                K = "dialog",
                P = Core.TrackingUtils.GetPackId(),
                C = Core.TrackingUtils.GetPuzzleId()
            };
        }
    }
}
