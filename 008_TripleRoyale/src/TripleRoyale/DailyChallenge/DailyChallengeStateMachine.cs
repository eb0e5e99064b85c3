/*
 * Builds the Appccelerate passive state machine that sequences DailyChallengeScreen. Loading
 * passes through Idle, PreloadDailyChallengeAssets, InitializeStickerPage, UpdateDailyChallengeUI
 * and CheckForStickerGrant, and each transition runs the screen method for that stage as its
 * action. From CheckForStickerGrant the machine reaches DailyChallengeInitialize either directly
 * or by way of StickerReveal. StickerReveal goes back there directly on CloseRevealedSticker or
 * through CheckForRewardGrant. The screen owns the machine and raises its events.
 */
using Appccelerate.StateMachine;
using Appccelerate.StateMachine.AsyncMachine;
using Appccelerate.StateMachine.Machine;
using Appccelerate.StateMachine.Machine.Events;
using System;
using UnityEngine;

namespace TripleRoyale.DailyChallenge
{
    public class DailyChallengeStateMachine
    {
        private DailyChallengeScreen _dailyChallengeScreen;

        public PassiveStateMachine<States, Transitions> Machine { get; private set; }

        /// <summary>
        /// Holds the screen so the method-group actions below are bound to that instance; the
        /// machine is built here but not started.
        /// </summary>
        public DailyChallengeStateMachine(DailyChallengeScreen dailyChallengeScreen)
        {
            _dailyChallengeScreen = dailyChallengeScreen;
            CreateStateMachineConfigration();
        }

        private void CreateStateMachineConfigration()
        {
            StateMachineDefinitionBuilder<States, Transitions> builder = new StateMachineDefinitionBuilder<States, Transitions>();

            builder.WithInitialState(States.Idle);
            // Only Start is accepted in Idle, and no later state accepts it, so firing it a second
            // time is declined and logged.
            builder.In(States.Idle).On(Transitions.Start).Goto(States.PreloadDailyChallengeAssets).Execute(_dailyChallengeScreen.PreloadWeekPrefabs);

            builder.In(States.PreloadDailyChallengeAssets)
                .On(Transitions.PreloadDailyChallengeAssetsComplete).Goto(States.InitializeStickerPage)
                .Execute(_dailyChallengeScreen.InitializeStickerPage);

            builder.In(States.InitializeStickerPage)
                .On(Transitions.InitializeStickerPageComplete).Goto(States.UpdateDailyChallengeUI)
                .Execute(_dailyChallengeScreen.UpdateDailyChallengeUI);

            builder.In(States.UpdateDailyChallengeUI)
                .On(Transitions.UpdateDailyChallengeUIComplete).Goto(States.CheckForStickerGrant)
                .Execute(_dailyChallengeScreen.CheckForStickerGrant);

            // CheckForStickerGrant has two exits: RevealSticker after a grant, and
            // DailyChallengeInitialize when no sticker was granted.
            builder.In(States.CheckForStickerGrant)
                .On(Transitions.RevealSticker).Goto(States.StickerReveal)
                .Execute(_dailyChallengeScreen.RevealSticker);

            builder.In(States.CheckForStickerGrant)
                .On(Transitions.DailyChallengeInitialize).Goto(States.DailyChallengeInitialize)
                .Execute(_dailyChallengeScreen.DailyChallengeInitialize);

            builder.In(States.StickerReveal)
                .On(Transitions.CheckForRewardGrant).Goto(States.CheckForRewardGrant)
                .Execute(_dailyChallengeScreen.CheckForRewardGrant);

            builder.In(States.CheckForRewardGrant)
                .On(Transitions.CheckForRewardGrantComplete).Goto(States.DailyChallengeInitialize)
                .Execute(_dailyChallengeScreen.DailyChallengeInitialize);

            // RevealSticker is the only outgoing transition from DailyChallengeInitialize; any
            // other event there is declined.
            builder.In(States.DailyChallengeInitialize)
                .On(Transitions.RevealSticker).Goto(States.StickerReveal)
                .Execute(_dailyChallengeScreen.RevealSticker);

            builder.In(States.StickerReveal)
                .On(Transitions.CloseRevealedSticker).Goto(States.DailyChallengeInitialize)
                .Execute(_dailyChallengeScreen.DailyChallengeInitialize);


            // Declined events and exceptions thrown by actions are reported through these events
            // instead of being thrown from Fire, so they appear only as error logs.
            Machine = builder.Build().CreatePassiveStateMachine();
            Machine.TransitionDeclined += OnTransitionDeclined;
            Machine.TransitionExceptionThrown += OnTransitionExceptionThrown;
        }

        #region Callbacks

        private void OnTransitionExceptionThrown(object sender, TransitionExceptionEventArgs<States, Transitions> e)
        {
            Debug.LogError($"Transition <color=red>Exception Thrown</color> State=>{e.StateId} Transition=>{e.EventId}");
            Debug.LogException(e.Exception);
        }

        private void OnTransitionDeclined(object sender, TransitionEventArgs<States, Transitions> e)
        {
            Debug.LogError($"Transition <color=red>Declined</color> State=>{e.StateId} Transition=>{e.EventId}");
        }

        #endregion
    }
}
