/*
 * The main rate-us dialog. On opening, it records an appearance and wires a rating controller to
 * two outcomes. A positive rating goes to the store-review flow when it is five stars, and
 * otherwise just marks the player as rated. A negative rating reveals a pain-point section where
 * the player picks preset reasons or types text, which is emailed on submit. Each exit path goes
 * through CheckHide, which disposes the submit button and runs the surface-complete callback
 * handed in at Initialize. The static GameStateManager is resolved in Initialize, so every method
 * that uses it depends on Initialize having run first.
 */
using System;
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using Core.GooglePlayInAppReview;
using UnityEngine;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WellaLor;
using Data.Persistence.PersistenceManagers;

namespace TripleRoyale.Popup.RateUs
{
    public class RateUsPopup : PopupScreen
    {
        private const string EMAIL_SUBJECT = "Tile Match Feedback";
        private const string EMAIL_ISSUE = "In-App Rating";
        [SerializeField] private GooglePlayInAppReviewManager googlePlayInAppReviewManager;
        [SerializeField] private TweenAnimation rateUsPopupIn;
        [SerializeField] private TweenAnimation painPointSectionIn;
        [SerializeField] private TweenAnimation rateUsPopupOut;
        [SerializeField] private TweenAnimation inputBoxMoveUp;
        [SerializeField] private Common_UI.WELRERENButton closeButton;
        [SerializeField] private Common_UI.ButtonController.ImageTextButtonController submitButton;
       
        [SerializeField] private TMPro.TMP_InputField inputField;
        [SerializeField] private PresetFeedbackManager[] presetsFeedbacks;

        [SerializeField] private RateUsUIController rateUsUIController;
        
        [SerializeField] private GameObject painPointSection;
        private string _optionsSelected;

        /// <summary>
        /// This holds the appearance count as it was before this showing, so the first showing
        /// reports 0.
        /// </summary>
        private int _appearanceNumber;

        private Action _triggerAutoPopupSurfaceComplete;
        private static GameStateManager _gameStateManager;
        private int _negativeStarsSelected;

        //Runtime
        private const string RUNTIME_KEY = "ihrgpr";
        /// <summary>
        /// The runtime value selects the review path: 0 shows the in-house widget, 1 uses the
        /// Google Play in-app review, and any other value opens the store listing.
        /// </summary>
        private const int IN_HOUSE_REVIEW_WIDGET_RUNTIME = 0;
        private const int GOOGLE_REVIEW_WIDGET_RUNTIME = 1;
        
        /// <summary>
        /// parameters[1] must be an Action. It is invoked when the popup closes, through CheckHide.
        /// </summary>
        public override BaseScreen Initialize(params object[] parameters)
        {
            _triggerAutoPopupSurfaceComplete = (Action) parameters[1];
            UpdateRateUsPopupAppearanceData();
            // Submit starts deactivated and is enabled only once text is typed or a preset is
            // selected.
            submitButton.SetButtonState(Common_UI.ButtonController.ButtonState.Deactivated, "Submit_Deactivated");
            InitialisePresetFeedbacks();

            rateUsUIController.Initialise(HandleNegativeStarsSelected, SubmitPositiveFeedback, this);
            return base.Initialize(parameters);
        }

        private void HandleCloseButtonInteraction(bool interactable)
        {
            closeButton.interactable = interactable;
        }

        public void PlayPopupIn()
        {
            rateUsPopupIn.PlayTween();
            painPointSection.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// The count is read before it is incremented, so the value tracked for this showing
        /// excludes the current appearance.
        /// </summary>
        private void UpdateRateUsPopupAppearanceData()
        {
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _appearanceNumber = _gameStateManager.GetAppearanceCount();
            
            _gameStateManager.SetAppearanceTimeStamp();
            _gameStateManager.IncrementAppearanceCount();
        }

        public override void IntroAnimation()
        {
            PlayPopupIn();
            base.IntroAnimation();
        }

        public override void OutroAnimation(Action outroCallback)
        {
            rateUsPopupOut.isOnCompleteEvent = true;
            rateUsPopupOut.onComplete.AddListener(() =>
            {
                base.OutroAnimation(outroCallback);
            });
            
            rateUsPopupOut.PlayTween();
        }

        /// <summary>
        /// Only a five-star rating leads to the store flow. For example, four stars records the
        /// rating as done and closes the popup at once.
        /// </summary>
        private void SubmitPositiveFeedback(int star)
        {
            SendTracking(Constants.TRACK_RATE_US, Constants.TRACK_SUBMIT, _appearanceNumber.ToString(), star.ToString());
            if (star == 5)
            {
                TriggerStoreRatingFlow();
            }
            else
            {
                _gameStateManager.SetPlayerRatingAsDone();
                CheckHide();
            }
        }

        /// <summary>
        /// The player is marked as rated before any branch runs, so this popup is not offered again
        /// whichever review path is taken.
        /// </summary>
        private void TriggerStoreRatingFlow()
        {
            _gameStateManager.SetPlayerRatingAsDone();
            var userChoice = RuntimeWrapper.GetRuntimeValue(RUNTIME_KEY, IN_HOUSE_REVIEW_WIDGET_RUNTIME);
            if (userChoice == IN_HOUSE_REVIEW_WIDGET_RUNTIME)
            {
                PSScreenManager.ShowPopup<InHouseReviewWidget>();
                CheckHide();
            }
            else if (userChoice == GOOGLE_REVIEW_WIDGET_RUNTIME)
            {
                // On success the popup closes. The second callback shows the in-house widget
                // instead and does not call CheckHide at this point.
                googlePlayInAppReviewManager.TryShowGooglePlayInAppReview(() =>
                {
                    CheckHide();
                }, () =>
                {
                    PSScreenManager.ShowPopup<InHouseReviewWidget>();
                });
            }
            else
            {
                Application.OpenURL("market://details?id=com.example.app");
                CheckHide();
            }
        }

        /// <summary>
        /// The close button is locked while the pain-point section animates in, and OnPaintPointIn
        /// unlocks it when the tween completes.
        /// </summary>
        private void HandleNegativeStarsSelected(int star)
        {
            _negativeStarsSelected = star;
            HandleCloseButtonInteraction(false);
            GetPainPointsIn(star);
        }

        private void GetPainPointsIn(int star)
        {
            SetupPainPointView();
            painPointSectionIn.isOnCompleteEvent = true;
            painPointSectionIn.onComplete.AddListener(OnPaintPointIn);
            painPointSectionIn.PlayTween();
            painPointSection.gameObject.SetActive(true);
        }

        private void OnPaintPointIn()
        {
            HandleCloseButtonInteraction(true);
        }

        private void SetupPainPointView()
        {
            HandleSubmitButtonInteraction();
        }

        /// <summary>
        /// Typed text alone is enough to activate submit. Preset selection is checked only when the
        /// input box is empty.
        /// </summary>
        private void HandleSubmitButtonInteraction()
        {
            bool shouldActivateButton = inputField.text.Length > 0;
            if (!shouldActivateButton)
            {
                shouldActivateButton = IsAnyPresetSelected();
            }

            if (shouldActivateButton)
            {
                submitButton.SetButtonState(Common_UI.ButtonController.ButtonState.Active, "Submit_Active");
            }
            else
            {
                submitButton.SetButtonState(Common_UI.ButtonController.ButtonState.Deactivated, "Submit_Deactivated");
            }
        }
        
        public void OnFeedbackTextValueChanged()
        {
            HandleSubmitButtonInteraction();
            SendTextEditTracking();
        }
        
        private void OnPresetSelectionChanged()
        {
            HandleSubmitButtonInteraction();
        }

        public void OnInputBoxSelected()
        {
            inputBoxMoveUp.PlayTween();
        }

        /// <summary>
        /// Replaying the section's intro tween moves the layout back after the input box was
        /// shifted up on selection.
        /// </summary>
        public void OnInputBoxDeselected()
        {
            painPointSectionIn.PlayTween();
        }

        public void SubmitFeedback()
        {
            _gameStateManager.SetPlayerRatingAsDone();
            SendEmail();
        }

        /// <summary>
        /// GetFeedbackString must run before the tracking call, because it builds _optionsSelected
        /// as a side effect.
        /// </summary>
        private void SendEmail()
        {
            MailUtils.SendMail(EMAIL_ISSUE, GetFeedbackString(), EMAIL_SUBJECT);
            SendTracking(Constants.TRACK_RATE_US, Constants.TRACK_SUBMIT, _optionsSelected, _negativeStarsSelected.ToString());

            OnEmailSent();
        }

        private void OnEmailSent()
        {
            CheckHide();
        }
        
        /// <summary>
        /// For example, with 3 presets of which only the second is selected, 2 stars and typed text
        /// "slow", this returns "Stars Selected : 2slow" followed by a newline and the second
        /// preset's label. _optionsSelected gains one digit per preset: 1 for selected and 0 for
        /// not, joined by underscores, as in "0_1_0".
        /// </summary>
        private string GetFeedbackString()
        {
            string presetFeedbackString = string.Empty;
            foreach (var presetsFeedback in presetsFeedbacks)
            {
                bool isSelected = presetsFeedback.IsFeedbackSelected();
                if (isSelected)
                {
                    presetFeedbackString += "\n" + presetsFeedback.GetFeedbackText();
                }
                
                _optionsSelected += (string.IsNullOrEmpty(_optionsSelected) ? "" : "_") + (isSelected ? 1: 0);
            }

            string feedbackString = inputField.text + presetFeedbackString;
            feedbackString = "Stars Selected : " + _negativeStarsSelected + feedbackString;
            return feedbackString;
        }
        
        private bool IsAnyPresetSelected()
        {
            foreach (var presetsFeedback in presetsFeedbacks)
            {
                if (presetsFeedback.IsFeedbackSelected())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Presets are numbered from 1 in array order, and these ids appear in their select and
        /// deselect tracking.
        /// </summary>
        private void InitialisePresetFeedbacks()
        {
            int presetId = 1;
            foreach (var presetFeedback in presetsFeedbacks)
            {
                presetFeedback.Initialise(presetId, OnPresetSelectionChanged);
                presetId ++;
            }
        }

        private void SendTextEditTracking()
        {
            SendTracking(Constants.TRACK_RATE_US, Constants.TRACK_TEXT, String.Empty, String.Empty);
        }

        public override void SetViewTracking()
        {
            ViewDelegate = () =>
            {
                var tracking = GetBaseTracking();
                tracking.O = Constants.TRACK_RATE_US;
                tracking.G = _appearanceNumber.ToString();
                return tracking;
            };
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = () =>
            {
                var tracking = GetBaseTracking();
                tracking.O = Constants.TRACK_RATE_US;
                tracking.G = _appearanceNumber.ToString();
                return tracking;
            };
        }

        private void SendTracking(string trackO, string trackF, string trackG, string trackS)
        {
            var tracking = GetBaseTracking();
            tracking.O = trackO;
            tracking.F = trackF;
            tracking.G = trackG;
            tracking.S = trackS;
            Track.TrackCounter(tracking,Constants.GA_BETA);
        }
        
        private Tracking GetBaseTracking()
        {
            return new Tracking()
            {
                K = "dialog",
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
            };
        }
        
        /// <summary>
        /// The close-cross exit sends its own "cross" event before the shared close path.
        /// </summary>
        public void ClosePopup()
        {
            SendTracking(Constants.TRACK_RATE_US, "cross", _appearanceNumber.ToString(), String.Empty);
            CheckHide();
        }
        
        /// <summary>
        /// Every exit path ends here: close tracking is set, the submit button is disposed, and the
        /// owner is told the auto-popup surface has finished before the base hide runs.
        /// </summary>
        public override bool CheckHide()
        {
            SetCloseTracking();
            Dispose();
            _triggerAutoPopupSurfaceComplete?.Invoke();

            return base.CheckHide();
        }

        /// <summary>
        /// The hardware back button is deliberately ignored, so the popup can only be left through
        /// its own buttons or flows.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
        }

        private void Dispose()
        {
            submitButton.Dispose();
        }
        
        public int GetAppearanceNumber()
        {
            return _appearanceNumber;
        }
    }
}
