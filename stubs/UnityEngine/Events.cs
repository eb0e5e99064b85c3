// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and UnityAction), real listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> Listeners = new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        public int GetPersistentEventCount() => 0;

        /// <summary>Calls a snapshot of the listeners, so a listener may remove itself while running.</summary>
        protected void InvokeAll(params object[] args)
        {
            foreach (Delegate listener in Listeners.ToArray()) listener.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Listeners.Add(call);
        public void RemoveListener(UnityAction call) => Listeners.Remove(call);

        public void Invoke()
        {
            foreach (Delegate listener in Listeners.ToArray()) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Listeners.ToArray()) ((UnityAction<T0>)listener)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Listeners.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Listeners.Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate listener in Listeners.ToArray()) ((UnityAction<T0, T1>)listener)(arg0, arg1);
        }
    }
}
