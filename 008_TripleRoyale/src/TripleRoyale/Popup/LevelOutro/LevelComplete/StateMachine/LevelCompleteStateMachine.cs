/*
 * Declares nine states and nine transition triggers for the level-complete popup sequence. Values
 * are implicit from 0 in declaration order, so Idle is the default state and Start the default
 * trigger; inserting a member shifts the values of every member after it.
 */
using Appccelerate.StateMachine;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine
{
    public enum States
    {
        Idle,
        PlayInitialAnimations,
        ZenGardenFlyAnimation,
        LeaderboardStarFlyAnimation,
        GoldTilesCollectionAnimation,
        ProgressBarUpdate,
        TryGrantChapterCompleteReward,
        TryShowAutoPopup,
        PlayButtonPanelIn
    }

    /// <summary>
    /// Every trigger except Start and NotChapterComplete ends in "Complete"; each names a step that
    /// finished.
    /// </summary>
    public enum LevelCompleteStateMachineTransitions
    {
        Start,
        PopupInitialAnimationsComplete,
        ZenGardenFlyAnimationComplete,
        LeaderboardStarFlyAnimationComplete,
        GoldTilesCollectionAnimationComplete,
        ProgressBarUpdateComplete,
        NotChapterComplete,
        ChapterRewardGrantComplete,
        AutoPopupSurfacingComplete
    }
}
