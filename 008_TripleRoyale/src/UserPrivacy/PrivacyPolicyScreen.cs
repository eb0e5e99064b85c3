/*
 * Builds the privacy or data-deletion notice from the consent status passed to Initialize, taking
 * its localisation keys and button handler from _popupInfo. For a pending deletion it formats a
 * days/hours/minutes countdown into the description. It recomputes that countdown each time the
 * app resumes, through a pause handler that OnShowComplete registers and CheckHide removes. If the
 * account is no longer locked when the show finishes, it forwards straight to PSPrivacyHelper
 * without waiting for a click. View, close, accept and back presses are tracked under a dialog
 * counter whose order field depends on the status.
 */
using System;
using System.Collections.Generic;
using Core;
using Data;
using Managers;
using ObsaRio.DependencyManagement;
using WellaLor;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils;
using ConsentType = common_infra.Unity.PSPrivacyHelper.ConsentType;

namespace UserPrivacy
{
    /// <summary>
    /// This logic is to display Privacy Policy Page or Data deletion message to ensure the user agrees to the privacy policy or has opted to delete their data before using the application.
    /// On successful verification, we call RaiseUserAcceptedPrivacyPolicy function. This will trigger a further chain of steps. 
    /// Refer to PSPrivacyHelper.cs script for more information.
    /// </summary>
    public class PrivacyPolicyScreen : TweenedScreen
    {
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text description;
        [SerializeField] private TMP_Text description2;
        [SerializeField] private TMP_Text buttonText;
        /// <summary>
        /// Button root; it is hidden when the status has no action or when the deletion deadline
        /// has passed.
        /// </summary>
        [SerializeField] private GameObject button;

        /// <summary>
        /// Per-status localisation keys for Strings.GetStringConstant, plus the name of the method
        /// to bind to the button. An empty desc2 hides the second description, and an empty
        /// buttonAction hides the button, as for DataDeleted. Each status that reaches Initialize
        /// needs an entry here, or the indexer throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ConsentType, Dictionary<string, object>>
            _popupInfo = new Dictionary<ConsentType, Dictionary<string, object>>
            {
                {
                    ConsentType.NotAsked, new Dictionary<string, object>
                    {
                        { "title", "id_Privacy_Policy_Title" },
                        { "desc", "id_Privacy_Policy_Desc" },
                        { "desc2", "id_Privacy_Policy_Desc_Link" },
                        { "buttonText", "id_Privacy_Policy_Button" },
                        { "buttonAction", "OnAcceptClicked" }
                    }
                },
                {
                    ConsentType.Rejected, new Dictionary<string, object>
                    {
                        { "title", "id_Privacy_Policy_Title" },
                        { "desc", "id_Privacy_Policy_Desc" },
                        { "desc2", "id_Privacy_Policy_Desc_Link" },
                        { "buttonText", "id_Privacy_Policy_Button" },
                        { "buttonAction", "OnAcceptClicked" }
                    }
                },
                {
                    ConsentType.RequestedDelete, new Dictionary<string, object>
                    {
                        { "title", "id_Data_Delete_Title" },
                        { "desc", "id_Data_Delete_Desc" },
                        { "desc2", "" },
                        { "buttonText", "id_Data_Delete_Button" },
                        { "buttonAction", "OnCancelDeleteRequested" }
                    }
                },
                {
                    ConsentType.DataDeleted, new Dictionary<string, object>
                    {
                        { "title", "id_Data_Delete_Title" },
                        { "desc", "id_Data_Delete_Desc" },
                        { "desc2", "" },
                        { "buttonText", "id_Data_Delete_Button" },
                        { "buttonAction", "" }
                    }
                }
            };

        /// <summary>
        /// Set only in Initialize; UpdateView and GetTrackOrder read it.
        /// </summary>
        private ConsentType _consentStatus;
        private AudioManager _audioManager;

        /// <summary>
        /// Used when the show finishes on an account that is no longer locked; unlike
        /// OnAcceptClicked, it sends no tracking.
        /// </summary>
        private void ContinueToGame()
        {
            common_infra.Unity.PSPrivacyHelper.Instance.RaiseUserAcceptedPrivacyPolicy();
        }

        /// <summary>
        /// Bound by name from _popupInfo for NotAsked and Rejected, so renaming it breaks that
        /// binding.
        /// </summary>
        public void OnAcceptClicked()
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), GetTrackOrder(),
                "accept");
            common_infra.Unity.PSPrivacyHelper.Instance.RaiseUserAcceptedPrivacyPolicy();
        }

        /// <summary>
        /// Bound by name for RequestedDelete. The click is silently ignored while offline.
        /// </summary>
        public void OnCancelDeleteRequested()
        {
            if (!ConnectionWrapper.IsInternetConnected()) return;
            common_infra.Unity.PSPrivacyHelper.TriggerCancelDeletion();
        }

        public override BaseScreen Initialize(params object[] args)
        {
            // args[0] is read unconditionally, so args must hold at least one element. If it is
            // not a ConsentType, or the account is not locked, the texts and button keep their
            // scene values, but music, the transition and base initialisation still run.
            if (args[0] is ConsentType consentType && common_infra.Unity.PSPrivacyHelper.Instance.IsAccountLocked())
            {
                _consentStatus = consentType;
                var popUpInfo = _popupInfo[_consentStatus];

                var titleText = popUpInfo["title"].ToString();
                title.text = Strings.GetStringConstant(titleText);

                var descText = popUpInfo["desc"].ToString();
                var description1 = Strings.GetStringConstant(descText);

                if (_consentStatus == ConsentType.RequestedDelete)
                {
                    // The difference is treated as seconds. Example: 90,061 seconds left gives 1
                    // day, 1 hour and 1 minute, which fill placeholders {0}, {1} and {2} of the
                    // localised text. A past deadline hides the button and shows zeros.
                    var dataDeleteTimeInTicks = common_infra.Unity.PSPrivacyHelper.Instance.DataDeletionTime;
                    var currentTimest = PSUtil.GetCurrentTimestamp();
                    var timeLeft = TimeSpan.FromSeconds(dataDeleteTimeInTicks - currentTimest);
                    if (timeLeft.TotalSeconds <= 0)
                    {
                        button.SetActive(false);
                        timeLeft = TimeSpan.Zero;
                    }

                    description1 = string.Format(description1, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);
                }

                description.text = description1;

                var desc2Text = popUpInfo["desc2"].ToString();
                if (!string.IsNullOrEmpty(desc2Text))
                {
                    var description2Text = Strings.GetStringConstant(desc2Text);
                    description2.text = description2Text;
                }
                else
                {
                    description2.gameObject.SetActive(false);
                }

                var buttonTextText = popUpInfo["buttonText"].ToString();
                buttonText.text = Strings.GetStringConstant(buttonTextText);

                var buttonActionMethod = popUpInfo["buttonAction"].ToString();

                if (!string.IsNullOrEmpty(buttonActionMethod))
                {
                    // Delegate.CreateDelegate finds an instance method of this class by its name
                    // and binds it to this object. The method must be parameterless and return
                    // void to match UnityAction, or an ArgumentException is thrown.
                    button.GetComponent<Button>().onClick
                        .AddListener((UnityAction)Delegate.CreateDelegate(
                            typeof(UnityAction),
                            this,
                            buttonActionMethod
                        ));
                }
                else
                {
                    button.SetActive(false);
                }
            }
            
            // Runs for every status, including the case where the view was left unset above.
            _audioManager = DependencyProvider.GetInstanceAsSingle<AudioManager>();
            _audioManager.SetupBackgroundMusic();
            PSScreenManager.HideTransition(null);
            return base.Initialize(args);
        }

        /// <summary>
        /// Repeats the countdown step of Initialize, so the remaining time is current after a
        /// resume; other statuses have no countdown and return at once.
        /// </summary>
        private void UpdateView()
        {
            if (_consentStatus != ConsentType.RequestedDelete) return;

            var popUpInfo = _popupInfo[_consentStatus];
            var descText = popUpInfo["desc"].ToString();
            var description1 = Strings.GetStringConstant(descText);

            var dataDeleteTimeInTicks = common_infra.Unity.PSPrivacyHelper.Instance.DataDeletionTime;
            var currentTimest = PSUtil.GetCurrentTimestamp();
            var timeLeft = TimeSpan.FromSeconds(dataDeleteTimeInTicks - currentTimest);
            if (timeLeft.TotalSeconds <= 0)
            {
                button.SetActive(false);
                timeLeft = TimeSpan.Zero;
            }

            description1 = string.Format(description1, timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);
            description.text = description1;
        }

        /// <summary>
        /// Removes the resume handler added in OnShowComplete before the base hide logic runs.
        /// </summary>
        public override void CheckHide(Type baseScreen)
        {
            GameEvents.UnregisterFromApplicationPause(RefreshOnApplicationPause);
            base.CheckHide(baseScreen);
        }

        /// <summary>
        /// Refreshes the view only when called with false, the end of a pause.
        /// </summary>
        private void RefreshOnApplicationPause(bool appPause)
        {
            if (!appPause)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Only records a back_btn counter and does not call the base implementation.
        /// </summary>
        public override void HardwareBackButtonPressed()
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), GetTrackOrder(),
                "back_btn");
        }

        /// <summary>
        /// Checks the lock again at the end of the show. While the account is locked, it listens
        /// for resumes and records the load_complete milestone if a profiler exists; otherwise it
        /// continues to the game with no user input.
        /// </summary>
        public override void OnShowComplete()
        {
            if (common_infra.Unity.PSPrivacyHelper.Instance.IsAccountLocked())
            {
                GameEvents.RegisterForApplicationPause(RefreshOnApplicationPause);
                if (PSProfiler.Instance != null)
                    PSProfiler.Instance.TrackLoadMilestone("load_complete", true, "load_start");
            }
            else
            {
                ContinueToGame();
            }
        }

        /// <summary>
        /// NotAsked and Rejected map to gdpr, the two deletion states map to
        /// Constants.TRACK_ACCOUNT_LOCKED, and any other value maps to privacy_policy.
        /// </summary>
        private string GetTrackOrder()
        {
            if (_consentStatus is ConsentType.NotAsked or ConsentType.Rejected)
                return "gdpr";
            if (_consentStatus is ConsentType.RequestedDelete or ConsentType.DataDeleted)
                return Constants.TRACK_ACCOUNT_LOCKED;
            return "privacy_policy";
        }

        /// <summary>
        /// View and close counters are sent from here, with the country appended, while
        /// SetViewTracking and SetCloseTracking stay empty.
        /// </summary>
        public override void Show()
        {
            SendTracking("view");
            base.Show();
        }
        public override void Hide()
        {
            SendTracking("close");
            base.Hide();
        }
        
        private void SendTracking(string trackF)
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), GetTrackOrder(),
                trackF, PSUtil.GetCountry());
        }
        
        public override void SetViewTracking()
        {
        }

        public override void SetCloseTracking()
        {
        }
    }
}
