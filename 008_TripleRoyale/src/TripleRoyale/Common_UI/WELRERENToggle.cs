/*
 * Runs a switch-style toggle that holds a boolean, shows it through the background colour and the
 * knob's x position, and reports changes to the listeners given at Initialise. OnToggle flips the
 * value, notifies the listeners, then plays the enable or disable sequence.
 */
using System;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Common_UI
{
    [RequireComponent(typeof(Button))]
    public class WELRERENToggle : MonoBehaviour
    {
        #region Private Const Fields

        /// <summary>
        /// Knob x offset: +30 local units when on, -30 when off.
        /// </summary>
        private const int LOCAL_X = 30;

        #endregion Private Const Fields

        #region Private Serialized Fields

        [SerializeField]
        private DoTweenAnimationSequencer enableSequence;
        [SerializeField]
        private DoTweenAnimationSequencer disableSequence;
        [SerializeField]
        private Color enabledColor;
        [SerializeField]
        private Color disabledColor;
        [SerializeField]
        private WELRERENImage background;
        [SerializeField]
        private GameObject toggleObject;

        #endregion Private Serialized Fields

        #region Private Fields

        private bool _value;

        private Action<bool> _onValueChanged;

        #endregion Private Fields

        #region Public Properties

        public bool Value => _value;

        #endregion Public Properties

        #region Public Methods

        public void Initialise(bool value,Action<bool> valueChangedListener)
        {
            _value = value;
            var localPos = toggleObject.transform.localPosition;
            if (_value)
            {
                background.color = enabledColor;
                localPos.x = LOCAL_X;
            }
            else
            {
                background.color = disabledColor;
                localPos.x = -LOCAL_X;   
            }

            toggleObject.transform.localPosition = localPos;

            // Listeners accumulate, so calling Initialise twice with listeners makes each change
            // notify both.
            if (valueChangedListener != null)
            {
                _onValueChanged += valueChangedListener;
            }
        }

        /// <summary>
        /// Initialise sets colour and position directly, without animation, while OnToggle leaves
        /// them to the sequences.
        /// </summary>
        public void OnToggle()
        {
            // The listeners run before the animation starts, so they already see the new value.
            SetValue(!_value);
            if (_value && enableSequence)
            {
                enableSequence.Play();
            }
            else
            {
                if (disableSequence)
                {
                    disableSequence.Play();
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        private void SetValue(bool value)
        {
            _value = value;
            _onValueChanged?.Invoke(_value);
        }

        private void OnDestroy()
        {
            // Clearing the delegate on destroy drops the listener references.
            _onValueChanged = null;
        }

        #endregion Private Methods
    }
}
