/*
 * Shows a web page for the address passed as the first open parameter. Initialize keeps the
 * address only when it is a non-empty string. OnShowComplete opens it in the in-app browser once
 * the popup is shown, or steps straight back when no address was kept. OnDismissWebView hides the
 * popup, and view and close events use the same tracking data.
 */
using Core;
using WellaLor;
using common_infra.Unity.UI.ScreenManager.Engine;
using WELREREN;
using TMPro;
using UnityEngine;
using Ads;
using TripleRoyale.DailyChallenge;
using Managers;
using TripleRoyale.Reward;
using TripleRoyale.GameBoard;

namespace TripleRoyale.Popup
{
    public class WebViewPopup : PopupScreen
    {
        private string _url;

        public override BaseScreen Initialize(params object[] parameters)
        {
            if (parameters.Length > 0)
            {
                var url = parameters[0] as string;
                if (url != null && !string.IsNullOrEmpty(url))
                {
                    _url = url;
                }
            }

            return base.Initialize(parameters);
        }

        public override void OnShowComplete()
        {
            base.OnShowComplete();
            if (string.IsNullOrEmpty(_url))
            {
                // With no address there is nothing to show, so the screen manager's back action
                // runs instead of the browser.
                PSScreenManager.BackActionOnFocus();
                return;
            }

            InAppBrowser.OpenURL(_url);
        }

        public void OnDismissWebView()
        {
            CheckHide();
        }

        #region tracking

        private Tracking GetTracking()
        {
            return new Tracking()
            {
                F = "web_view",
                O = "privacy_policy"
            };
        }

        public override void SetViewTracking()
        {
            ViewDelegate = GetTracking;
        }

        public override void SetCloseTracking()
        {
            CloseDelegate = GetTracking;
        }
        #endregion
    }
}
