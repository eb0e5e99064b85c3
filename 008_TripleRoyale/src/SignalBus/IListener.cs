/*
 * Receives events of type T. Because T is contravariant, a listener for a base type also accepts
 * derived arguments.
 */
namespace SignalBus
{
    public interface IListener<in T>
    {
        void OnEventFired(T eventArgument);
    }
}
