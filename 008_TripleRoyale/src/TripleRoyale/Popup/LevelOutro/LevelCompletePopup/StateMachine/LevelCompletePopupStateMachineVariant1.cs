/*
 * Drives the level-complete popup's outro as a linear chain of steps. Each event, fired when the
 * current step finishes, moves the machine one state forward and runs the popup's next method as
 * the transition action. The popup's methods do the actual work, and this class only maps states
 * and events to them. An event fired in a state with no matching transition is declined and logged
 * as an error instead of changing state.
 */
using System;
using Appccelerate.StateMachine.Machine.Events;
using TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine;
using UnityEngine;


namespace TripleRoyale.Popup.LevelOutro.LevelCompletePopup.StateMachine
{
    public class LevelCompletePopupStateMachineVariant1
    {
        /// <summary>
        /// The popup whose methods serve as transition actions. They are bound as method-group
        /// delegates during CreateStateMachine, so this must be assigned before that call, as the
        /// constructor does.
        /// </summary>
        readonly LevelCompletePopup _levelCompletePopup;

        /// <summary>
        /// Exposed so the owner can start the machine and fire events. A passive machine runs
        /// transitions on the thread that fires the event.
        /// </summary>
        public Appccelerate.StateMachine.PassiveStateMachine<States, LevelCompleteStateMachineTransitions> Machine
        {
            get;private set;
        }

        public LevelCompletePopupStateMachineVariant1(LevelCompletePopup levelCompletePopup)
        {
            _levelCompletePopup = levelCompletePopup;
            CreateStateMachine();
        }

        void CreateStateMachine()
        {
            Appccelerate.StateMachine.Machine.StateMachineDefinitionBuilder<States, LevelCompleteStateMachineTransitions> builder = new Appccelerate.StateMachine.Machine.StateMachineDefinitionBuilder<States, LevelCompleteStateMachineTransitions>();
            
            builder.WithInitialState(States.Idle);

            builder.In(States.Idle)
                .On(LevelCompleteStateMachineTransitions.Start)
                .Goto(States.PlayInitialAnimations).Execute(_levelCompletePopup.PlayInitialAnimations);

            builder.In(States.PlayInitialAnimations)
                .On(LevelCompleteStateMachineTransitions.PopupInitialAnimationsComplete)
                .Goto(States.LeaderboardStarFlyAnimation).Execute(_levelCompletePopup.LeaderboardStarFlyAnimation);

            builder.In(States.LeaderboardStarFlyAnimation)
                .On(LevelCompleteStateMachineTransitions.LeaderboardStarFlyAnimationComplete)
                .Goto(States.GoldTilesCollectionAnimation).Execute(_levelCompletePopup.GoldenTilesCollection);
            
            builder.In(States.GoldTilesCollectionAnimation)
                .On(LevelCompleteStateMachineTransitions.GoldTilesCollectionAnimationComplete)
                .Goto(States.ProgressBarUpdate).Execute(_levelCompletePopup.UpdateProgressBar);
            
            builder.In(States.ProgressBarUpdate)
                .On(LevelCompleteStateMachineTransitions.ProgressBarUpdateComplete)
                .Goto(States.TryGrantChapterCompleteReward).Execute(_levelCompletePopup.TryGrantChapterCompleteReward);
            
            // The chapter reward step accepts two events that both lead to TryShowAutoPopup, so
            // the flow continues the same way whether or not a reward was granted.
            builder.In(States.TryGrantChapterCompleteReward)
                .On(LevelCompleteStateMachineTransitions.NotChapterComplete)
                .Goto(States.TryShowAutoPopup).Execute(_levelCompletePopup.TryShowAutoPopup);
            
            builder.In(States.TryGrantChapterCompleteReward)
                .On(LevelCompleteStateMachineTransitions.ChapterRewardGrantComplete)
                .Goto(States.TryShowAutoPopup).Execute(_levelCompletePopup.TryShowAutoPopup);
            
            // PlayButtonPanelIn has no outgoing transitions, so it is the final state. Any further
            // event there ends up in OnTransitionDeclined.
            builder.In(States.TryShowAutoPopup)
                .On(LevelCompleteStateMachineTransitions.AutoPopupSurfacingComplete)
                .Goto(States.PlayButtonPanelIn).Execute(_levelCompletePopup.PopupFlowComplete)    ;

            // The machine is built here but not started, so starting it and firing Start is left
            // to whoever holds Machine.
            Machine = builder.Build().CreatePassiveStateMachine();
            
            // Declined events and exceptions thrown by transition actions are only logged here and
            // are not rethrown.
            Machine.TransitionDeclined += OnTransitionDeclined;
            Machine.TransitionExceptionThrown += OnTransitionExceptionThrown;
        }

        private void OnTransitionExceptionThrown(object sender, TransitionExceptionEventArgs<States, LevelCompleteStateMachineTransitions> e)
        {
            // The color tags are Unity rich text, which highlights the failure kind in the
            // console.
            Debug.LogError($"Transition <color=red>Exception Thrown</color> State=>{e.StateId} Transition=>{e.EventId}");
            Debug.LogException(e.Exception);
        }

        private void OnTransitionDeclined(object sender, TransitionEventArgs<States, LevelCompleteStateMachineTransitions> e)
        {
            Debug.LogError($"Transition <color=red>Declined</color> State=>{e.StateId} Transition=>{e.EventId}");
        }
    }
}
