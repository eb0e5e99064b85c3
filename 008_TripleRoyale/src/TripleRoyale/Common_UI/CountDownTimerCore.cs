/*
 * Watches a target timestamp through the TimeManager's once-per-second callback, which is
 * registered in the constructor. Each second, while the current time is at or before the target,
 * it raises OnTimerTick. On the first second after the target, it raises OnTimerElapsed once.
 * Dispose unregisters the callback, clears elapsed listeners and blocks any further events.
 */
using System;

namespace TripleRoyale.Common_UI
{
    public class CountDownTimerCore
    {
        readonly long _targetTime;
        bool _hasElapsed;

        public CountDownTimerCore(long targetTime)
        {
            _targetTime = targetTime;
            _hasElapsed = false;
            TimeManager.Instance.RegisterForSecondComplete(OnEverySecondHandler);
        }
        
        public long TargetTime => _targetTime;

        public event Action OnTimerElapsed;
        public event Action OnTimerTick;

        public void Dispose()
        {
            TimeManager.Instance.UnregisterFromSecondComplete(OnEverySecondHandler);
            OnTimerElapsed = null;
            _hasElapsed = true;
        }

        void OnEverySecondHandler()
        {
            if (_hasElapsed)
            {
                return;
            }
            if (PSUtil.GetCurrentTimestamp() <= _targetTime)
            {
                OnTimerTick?.Invoke();
                return;
            }

            _hasElapsed = true;
            OnTimerElapsed?.Invoke();
        }
    }
}
