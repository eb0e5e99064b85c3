/*
 * Builds a passive Appccelerate state machine that drives a gameplay screen through a fixed
 * loading sequence and then its play, pause, win, lose, revive, retry and quit flows. Each
 * transition runs one GameplayScreen method as its action. The loading chain only moves on when
 * the matching "Complete" event is fired back into Machine, so the screen and this machine work as
 * a loop: an event runs an action, and that action later fires the next event. Loading runs from
 * Idle through asset preload, background, level configuration, tile rack, board tiles, tile
 * update, level intro, UI, power-up unlock check, timer and auto popup, and then reaches Play.
 * Declined events and exceptions thrown by actions are only logged.
 */
using System;
using UnityEngine;
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.Events;

namespace TripleRoyale.GameBoard
{
    public class GameBoardStateMachine
    {
        /// <summary>
        /// The action delegates are bound to this instance when the configuration is built, so it
        /// is assigned in the constructor before CreateStateMachineConfiguration runs.
        /// </summary>
        private GameplayScreen _gameplayScreen;

        /// <summary>
        /// Callers fire events on this. In a passive machine, events fired before Start() are
        /// queued. An event fired from inside an action is queued and handled after the current
        /// transition ends, so an action can fire its own "Complete" event synchronously.
        /// </summary>
        public PassiveStateMachine<States, Transitions> Machine { get; private set; }

        public GameBoardStateMachine(GameplayScreen gameplayScreen)
        {
            _gameplayScreen = gameplayScreen;
            CreateStateMachineConfiguration();
        }

        private void CreateStateMachineConfiguration()
        {
            var stateConfigurationBuilder = new StateMachineDefinitionBuilder<States, Transitions>();

            // Because Idle is the initial state, the first event the machine accepts is
            // Transitions.Start, which begins the loading chain.
            stateConfigurationBuilder.WithInitialState(States.Idle);

            stateConfigurationBuilder
                .In(States.Idle)
                .On(Transitions.Start).Goto(States.PreloadGameBoardAssets).Execute(_gameplayScreen.PreloadCommonAssets);

            stateConfigurationBuilder
                .In(States.PreloadGameBoardAssets)
                .On(Transitions.PreloadGameBoardAssetsComplete).Goto(States.LoadGameBackground).Execute(_gameplayScreen.LoadGameBackground);

            stateConfigurationBuilder
                .In(States.LoadGameBackground)
                .On(Transitions.LoadGameBackgroundComplete).Goto(States.LoadLevelConfiguration).Execute(_gameplayScreen.LoadLevelConfiguration);

            stateConfigurationBuilder
                .In(States.LoadLevelConfiguration)
                .On(Transitions.LoadLevelConfigurationComplete).Goto(States.SetupTileRack).Execute(_gameplayScreen.SetupTileRack);

            stateConfigurationBuilder
                .In(States.SetupTileRack)
                .On(Transitions.SetupTileRackComplete).Goto(States.SetupBoardTiles).Execute(_gameplayScreen.SetupBoardTiles);

            stateConfigurationBuilder
                .In(States.SetupBoardTiles)
                .On(Transitions.SetupBoardTilesComplete).Goto(States.UpdateBoardTiles).Execute(_gameplayScreen.UpdateBoardTiles);

            stateConfigurationBuilder
                .In(States.UpdateBoardTiles)
                .On(Transitions.UpdateBoardTilesComplete).Goto(States.SurfaceLevelIntro).Execute(_gameplayScreen.SurfaceLevelIntro);

            stateConfigurationBuilder
                .In(States.SurfaceLevelIntro)
                .On(Transitions.SurfaceLevelIntroComplete).Goto(States.SetupUIElements).Execute(_gameplayScreen.SetupUIElements);

            stateConfigurationBuilder
                .In(States.SetupUIElements)
                .On(Transitions.SetupUIElementsComplete).Goto(States.CheckPowerUpUnlock).Execute(_gameplayScreen.CheckForPowerUpUnlock);

            stateConfigurationBuilder
                .In(States.CheckPowerUpUnlock)
                .On(Transitions.CheckPowerUpUnlockCompleted).Goto(States.SetupTimer).Execute(_gameplayScreen.SetupTimer);

            stateConfigurationBuilder
                .In(States.SetupTimer)
                .On(Transitions.SetupTimerComplete).Goto(States.TryShowAutoPopup).Execute(_gameplayScreen.TryShowAutoPopup);

            stateConfigurationBuilder
                .In(States.TryShowAutoPopup)
                .On(Transitions.TryShowAutoPopupComplete).Goto(States.Play).Execute(_gameplayScreen.EnableGameplay);

            // Play accepts RetryLevel, GameQuit, GamePause, GameWin, GameLoseTileRackFill and
            // GameLoseTimeOver; any other event fired in Play is declined and logged.
            stateConfigurationBuilder
                .In(States.Play)
                .On(Transitions.RetryLevel).Goto(States.GameRestart).Execute(_gameplayScreen.ExecuteGameRetryPostLoss);

            stateConfigurationBuilder
                .In(States.Play)
                .On(Transitions.GameQuit).Goto(States.GameQuit).Execute(_gameplayScreen.ExecuteGameQuitPostLoss);

            stateConfigurationBuilder
                .In(States.Play)
                .On(Transitions.GamePause).Goto(States.GamePause).Execute(_gameplayScreen.OnGameplayPaused);
            
            // GamePause returns to Play only on GameUnPause, or it leaves through quit or retry
            // using the same post-loss actions as Play.
            stateConfigurationBuilder
                .In(States.GamePause)
                .On(Transitions.GameUnPause).Goto(States.Play).Execute(_gameplayScreen.OnGameplayResumed);
            
            stateConfigurationBuilder
                .In(States.GamePause)
                .On(Transitions.GameQuit).Goto(States.GameQuit).Execute(_gameplayScreen.ExecuteGameQuitPostLoss);
            
            stateConfigurationBuilder
                .In(States.GamePause)
                .On(Transitions.RetryLevel).Goto(States.GameRestart).Execute(_gameplayScreen.ExecuteGameRetryPostLoss);

            stateConfigurationBuilder
                .In(States.Play)
                .On(Transitions.GameWin).Goto(States.GameWin).Execute(_gameplayScreen.ExecuteGameWinSequence);

            // NextLevel enters GameRestart, the same state retry uses; only the action differs.
            // GameRestart and GameQuit have no outgoing transitions here, so any event fired in
            // them is declined.
            stateConfigurationBuilder
                .In(States.GameWin)
                .On(Transitions.NextLevel).Goto(States.GameRestart).Execute(_gameplayScreen.ExecuteGameNextPostWin);

            stateConfigurationBuilder
                .In(States.GameWin)
                .On(Transitions.GameQuit).Goto(States.GameQuit).Execute(_gameplayScreen.ExecuteGameQuitPostWin);

            stateConfigurationBuilder
                .In(States.GameWin)
                .On(Transitions.RetryLevel).Goto(States.GameRestart).Execute(_gameplayScreen.ExecuteGameRetryPostWin);


            // Both lose causes enter the same GameLose state, and only the action tells them
            // apart: one for a full tile rack, the other for an expired timer.
            stateConfigurationBuilder
                .In(States.Play)
                .On(Transitions.GameLoseTileRackFill)
                .Goto(States.GameLose)
                .Execute(_gameplayScreen.ExecuteGameLostOnTileRackFillSequence);

            stateConfigurationBuilder
                .In(States.Play)
                .On(Transitions.GameLoseTimeOver)
                .Goto(States.GameLose)
                .Execute(_gameplayScreen.ExecuteGameLostOnTimerOverSequence);

            // A revive passes through ReviveOngoing and then returns to Play, so the revived game
            // again accepts every Play transition.
            stateConfigurationBuilder
                .In(States.GameLose)
                .On(Transitions.ReviveStart)
                .Goto(States.ReviveOngoing)
                .Execute(_gameplayScreen.OnGameReviveStarted);

            stateConfigurationBuilder
                .In(States.ReviveOngoing)
                .On(Transitions.ReviveComplete)
                .Goto(States.Play)
                .Execute(_gameplayScreen.OnGameReviveCompleted);

            // ExecuteGameQuitPostLoss is shared by Play, GamePause and GameLose; only GameWin uses
            // the post-win quit and retry actions.
            stateConfigurationBuilder
                .In(States.GameLose)
                .On(Transitions.GameQuit).Goto(States.GameQuit).Execute(_gameplayScreen.ExecuteGameQuitPostLoss);

            stateConfigurationBuilder
                .In(States.GameLose)
                .On(Transitions.RetryLevel).Goto(States.GameRestart).Execute(_gameplayScreen.ExecuteGameRetryPostLoss);

            // Machine is only assigned here, after every transition is defined, so it is null
            // until the constructor finishes.
            Machine = stateConfigurationBuilder.Build().CreatePassiveStateMachine();

            Machine.TransitionDeclined += OnTransitionDeclined;
            Machine.TransitionExceptionThrown += OnTransitionExceptionThrown;
        }

        /// <summary>
        /// Logs the state and event that were active when an action threw, then logs the exception
        /// itself with its stack trace.
        /// </summary>
        private void OnTransitionExceptionThrown(object sender, TransitionExceptionEventArgs<States, Transitions> e)
        {
            Debug.LogError(string.Format("Transition <color=red>Exception Thrown</color> State=>{0} Transition=>{1}", e.StateId, e.EventId));
            Debug.LogException(e.Exception);
        }

        /// <summary>
        /// Runs when an event has no transition from the current state, for example GameUnPause
        /// fired while in Play.
        /// </summary>
        private void OnTransitionDeclined(object sender, TransitionEventArgs<States, Transitions> e)
        {
            Debug.LogError(string.Format("Transition <color=red>Declined</color> State=>{0} Transition=>{1}", e.StateId, e.EventId));
        }
    }
}
