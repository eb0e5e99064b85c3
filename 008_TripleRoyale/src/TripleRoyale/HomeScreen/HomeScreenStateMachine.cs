/*
 * Builds a linear Appccelerate passive state machine for the home screen, running from Idle
 * through eight steps to SagaMapInitialized. Every transition executes one HomeScreen method, and
 * that method fires the next event when its work is done. As a result, the sequence only advances
 * as each step reports completion. No transitions leave SagaMapInitialized, so any event fired
 * after it is declined. Declined transitions and exceptions from step methods are only logged.
 */
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.Events;
using UnityEngine;

namespace TripleRoyale.HomeScreen
{
    public class HomeScreenStateMachine
    {
        private readonly HomeScreen _homeScreen;

        public PassiveStateMachine<HomeScreenStates, HomeScreenTransitions> Machine { get; private set; }

        public HomeScreenStateMachine(HomeScreen homeScreen)
        {
            _homeScreen = homeScreen;
            // The definition is built here, so Machine exists as soon as HomeScreen creates this
            // object, though it still has to be started.
            CreateStateMachineConfiguration();
        }

        private void CreateStateMachineConfiguration()
        {
            var stateMachineDefinitionBuilder = new StateMachineDefinitionBuilder<HomeScreenStates, HomeScreenTransitions>();

            // Idle only accepts Start, which HomeScreen fires right after starting the machine.
            stateMachineDefinitionBuilder.WithInitialState(HomeScreenStates.Idle);

            stateMachineDefinitionBuilder.In(HomeScreenStates.Idle)
                .On(HomeScreenTransitions.Start)
                .Goto(HomeScreenStates.PreloadAssets)
                .Execute(_homeScreen.PreloadAssets);

            stateMachineDefinitionBuilder.In(HomeScreenStates.PreloadAssets)
                .On(HomeScreenTransitions.PreloadAssetsComplete)
                .Goto(HomeScreenStates.LoadBackgroundImage)
                .Execute(_homeScreen.LoadBackgroundImage);

            stateMachineDefinitionBuilder.In(HomeScreenStates.LoadBackgroundImage)
                .On(HomeScreenTransitions.LoadBackgroundImageComplete)
                .Goto(HomeScreenStates.InitiliaseProgressBar)
                .Execute(_homeScreen.InitializeProgressBar);

            stateMachineDefinitionBuilder.In(HomeScreenStates.InitiliaseProgressBar)
                .On(HomeScreenTransitions.ProgressBarInitialisationComplete)
                .Goto(HomeScreenStates.InitiliaseButtons)
                .Execute(_homeScreen.InitializeButtons);

            stateMachineDefinitionBuilder.In(HomeScreenStates.InitiliaseButtons)
                .On(HomeScreenTransitions.ButtonInitialisationComplete)
                .Goto(HomeScreenStates.CheckForEndOfContent)
                .Execute(_homeScreen.CheckForEndOfContent);

            stateMachineDefinitionBuilder.In(HomeScreenStates.CheckForEndOfContent)
                .On(HomeScreenTransitions.EndOfContentCheckComplete)
                .Goto(HomeScreenStates.StartAnimations)
                .Execute(_homeScreen.StartAnimations);

            stateMachineDefinitionBuilder.In(HomeScreenStates.StartAnimations)
                .On(HomeScreenTransitions.StartAnimationsComplete)
                .Goto(HomeScreenStates.AutoPopup)
                .Execute(_homeScreen.SurfaceAutoPopup);

            stateMachineDefinitionBuilder.In(HomeScreenStates.AutoPopup)
                .On(HomeScreenTransitions.AutoPopupSurfacingComplete)
                .Goto(HomeScreenStates.SagaMapInitialized)
                .Execute(_homeScreen.OnHomeScreenInitializationComplete);

            // As a passive machine, it processes events on the thread that fires them rather than
            // on a worker thread of its own.
            Machine = stateMachineDefinitionBuilder.Build().CreatePassiveStateMachine();

            // A declined transition means the event has no transition from the current state, e.g.
            // Start fired twice. It is logged, not thrown.
            Machine.TransitionDeclined += OnTransitionDeclined;
            Machine.TransitionExceptionThrown += OnTransitionExceptionThrown;
        }

        #region StateMachine Events

        private void OnTransitionExceptionThrown(object sender, TransitionExceptionEventArgs<HomeScreenStates, HomeScreenTransitions> e)
        {
            // Logs the state and event where the step failed, then the exception itself.
            Debug.LogError(
                $"Transition <color=red>Exception Thrown</color> State=>{e.StateId} Transition=>{e.EventId}");
            Debug.LogException(e.Exception);
        }

        private void OnTransitionDeclined(object sender, TransitionEventArgs<HomeScreenStates, HomeScreenTransitions> e)
        {
            Debug.LogError($"Transition <color=red>Declined</color> State=>{e.StateId} Transition=>{e.EventId}");
        }

        #endregion
    }
}
