/*
 * One toggleable preset answer in the rate-us pain-point list. Each click flips its selection,
 * sends a select or deselect counter tagged with its preset id, swaps the background sprite and
 * color, and plays a rotate tween. It then calls back into its owner. The owner reads the state
 * back through IsFeedbackSelected and GetFeedbackText when it builds the feedback message.
 */
using System;
using Core;
using UnityEngine;

namespace TripleRoyale.Popup.RateUs
{
    public class PresetFeedbackManager : MonoBehaviour
    {
        [SerializeField] private TweenAnimation rotateToAddButton;
        [SerializeField] private TweenAnimation rotateToRemoveButton;
        [SerializeField] private WELREREN.WELRERENImage background;
        [SerializeField] private WELREREN.WELRERENText feedback;
        
        [SerializeField] private Sprite selectedSprite;
        [SerializeField] private Color32 selectedColor;
        [SerializeField] private Sprite unSelectedSprite;
        [SerializeField] private Color32 unSelectedColor;

        private Action _onSelectionChange;
        private int _presetId;
        private bool _isSelected;

        /// <summary>
        /// Every preset starts unselected. The owner passes the id and a callback that runs after
        /// every toggle.
        /// </summary>
        public void Initialise(int presetId, Action onSelectionChange)
        {
            _isSelected = false;
            _presetId = presetId;
            _onSelectionChange = onSelectionChange;
        }

        /// <summary>
        /// Selecting and deselecting mirror each other: flip the flag, track with the preset id,
        /// update the view, notify the owner. The early return keeps a single click from running
        /// both branches.
        /// </summary>
        public void OnButtonClicked()
        {
            if (_isSelected == false)
            {
                _isSelected = true;
                
                SendTracking(Constants.TRACK_SELECT, GetPresetId().ToString(), String.Empty);
                SetSelectedView();
                
                _onSelectionChange?.Invoke();
                return;
            }

            _isSelected = false;
            
            SendTracking(Constants.TRACK_DESELECT, GetPresetId().ToString(), String.Empty);
            SetUnselectedView();

            _onSelectionChange?.Invoke();
        }

        /// <summary>
        /// Once selected, the icon turns to its remove state; SetUnselectedView turns it back to
        /// the add state.
        /// </summary>
        private void SetSelectedView()
        {
            rotateToRemoveButton.PlayTween();
            background.sprite = selectedSprite;
            background.color = selectedColor;
        }

        private void SetUnselectedView()
        {
            rotateToAddButton.PlayTween();
            background.sprite = unSelectedSprite;
            background.color = unSelectedColor;
        }

        /// <summary>
        /// Returns the preset's visible label only while it is selected, and an empty string
        /// otherwise, so callers can read every preset without filtering first.
        /// </summary>
        public string GetFeedbackText()
        {
            if (_isSelected)
            {
                return this.feedback.text;
            }

            return string.Empty;
        }

        public int GetPresetId()
        {
            return _presetId;
        }

        public bool IsFeedbackSelected()
        {
            return _isSelected;
        }

        /// <summary>
        /// S is always passed as empty by the click handler. This record carries the general
        /// rate-us origin, not the internal one.
        /// </summary>
        private void SendTracking(string trackF, string trackG, string trackS)
        {
            Track.TrackCounter(new Tracking()
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = Constants.TRACK_RATE_US,
                F = trackF,
                G = trackG,
                S = trackS,
            });
        }
    }
}
