/*
 * States and triggers for the game board flow: a setup chain from asset preload through the auto
 * popup, then play, pause, win, lose, quit, restart and revive.
 */
namespace TripleRoyale.GameBoard
{
    public enum States
    {
        Idle,
        PreloadGameBoardAssets,
        LoadGameBackground,
        LoadLevelConfiguration,
        SetupUIElements,
        SetupTileRack,
        SetupBoardTiles,
        UpdateBoardTiles,
        CheckPowerUpUnlock,
        SetupTimer,
        SurfaceLevelIntro,
        TryShowAutoPopup,
        Play,
        GamePause,
        GameWin,
        GameLose,
        GameQuit,
        GameRestart,
        ReviveOngoing
    }

    /// <summary>
    /// Each setup state has a trigger named with Complete or Completed, as SetupTimerComplete is
    /// for SetupTimer.
    /// </summary>
    public enum Transitions
    {
        Start,
        PreloadGameBoardAssetsComplete,
        LoadGameBackgroundComplete,
        LoadLevelConfigurationComplete,
        SetupUIElementsComplete,
        SetupTileRackComplete,
        SetupBoardTilesComplete,
        UpdateBoardTilesComplete,
        CheckPowerUpUnlockCompleted,
        SetupTimerComplete,
        SurfaceLevelIntroComplete,
        TryShowAutoPopupComplete,
        GamePause,
        GameUnPause,
        GameWin,
        /// <summary>
        /// There are two lose triggers, one for a full tile rack and one for time running out.
        /// </summary>
        GameLoseTileRackFill,
        GameLoseTimeOver,
        GameQuit,
        GameUnload,
        Restart,
        ReviveStart,
        ReviveComplete,
        NextLevel,
        RetryLevel
    }
}
