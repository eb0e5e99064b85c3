/*
 * Base class for a progress bar that can fill past its maximum, granting a reward each time it
 * fills. Initialize must run first; it builds the state machine in Idle and sets up the slider.
 * StartProgressFill stores the amount to add and raises StartFillProgress, which makes the state
 * machine call FillProgress. A fill that reaches the maximum animates to full and then goes
 * through GrantReward back into FillProgress with the remainder. A fill that stays short of the
 * maximum ends in the subclass's ProgressFillComplete.
 */
using System;
using DS.CommonUI;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
    public abstract class ProgressiveRewardCollectionManager : MonoBehaviour
    {
        private const float MIN_FILL_DURATION = 0.2f;
        private const float MAX_FILL_DURATION = 1f;
        
        [SerializeField] protected CurrentMaxSlider slider;
        
        protected ProgressiveRewardCollectionStateMachine _progressiveRewardCollectionStateMachine;
        /// <summary>
        /// Holds the amount still to add. It is reduced to the overflow each time the bar fills.
        /// </summary>
        protected int _toFill;
        
        public virtual void Initialize(int progressCurrentValue, int progressMaxValue)
        {
            _progressiveRewardCollectionStateMachine = new ProgressiveRewardCollectionStateMachine();
            _progressiveRewardCollectionStateMachine.Initialize(this, States.Idle);
            slider.Setup(progressCurrentValue, progressMaxValue);
        }
        
        public virtual void StartProgressFill(int toFill, Action callBack = null)
        {
            _toFill = toFill;
            _progressiveRewardCollectionStateMachine.RaiseStateMachineTransition(Transitions.StartFillProgress);
        }

        /// <summary>
        /// Declared async void, so the state machine's call returns at the first await. The next
        /// transition is raised later, from the continuation, once the slider animation ends.
        /// </summary>
        public virtual async void FillProgress()
        {
            if (_toFill > 0)
            {
                // For example, with current 3, max 5 and 4 to add, the total is 7, which reaches
                // the maximum, so the overflow of 2 is kept.
                int transitionAmount = (int)(slider.CurrentProgress + _toFill);
                int colorChangeAmount = 0;
                if (transitionAmount >= slider.MaxProgress)
                {
                    _toFill = (int)(transitionAmount - slider.MaxProgress);
                    colorChangeAmount = (int)slider.MaxProgress;
                    // The duration scales with the target value, not with the amount added. Each
                    // unit adds 0.2 seconds, and the total is clamped between 0.2 and 1 second, so
                    // a target of 5 or more always takes 1 second.
                    var fillDuration = Mathf.Clamp(colorChangeAmount * MIN_FILL_DURATION, MIN_FILL_DURATION, MAX_FILL_DURATION);
                    await slider.TransitionTo(colorChangeAmount, fillDuration);
                    // This leads to GrantReward, whose completion calls FillProgress again with
                    // the remaining amount.
                    _progressiveRewardCollectionStateMachine.RaiseStateMachineTransition(
                        Transitions.ProgressBarFilled);
                }
                else
                {
                    colorChangeAmount = transitionAmount;
                    var fillDuration = Mathf.Clamp(colorChangeAmount * MIN_FILL_DURATION, MIN_FILL_DURATION, MAX_FILL_DURATION);
                    await slider.TransitionTo(colorChangeAmount, fillDuration);
                    _progressiveRewardCollectionStateMachine.RaiseStateMachineTransition(
                        Transitions.ProgressFillComplete);
                }
            }
            else
            {
                // With nothing left to add, the pass ends straight away. This case also ends the
                // grant loop when a fill leaves no overflow.
                _progressiveRewardCollectionStateMachine.RaiseStateMachineTransition(Transitions.ProgressFillComplete);
            }
        }

        public virtual void GrantReward()
        {
            // Moves from the grant state back into FillProgress. Subclasses that override this
            // must still raise this transition to continue filling.
            _progressiveRewardCollectionStateMachine.RaiseStateMachineTransition(Transitions.OnRewardGrantComplete);
        }

        public abstract void ProgressFillComplete();

        /// <summary>
        /// Zeroing the remainder makes the next FillProgress pass end with ProgressFillComplete
        /// instead of filling further.
        /// </summary>
        public void EventCompleteResetFill()
        {
            _toFill = 0;
        }
    }
}
