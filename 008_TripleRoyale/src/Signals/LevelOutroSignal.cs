/*
 * Signal payloads for the level outro: a flag choosing pause or resume of the countdown, and a
 * trigger with no data.
 */
namespace Signals
{
    public class LevelOutroSignal
    {
        public struct SignalPauseAndResumeCountDownTimer
        {
            public readonly bool pause;

            public SignalPauseAndResumeCountDownTimer(bool pause)
            {
                this.pause = pause;
            }
        }

        public readonly struct LevelOutroTrigger
        {
        }
    }
}
