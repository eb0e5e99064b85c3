using System;
using System.Collections.Generic;

namespace ObsaRio.DependencyManagement
{
    /// <summary>
    /// One shared instance per type: binding stores it under T (an interface or the class itself),
    /// getting returns what was bound, unbinding forgets and disposes it.
    /// </summary>
    public static class DependencyProvider
    {
        private static readonly Dictionary<Type, object> _singles = new Dictionary<Type, object>();

        /// <summary>
        /// Returns the instance so a binding can be kept in a local or field in one line; binding
        /// the same type again replaces the earlier instance.
        /// </summary>
        public static T BindInstanceAsSingle<T>(T instance)
        {
            lock (_singles)
            {
                _singles[typeof(T)] = instance;
            }
            return instance;
        }

        /// <summary>
        /// Gives the default value (null) when nothing is bound under T; callers that may run
        /// before a binding check for null.
        /// </summary>
        public static T GetInstanceAsSingle<T>()
        {
            TryGetInstanceAsSingle(out T instance);
            return instance;
        }

        public static bool TryGetInstanceAsSingle<T>(out T instance)
        {
            lock (_singles)
            {
                if (_singles.TryGetValue(typeof(T), out object bound))
                {
                    instance = (T)bound;
                    return true;
                }
            }
            instance = default;
            return false;
        }

        /// <summary>Disposes what was bound under T, once, when it is IDisposable.</summary>
        public static void UnbindInstanceAsSingle<T>()
        {
            object bound;
            lock (_singles)
            {
                _singles.Remove(typeof(T), out bound);
            }
            (bound as IDisposable)?.Dispose();
        }
    }
}
