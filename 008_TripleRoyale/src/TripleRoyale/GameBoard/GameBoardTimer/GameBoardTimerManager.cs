/*
 * Decides whether the board gets a countdown, sets up the stopwatch and raises SetupTimerComplete
 * on the gameplay screen's state machine in every branch. Only daily challenges and bonus levels
 * can qualify, and each takes its starting time from the level config held by BoardTilePopulator.
 * Each tick is passed to the timer view's animation check, and elapsing raises GameLoseTimeOver.
 * Setup leaves the timer paused. Bonus levels show the timer at once. Daily challenges play an
 * in-animation bracketed by animation-start signals, and the transition waits for that animation's
 * callback.
 */
using Data.ConfigData.DailyChallengeConfigData;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.BonusLevels;
using TripleRoyale.Common_UI;
using TripleRoyale.DailyChallenge.Gameplay;
using UnityEngine;

namespace TripleRoyale.GameBoard.GameBoardTimer
{
    public class GameBoardTimerManager
    {
        private readonly GameplayScreen _gamePlayScreen;
        private readonly TimerViewHandler _timerView;
        private readonly StopWatchTimer _timer;
        private readonly SignalBus.SignalBus _signalBus;
        private readonly GameplayModes _gameplayMode;
        private readonly BoardTilePopulator _boardTilePopulator;
        private readonly BonusLevelUtilities _bonusLevelUtilities;
        private readonly GameStateManager _gameStateManager;

        /// <summary>
        /// Variant chosen for the "dc_timer" experiment, read once at construction; IsTimerEligible
        /// only compares it with 0.
        /// </summary>
        private int _dailyChallengeTimerExp;

        
        public GameBoardTimerManager(GameplayScreen gamePlayScreen, BoardTilePopulator boardTilePopulator, TimerViewHandler timerView,
            StopWatchTimer timer, GameplayModes gameplayMode)
        {
            _timerView = timerView;
            _gamePlayScreen = gamePlayScreen;
            _timer = timer;
            _gameplayMode = gameplayMode;
            _boardTilePopulator = boardTilePopulator;
            _dailyChallengeTimerExp = ExperimentWrapper.Instance.GetChosenVariant("dc_timer");
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _bonusLevelUtilities = DependencyProvider.GetInstanceAsSingle<BonusLevelUtilities>();
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
        }
        
        public void SetupTimer()
        {
            if (IsTimerEligible())
            {
                var timerValue = GetTimerValue();
                SetupStopWatchTimer(timerValue);

                // Bonus levels skip the in-animation and raise the transition synchronously.
                if (_gameplayMode == GameplayModes.BonusLevel)
                {
                    _timerView.SkipAnimation();
                    _timerView.gameObject.SetActive(true);
                    _gamePlayScreen.RaiseStateMachineTransition(Transitions.SetupTimerComplete, string.Empty);
                }
                else
                {
                    // Only DailyChallenge reaches this branch, given IsTimerEligible.
                    // SignalOnAnimationsStartComplete is fired with true before the in-animation
                    // and false after it, and SetupTimerComplete is raised only from the animation
                    // callback.
                    _signalBus.Fire(new SignalOnAnimationsStartComplete( true));
                    _timerView.gameObject.SetActive(true);
                    _timerView.PlayTimerInAnimation(() =>
                    {
                        _signalBus.Fire(new SignalOnAnimationsStartComplete( false));
                        _gamePlayScreen.RaiseStateMachineTransition(Transitions.SetupTimerComplete,
                            string.Empty);
                    });
                }
                
            }
            else
            {
                // Every branch raises SetupTimerComplete; here it is raised with no timer set up.
                _gamePlayScreen.RaiseStateMachineTransition(Transitions.SetupTimerComplete,
                    string.Empty);
            }
        }


        /// <summary>
        /// A daily challenge is always eligible when GetIsNewUserForDailyChallengeTimerExp returns
        /// 0, and otherwise only when the experiment variant is 0. Bonus levels defer to
        /// BonusLevelUtilities with the current level config, and every other mode gets no timer.
        /// </summary>
        public bool IsTimerEligible()
        {
            switch (_gameplayMode)
            {
                case GameplayModes.DailyChallenge:
                {
                    if(_gameStateManager.GetIsNewUserForDailyChallengeTimerExp() == 0)
                        return true;
                
                    return _dailyChallengeTimerExp == 0;
                }
                case GameplayModes.BonusLevel:
                {
                    var levelConfig = _boardTilePopulator.GetLevelConfig();
                    return _bonusLevelUtilities.IsTimerEligibleInBonusLevel(levelConfig);
                }
                default:
                    return false;
            }
        }


        private int GetTimerValue()
        {
            var levelConfig = _boardTilePopulator.GetLevelConfig();
            
            switch (_gameplayMode)
            {
                case GameplayModes.DailyChallenge:
                    // The cast requires the populator's level config to be a
                    // DailyChallengeLevelConfigData in this mode. The default 0 is not reached
                    // from SetupTimer, which calls this only for eligible modes.
                    return ((DailyChallengeLevelConfigData)levelConfig).TimeValue;
                case GameplayModes.BonusLevel:
                    return _bonusLevelUtilities.GetTimeValueForBonusLevel(levelConfig);
                default:
                    return 0;
            }
        }
        
        /// <summary>
        /// Takes a long, while SetupTimer passes the int from GetTimerValue. Handlers are added to
        /// the shared StopWatchTimer on each call.
        /// </summary>
        public void SetupStopWatchTimer(long timerVal)
        {
            _timer.SetupStopWatchTimer(timerVal);
            _timer.OnTimerTick += timerValue =>
            {
                _timerView.CheckForTimerAnimation(timerValue);
            };
            
            _timer.OnTimerElapsed += () =>
            {
                _gamePlayScreen.RaiseStateMachineTransition(Transitions.GameLoseTimeOver, string.Empty);
            };
            
            // The timer is left paused and its low-time animation reset; nothing here starts it.
            _timer.PauseTimer();
            _timerView.LowOnTimerAnimationReset();
        }

    }
}
