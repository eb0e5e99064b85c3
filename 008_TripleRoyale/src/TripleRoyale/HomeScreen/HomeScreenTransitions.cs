namespace TripleRoyale.HomeScreen
{
    /// <summary>
    /// Events of HomeScreenStateMachine: Start leaves Idle, and each start-up step of HomeScreen
    /// fires its completion event to move on to the next step.
    /// </summary>
    public enum HomeScreenTransitions
    {
        Start,
        PreloadAssetsComplete,
        LoadBackgroundImageComplete,
        ProgressBarInitialisationComplete,
        ButtonInitialisationComplete,
        EndOfContentCheckComplete,
        StartAnimationsComplete,
        AutoPopupSurfacingComplete
    }
}
