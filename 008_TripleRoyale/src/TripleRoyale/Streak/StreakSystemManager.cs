using Core;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.GameBoard;
using TripleRoyale.Streak.ZenGarden;
using UnityEngine;

namespace TripleRoyale.Streak
{
    /// <summary>
    /// Handles the Streak system with special rewards for consecutive matches
    /// </summary>
    public class StreakSystemManager : System.IDisposable
    {
        /// <summary>
        /// Runtime key for the streak timeout, in seconds, defaulting to 4.
        /// </summary>
        private const string RUNTIME_NAME = "st";
        private const int DEFAULT_RUNTIME_VAL = 4;
        /// <summary>
        /// Streak is capped at 5, which also bounds the view's effect index from 0 to 4.
        /// </summary>
        private const int MAX_STREAK_VALUE = 5;
        private const string STREAK_SYSTEM_EXPERIMENT = "streak_system";
        
        private int _streakCount;
        private int _streakTimer;
        private int _runtimeTimerValue;
        private bool _isTimerRunning;
        private bool _isStreakLost;
        private int _currentStreak;
        private int _streakExperimentVariable;
        private bool _isActive;
        
        private SignalBus.SignalBus _signalBus;
        private StreakAssetProvider _streakAssetProvider;
        private StreakViewController _streakViewController;
        private GameplayScreen _gameplayScreen;
        private GameplayModes _gameplayModes;

        private ZenGardenManager _zenGardenManager;

        public StreakSystemManager(GameplayScreen gameplayScreen, GameplayModes gameplayModes)
        {
            _gameplayScreen = gameplayScreen;
            _gameplayModes = gameplayModes;
            Initialize();
        }

        /// <summary>
        /// Initialize Streak System required variables.
        /// </summary>
        private void Initialize()
        {
            // Always bound, even when the experiment is off, because Dispose always unbinds it.
            _zenGardenManager = DependencyProvider.BindInstanceAsSingle(new ZenGardenManager(_gameplayScreen, _gameplayModes));

            _streakExperimentVariable = ExperimentWrapper.Instance.GetChosenVariant(STREAK_SYSTEM_EXPERIMENT);            
            // Variant 0 turns the system off; no signals are registered and no assets are created.
            if (_streakExperimentVariable == 0)
            {
                _isActive = false;
                return;
            }

            _isActive = true;
            _streakTimer = 0;
            _streakCount = 0;
            _currentStreak = _streakCount;
            _streakAssetProvider = new StreakAssetProvider();
            _streakAssetProvider.Initialize();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _runtimeTimerValue = RuntimeWrapper.GetRuntimeValue(RUNTIME_NAME, DEFAULT_RUNTIME_VAL);
            _signalBus.Register<SignalTileMatched>(TileMatched);
            _signalBus.Register<SignalShufflePlayed>(ShufflePowerUpPlayed);
            _signalBus.Register<SignalPauseIdleTimer>(OnTimerPaused);
            _signalBus.Register<SignalResumeIdleTimer>(OnTimerResumed);
            _isStreakLost = false;

            _zenGardenManager.Initialize(_streakAssetProvider, _streakExperimentVariable);
        }

        /// <summary>
        /// Handles when the Idle timer has resumed,event called from signal SignalResumeIdleTimer
        /// </summary>
        /// <param name="obj">Signal Data</param>
        private void OnTimerResumed(SignalResumeIdleTimer obj)
        {
            // Re-registers only while a streak is alive, matching the pause path.
            if (_streakCount > 0)
            {
                TimeManager.Instance.RegisterForSecondComplete(StreakTimer);
            }
        }

        /// <summary>
        /// Handles when the Idle timer has paused,event called from signal SignalPauseIdleTimer
        /// </summary>
        /// <param name="obj">Signal Data</param>
        private void OnTimerPaused(SignalPauseIdleTimer obj)
        {
            if (_streakCount > 0)
            {
                TimeManager.Instance.UnregisterFromSecondComplete(StreakTimer);
            }
        }

        

        /// <summary>
        /// Instantiate/Create the Streak System Assets
        /// </summary>
        private async void InstantiateStreakAssets()
        {
            // Async; streak changes before this completes would reach a null view.
            _streakViewController =
                await _streakAssetProvider.Instantiate<StreakViewController>("StreakViewController",
                    _gameplayScreen.transform);
            _streakViewController.Initialize();
            _zenGardenManager.InstantiateAssets(_gameplayScreen.GetWidgetHeaderTransform());

        }

        /// <summary>
        /// Method called every second to handle Streak Timer reset
        /// </summary>
        private void StreakTimer()
        {
            // Set on each tick so TileMatched does not register the timer a second time.
            _isTimerRunning = true;
            ++_streakTimer;
            // Nothing left to count down, so stop ticking until the next match.
            if (_streakCount == 0)
            {
                _isStreakLost = false;
                _isTimerRunning = false;
                TimeManager.Instance.UnregisterFromSecondComplete(StreakTimer);
                return;
            }

            // Lasts 1 second
            const float countDownTimeStart = 1.0f;
            const float countDownTimeEnd = 0.0f;

            // Lasts 1 second so stop it 1 second early
            if (_streakTimer >= _runtimeTimerValue - countDownTimeStart &&
                _streakTimer < _runtimeTimerValue - countDownTimeEnd)
            {
                _streakViewController.PlayCountDownStreak();
            }
            

            // With the default 4, the countdown plays on tick 3 and the streak drops on tick 4.
            if (_streakTimer >= _runtimeTimerValue)
            {
                // Marks the loss so the next match keeps the level instead of raising it.
                _isStreakLost = true;
                DecrementStreak();
                ResetTimer();
                // Ticking stops once the streak reaches zero; otherwise it keeps falling one step
                // per timeout.
                if (_streakCount == 0)
                {
                    _isStreakLost = false;
                    _isTimerRunning = false;
                    TimeManager.Instance.UnregisterFromSecondComplete(StreakTimer);
                }
            }
            
            _gameplayScreen.StreakDebugDisplay($"Streak: {_streakCount} || Timer:{_streakTimer}");
        }

        /// <summary>
        /// Event handled on tile matching a sequence
        /// </summary>
        /// <param name="signalData">Signal Data</param>
        private void TileMatched(SignalTileMatched signalData)
        {
            // The timer resets before the increment, so each match gives a full timeout window.
            ResetTimer();
            IncrementStreak();

            //ZenGardenManager will handle whether the reward will be allowed or not
            //Based on their respective Streak Conditions
            _zenGardenManager.GrantZenPoints(_streakCount, signalData.MatchPosition);
            
            // Prevents a double subscription, which would make the timer run twice as fast.
            if (!_isTimerRunning)
            {
                _isTimerRunning = true;
                TimeManager.Instance.RegisterForSecondComplete(StreakTimer);
            }
        }

        /// <summary>
        /// Event handled on start of timer phase for a shuffle
        /// </summary>
        /// <param name="signalData">Signal Data</param>
        private void ShufflePowerUpPlayed(SignalShufflePlayed signalData)
        {
            ResetTimer();
        }

        /// <summary>
        /// Increment the streak value
        /// </summary>
        private void IncrementStreak()
        {
            // A match right after a drop keeps the current level rather than adding one, so a drop
            // from 3 to 2 followed by a match stays at 2.
            if (_isStreakLost)
            {
                _streakCount = Mathf.Clamp(_streakCount, 0, MAX_STREAK_VALUE);
                SendTracking(Constants.TRACK_STREAK_SAME, _currentStreak.ToString(), _streakCount.ToString());
            }
            else
            {
                _streakCount = Mathf.Clamp(_streakCount + 1, 0, MAX_STREAK_VALUE);
                SendTracking(Constants.TRACK_STREAK_INCREMENT, _currentStreak.ToString(), _streakCount.ToString());
            }

            _isStreakLost = false;
            _currentStreak = _streakCount;
            
            // Variant 3 runs the streak logic without the screen effects.
            if (_streakCount > 0 && _streakExperimentVariable != 3)
            {
                // The view index starts at zero, so streak 1 maps to effect 0.
                _streakViewController.SetStreakEffect(_streakCount - 1);
                _streakViewController.PlayIncrementStreakGlow();
            }
        }

        /// <summary>
        /// Decrement the streak value
        /// </summary>
        private void DecrementStreak()
        {
            _streakCount = Mathf.Clamp(_streakCount - 1, 0, MAX_STREAK_VALUE);
            SendTracking(Constants.TRACK_STREAK_DECREMENT, _currentStreak.ToString(), _streakCount.ToString());
            _currentStreak = _streakCount;
            if (_streakCount > 0 && _streakExperimentVariable != 3)
            {
                _streakViewController.SetStreakEffect(_streakCount - 1);
                _streakViewController.PlayDecrementStreakGlow();
            }
        }

        /// <summary>
        /// Reset the Streak timer
        /// </summary>
        private void ResetTimer()
        {
            _streakTimer = 0;
        }

        /// <summary>
        /// Utility method to send analytics events
        /// </summary>
        /// <param name="trackF">Track F Field</param>
        /// <param name="trackG">Track G Field</param>
        /// <param name="trackS">Track S Field</param>
        private void SendTracking(string trackF, string trackG, string trackS)
        {
            Track.TrackCounter(new Tracking()
            {
                K = TrackingUtils.GetPuzzleKingdomTracking(),
                P = TrackingUtils.GetPackPuzzleId(),
                C = TrackingUtils.GetSeedIdAttemptNumber(),
                O = Constants.TRACK_STREAK,
                F = trackF,
                G = trackG,
                S = trackS
            });
        }

        /*-------------------------------------------------------------------------------*/
        /*--------------------------- PUBLIC METHODS ------------------------------------*/
        /*-------------------------------------------------------------------------------*/

        /// <summary>
        /// Method called from GameBoardManager to create Streak Assets
        /// If the streak system is not active, we call the callback immediately.
        /// </summary>
        /// <param name="callBack">Callback for when the assets are created</param>
        public void PreloadStreakView(System.Action callBack = null)
        {
            if (!_isActive)
            {
                callBack?.Invoke();
                return;
            }
            
            _streakAssetProvider.PreloadAssets(()=>
            {
                InstantiateStreakAssets();
                callBack?.Invoke();
            });
        }

        public void EndGameStreakEffect()
        {
            if (!_isActive)
            {
                // Disabled system has no view or timer to reset.
                return;
            }

            _isStreakLost = false;
            _streakTimer = 0;
            _streakCount = 0;
            _isTimerRunning = false;
            TimeManager.Instance.UnregisterFromSecondComplete(StreakTimer);
            // Effect 0 stops every particle player because no index is below zero.
            _streakViewController.SetStreakEffect(0);
        }

        /// <summary>
        /// Dispose the Streak Assets and its managers to avoid memory leaks
        /// </summary>
        public void Dispose()
        {
            // Unbound before the active check, to match the binding made in all cases.
            DependencyProvider.UnbindInstanceAsSingle<ZenGardenManager>();
            if (!_isActive)
            {
                return;
            }
    
            TimeManager.Instance.UnregisterFromSecondComplete(StreakTimer);
            // Assumes the view has been instantiated; it stays null if preload never completed.
            _streakAssetProvider.ReleaseAssetInstance(_streakViewController.gameObject);
            _signalBus.Unregister<SignalTileMatched>(TileMatched);
            _signalBus.Unregister<SignalShufflePlayed>(ShufflePowerUpPlayed);
            _signalBus.Unregister<SignalPauseIdleTimer>(OnTimerPaused);
            _signalBus.Unregister<SignalResumeIdleTimer>(OnTimerResumed);
            _streakAssetProvider.Dispose();
        }
    }
}
