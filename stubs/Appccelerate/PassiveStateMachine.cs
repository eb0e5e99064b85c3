// Stand-in for Appccelerate.StateMachine 5.x PassiveStateMachine: queued, non-re-entrant event processing on the caller's thread.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.Events;

namespace Appccelerate.StateMachine
{
    /// <summary>
    /// A passive state machine: events are processed synchronously on the thread that calls
    /// <see cref="Fire"/> or <see cref="Start"/>. Events fired before <see cref="Start"/> wait in
    /// the queue and run when the machine starts. An event fired from inside a transition action
    /// is queued and runs after the current transition has finished (no recursion). An event with
    /// no transition in the current state raises <see cref="TransitionDeclined"/> and leaves the
    /// state unchanged. An exception thrown by an action raises
    /// <see cref="TransitionExceptionThrown"/>; the remaining actions still run and the transition
    /// still completes. With no subscriber the exception is rethrown to the caller of
    /// Fire/Start, that transition is abandoned in its source state, and events still queued stay
    /// queued until the next Fire or Start.
    /// </summary>
    public class PassiveStateMachine<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        private readonly StateMachineDefinition<TState, TEvent> _definition;
        private readonly Queue<TEvent> _queue = new Queue<TEvent>();

        private TState _currentState;
        private bool _isRunning;
        private bool _isExecuting;

        internal PassiveStateMachine(StateMachineDefinition<TState, TEvent> definition)
        {
            _definition = definition;
            _currentState = definition.InitialState;
        }

        public event EventHandler<TransitionEventArgs<TState, TEvent>> TransitionDeclined;

        public event EventHandler<TransitionExceptionEventArgs<TState, TEvent>> TransitionExceptionThrown;

        public void Start()
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            Execute();
        }

        public void Fire(TEvent eventId)
        {
            _queue.Enqueue(eventId);
            Execute();
        }

        private void Execute()
        {
            if (_isExecuting || !_isRunning)
            {
                return;
            }

            _isExecuting = true;
            try
            {
                while (_queue.Count > 0)
                {
                    ProcessEvent(_queue.Dequeue());
                }
            }
            finally
            {
                _isExecuting = false;
            }
        }

        private void ProcessEvent(TEvent eventId)
        {
            TState source = _currentState;
            if (!_definition.TryGetTransition(source, eventId, out StateMachineDefinition<TState, TEvent>.Transition transition))
            {
                TransitionDeclined?.Invoke(this, new TransitionEventArgs<TState, TEvent>(source, eventId));
                return;
            }

            foreach (Action action in transition.Actions)
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    EventHandler<TransitionExceptionEventArgs<TState, TEvent>> handler = TransitionExceptionThrown;
                    if (handler == null)
                    {
                        ExceptionDispatchInfo.Capture(exception).Throw();
                    }

                    handler(this, new TransitionExceptionEventArgs<TState, TEvent>(source, eventId, exception));
                }
            }

            if (transition.HasTarget)
            {
                _currentState = transition.Target;
            }
        }
    }
}
