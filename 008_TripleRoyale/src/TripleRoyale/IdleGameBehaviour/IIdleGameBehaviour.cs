using System;

namespace TripleRoyale.IdleGameBehaviour
{
    /// <summary>
    /// A behaviour driven by IdleGameBehaviourManager while the player is idle, e.g. gameplay
    /// hints. Times are idle-timer ticks in seconds, not wall-clock time.
    /// </summary>
    public interface IIdleGameBehaviour : IDisposable
    {
        void Initialise();

        /// <summary>
        /// Called every idle-timer second with the tick of the last interaction and the current tick.
        /// </summary>
        void Update(int lastInteractionTime, int currentTime);

        /// <summary>
        /// Called whenever the player interacts (tile or power-up played, timer resumed).
        /// </summary>
        void OnLastInteractionTimeReset();
    }
}
