/*
 * Builds a passive Appccelerate state machine that steps the level-complete popup through its
 * sequence. Each completion event moves to the next state and runs the matching popup method. The
 * order is initial animations, zen garden fly, leaderboard star fly, golden tiles, progress bar, a
 * chapter reward attempt, the auto popup and finally the button panel. Callers drive it by firing
 * events on Machine. Declined transitions and exceptions thrown by actions are logged.
 */
using System;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.Events;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete.StateMachine
{
  public class LevelCompletePopupStateMachine
  {
    #region Init

    /// <summary>
    /// The machine is built in the constructor, with the popup's methods bound as transition
    /// actions.
    /// </summary>
    public LevelCompletePopupStateMachine(LevelCompletePopupDailyChallenge levelCompletePopupDailyChallenge)
    {
      _levelCompletePopupDailyChallenge = levelCompletePopupDailyChallenge;
      CreateStateMachine();
    }

    #endregion

    #region CreateStateMachine

    private void CreateStateMachine()
    {
      StateMachineDefinitionBuilder<States, LevelCompleteStateMachineTransitions> builder = new StateMachineDefinitionBuilder<States, LevelCompleteStateMachineTransitions>();
      // The machine starts in Idle, where only Start is accepted.
      builder.WithInitialState(States.Idle);

      // Each transition's action is the popup method that plays the next step. That method's
      // completion event drives the following transition.
      builder.In(States.Idle).On(LevelCompleteStateMachineTransitions.Start).Goto(States.PlayInitialAnimations).Execute(_levelCompletePopupDailyChallenge.PlayInitialAnimations);
      
      builder.In(States.PlayInitialAnimations).On(LevelCompleteStateMachineTransitions.PopupInitialAnimationsComplete).Goto(States.ZenGardenFlyAnimation).Execute(_levelCompletePopupDailyChallenge.PerformZenGardenFlyAnimation);

      builder.In(States.ZenGardenFlyAnimation).On(LevelCompleteStateMachineTransitions.ZenGardenFlyAnimationComplete).Goto(States.LeaderboardStarFlyAnimation).Execute(_levelCompletePopupDailyChallenge.LeaderboardStarFlyAnimation);

      builder.In(States.LeaderboardStarFlyAnimation).On(LevelCompleteStateMachineTransitions.LeaderboardStarFlyAnimationComplete).Goto(States.GoldTilesCollectionAnimation).Execute(_levelCompletePopupDailyChallenge.GoldenTilesCollection);

      builder.In(States.GoldTilesCollectionAnimation).On(LevelCompleteStateMachineTransitions.GoldTilesCollectionAnimationComplete).Goto(States.ProgressBarUpdate).Execute(_levelCompletePopupDailyChallenge.UpdateProgressBar);

      builder.In(States.ProgressBarUpdate).On(LevelCompleteStateMachineTransitions.ProgressBarUpdateComplete).Goto(States.TryGrantChapterCompleteReward).Execute(_levelCompletePopupDailyChallenge.TryGrantChapterCompleteReward);

      // Both the NotChapterComplete outcome here and ChapterRewardGrantComplete further down lead
      // to TryShowAutoPopup.
      builder.In(States.TryGrantChapterCompleteReward).On(LevelCompleteStateMachineTransitions.NotChapterComplete).Goto(States.TryShowAutoPopup).Execute(_levelCompletePopupDailyChallenge.TryShowAutoPopup);

      // PlayButtonPanelIn has no outgoing transition, so it is the final state.
      builder.In(States.TryShowAutoPopup).On(LevelCompleteStateMachineTransitions.AutoPopupSurfacingComplete).Goto(States.PlayButtonPanelIn).Execute(_levelCompletePopupDailyChallenge.PlayButtonPanelIn);

      builder.In(States.TryGrantChapterCompleteReward).On(LevelCompleteStateMachineTransitions.ChapterRewardGrantComplete).Goto(States.TryShowAutoPopup).Execute(_levelCompletePopupDailyChallenge.TryShowAutoPopup);

      Machine = builder.Build().CreatePassiveStateMachine();
      // A declined transition means an event was fired that the current state does not handle, for
      // example ProgressBarUpdateComplete while still in Idle.
      Machine.TransitionDeclined += OnTransitionDeclined;
      Machine.TransitionExceptionThrown += OnTransitionExceptionThrown;
    }

    private void OnTransitionExceptionThrown(object sender, TransitionExceptionEventArgs<States, LevelCompleteStateMachineTransitions> e)
    {
      Debug.LogError($"Transition <color=red>Exception Thrown</color> State=>{e.StateId} Transition=>{e.EventId}");
      Debug.LogException(e.Exception);
    }

    private void OnTransitionDeclined(object sender, TransitionEventArgs<States, LevelCompleteStateMachineTransitions> e)
    {
      Debug.LogError($"Transition <color=red>Declined</color> State=>{e.StateId} Transition=>{e.EventId}");
    }
    #endregion

    #region Vars
    /// <summary>
    /// Exposed so that the popup can fire transition events on the machine.
    /// </summary>
    public PassiveStateMachine<States, LevelCompleteStateMachineTransitions> Machine { get; private set; }
    private readonly LevelCompletePopupDailyChallenge _levelCompletePopupDailyChallenge;
    #endregion
  }
}
