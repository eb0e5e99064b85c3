/*
 * Haptic settings, with amplitudes spanning 0 to 255, durations in three strengths, and which
 * gameplay event triggers feedback.
 */
namespace HapticFeedback
{
    public enum HapticAmplitude
    {
        ZERO = 0,
        LIGHT = 40,
        MEDIUM = 120,
        HEAVY = 255,
    }

    public enum HapticDuration
    {
        LIGHT = 20,
        MEDIUM = 40,
        HEAVY = 80,
    }

    public enum HapticType
    {
        None,
        Match,
        Shuffle
    }
}
