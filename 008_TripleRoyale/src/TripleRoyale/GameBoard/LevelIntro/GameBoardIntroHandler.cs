/*
 * Shows the gameboard intro popup, passing the level config and gameplay screen as arguments, only
 * when the current game mode is BonusLevel; other modes show nothing.
 */
using Data.ConfigData.BaseClasses;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.Popup.GameboardIntro;

namespace TripleRoyale.GameBoard.LevelIntro
{
    public class GameBoardIntroHandler
    {
        public void TrySurfaceGameBoardIntro(BaseLevelConfigData baseLevelConfigData, GameplayScreen gameplayScreen)
        {
            TrySurfaceBonusLevelIntroPopup(baseLevelConfigData, gameplayScreen);
        }

        private bool TrySurfaceBonusLevelIntroPopup(BaseLevelConfigData baseLevelConfigData, GameplayScreen gameplayScreen)
        {
            GameModeManager gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            if (gameModeManager.GetGameMode() == GameplayModes.BonusLevel)
            {
                // In bonus mode the config must be a BonusLevelConfigData, because the explicit
                // cast throws InvalidCastException for any other type.
                PSScreenManager.ShowPopup<GameBoardIntroPopup>(
                    new object[]
                    {
                        (Data.ConfigData.BonusLevelsConfigData.BonusLevelConfigData)baseLevelConfigData,
                        gameplayScreen
                    });
                return true;
            }

            return false;
        }
    }
}
