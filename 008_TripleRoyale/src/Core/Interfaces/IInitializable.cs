using UnityEngine;

namespace Core.Interfaces
{
    /// <summary>
    /// Synchronous setup hook, unlike the Task-returning Initialize on IGameModeDataManager.
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Initialize method
        /// </summary>
        void Initialize();
    }
}
