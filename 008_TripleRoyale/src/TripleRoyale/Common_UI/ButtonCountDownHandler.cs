/*
 * Runs a whole-second countdown on a button. One coroutine rewrites the label each second as the
 * base text plus countDownText formatted with the seconds left. An optional second coroutine fills
 * an image from 0 to 1 over the same span. When the text count reaches the full time, the
 * completion callback runs. Initialise must come first, and it registers for a pause/resume signal
 * on the shared SignalBus that stops or restarts both coroutines; Dispose stops them and
 * unregisters.
 */
using System;
using System.Collections;
using ObsaRio.DependencyManagement;
using WELREREN;
using static Signals.LevelOutroSignal;
using SignalBus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.Common_UI
{
    public class ButtonCountDownHandler : MonoBehaviour
    {
        private const float FILL_START_VALUE = 0f;
        private const float FILL_END_VALUE = 1f;

        [SerializeField] private WELRERENText textOnButton;
        [SerializeField] private string countDownText;
        [SerializeField] private WELRERENImage countDownFill;
        [SerializeField] private bool showFillAnimation;

        private bool _isInitialised;
        /// <summary>
        /// Whole seconds counted by the text coroutine. The count is kept across a pause, so a
        /// resume continues from it.
        /// </summary>
        private int _timePassed;
        private System.Action _onCountDownComplete;
        private int _countDownTime;
        private string _baseButtonText;
        private SignalBus.SignalBus _signalBus;
        /// <summary>
        /// Frame time in seconds summed by the fill coroutine, kept apart from the whole-second
        /// text counter.
        /// </summary>
        private float _timeElapsed;
        private bool _isPaused;

        /// <summary>
        /// Timers are reset before the coroutines start, so the first shown value is the full time.
        /// </summary>
        public void Initialise(Action onCountDownComplete, int countDownTime)
        {
            _countDownTime = countDownTime;
            _onCountDownComplete = onCountDownComplete;

            _timeElapsed = 0;
            _timePassed = 0;
            _isPaused = false;

            SetupUIInitialState();
            StartAnimations();

            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalPauseAndResumeCountDownTimer>(SignalPauseAndResumeCountDownTimerHandler);
            _isInitialised = true;
        }

        private void SetupUIInitialState()
        {
            countDownFill.fillAmount = FILL_START_VALUE;
            // The base text is captured only once, so a later Initialise doesn't append the
            // countdown to a label that already shows one.
            if (_baseButtonText == null)
            {
                _baseButtonText = textOnButton.text;
            }
        }

        private void StartAnimations()
        {
            // Started by name so that StopCoroutine with the same string can stop it; Unity stops
            // string-started coroutines only this way.
            StartCoroutine("StartCountdownTextAnimation");
            countDownFill.gameObject.SetActive(showFillAnimation);
            if (showFillAnimation)
            {
                StartCoroutine("FillAnimation");
            }
        }

        private IEnumerator StartCountdownTextAnimation()
        {
            while (_timePassed < _countDownTime)
            {
                // With _countDownTime 5, the label shows 5, 4, 3, 2, 1, one per second; after the
                // fifth wait _timePassed is 5 and the loop ends.
                int timeToShow = _countDownTime - _timePassed;
                textOnButton.text = _baseButtonText + string.Format(countDownText, timeToShow);
                yield return new WaitForSeconds(1);
                _timePassed++;
            }

            // True whenever the loop ends on its own, including a countdown time of 0, where the
            // callback runs at once.
            if (_timePassed == _countDownTime)
            {
                _onCountDownComplete?.Invoke();
            }
        }

        private IEnumerator FillAnimation()
        {
            while (_timeElapsed < _countDownTime)
            {
                // For example, with 4 seconds in total and 1 second elapsed, the fill is 0.25.
                float t = Mathf.Lerp(FILL_START_VALUE, FILL_END_VALUE, _timeElapsed / _countDownTime);
                countDownFill.fillAmount = t;

                _timeElapsed += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            countDownFill.fillAmount = FILL_END_VALUE; // Ensure it reaches the end value exactly
        }

        private void SignalPauseAndResumeCountDownTimerHandler(SignalPauseAndResumeCountDownTimer signalData)
        {
            if (signalData.pause)
            {
                PauseAnimations();
                return;
            }

            ResumeAnimations();
        }

        private void PauseAnimations()
        {
            StopCoroutine("StartCountdownTextAnimation");
            StopCoroutine("FillAnimation");
            _isPaused = true;
        }

        private void ResumeAnimations()
        {
            // Ignored unless paused, which keeps duplicate coroutines from starting, and ignored
            // once the text count has finished. On resume the counters continue, but the current
            // second's wait starts over.
            if (!_isPaused || _timePassed >= _countDownTime)
            {
                return;
            }

            _isPaused = false;
            StartAnimations();
        }

        public void Dispose()
        {
            // The guard makes repeated Dispose calls harmless and avoids touching _signalBus
            // before Initialise has set it.
            if (!_isInitialised)
            {
                return;
            }

            _isInitialised = false;
            PauseAnimations();
            _signalBus.Unregister<SignalPauseAndResumeCountDownTimer>(SignalPauseAndResumeCountDownTimerHandler);
        }
    }
}
