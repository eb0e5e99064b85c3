/*
 * Abstract base for buttons: SetButtonState maps a ButtonState to an interactable flag, and
 * UpdateAction routes the Unity button's click through OnClick, which drops clicks while that flag
 * is false. Named tween sequences can be played or stopped by key, and size and image or text
 * styling helpers are offered to subclasses. Dispose kills the tweens and clears the click
 * listeners.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions.UnityEventExtensions;
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.RuntimeScriptableObject;

namespace TripleRoyale.Common_UI.ButtonController
{
    public abstract class ButtonController : MonoBehaviour, IDisposable
    {
        [SerializeField] public WELRERENButton button;
        [SerializeField] private List<SerializableKeyValuePair<string, DoTweenAnimationSequencer>> tweenSequence;

        private Action _mainOnClick;
        private bool _isInteractable;

        public virtual void SetButtonState(ButtonState state, string key)
        {
            switch (state)
            {
                // None and Deactivated block clicks, while Active and Disabled both leave the
                // button interactable.
                case ButtonState.None or ButtonState.Deactivated:
                    _isInteractable = false;
                    button.interactable = false;
                    break;
                case ButtonState.Active or ButtonState.Disabled:
                    _isInteractable = true;
                    button.interactable = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        public void OnClick()
        {
            if (!_isInteractable)
            {
                return;
            }

            _mainOnClick?.Invoke();
        }

        protected void UpdateAction(Action callBack = null)
        {
            // Clearing listeners first keeps repeated calls from stacking several OnClick handlers
            // on the button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
            // A null callback is allowed, and a click then does nothing.
            _mainOnClick = callBack;
        }

        /// <summary>
        /// Each entry whose key matches plays, with callBack added to its onComplete. With no
        /// match, nothing plays and callBack is never invoked.
        /// </summary>
        public void PlayTweenSequence(string key, Action callBack = null)
        {
            foreach (var sequence in tweenSequence)
            {
                if (sequence.key.Equals(key))
                {
                    sequence.value.onComplete.AddListenerOnce(() => callBack?.Invoke());
                    sequence.value.Play();
                }
            }
        }

        public void StopTweenSequence(string key)
        {
            foreach (var sequence in tweenSequence)
            {
                if (sequence.key.Equals(key))
                {
                    sequence.value.Stop();
                }
            }
        }

        public void SetButtonWidth(int finalWidth)
        {
            var temp = gameObject.GetComponent<RectTransform>().sizeDelta;
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(finalWidth, temp.y);
        }

        public void SetButtonHeight(int finalHeight)
        {
            var temp = gameObject.GetComponent<RectTransform>().sizeDelta;
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(temp.x, finalHeight);
        }

        public void SetButtonSizeDelta(Vector2 sizeDelta)
        {
            var temp = gameObject.GetComponent<RectTransform>().sizeDelta;
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y);
        }

        protected void UpdateImageSprite(WELRERENImage imageComponent, ImageView imageView)
        {
            imageComponent.sprite = imageView.baseImage;
            imageComponent.color = imageView.baseColor;
        }

        protected void UpdateTextValue(WELRERENText textComponent, TextView value)
        {
            // An empty or null label keeps the component's current text, but the colour, font and
            // alignment from the view are still applied.
            var targetLabel = string.IsNullOrEmpty(value.label) ? textComponent.text : value.label;
            textComponent.text = targetLabel;
            textComponent.color = value.labelColor;
            textComponent.font = value.fontAsset;
            textComponent.alignment = value.aligment;
        }

        public void Dispose()
        {
            // Entries whose sequencer is null are skipped.
            foreach (var sequence in tweenSequence)
            {
                if (sequence.value != null)
                {
                    sequence.value.DOKill();
                }
            }

            button.onClick.RemoveAllListeners();
        }
    }
}
