/*
 * Drives the on-screen timer's animations. An entrance sequence enlarges the timer background at
 * the world origin and then slides and shrinks it back into place. A skip path jumps straight to
 * that settled state. A low-time warning turns on and off as the remaining value crosses a
 * threshold, and a single flag makes its play and reset sequencers start only when that state
 * changes, not on every tick. The stopwatch and timer transform are handed to callers as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge.Utilities;
using UnityEngine;

namespace TripleRoyale.DailyChallenge.Gameplay
{
    public class TimerViewHandler : MonoBehaviour
    {
        [SerializeField] private Transform timer;
        [SerializeField] private RectTransform timerBackground;
        [SerializeField] private TweenAnimation clockTickTween;
        [SerializeField] private DoTweenAnimationSequencer timerInSequence;
        [SerializeField] private DoTweenAnimationSequencer punchScale;
        [SerializeField] private DoTweenAnimationSequencer lowOnTimerColorChangeAnimation;
        [SerializeField] private DoTweenAnimationSequencer lowOnTimerColorChangeAnimationReset;
        [SerializeField] private DoTweenAnimationSequencer lowOnTimerScaleChangeAnimation;
        [SerializeField] private DoTweenAnimationSequencer lowOnTimerScaleChangeAnimationReset;
        [SerializeField] private StopWatchTimer timerValueHolder;

        /// <summary>
        /// Set by PlayLowOnTimerAnimation and cleared by LowOnTimerAnimationReset.
        /// CheckForTimerAnimation reads it so that neither pair of sequencers restarts on each
        /// call.
        /// </summary>
        private bool _isTimerAnimationRunning;
        public void PlayTimerInAnimation(Action callBack = null)
        {
            StartCoroutine(TimerInAnimation(callBack));
        }

        /// <summary>
        /// Waits for the whole in-sequence, starts the clock tick, pauses 0.8 s, then moves and
        /// scales back over 0.3 s. The callback fires only after the move tween completes, roughly
        /// the in-sequence duration plus 1.1 s.
        /// </summary>
        private IEnumerator TimerInAnimation(Action callBack = null)
        {
            timerBackground.position = Vector2.zero;
            timerBackground.localScale =  Vector3.one * 2f;
            timerInSequence.Play();
            yield return new WaitForSeconds(timerInSequence.GetTotalDuration());
            clockTickTween.PlayTween();
            yield return new WaitForSeconds(0.8f);
            var moveTween = timerBackground.DOLocalMove(Vector3.zero, 0.3f);
            timerBackground.DOScale(Vector3.one, 0.3f);
            yield return moveTween.WaitForCompletion();
            callBack?.Invoke();
        }

        public void SkipAnimation()
        {
            // World position is zeroed first, but the local zero assigned two lines below decides
            // the final placement.
            timerBackground.position = Vector2.zero;
            clockTickTween.PlayTween();
            timerBackground.localPosition = Vector3.zero;
            timerBackground.localScale = Vector3.one;
        }

        public void FadeInTimer()
        {
            timerInSequence.Play();
        }

        public void ToggleTweenPause(bool isPaused)
        {
            clockTickTween.ToggleTweenPause(isPaused);
        }

        public void PlayLowOnTimerAnimation()
        {
            _isTimerAnimationRunning = true;
            lowOnTimerColorChangeAnimation.Play();
            lowOnTimerScaleChangeAnimation.Play();
        }

        public void LowOnTimerAnimationReset()
        {
            _isTimerAnimationRunning = false;
            lowOnTimerColorChangeAnimationReset.Play();
            lowOnTimerScaleChangeAnimationReset.Play();
        }

        public void CheckForTimerAnimation(long timerValue)
        {
            // With the threshold of 30, a value of 25 starts the warning once. A later 31 or 0
            // resets it. While the warning is idle, 40 or 0 changes nothing.
            if (timerValue is > 0 and <= 30 && !_isTimerAnimationRunning)
            {
                PlayLowOnTimerAnimation();
            }
            else
            {
                if (_isTimerAnimationRunning)
                {
                    if (timerValue is > 30 or <= 0)
                    {
                        LowOnTimerAnimationReset();
                    }
                }
            }
        }


        public StopWatchTimer GetTimerValue()
        {
            return timerValueHolder;
        }

        public Transform GetTimerTransform()
        {
            return timer;
        }

        public void DoPunchScale()
        { 
            punchScale.Play();
        }
    }
}
