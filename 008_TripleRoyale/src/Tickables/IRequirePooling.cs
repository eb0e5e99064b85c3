/*
 * Declares per-frame, late-frame and fixed-step update hooks, plus a registrar whose Register and
 * Unregister take any object.
 */
using System;
using UnityEngine;

namespace Tickables
{
    public interface ITickable
    {
        void Tick();
    }

    public interface ILateTickable
    {
        void LateTick();
    }

    public interface IFixedTickable
    {
        void FixedTick();
    }

    public interface ITickablesRegistrar : IDisposable
    {
        void Register(object tickableObject);
        void Unregister(object tickableObject);
    }
}
