/*
 * Counts a value down once per second and shows it as prefixed, formatted text.
 * SetupStopWatchTimer registers OnEverySecondHandler with the TimeManager singleton. On each tick,
 * while the timer is running and not elapsed, the text is refreshed and OnTimerTick is raised
 * before the value drops by one. When the value goes below zero, the elapsed events fire and
 * Dispose clears the listeners and unregisters. Show and Hide play the in and out sequences when
 * present, otherwise they toggle the GameObject.
 */
using System;
using WELREREN;
using UnityEngine;

namespace TripleRoyale.Common_UI
{
    public class StopWatchTimer : MonoBehaviour, IDisposable
    {
        #region Serialized Fields

        [SerializeField]
        private string prefix;
        [SerializeField]
        private WELRERENText timerText;
        [SerializeField]
        public TimeManager.TimeFormat timeFormat;
        [SerializeField]
        public bool useDynamicTimeFormat;
        [SerializeField]
        private DoTweenAnimationSequencer inSequenceAnimation;
        [SerializeField]
        private DoTweenAnimationSequencer outSequenceAnimation;

        #endregion Serialized Fields

        #region Variables

        /// <summary>
        /// Current countdown value, not a start time; it is decremented each tick and ends at -1.
        /// </summary>
        private long timerStart;

        private bool _hasElapsed;

        private string _label;

        private bool _isTimerRunning;

        public event Action OnTimerElapsed;
        public event Action<long> OnTimerTick;

        #endregion Variables

        #region Properties

        private string Prefix
        {
            get
            {
                if (!string.IsNullOrEmpty(prefix))
                {
                    return prefix;
                }

                return _label;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// With didTimerStart false the countdown stays paused until ResumeCountdown. The label
        /// argument replaces the serialized prefix field, and the text is drawn once immediately.
        /// </summary>
        public void SetupStopWatchTimer(long targetTime, string label = "", bool didTimerStart = false)
        {
            _isTimerRunning = didTimerStart;
            _hasElapsed = false;
            TimeManager.Instance.RegisterForSecondComplete(OnEverySecondHandler);
            timerStart = targetTime;
            prefix = label;
            SetTime();
        }

        public long GetCurrentTimerValue()
        {
            return timerStart;
        }

        public void ResumeCountdown()
        {
            _isTimerRunning = true;
        }
        
        public void PauseTimer()
        {
            _isTimerRunning = false;
        }

        #endregion Public methods

        #region Private methods

        private void SetTime()
        {
            SetDynamicTimeFormat();

            var formattedTime = TimeManager.GetTimerStringWithFormat(timerStart, timeFormat);

            SetText(formattedTime);
        }

        private void SetText(string value)
        {
            // A space always separates prefix and time, even when the prefix is empty.
            timerText.SetText(Prefix + " " + value);
        }

        private void SetDynamicTimeFormat()
        {
            if (!useDynamicTimeFormat)
            {
                return;
            }

            // Remaining seconds are the countdown value itself. For example, 1800
            // gives MS, 5400 gives HM and 90000 gives DH.
            var timeRemaining = timerStart;

            //less than an hour
            if (timeRemaining < PSUtil.SECOND_IN_HOUR)
            {
                timeFormat = TimeManager.TimeFormat.MS;
                return;
            }

            //less than a day
            if (timeRemaining < PSUtil.DAY_IN_SECONDS)
            {
                timeFormat = TimeManager.TimeFormat.HM;
                return;
            }

            //more than a day
            timeFormat = TimeManager.TimeFormat.DH;
        }

        private void OnEverySecondHandler()
        {
            // Ticks are ignored while paused or after the countdown has elapsed, but the handler
            // stays registered until Dispose.
            if ( _hasElapsed ||!_isTimerRunning)
            {
                return;
            }

            // Zero is still shown and reported before the decrement, so a start value of 3 shows
            // 3, 2, 1, 0 and elapses on the fifth tick with -1.
            if (timerStart >= 0)
            {
                SetTime();
                OnTimerTick?.Invoke(timerStart);
                timerStart--;
            }
            else
            {
                _hasElapsed = true;
                TimerElapseHandler();
            }
        }

        public void Show()
        {
            if (inSequenceAnimation)
            {
                inSequenceAnimation.Play();
                // The out sequence is stopped so a hide in progress does not continue over the
                // show.
                outSequenceAnimation.Stop();
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
        
        public void Hide()
        {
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
        
        private void TimerElapseHandler()
        {
            OnTimerTick?.Invoke(timerStart);
            OnTimerElapsed?.Invoke();
            // Dispose drops all event subscribers after they are raised once, so listeners must
            // subscribe again after a new setup.
            Dispose();
        }

        private void OnDestroy()
        {
            // Unregistering on destroy stops TimeManager from calling into a destroyed object.
            Dispose();
        }

        public void Dispose()
        {
            OnTimerTick = null;
            OnTimerElapsed = null;

            TimeManager.Instance.UnregisterFromSecondComplete(OnEverySecondHandler);
        }

        #endregion Private methods
    }
}
