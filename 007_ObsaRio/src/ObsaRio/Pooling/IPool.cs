using System;
using UnityEngine;

namespace ObsaRio.Pooling
{
    /// <summary>
    /// Creates one instance of T from a prefab under the given parent; may return null when the
    /// prefab does not fit.
    /// </summary>
    public interface IPrefabInstantiator<out T> where T: Component
    {
        T GetInstance(GameObject prefab, Transform parent);
    }
}
namespace ObsaRio.Pooling.PublicInterfaces
{
    /// <summary>
    /// Pool of scene components; Dispose destroys every instance, free or used.
    /// </summary>
    public interface IMonoPool<T> : IDisposable where T: Component, IMonoPoolable
    {
        T Get();
        
        void Return(T usedInstance);
        
        /// <summary>
        /// Changes where instances are parked from then on; already parked instances are not moved.
        /// </summary>
        void SetTransform(Transform parentTransform);
    }
    
    public interface IMonoPoolable: IPoolable
    {
        /// <summary>
        /// Called by the pool when an instance comes back, to park it under the pool parent.
        /// </summary>
        void SetParent(Transform target);
    }

    /// <summary>
    /// A typed generic pool interface. It is a generic pool that can
    /// be used to pool objects of type T. 
    /// </summary>
    /// <typeparam name="T">Generic argument for type of instances to pool.</typeparam>
    public interface IPool<T> : IDisposable where T: IPoolable
    {
        /// <summary>
        /// Method for getting instances from the pool.
        /// </summary>
        /// <returns>A free instance of type T from pool.</returns>
        T Get();
        
        /// <summary>
        /// Use this method for freeing up instances in use.
        /// </summary>
        /// <param name="usedInstance">Instance to be returned back to pool.</param>
        void Return(T usedInstance);
    }
}
