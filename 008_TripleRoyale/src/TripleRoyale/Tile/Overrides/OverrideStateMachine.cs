/*
 * Builds the transition table for one tile's override state machine and hands it to a
 * SimpleStateMachine. Each row pairs a source state and a transition with a target state and the
 * TileOverrides method for that move. Raising a transition here is how the per-controller hooks in
 * TileOverrides are reached. Initialize must run before RaiseStateMachineTransition, because the
 * table and Machine are created only there.
 */
using System;
using System.Collections.Generic;

namespace TripleRoyale.Tile.Overrides
{
    public class OverrideStateMachine
    {
        private TileOverrides _tileOverrides;
        /// <summary>
        /// Each row holds a source state, a transition, a target state and then the TileOverrides
        /// method for that move. The delegates are bound to the instance given to Initialize.
        /// </summary>
        private List<Tuple<States, Transitions, States, System.Action>> _stateMachineData;
        public SimpleStateMachine.SimpleStateMachine<States, Transitions> Machine { get; private set; }

        private States _currentState;

        public void Initialize(TileOverrides tileOverrides, States firstState)
        {
            _tileOverrides = tileOverrides;
            CreateTileStateMachine(firstState);
        }
        
        /// <summary>
        /// In the table the same transition can appear under several source states, so the source
        /// state picks the target. OnUndo maps TileRack to Revealed and Revealed to Hidden, and it
        /// maps Hidden to Hidden with no method. OnWand maps both Revealed and Hidden straight to
        /// TileRack. For example, two undos on a tile in the rack lead through Revealed to Hidden.
        /// </summary>
        private void CreateTileStateMachine(States firstState)
        {
            Machine = new SimpleStateMachine.SimpleStateMachine<States, Transitions>();
            _currentState = firstState;

            _stateMachineData = new List<Tuple<States, Transitions, States, System.Action>>()
            {
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Idle, Transitions.OnInitialize, States.Initialize, _tileOverrides.OnInitialize
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Initialize, Transitions.InitializeToHidden, States.Hidden, _tileOverrides.InitializeToHidden
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Initialize, Transitions.InitializeToRevealed, States.Revealed, _tileOverrides.InitializeToRevealed
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Hidden, Transitions.HiddenToRevealed, States.Revealed, _tileOverrides.HiddenToRevealed
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Revealed, Transitions.RevealedToClick, States.Click, _tileOverrides.RevealedToClick
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Click, Transitions.ClickToTileRack, States.TileRack, _tileOverrides.ClickToTileRack
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.TileRack, Transitions.TileRackToDisappear, States.Disappear, _tileOverrides.TileRackToDisappear
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.TileRack, Transitions.OnUndo, States.Revealed, _tileOverrides.TileRackToRevealedOnUndo
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Revealed, Transitions.OnUndo, States.Hidden, _tileOverrides.RevealedToHiddenOnUndo
                ),
                new Tuple<States, Transitions, States, System.Action>
                (
                    States.Hidden, Transitions.OnUndo, States.Hidden, null
                ),
                 new Tuple<States, Transitions, States, System.Action>
                (
                    States.Revealed, Transitions.OnWand, States.TileRack, _tileOverrides.RevealedToTileRackOnWand
                ),
                 new Tuple<States, Transitions, States, System.Action>
                (
                    States.Hidden, Transitions.OnWand, States.TileRack, _tileOverrides.HiddenToTileRackOnWand
                )
            };

            Machine.Initialize(_stateMachineData);
        }
        
        /// <summary>
        /// Forwards the transition to Machine unchanged. The table built above is the only place
        /// that links a transition to a TileOverrides method.
        /// </summary>
        public void RaiseStateMachineTransition(Transitions transition)
        {
            Machine.RaiseStateMachineTransition(transition);
        }
    }
}
