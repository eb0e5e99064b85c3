using System;
using System.Collections.Generic;

namespace SignalBus
{
    /// <summary>
    /// Routes each signal to the handlers registered for its type, in registration order.
    /// </summary>
    public class SignalBus
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public void Register<T>(Action<T> handler)
        {
            if (!_handlers.TryGetValue(typeof(T), out List<Delegate> handlers))
            {
                handlers = new List<Delegate>();
                _handlers.Add(typeof(T), handlers);
            }
            handlers.Add(handler);
        }

        public void Unregister<T>(Action<T> handler)
        {
            if (_handlers.TryGetValue(typeof(T), out List<Delegate> handlers))
            {
                handlers.Remove(handler);
            }
        }

        /// <summary>
        /// Handlers run on a copy of the list, so one may unregister itself while the signal is
        /// being delivered.
        /// </summary>
        public void Fire<T>(T signal)
        {
            if (!_handlers.TryGetValue(typeof(T), out List<Delegate> handlers))
            {
                return;
            }
            foreach (Delegate handler in handlers.ToArray())
            {
                ((Action<T>)handler)(signal);
            }
        }

        public void Fire<T>()
        {
            Fire(default(T));
        }
    }
}
