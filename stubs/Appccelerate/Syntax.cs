// Stand-in for Appccelerate.StateMachine 5.x fluent definition syntax: In(state).On(event).Goto(target).Execute(action).
using System;

namespace Appccelerate.StateMachine.Syntax
{
    /// <summary>
    /// Returned by <c>In(state)</c>: names the event that a transition of that state reacts to.
    /// </summary>
    public interface IEventSyntax<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        IOnSyntax<TState, TEvent> On(TEvent eventId);
    }

    /// <summary>
    /// Returned by <c>On(event)</c>: names the state the transition leads to.
    /// </summary>
    public interface IOnSyntax<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        IGotoSyntax<TState, TEvent> Goto(TState target);
    }

    /// <summary>
    /// Returned by <c>Goto(target)</c>: adds actions run while the transition is taken, in the
    /// order they were added.
    /// </summary>
    public interface IGotoSyntax<TState, TEvent>
        where TState : IComparable
        where TEvent : IComparable
    {
        IGotoSyntax<TState, TEvent> Execute(Action action);
    }
}
