/*
 * Shows the time left until a target timestamp in a text field, refreshed by a CountDownTimerCore
 * that ticks each second and reports once when the time has passed. The timer either creates and
 * owns its core or borrows one from a caller, and Dispose disposes only an owned core. When the
 * time passes, it shows the elapsed string, disposes the core, raises OnTimerElapsed and detaches.
 * The label serves as a format string with the time as {0}, and the time format can switch by
 * range of time left.
 */
using System;
using WELREREN;
using UnityEngine;

namespace TripleRoyale.Common_UI
{
    public class CountDownTimer : MonoBehaviour, IDisposable
    {
        private readonly TimeSpan _second = TimeSpan.FromSeconds(1);
        
        [SerializeField] private string timerLabel;
        [SerializeField] private WELRERENText timerText;
        [SerializeField] public TimeManager.TimeFormat timeFormat;
        [SerializeField] public bool useDynamicTimeFormat;
        [SerializeField] private DoTweenAnimationSequencer inSequenceAnimation;
        [SerializeField] private DoTweenAnimationSequencer outSequenceAnimation;

        private string _elapsedString;
        private CountDownTimerCore _core;
        /// <summary>
        /// True when the core came from the caller. Dispose then only unsubscribes instead of
        /// disposing the core.
        /// </summary>
        private bool _isCoreBorrowed;
        private bool _allowPrefixForElapsedString;
        private bool _hasTimeElapsed;

        private string Prefix
        {
            // Falls back to "{0}", so an empty label shows the value alone.
            get
            {
                if (!string.IsNullOrEmpty(timerLabel))
                {
                    return timerLabel;
                }
                return "{0}";
            }
        }
        public event Action OnTimerElapsed;

        public void Initialize()
        {
        }

        public void StartCountDown(long targetTime, string label = "",
            string elapsedString = "", bool allowPrefixForElapsedString = true)
        {
            Dispose();
            _isCoreBorrowed = false;
            _hasTimeElapsed = false;
            _core = new CountDownTimerCore(targetTime);
            _allowPrefixForElapsedString = allowPrefixForElapsedString;
            // _core already equals the new core, so the overload does not dispose it.
            StartCountDown(_core, label, elapsedString, allowPrefixForElapsedString);
            // The overload sets _isCoreBorrowed to true; setting it back to false marks this core
            // as owned, so Dispose will dispose it.
            _isCoreBorrowed = false;
        }
         public void StartCountDown(CountDownTimerCore core, string label = "",
             string elapsedString = "",bool allowPrefixForElapsedString = true)
        {
            // Switching to a different core detaches from the previous one and disposes it if
            // owned; the same core is kept as is.
            if (_core != core)
            {
                Dispose();
            }
            _isCoreBorrowed = true;
            _core = core;
            _allowPrefixForElapsedString = allowPrefixForElapsedString;
            _hasTimeElapsed = false;
            // Removing the handlers before adding them keeps a repeated start on the same core
            // from subscribing twice.
            _core.OnTimerElapsed -= TimerElapseHandler;
            _core.OnTimerTick -= OnEverySecondHandler;
            _core.OnTimerElapsed += TimerElapseHandler;
            _core.OnTimerTick += OnEverySecondHandler;
            _elapsedString = elapsedString;
            timerLabel = label;
            // Shows the remaining time at once rather than waiting up to a second for the first
            // tick.
            SetTime();

        }

        private void TimerElapseHandler()
        {
            _hasTimeElapsed = true;
            SetText(_elapsedString);
            // The core is disposed here whether it is owned or borrowed, which stops its
            // per-second callback; the Dispose that follows then only unsubscribes and clears
            // _core.
            _core?.Dispose();
            OnTimerElapsed?.Invoke();
            Dispose();
        }

        private void OnEverySecondHandler()
        {
            SetTime();
        }

        public void SetTime()
        {
            if (_core == null)
            {
                return;
            }
            SetDynamicTimeFormat();
            string timerContent = TimeManager.GetTimeRemainingAsString(_core.TargetTime, timeFormat);
            SetText(timerContent);
        }

        private void SetDynamicTimeFormat()
        {
            if (!useDynamicTimeFormat)
            {
                return;
            }
            long remainingTime = _core.TargetTime - PSUtil.GetCurrentTimestamp();
            // Fewer than PSUtil.SECOND_IN_HOUR seconds left gives MS, fewer than
            // PSUtil.DAY_IN_SECONDS gives HM, and anything else gives DH. The choice overwrites
            // the serialized timeFormat.
            if (remainingTime < PSUtil.SECOND_IN_HOUR)
            {
                timeFormat = TimeManager.TimeFormat.MS;
                return;
            }
            if (remainingTime < PSUtil.DAY_IN_SECONDS)
            {
                timeFormat = TimeManager.TimeFormat.HM;
                return;
            }
            timeFormat = TimeManager.TimeFormat.DH;
        }
        
        public void SetText(string value)
        {
            string formattedValue = value;
            // The prefix is skipped only when the time has passed and the caller turned off the
            // prefix for the elapsed string.
            if (_allowPrefixForElapsedString || !_hasTimeElapsed)
            {
                formattedValue = string.Format(Prefix, value); 
            }
            timerText.SetText(formattedValue);
        }

        public void Show()
        {
            // When an in-animation is assigned, it plays and the out-animation is stopped;
            // otherwise the object is simply activated.
            if (inSequenceAnimation)
            {
                inSequenceAnimation.Play();
                outSequenceAnimation.Stop();
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            // Mirrors Show: with an out-animation assigned, it plays and the in-animation stops;
            // otherwise the object is deactivated.
            if (outSequenceAnimation)
            {
                inSequenceAnimation.Stop();
                outSequenceAnimation.Play();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Dispose()
        {
            if (_core == null)
            {
                return;
            }
            _core.OnTimerElapsed -= TimerElapseHandler;
            _core.OnTimerTick-= OnEverySecondHandler;
            if (!_isCoreBorrowed)
            {
                _core.Dispose();
            }
            _core = null;
        }
    }
}
