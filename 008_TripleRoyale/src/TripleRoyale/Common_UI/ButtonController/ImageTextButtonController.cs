/*
 * Inspector-serialised views and per-state profile lists for a button made of a base image and a
 * text label. SetButtonState first rewires the press and release tweens, then applies the matching
 * profile's image, label and onClick action, and records the normal and pressed sprites. Last, it
 * calls the base to set whether clicks get through. ButtonSpriteClick and ButtonSpriteNormal swap
 * between the recorded sprites, and OnDestroy removes the tween handlers.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.RuntimeScriptableObject;

namespace TripleRoyale.Common_UI.ButtonController
{
    /// <summary>
    /// One visual and action setup: a base image, label styling, a pressed sprite and the
    /// UnityEvent to fire on click.
    /// </summary>
    [Serializable]
    public class ImageTextButtonView
    {
        public ImageView baseImageView;
        public TextView labelTextView;
        public Sprite clickedSprite;
        public UnityEvent onClick;
    }

    [Serializable]
    public class ImageTextButtonProfile
    {
        public List<SerializableKeyValuePair<string, ImageTextButtonView>> activeProfile;
        public List<SerializableKeyValuePair<string, ImageTextButtonView>> disableProfile;
        public List<SerializableKeyValuePair<string, ImageTextButtonView>> deactivatedProfile;
    }

    public class ImageTextButtonController : ButtonController
    {
        [SerializeField] private WELRERENImage imageBase;
        [SerializeField] private WELRERENText label;
        [Header("ButtonHolders")] public RectTransform topHolder;
        public RectTransform midHolder;
        public RectTransform bottomHolder;

        public Transform GetTopHolder => topHolder;
        public Transform GetMidHolder => midHolder;
        public Transform GetBottomHolder => bottomHolder;
        [SerializeField] private ImageTextButtonProfile profile;
        [SerializeField] private string profileToLoad;
        [SerializeField] private ButtonState profileButtonState;

        [SerializeField] private TweenAnimation buttonDownTween;
        [SerializeField] private TweenAnimation buttonUpTween;
        private Sprite _normalSprite;
        private Sprite _clickedSprite;
        private ButtonState _buttonState;

        public override void SetButtonState(ButtonState state, string key)
        {
            // Runs on every state change, so the handlers are reset before the profile is applied.
            SetListeners();
            switch (state)
            {
                case ButtonState.None or ButtonState
                    .Active:
                    foreach (var activeProfile in profile.activeProfile)
                    {
                        // When several active entries share the key, the last match sets the
                        // visuals, the action and both recorded sprites.
                        if (!activeProfile.key.Equals(key)) continue;
                        UpdateImageSprite(imageBase, activeProfile.value.baseImageView);
                        UpdateTextValue(label, activeProfile.value.labelTextView);
                        UpdateAction(() => activeProfile.value.onClick?.Invoke());
                        _normalSprite = activeProfile.value.baseImageView.baseImage;
                        _clickedSprite = activeProfile.value.clickedSprite;
                    }

                    break;
                case ButtonState.Disabled:
                    // No key filter, so every disabled entry is applied in order and the last
                    // one's values remain; the same holds for the deactivated list.
                    foreach (var disabledProfile in profile.disableProfile)
                    {
                        UpdateImageSprite(imageBase, disabledProfile.value.baseImageView);
                        UpdateTextValue(label, disabledProfile.value.labelTextView);
                        UpdateAction(() => disabledProfile.value.onClick?.Invoke());
                        // These recorded sprites are what ButtonSpriteNormal and ButtonSpriteClick
                        // later restore or show.
                        _normalSprite = disabledProfile.value.baseImageView.baseImage;
                        _clickedSprite = disabledProfile.value.clickedSprite;
                    }

                    break;
                case ButtonState.Deactivated:
                    foreach (var deactivatedProfile in profile.deactivatedProfile)
                    {
                        UpdateImageSprite(imageBase, deactivatedProfile.value.baseImageView);
                        UpdateTextValue(label, deactivatedProfile.value.labelTextView);
                        UpdateAction(() => deactivatedProfile.value.onClick?.Invoke());
                        _normalSprite = deactivatedProfile.value.baseImageView.baseImage;
                        _clickedSprite = deactivatedProfile.value.clickedSprite;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            // The base call comes after the profile is applied; Disabled still leaves the button
            // interactable.
            base.SetButtonState(state, key);
        }


        private void SetListeners()
        {
            // Setting the delegates to null drops every subscriber, not only these tweens, so
            // repeated calls never stack PlayTween handlers.
            button.OnClickDown = null;
            button.OnClickUp = null;
            button.OnClickDown += buttonDownTween.PlayTween;
            button.OnClickUp += buttonUpTween.PlayTween;
        }

        public void SetButtonActivated(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public void SetButtonLabel(string buttonLabel)
        {
            // A later SetButtonState overwrites this text only when the profile's label is
            // non-empty, because UpdateTextValue keeps the current text otherwise.
            label.text = buttonLabel;
        }

        /// <summary>
        /// Does nothing until a state with a pressed sprite has been applied.
        /// </summary>
        public void ButtonSpriteClick()
        {
            if (_clickedSprite != null)
            {
                imageBase.sprite = _clickedSprite;
            }
        }

        public void ButtonSpriteNormal()
        {
            if (_normalSprite != null)
            {
                imageBase.sprite = _normalSprite;
            }
        }

        private void OnDestroy()
        {
            // Removes the handlers that SetListeners added, so the button no longer calls the
            // tweens after this component is destroyed.
            button.OnClickDown -= buttonDownTween.PlayTween;
            button.OnClickUp -= buttonUpTween.PlayTween;
        }
    }
}
