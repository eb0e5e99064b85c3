/*
 * Extends the UI Button with a click sound, tap throttling and pointer down and up callbacks. A
 * click that passes the interactable and throttle checks plays the sound and runs the base click.
 * It then locks the button for good when singleTap is set, or until EnableButton runs after
 * spamTapDelay seconds.
 */
using System;
using ObsaRio.AudioManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TripleRoyale.Common_UI {
    public class WELRERENButton : Button {
        #region Private Fields

        /// <summary>
        /// Throttle flag kept apart from interactable; it is cleared after a click and restored
        /// only by EnableButton or OnDestroy.
        /// </summary>
        private bool _spamTapInteractable = true;

        private IAudioPlayerFacade _audioPlayerFacade;

        #endregion Private Fields

        #region Public Fields

        public float spamTapDelay = 1f;

        public bool singleTap;
        
        public bool shouldEnableSound = true;
        
        public String soundValue = "button_click";

        public Action OnClickDown;

        public Action OnClickUp;

        #endregion Public Fields

        #region Base method overrides

        protected override void Start() {
            
            _audioPlayerFacade = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            base.Start();
        }

        public override void OnPointerClick(PointerEventData eventData) {
            if (!interactable)
            {
                return;
            }
            if (!_spamTapInteractable) {
                return;
            }
            
            if (shouldEnableSound) {
                _audioPlayerFacade.PlayOneShot(soundValue, AudioMixerType.SFX);
            }
            base.OnPointerClick(eventData);
            // singleTap takes precedence over spamTapDelay; with a delay of zero or less and no
            // singleTap, clicks are not throttled.
            if (singleTap) {
                _spamTapInteractable = false;
            }
            
            else if (spamTapDelay > 0) {
                _spamTapInteractable = false;
                // Invoke calls EnableButton by name after the delay, for example after 1 second
                // with the default value.
                Invoke(nameof(EnableButton), spamTapDelay);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            OnClickDown?.Invoke();
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            OnClickUp?.Invoke();
            base.OnPointerUp(eventData);
        }

        protected override void OnDestroy()
        {
            _spamTapInteractable = true;
            // Pending re-enable calls are cancelled so none runs on a destroyed button.
            CancelInvoke(nameof(EnableButton));
        }

        #endregion Base method overrides

        public void EnableButton() {
            _spamTapInteractable = true;
        }
    }
}
