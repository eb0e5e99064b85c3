/*
 * Inspector-serialised views and per-state profile lists for a button made of a base image and an
 * icon. The controller applies the profile entries for the requested state to both images and
 * wires their onClick event through UpdateAction. It then calls the base SetButtonState to set
 * whether clicks get through. Three holder transforms are exposed for attaching content.
 */
using System;
using System.Collections.Generic;
using Extensions.UnityEventExtensions;
using WELREREN;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.RuntimeScriptableObject;

namespace TripleRoyale.Common_UI.ButtonController
{
    /// <summary>
    /// One visual and action setup: a base image, an icon image, a pressed sprite and the
    /// UnityEvent to fire on click.
    /// </summary>
    [Serializable]
    public class ImageImageButtonView
    {
        public ImageView baseImageView;
        public ImageView iconImageView;
        public Sprite clickedSprite;
        public UnityEvent onClick;
    }

    /// <summary>
    /// Entries for each state are keyed by string; only the active list is matched against the key
    /// passed to SetButtonState.
    /// </summary>
    [Serializable]
    public class ImageImageButtonProfile
    {
        public List<SerializableKeyValuePair<string, ImageImageButtonView>> activeProfile;
        public List<SerializableKeyValuePair<string, ImageImageButtonView>> disableProfile;
        public List<SerializableKeyValuePair<string, ImageImageButtonView>> deactivatedProfile;
    }

    public class ImageImageButtonController : ButtonController
    {
        [SerializeField] private WELRERENImage imageBase;
        [SerializeField] private WELRERENImage icon;
        [Header("ButtonHolders")] public RectTransform topHolder;
        public RectTransform midHolder;
        public RectTransform bottomHolder;

        public Transform GetTopHolder => topHolder;
        public Transform GetMidHolder => midHolder;
        public Transform GetBottomHolder => bottomHolder;
        [SerializeField] private ImageImageButtonProfile profile;
        [SerializeField] private string profileToLoad;
        [SerializeField] private ButtonState profileButtonState;

        private Sprite _normalSprite;
        private Sprite _clickedSprite;

        private ButtonState _buttonState;

        /// <summary>
        /// None uses the active profile list. When several active entries share the key, each one
        /// overwrites the last, so the final match decides the sprites and the action.
        /// </summary>
        public override void SetButtonState(ButtonState state, string key)
        {
            switch (state)
            {
                case ButtonState.None or ButtonState
                    .Active:
                    foreach (var activeProfile in profile.activeProfile)
                    {
                        if (!activeProfile.key.Equals(key)) continue;
                        UpdateImageSprite(imageBase, activeProfile.value.baseImageView);
                        UpdateImageSprite(icon, activeProfile.value.iconImageView);
                        UpdateAction(() => activeProfile.value.onClick?.Invoke());
                    }

                    break;
                case ButtonState.Disabled:
                    // No key filter here, so every disabled entry is applied in order and the last
                    // one's images and action remain; an empty list leaves the visuals and the
                    // action unchanged.
                    foreach (var disabledProfile in profile.disableProfile)
                    {
                        UpdateImageSprite(imageBase, disabledProfile.value.baseImageView);
                        UpdateImageSprite(icon, disabledProfile.value.iconImageView);
                        UpdateAction(() => disabledProfile.value.onClick?.Invoke());
                    }

                    break;
                case ButtonState.Deactivated:
                    foreach (var deactivatedProfile in profile.deactivatedProfile)
                    {
                        UpdateImageSprite(imageBase, deactivatedProfile.value.baseImageView);
                        UpdateImageSprite(icon, deactivatedProfile.value.iconImageView);
                        UpdateAction(() => deactivatedProfile.value.onClick?.Invoke());
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            // The base call comes after the profile is applied. For Disabled it keeps the button
            // clickable, so the disabled profile's onClick can still fire.
            base.SetButtonState(state, key);
        }

        public void SetButtonIcon(Sprite buttonIcon)
        {
            icon.sprite = buttonIcon;
        }

        /// <summary>
        /// Swaps to the pressed sprite only when _clickedSprite holds one; OnButtonUp restores
        /// _normalSprite the same way.
        /// </summary>
        public void OnButtonDown()
        {
            if (_clickedSprite != null)
            {
                imageBase.sprite = _clickedSprite;
            }
        }

        public void OnButtonUp()
        {
            if (_normalSprite != null)
            {
                imageBase.sprite = _normalSprite;
            }
        }
    }
}
