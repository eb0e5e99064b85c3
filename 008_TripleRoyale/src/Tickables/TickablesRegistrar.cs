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

        private void TickAll()
        {
            foreach (object tickable in _tickables.ToArray())
            {
                (tickable as ITickable)?.Tick();
            }
        }

        private void LateTickAll()
        {
            foreach (object tickable in _tickables.ToArray())
            {
                (tickable as ILateTickable)?.LateTick();
            }
        }

        private void FixedTickAll()
        {
            foreach (object tickable in _tickables.ToArray())
            {
                (tickable as IFixedTickable)?.FixedTick();
            }
        }

        private class TickablesRunner : MonoBehaviour
        {
            public TickablesRegistrar Registrar;

            private void Update() => Registrar?.TickAll();

            private void LateUpdate() => Registrar?.LateTickAll();

            private void FixedUpdate() => Registrar?.FixedTickAll();
        }
    }
}
