using System.Collections.Generic;
using UnityEngine;

namespace Tickables
{
    /// <summary>
    /// Ticks whatever registered, every frame: Tick in Update, LateTick in LateUpdate, FixedTick in
    /// FixedUpdate, driven by a hidden object that survives scene loads.
    /// </summary>
    public class TickablesRegistrar : ITickablesRegistrar
    {
        private readonly List<object> _tickables = new List<object>();
        private readonly GameObject _runnerObject;

        public TickablesRegistrar()
        {
            _runnerObject = new GameObject(nameof(TickablesRegistrar));
            Object.DontDestroyOnLoad(_runnerObject);
            _runnerObject.AddComponent<TickablesRunner>().Registrar = this;
        }

        public void Register(object tickableObject)
        {
            if (!_tickables.Contains(tickableObject))
            {
                _tickables.Add(tickableObject);
            }
        }

        public void Unregister(object tickableObject)
        {
            _tickables.Remove(tickableObject);
        }

        public void Dispose()
        {
            _tickables.Clear();
            if (_runnerObject != null)
            {
                Object.Destroy(_runnerObject);
            }
        }

        /// <summary>
        /// Calls tick on every registered object of type T, on a copy of the list so a tickable may
        /// unregister itself while it runs.
        /// </summary>
        private void TickAll<T>(System.Action<T> tick)
        {
            foreach (object tickable in _tickables.ToArray())
            {
                if (tickable is T typedTickable)
                {
                    tick(typedTickable);
                }
            }
        }

        private class TickablesRunner : MonoBehaviour
        {
            public TickablesRegistrar Registrar;

            private void Update() => Registrar?.TickAll<ITickable>(tickable => tickable.Tick());

            private void LateUpdate() => Registrar?.TickAll<ILateTickable>(tickable => tickable.LateTick());

            private void FixedUpdate() => Registrar?.TickAll<IFixedTickable>(tickable => tickable.FixedTick());
        }
    }
}
