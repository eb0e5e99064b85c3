// Stand-in for Appccelerate.StateMachine 5.x definition building (Machine namespace): a flat, guard-free state machine definition.
using System;
using System.Collections.Generic;
using Appccelerate.StateMachine.Syntax;

namespace Appccelerate.StateMachine.Machine
{
    /// <summary>
    /// Collects the transitions of a flat state machine (<c>In(state).On(event).Goto(target)
    /// .Execute(action)</c>) and its initial state, then builds an immutable definition.
    /// If the same state and event are declared twice, the first declaration is the one taken.
    /// </summary>
    public class StateMachineDefinitionBuilder<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        private readonly Dictionary<TState, List<StateMachineDefinition<TState, TEvent>.Transition>> _transitions =
            new Dictionary<TState, List<StateMachineDefinition<TState, TEvent>.Transition>>();

        private bool _hasInitialState;
        private TState _initialState;

        /// <summary>
        /// The returned syntax offers only On, so a state here can have no entry or exit actions,
        /// unlike Appccelerate, whose In also offers ExecuteOnEntry and ExecuteOnExit.
        /// </summary>
        public IEventSyntax<TState, TEvent> In(TState state)
        {
            return new StateSyntax(this, state);
        }

        public void WithInitialState(TState initialState)
        {
            _initialState = initialState;
            _hasInitialState = true;
        }

        public StateMachineDefinition<TState, TEvent> Build()
        {
            if (!_hasInitialState)
            {
                throw new InvalidOperationException("The initial state is not configured: call WithInitialState before Build.");
            }

            var table = new Dictionary<TState, Dictionary<TEvent, StateMachineDefinition<TState, TEvent>.Transition>>();
            foreach (KeyValuePair<TState, List<StateMachineDefinition<TState, TEvent>.Transition>> pair in _transitions)
            {
                var byEvent = new Dictionary<TEvent, StateMachineDefinition<TState, TEvent>.Transition>();
                foreach (StateMachineDefinition<TState, TEvent>.Transition transition in pair.Value)
                {
                    if (!byEvent.ContainsKey(transition.EventId))
                    {
                        byEvent.Add(transition.EventId, transition.Copy());
                    }
                }

                table.Add(pair.Key, byEvent);
            }

            return new StateMachineDefinition<TState, TEvent>(table, _initialState);
        }

        private StateMachineDefinition<TState, TEvent>.Transition AddTransition(TState source, TEvent eventId)
        {
            if (!_transitions.TryGetValue(source, out List<StateMachineDefinition<TState, TEvent>.Transition> list))
            {
                list = new List<StateMachineDefinition<TState, TEvent>.Transition>();
                _transitions.Add(source, list);
            }

            var transition = new StateMachineDefinition<TState, TEvent>.Transition(eventId);
            list.Add(transition);
            return transition;
        }

        private sealed class StateSyntax : IEventSyntax<TState, TEvent>
        {
            private readonly StateMachineDefinitionBuilder<TState, TEvent> _builder;
            private readonly TState _state;

            public StateSyntax(StateMachineDefinitionBuilder<TState, TEvent> builder, TState state)
            {
                _builder = builder;
                _state = state;
            }

            public IOnSyntax<TState, TEvent> On(TEvent eventId)
            {
                return new TransitionSyntax(_builder.AddTransition(_state, eventId));
            }
        }

        private sealed class TransitionSyntax : IOnSyntax<TState, TEvent>, IGotoSyntax<TState, TEvent>
        {
            private readonly StateMachineDefinition<TState, TEvent>.Transition _transition;

            public TransitionSyntax(StateMachineDefinition<TState, TEvent>.Transition transition)
            {
                _transition = transition;
            }

            /// <summary>
            /// A transition here can have no guard, unlike Appccelerate, where On also offers If to
            /// choose between transitions for the same event.
            /// </summary>
            public IGotoSyntax<TState, TEvent> Goto(TState target)
            {
                _transition.HasTarget = true;
                _transition.Target = target;
                return this;
            }

            public IGotoSyntax<TState, TEvent> Execute(Action action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action));
                }

                _transition.Actions.Add(action);
                return this;
            }
        }
    }

    /// <summary>
    /// The built, immutable transition table plus initial state; each call to
    /// <see cref="CreatePassiveStateMachine"/> returns a new, independent machine.
    /// </summary>
    public class StateMachineDefinition<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        private readonly Dictionary<TState, Dictionary<TEvent, Transition>> _transitions;

        internal StateMachineDefinition(Dictionary<TState, Dictionary<TEvent, Transition>> transitions, TState initialState)
        {
            _transitions = transitions;
            InitialState = initialState;
        }

        internal TState InitialState { get; }

        public PassiveStateMachine<TState, TEvent> CreatePassiveStateMachine()
        {
            return new PassiveStateMachine<TState, TEvent>(this);
        }

        internal bool TryGetTransition(TState state, TEvent eventId, out Transition transition)
        {
            transition = null;
            return _transitions.TryGetValue(state, out Dictionary<TEvent, Transition> byEvent)
                && byEvent.TryGetValue(eventId, out transition);
        }

        /// <summary>
        /// One declared transition. Without a target it is internal: its actions run and the
        /// state does not change.
        /// </summary>
        internal sealed class Transition
        {
            public Transition(TEvent eventId)
            {
                EventId = eventId;
            }

            public TEvent EventId { get; }

            public bool HasTarget { get; set; }

            public TState Target { get; set; }

            public List<Action> Actions { get; } = new List<Action>();

            public Transition Copy()
            {
                var copy = new Transition(EventId) { HasTarget = HasTarget, Target = Target };
                copy.Actions.AddRange(Actions);
                return copy;
            }
        }
    }
}
