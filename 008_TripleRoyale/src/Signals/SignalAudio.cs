/*
 * Two signal payloads carrying an on/off flag, one for music and one for sound effects, so
 * listeners can subscribe to each separately.
 */
namespace Signals
{
    public class SignalAudio
    {
        public readonly struct SignalMusicState
        {
            public readonly bool Enabled;

            public SignalMusicState(bool enabled)
            {
                Enabled = enabled;
            }
        }

        public readonly struct SignalSfxState
        {
            public readonly bool Enabled;

            public SignalSfxState(bool enabled)
            {
                Enabled = enabled;
            }
        }
    }
}
