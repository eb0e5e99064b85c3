/*
 * Signal payload carrying whether haptic feedback is turned on.
 */
namespace Signals
{
    public struct SignalHaptic
    {
        public readonly bool Enabled;

        public SignalHaptic(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
