/*
 * Holds the current gameplay mode, starting at NormalGamePlay. Each change stores the new mode,
 * asks LevelManager to react, and records the mode as a custom tracking key.
 */
using TripleRoyale.GameBoard;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace Managers
{
    public class GameModeManager : System.IDisposable
    {
        private GameplayModes _gameplayModes;
        private LevelManager _levelManager;

        public GameModeManager()
        {
            _gameplayModes = GameplayModes.NormalGamePlay;
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
        }

        public void ChangeGameMode(GameplayModes gameMode)
        {
            _gameplayModes = gameMode;
            // Called after the field is set, so anything that reads GetGameMode during this call
            // already sees the new mode.
            _levelManager.HandleGameModeChange();
            Core.GameEvents.TrackCustomKey("game_mode", gameMode.ToString());
        }

        public GameplayModes GetGameMode()
        {
            return _gameplayModes;
        }

        public void Dispose()
        {
        }
    }
}
