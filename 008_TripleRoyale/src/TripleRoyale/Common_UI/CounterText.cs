/*
 * Animates a number in a text field toward a target in whole steps. Tick calls come from the
 * ITickablesRegistrar, which the object registers with on construction. UpdateCount sets the
 * target and lets the value run up or down, while UpdateCountImmediate jumps straight to it. Once
 * the value reaches the target, the next Tick raises OnCurrencyChangeComplete once and clears its
 * listeners. Dispose unregisters from ticking.
 */
using System;
using ObsaRio.DependencyManagement;
using Tickables;
using WELREREN;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Common_UI
{
    public class CounterText : ITickable, IDisposable
    {
        private readonly float _tallySpeed;
        private readonly float _tallyMult;

        public event Action OnCurrencyChangeComplete;

        private WELRERENText _text;

        private int _amountToGo;
        private int _currentAmount;
        private float _incrementalChange;
        
        private ITickablesRegistrar _tickableRegistrar;

        public CounterText(WELRERENText welrerenText, float tallySpeed = 10, float tallyMult = 50)
        {
            _text = welrerenText;
            _tallySpeed = tallySpeed;
            _tallyMult = tallyMult;
            _tickableRegistrar = DependencyProvider.GetInstanceAsSingle<ITickablesRegistrar>();
            _tickableRegistrar.Register(this);
        }

        public void Dispose()
        {
            _tickableRegistrar.Unregister(this);
        }

        public void Tick()
        {
            bool inUpdate = false;
            // Speed grows with the gap left. With the default tallyMult of 50, a gap of 120 gives
            // a multiplier of 1 + floor(2.4) = 3.
            float multiplier = 1 + Mathf.Floor(Mathf.Abs(_amountToGo - _currentAmount) / _tallyMult);

            if (_currentAmount < _amountToGo)
            {
                // Fractional progress builds up across frames. At a speed of 10 and 60 fps, each
                // frame adds about 0.17, so the value steps by 1 about every sixth frame, and the
                // leftover fraction is kept.
                _incrementalChange += Time.deltaTime * _tallySpeed * multiplier;
                int  changeInInt = (int) _incrementalChange;
                if (changeInInt >= 1)
                {
                    _currentAmount += changeInInt;
                    _incrementalChange -= changeInInt;
                }

                // Clamps so that a large step can't overshoot the target.
                if (_currentAmount >= _amountToGo)
                {
                    _currentAmount = _amountToGo;
                }

                inUpdate = true;
            }
            else if (_currentAmount > _amountToGo)
            {
                _incrementalChange += Time.deltaTime * _tallySpeed * multiplier;
                int  changeInInt = (int) _incrementalChange;
                if (changeInInt >= 1)
                {
                    _currentAmount -= changeInInt;
                    _incrementalChange -= changeInInt;
                }

                if (_currentAmount <= _amountToGo)
                {
                    _currentAmount = _amountToGo;
                }

                inUpdate = true;
            }

            if (inUpdate)
            {
                SetCurrencyText(_currentAmount);
            }
            else if (OnCurrencyChangeComplete != null)
            {
                InvokeCoinChangeComplete();
                // Listeners are cleared after firing, so each subscription fires once and callers
                // must subscribe again for the next change.
                OnCurrencyChangeComplete = null;
            }
        }

        void SetCurrencyText(int currentCoins)
        {
            _text.text = PSUtil.GetAmountAsString(currentCoins);
        }

        void InvokeCoinChangeComplete()
        {
            OnCurrencyChangeComplete?.Invoke();
        }

        public void UpdateCountImmediate(int count)
        {
            // This path writes count.ToString(), while ticking uses PSUtil.GetAmountAsString, so
            // the two paths can show different formats.
            _text.text = count.ToString();
            _currentAmount = _amountToGo = count;
        }

        public void UpdateCount(int amount)
        {
            _amountToGo = amount;
        }
    }
}
