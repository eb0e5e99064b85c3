/*
 * Wraps a SimpleStateMachine whose table binds each transition of a progress manager to one of
 * that manager's methods. The five rows form a loop. Idle or a finished fill moves to filling on
 * StartFillProgress; filling either moves to granting on ProgressBarFilled or finishes on
 * ProgressFillComplete; granting returns to filling on OnRewardGrantComplete.
 * RaiseStateMachineTransition simply forwards to the underlying machine.
 */
using System;
using System.Collections.Generic;
using SimpleStateMachine;

namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
    public class ProgressiveRewardCollectionStateMachine
    {
        public SimpleStateMachine<States, Transitions> Machine { get; private set; }

        private ProgressiveRewardCollectionManager _progressiveRewardCollection;
        private List<Tuple<States, Transitions, States, Action>> _stateMachineData;
        
        public void Initialize(ProgressiveRewardCollectionManager progressiveRewardCollection,
            States firstState)
        {
            // The manager must be stored before the table is built, because each row creates a
            // delegate on it.
            _progressiveRewardCollection = progressiveRewardCollection;
            CreateTileStateMachine(firstState);
        }

        private void CreateTileStateMachine(States firstState)
        {
            Machine = new SimpleStateMachine<States, Transitions>();

            // Each row lists the source state, the transition, the target state and the manager
            // method bound to that step. ProgressFillComplete is abstract, so its delegate calls
            // the subclass's override.
            _stateMachineData = new List<Tuple<States, Transitions, States, Action>>
            {
                new Tuple<States, Transitions, States, Action>(States.Idle, Transitions.StartFillProgress, States.FillProgress, _progressiveRewardCollection.FillProgress),
                new Tuple<States, Transitions, States, Action>(States.FillProgress, Transitions.ProgressBarFilled, States.GrantReward, _progressiveRewardCollection.GrantReward),
                new Tuple<States, Transitions, States, Action>(States.GrantReward, Transitions.OnRewardGrantComplete, States.FillProgress, _progressiveRewardCollection.FillProgress),
                new Tuple<States, Transitions, States, Action>(States.FillProgress, Transitions.ProgressFillComplete, States.ProgressFillComplete, _progressiveRewardCollection.ProgressFillComplete),
                new Tuple<States, Transitions, States, Action>(States.ProgressFillComplete, Transitions.StartFillProgress, States.FillProgress, _progressiveRewardCollection.FillProgress),
            };

            Machine.Initialize(_stateMachineData);
        }
        
        public void RaiseStateMachineTransition(Transitions transition)
        {
            Machine.RaiseStateMachineTransition(transition);
        }
    }
}
