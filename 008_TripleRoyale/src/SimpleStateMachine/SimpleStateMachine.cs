/*
 * A table-driven state machine. Initialize builds a two-level lookup from the current state and a
 * transition to a StateAction holding the next state and a callback. RaiseStateMachineTransition
 * follows one entry and runs its callback. Initialize must run first, because the table is created
 * there.
 */
using System;
using System.Collections.Generic;

namespace SimpleStateMachine
{
    public class StateAction<TState>
    {
        public TState NewState;
        public Action TransitionAction;

        public StateAction(TState state, Action action)
        {
            NewState = state;
            TransitionAction = action;
        }
    }

    public class SimpleStateMachine<TState, TTransition>
    {
        private Dictionary<TState, Dictionary<TTransition, StateAction<TState>>> _tileStateMachine;
        /// <summary>
        /// Starts as default(TState), because nothing in this class assigns it before the first
        /// transition. That state needs an entry in the table, or the first lookup throws
        /// KeyNotFoundException.
        /// </summary>
        private TState                                                           _currentState;

        public void Initialize(
            List<Tuple<TState, TTransition, TState, Action>> stateMachineData
        )
        {
            _tileStateMachine = new Dictionary<TState, Dictionary<TTransition, StateAction<TState>>>();
            foreach (var data in stateMachineData)
            {
                if (!_tileStateMachine.ContainsKey(data.Item1))
                    _tileStateMachine.Add(data.Item1, new Dictionary<TTransition, StateAction<TState>>());

                // A repeated (state, transition) pair makes Dictionary.Add throw
                // ArgumentException. Different transitions from the same state share one inner
                // dictionary.
                _tileStateMachine[data.Item1].Add(data.Item2,
                                                  new StateAction<TState>(data.Item3, data.Item4)
                                                 );
            }
        }

        /// <summary>
        ///     raises state transition and invokes action, please do not unregister action in transition
        /// </summary>
        /// <param name="transition"></param>
        public void RaiseStateMachineTransition(TTransition transition)
        {
            if (_tileStateMachine[_currentState].ContainsKey(transition))
            {
                var oldState = _currentState;
                // The state changes before the action runs, so the action sees the new state. For
                // example, with (Idle, Tap, Selected, a), raising Tap from Idle sets Selected and
                // then calls a.
                _currentState = _tileStateMachine[_currentState][transition].NewState;
                _tileStateMachine[oldState][transition].TransitionAction?.Invoke();
            }
            else
                throw new Exception(
                                    "Transition " + transition +
                                    " not found for Current State " +
                                    _currentState
                                   );
        }
    }
}
