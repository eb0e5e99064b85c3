/*
 * Counts how many seconds the player goes without playing a tile or power up, and passes that to
 * the idle behaviours; the only one here is a gameplay hint system, added for one experiment
 * variant. Initialise must run first: it subscribes to board signals, then builds and initialises
 * the behaviour list. The once-a-second tick starts only when a resume signal arrives, and a pause
 * signal stops it again. Each tick advances a shared counter and gives every behaviour the last
 * interaction time and the current time. Play signals and resuming copy the counter into the last
 * interaction time, and a level win ends the Update calls.
 */
using System;
using System.Collections.Generic;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.IdleGameBehaviour.IdleGameBehaviourImplementations;

namespace TripleRoyale.IdleGameBehaviour
{
    /// <summary>
    ///  LOGIC:
    ///     Player actions such as playing a tile or a power up reset the time of the last interaction.
    ///     While the idle timer runs, the current time advances every second and the idle behaviours are informed
    ///     of the last interaction and current time, until the level is won.
    ///     
    /// DESIGN REQUIREMENTS:
    ///     This IdleGameBehaviourManager Class drives idle behaviours, e.g. gameplay hints, based on how long the player has been idle. 
    /// </summary>
    public class IdleGameBehaviourManager: IDisposable
    {
        /// <summary>
        /// Value of _currentTime at the most recent tile, power up or resume; the idle duration is
        /// _currentTime minus this.
        /// </summary>
        private int _lastInteraction;

        /// <summary>
        /// Seconds counted by FixedTick while it is registered; pausing does not reset it, so it
        /// keeps its value across pause and resume.
        /// </summary>
        private int _currentTime;
        
        private List<IIdleGameBehaviour> _idleGameBehaviours;

        private SignalBus.SignalBus _signalBus;
        
        /// <summary>
        /// Set by a level win and never cleared here, so behaviours get no more Update calls after
        /// winning.
        /// </summary>
        private bool _gameComplete;
        
        private const string EXPERIMENT_NAME = "hint_system";
        
        private const int HINT_SYSTEM_VARIANT = 1;

        public void Initialise()
        {
            _currentTime = 0;
            _lastInteraction = _currentTime;
            _idleGameBehaviours = new List<IIdleGameBehaviour>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalTilePlayed>(OnTilePlayed);
            _signalBus.Register<SignalPowerUpPlayed>(OnPowerUpPlayed);
            _signalBus.Register<SignalPauseIdleTimer>(OnTimerPaused);
            _signalBus.Register<SignalResumeIdleTimer>(OnTimerResumed);
            _signalBus.Register<SignalLevelWon>(OnLevelWin);
            InstantiateIdleBehaviours();
            InitialiseIdleBehaviours();
        }

        private void OnLevelWin(SignalLevelWon obj)
        {
            _gameComplete = true;
        }

        private void OnTimerResumed(SignalResumeIdleTimer obj)
        {
            StartIdleTimer();
        }

        private void OnTimerPaused(SignalPauseIdleTimer obj)
        {
            StopIdleTimer();
        }

        private void OnPowerUpPlayed(SignalPowerUpPlayed obj)
        {
            ResetLastInteraction();
        }

        private void InstantiateIdleBehaviours()
        {
            // Only variant 1 of the experiment adds the hint system; any other variant leaves the
            // list empty, so ticks and resets reach no behaviour.
            if (ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_NAME) == HINT_SYSTEM_VARIANT)
            {
                _idleGameBehaviours.Add(new GameplayHintSystem());
            }
        }

        private void OnTilePlayed(SignalTilePlayed obj)
        {
            ResetLastInteraction();
        }

        private void InitialiseIdleBehaviours()
        {
            foreach (var idleGameBehaviour in _idleGameBehaviours)
            {
                idleGameBehaviour.Initialise();
            }
        }

        private void StartIdleTimer()
        {
            // Resuming counts as an interaction, so time spent paused never shows up as idle time.
            ResetLastInteraction();
            TimeManager.Instance.RegisterForSecondComplete(FixedTick);
        }
        
        private void StopIdleTimer()
        {
            TimeManager.Instance.UnregisterFromSecondComplete(FixedTick);
        }

        private void ResetLastInteraction()
        {
            // Example: a tile played at tick 12 sets this to 12, and at tick 20 the behaviours
            // receive (12, 20), which is eight idle seconds.
            _lastInteraction = _currentTime;
            foreach (var idleGameBehaviour in _idleGameBehaviours)
            {
                idleGameBehaviour.OnLastInteractionTimeReset();
            }
        }

        private void InformIdleBehaviours()
        {
            if (_gameComplete)
            {
                return;
            }
            foreach (var behaviourSystem in _idleGameBehaviours)
            {
                behaviourSystem.Update(_lastInteraction, _currentTime);
            }
        }

        public void Dispose()
        {
            foreach (var idleGameBehaviour in _idleGameBehaviours)
            {
                idleGameBehaviour.Dispose();
            }
            _signalBus.Unregister<SignalTilePlayed>(OnTilePlayed);
            _signalBus.Unregister<SignalPowerUpPlayed>(OnPowerUpPlayed);
            _signalBus.Unregister<SignalPauseIdleTimer>(OnTimerPaused);
            _signalBus.Unregister<SignalResumeIdleTimer>(OnTimerResumed);
            _signalBus.Unregister<SignalLevelWon>(OnLevelWin);
        }
        
        private void FixedTick()
        {
            _currentTime++;
            InformIdleBehaviours();
        }
    }
}
