// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and UnityAction), real listener lists.
// An event also holds its persistent calls, the listeners set in the editor: serialized with it (a
// target object, a method and the static argument it takes, if any), run before the runtime listeners
// on Invoke, kept by RemoveAllListeners and copied by Instantiate with their target mapped to the
// clone's object.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> Listeners = new List<Delegate>();
        private readonly List<(Object target, MethodInfo method, object argument)> _persistentCalls = new List<(Object, MethodInfo, object)>();

        public void RemoveAllListeners() => Listeners.Clear();

        /// <summary>
        /// An editor-set listener, as a prefab holds it: the target's method, public or not, as the
        /// engine binds it, without arguments or with the static argument given.
        /// </summary>
        internal void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                argument == null ? Type.EmptyTypes : new[] { argument.GetType() }, null);
            _persistentCalls.Add((target, method ?? throw new MissingMethodException(target.GetType().FullName, methodName), argument));
        }

        /// <summary>A copy holding the persistent calls, each target passed through the map, and no runtime listener.</summary>
        internal UnityEventBase CopyPersistentCalls(Func<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach ((Object target, MethodInfo method, object argument) in _persistentCalls) copy._persistentCalls.Add((map(target), method, argument));
            return copy;
        }

        /// <summary>The persistent calls whose target is not destroyed.</summary>
        protected void InvokePersistentCalls()
        {
            foreach ((Object target, MethodInfo method, object argument) in _persistentCalls.ToArray())
            {
                if (target != null) method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, argument == null ? null : new[] { argument }, null);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (Delegate listener in Listeners.ToArray()) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls();
            foreach (Delegate listener in Listeners.ToArray()) ((UnityAction<T0>)listener)(arg0);
        }
    }
}
