/*
 * Pairs an amplitude with a duration, the two values AndroidHaptics sends to the vibrator.
 */
namespace HapticFeedback
{
    public struct HapticEffect
    {
        public HapticAmplitude Amplitude;
        public HapticDuration Duration;

        public HapticEffect(HapticAmplitude amplitude, HapticDuration duration)
        {
            Amplitude = amplitude;
            Duration = duration;
        }
    }
}
