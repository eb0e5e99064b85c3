/*
 * Controls the play and close buttons on a sticker reveal view. When a rewarded ad is eligible,
 * the play button is active and labelled with an ad sprite. Otherwise it is deactivated, and its
 * sprite tells no internet apart from no ad. It is redrawn on every connectivity change until that
 * subscription is dropped. Play invokes the action stored by SetPlayButtonAction, and
 * OnClickCloseUpdate wires the close button.
 */
using System;
using Ads;
using ObsaRio.DependencyManagement;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.StickerPage.Sticker
{
    public class StickerRevealViewHandler : MonoBehaviour
    {
        [SerializeField] private ImageTextButtonController playButton;
        [SerializeField] private WELRERENButton closeButton;
        private Action onPlay;
        /// <summary>
        /// The {0} placeholder takes one of the sprite tags below, so the label is that sprite
        /// followed by " PLAY".
        /// </summary>
        private const string PLAY_BUTTON_LABEL = "{0} PLAY";
        private const string ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_0>";
        private const string NO_ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_3>";
        private const string NO_INTERNET_SPRITE = "<sprite name=SpriteAsset_1>";

        /// <summary>
        /// Subscribes to connectivity changes even when the refresh is skipped, so a later change
        /// still redraws the button; OnClickCloseUpdate, Dispose and OnDestroy unsubscribe.
        /// </summary>
        public void Initialize(bool isLevelComplete = false)
        {
            // Removing before adding keeps a single subscription when Initialize runs more than
            // once.
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChanged;
            if (!isLevelComplete)
            {
                RefreshButtonUI();   
            }
        }

        private void RefreshButtonUI()
        {
            // Ad eligibility is checked first, and connectivity is consulted only when no ad is
            // eligible. The button is activated before its state is set.
            GameAdsManager adsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            playButton.SetButtonActivated(true);
            if (adsManager.IsRewardedAdEligible())
            {
                playButton.SetButtonState(ButtonState.Active, "Play_Active");
                playButton.SetButtonLabel(string.Format(PLAY_BUTTON_LABEL,ADS_AVAILABLE_SPRITE));
            }
            else
            {
                playButton.SetButtonState(ButtonState.Deactivated, "Play_Deactivated");
                if (!ConnectionWrapper.IsInternetConnected(false))
                {
                    playButton.SetButtonLabel(string.Format(PLAY_BUTTON_LABEL,NO_INTERNET_SPRITE));
                }
                else
                {
                    playButton.SetButtonLabel(string.Format(PLAY_BUTTON_LABEL,NO_ADS_AVAILABLE_SPRITE));
                }
            }
        }

        private void OnInternetConnectivityChanged(bool obj)
        {
            RefreshButtonUI();
        }

        public void OnClickCloseUpdate(Action onClickClose)
        {
            // Stops connectivity redraws so the play button keeps its current state. Any earlier
            // close listeners are then replaced by one that calls the given action, and a null
            // action does nothing.
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
          
            closeButton.onClick.RemoveAllListeners();
            closeButton.gameObject.SetActive(true);
            closeButton.onClick.AddListener(() => { onClickClose?.Invoke(); });
        }

        public void SetPlayButtonAction(Action callBack)
        {
            onPlay = callBack;
        }

        public void OnClickPlay()
        {
           // Does nothing if no action has been set.
           onPlay?.Invoke();
        }

        /// <summary>
        /// Hides the buttons and drops the connectivity subscription.
        /// </summary>
        public void Dispose()
        {
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
            closeButton.gameObject.SetActive(false);
            playButton.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // The event is reached through the type rather than an instance, so without this the
            // handler would stay registered after this object is destroyed.
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
        }
    }
}
