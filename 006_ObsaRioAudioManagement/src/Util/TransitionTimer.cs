/*
 * Drives a timed transition from a System.Timers.Timer that fires every 5 ms on a thread-pool
 * thread. Each tick adds a fixed 5 to the elapsed count and posts the progress callback onto the
 * captured synchronization context. Once the count reaches the duration, the timer stops and
 * disposes itself, and its Disposed event posts the completion callback. Initialize must run
 * before BeginTransition, which otherwise returns without starting anything.
 */
using System;
using System.Threading;
using System.Timers;
using UnityEngine.Events;
using Timer = System.Timers.Timer;

namespace ObsaRio.AudioManagement.Util
{
    /// <summary>
    /// TransitionTimer calls a callback at fixed intervals until the specified duration has elapsed.
    /// </summary>
    public class TransitionTimer
    {
        private float _duration;
        private Action<float> _onElapsed;
        private Action _onDisposed;
        private SynchronizationContext _synchronizationContext = null;
        private Timer _timer;
        private float _timeElapsed;
        
        private bool _isInitialized;
        private bool _isRunning;

        public void Initialize(float duration, SynchronizationContext context, Action<float> onElapsed, Action onComplete)
        {
            
            _timer = new Timer(5);
            _timer.Elapsed += OnTimeElapsed;
            _timer.Disposed += OnDisposed;
            _duration = duration;
            _onElapsed += onElapsed;
            _onDisposed += onComplete;
            _synchronizationContext = context;
            _isInitialized = true;
        }

        private void OnDisposed(object sender, EventArgs e)
        {
            _isInitialized = false;
            // Requires a non-null context. The completion callback runs there once and is then
            // cleared.
            _synchronizationContext.Post(_ =>
            {
                _onDisposed?.Invoke();
                _onDisposed = null;
            }, null);
            _onElapsed = null;
            
            
        }

        private void OnTimeElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed time counts ticks, not wall time. With a duration of 2000 there are 400
            // ticks, and the tick that reaches 2000 only stops the timer without posting any
            // progress.
            _timeElapsed += 5;
            if (_duration <= _timeElapsed)
            {
                _timer.Stop();
                _isRunning = false;
                _timer.Dispose();
                return;
            }
            _synchronizationContext.Post(_ =>
            {
                // Progress callbacks queued before the timer finished are dropped once _isRunning
                // is false.
                if (_isRunning)
                {
                    _onElapsed(_timeElapsed);
                }
                    
            }, null);
        }

        public void BeginTransition()
        {
            if (!_isInitialized)
            {
                return;
            }
            
            
            if (_isRunning)
            {
                return;
            }
            _timeElapsed = 0;
            _isRunning = true;
            _timer.Start();
        }

        

    }
}
