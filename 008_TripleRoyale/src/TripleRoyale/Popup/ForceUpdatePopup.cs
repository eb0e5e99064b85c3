/*
 * Asks the player to update, either in a hard mode that hides the close button and ignores the
 * back button, or in a soft mode that allows both. Initialize reads tracking values, the mode and
 * a callback, then sets the header and buttons. It also records in AttributesManager that the
 * popup appeared and on which day. Every CheckHide call, whether from the close button, the back
 * button in soft mode or elsewhere, invokes the callback and disposes the update button.
 */
using common_infra.Unity.lib;
using Core;
using DG.Tweening;
using Managers;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using UnityEngine;

namespace TripleRoyale.Popup
{
    public class ForceUpdatePopup : common_infra.Unity.UI.ScreenManager.Engine.PopupScreen
    {
        private const string HARD_UPDATE_TITLE = "UDPATE REQUIRED";
        private const string SOFT_UPDATE_TITLE = "PLEASE UDPATE";
        [SerializeField] private WELRERENText header;
        [SerializeField] private DoTweenAnimationSequencer popupIn;
        [SerializeField] private DoTweenAnimationSequencer popupOut;
        [SerializeField] private WELRERENButton closeButton;
        [SerializeField] private ImageTextButtonController updateButton;
        
        private string _trackO;
        private string _trackG;
        private string _trackS;
        private bool _isHardForceUpdate;
        
        private System.Action _callback;
        
        public override BaseScreen Initialize(params object[] args)
        {
            // With fewer than four arguments nothing is read and the fields keep their earlier
            // values; on a fresh instance that means soft mode with no callback.
            if (args.Length >= 4)
            {
                _trackG = (string) args[0];
                _trackS = (string) args[1];
                _isHardForceUpdate = (bool) args[2];
                _callback = (System.Action) args[3];
            }

            // The tracking O value names the mode, for example "force_update" when args[2] was
            // true.
            _trackO = _isHardForceUpdate ? "force_update" : "soft_update";
            UpdateUI();
            UpdateAttributesData();
            return base.Initialize();
        }
        
        private void UpdateAttributesData()
        {
            var attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
            int forceUpdatePopupCount = attributesManager.ForceUpdatePopupSurfacingCount;
            // Counts every appearance and stamps the current absolute day, in either mode.
            attributesManager.ForceUpdatePopupSurfacingCount = forceUpdatePopupCount + 1;
                
            attributesManager.LastSeenForceUpdatePopup = PSUtil.GetAbsoluteDayFromEpoch();
        }

        public override bool CheckHide()
        {
            // The callback runs before base.CheckHide on every call, whatever the base then
            // returns.
            _callback?.Invoke();
            updateButton.Dispose();
            return base.CheckHide();
        }
        
        private void UpdateUI()
        {
            // Together with HardwareBackButtonPressed, this means that in hard mode the popup
            // shows no close button and ignores the back button.
            closeButton.gameObject.SetActive(!_isHardForceUpdate);
            header.text = _isHardForceUpdate ? HARD_UPDATE_TITLE : SOFT_UPDATE_TITLE;
            updateButton.SetButtonState(ButtonState.Active, "ForceUpdate");
        }
        
        public void UpgradeButtonClicked()
        {
            // Opens the store listing through a market: URL. The popup stays open afterwards, and
            // the click is tracked as "update" with this popup's mode and tracking values.
            const string marketUrl = "market://details?id=" + "com.example.tilematch";
            Application.OpenURL(marketUrl);
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), _trackO, "update", _trackG, _trackS, "", "", "");
        }
        
        public void ClosePopup()
        {
            CheckHide();
        }

        public override void HardwareBackButtonPressed()
        {
            if (!_isHardForceUpdate)
            {
                base.HardwareBackButtonPressed();
            }
        }

        public override void IntroAnimation()
        {
            // Listeners are cleared before adding, so replaying the intro does not stack earlier
            // base.IntroAnimation calls.
            popupIn.onComplete.RemoveAllListeners();
            popupIn.onComplete.AddListener(()=>
            {
                base.IntroAnimation();
            });
            popupIn.Play();
        }
        
        public override void OutroAnimation(System.Action outroCallback)
        {
            popupOut.onComplete.RemoveAllListeners();
            popupOut.onComplete.AddListener(()=>
            {
                // After the out-animation this invokes outroCallback directly rather than going
                // through base.OutroAnimation.
                outroCallback?.Invoke();
            });
            popupOut.Play();
        }

        public override void SetViewTracking()
        {
            // Adds to the delegate rather than replacing it; the same GetTracking builder serves
            // both view and close.
            ViewDelegate += GetTracking;
        }

        private Tracking GetTracking()
        {
            return new Tracking()
            {
                P = TrackingUtils.GetPackId(),
                C = TrackingUtils.GetPuzzleId(),
                O = _trackO,
                G = _trackG,
                S = _trackS
            };
        }

        public override void SetCloseTracking()
        {
            CloseDelegate += GetTracking;
        }
    }
}
