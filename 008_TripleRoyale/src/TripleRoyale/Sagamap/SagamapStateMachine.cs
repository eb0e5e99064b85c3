/*
 * Builds the saga map screen's setup sequence as a passive Appccelerate state machine: a single
 * line of states from Idle to SagamapInitialized, where each transition calls one method on the
 * screen. The screen fires every transition itself, so each step must fire the next completion
 * event, or the sequence stops in that state. Declined events and exceptions thrown by transition
 * actions are only logged.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.Events;
using UnityEngine;

namespace TripleRoyale.Sagamap
{
    public class SagamapStateMachine
    {
        private SagamapScreen _sagamapScreen;
        public PassiveStateMachine<States, Transitions> Machine { get; private set; }

        public SagamapStateMachine(SagamapScreen sagamapScreen)
        {
            _sagamapScreen = sagamapScreen;
            CreateStateMachineConfiguration();
        }

        private void CreateStateMachineConfiguration()
        {
            var def = new StateMachineDefinitionBuilder<States, Transitions>();

            // Idle only accepts Start, so nothing runs until the screen starts the machine and
            // fires that event.
            def.WithInitialState(States.Idle);

            def.In(States.Idle)
                .On(Transitions.Start)
                .Goto(States.PreloadSagamapAssets)
                .Execute(_sagamapScreen.PreloadSagamapAssets);
            
            def.In(States.PreloadSagamapAssets)
                .On(Transitions.PreloadSagamapAssetsComplete)
                .Goto(States.InitializeScrollView)
                .Execute(_sagamapScreen.InitializeScrollView);
            
            def.In(States.InitializeScrollView)
                .On(Transitions.InitializeScrollViewComplete)
                .Goto(States.LoadBackgroundImage)
                .Execute(_sagamapScreen.LoadBackgroundImage);
            
            def.In(States.LoadBackgroundImage)
                .On(Transitions.LoadBackgroundImageComplete)
                .Goto(States.UpdateSagamapUI)
                .Execute(_sagamapScreen.UpdateSagamapUI);
            
            def.In(States.UpdateSagamapUI)
                .On(Transitions.UpdateSagamapUIComplete)
                .Goto(States.CheckForChapterCompletionRewards)
                .Execute(_sagamapScreen.CheckForChapterCompletion);
            
            def.In(States.CheckForChapterCompletionRewards)
                .On(Transitions.CheckForChapterCompletionRewardsComplete)
                .Goto(States.AutoPopup)
                .Execute(_sagamapScreen.SurfaceAutoPopup);
            
            // SagamapInitialized has no outgoing transitions, so any event fired once it is
            // reached is declined and logged.
            def.In(States.AutoPopup)
                .On(Transitions.AutoPopupSurfaceComplete)
                .Goto(States.SagamapInitialized)
                .Execute(_sagamapScreen.OnSagaMapInitialized);
            
            Machine = def.Build().CreatePassiveStateMachine();
            
            // Both handlers are attached after the machine is built, so declined events and action
            // exceptions end up in the Unity log with the state and event that caused them.
            Machine.TransitionDeclined += OnTransitionDeclined;
            Machine.TransitionExceptionThrown += OnTransitionExceptionThrown;
        }
        
        private void OnTransitionExceptionThrown(object sender, TransitionExceptionEventArgs<States, Transitions> e)
        {
            var log =
                string.Format($"Transition <color=red>Exception Thrown</color> State=>{e.StateId} Transition=>{e.EventId}");
            Debug.LogError(log);

            Debug.LogException(e.Exception);
        }

        private void OnTransitionDeclined(object sender, TransitionEventArgs<States, Transitions> e)
        {
            var log =
                string.Format($"Transition <color=red>Declined</color> State=>{e.StateId} Transition=>{e.EventId}");
            Debug.LogError(log);
        }
    }
}
