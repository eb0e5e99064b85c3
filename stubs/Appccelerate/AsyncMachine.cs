// Stand-in for the Appccelerate.StateMachine.AsyncMachine namespace: imported by the game but nothing in it is used.
namespace Appccelerate.StateMachine.AsyncMachine
{
    /// <summary>
    /// Placeholder so that <c>using Appccelerate.StateMachine.AsyncMachine;</c> resolves. The game
    /// uses no async machine; this type deliberately shares no name with
    /// <c>Appccelerate.StateMachine.Machine</c> so both namespaces can be imported together.
    /// </summary>
    public static class AsyncMachineNamespacePlaceholder
    {
    }
}
