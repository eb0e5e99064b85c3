// Stand-in for Appccelerate.StateMachine 5.x event arguments (Machine.Events): declined and failed transitions.
using System;

namespace Appccelerate.StateMachine.Machine.Events
{
    /// <summary>
    /// Describes a transition attempt: the state the machine was in and the event that was fired.
    /// </summary>
    public class TransitionEventArgs<TState, TEvent> : EventArgs
        where TState : IComparable
        where TEvent : IComparable
    {
        internal TransitionEventArgs(TState stateId, TEvent eventId)
        {
            StateId = stateId;
            EventId = eventId;
        }

        public TState StateId { get; }

        public TEvent EventId { get; }
    }

    /// <summary>
    /// Describes a transition whose action threw; <see cref="Exception"/> is what was thrown.
    /// </summary>
    public class TransitionExceptionEventArgs<TState, TEvent> : TransitionEventArgs<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        internal TransitionExceptionEventArgs(TState stateId, TEvent eventId, Exception exception)
            : base(stateId, eventId)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
