/*
 * Provides GenericPoolFactory, which checks that a prefab carries exactly one T component before
 * it builds a GenericMonoPool, and GenericObjectPool, a pool of plain class instances. The object
 * pool keeps free instances in a linked list that is taken from and added to at its tail, and it
 * tracks instances in use in a dictionary keyed by PoolId. Instances come from the given factory,
 * or from T's parameterless constructor when the factory is null. When it is empty, a non-flexible
 * pool returns null and a flexible one grows one instance at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObsaRio.FactoryPattern;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;

namespace ObsaRio.Pooling.PublicInterfaces
{
    public class GenericPoolFactory
    {
        /// <summary>
        /// Unlike the pool's own constructor, surviveSceneUnload defaults to true here. Returns
        /// null after logging an error when the prefab check fails.
        /// </summary>
        public static IMonoPool<T> Create<T>(GameObject prefab, int initialSize, bool isFlexible = false,
            bool surviveSceneUnload = true)
            where T : Component, IMonoPoolable
        {
            if (ValidatePrefab<T>(prefab))
            {
                return new GenericMonoPool<T>(prefab, initialSize, isFlexible, surviveSceneUnload);
            }

            Debug.LogError("Cannot create pool for prefabs that do not have exactly one IMonoPoolable component attached!");
            return null;
        }
        
        private static bool ValidatePrefab<T>(GameObject prefab)
        {
            // Zero components fail, and so do two or more; two T components give a Length of 2,
            // and no pool is built.
            if (prefab.GetComponents<T>().Length == 1)
                return true;
            
            Debug.LogError($"Prefab should only contain exactly one  component of type {typeof(T).FullName}!");
            return false;

        }
    }
}
namespace ObsaRio.Pooling
{
    public class GenericObjectPool<T> : IPool<T> where T : class, IPoolable
    {
        /// <summary>
        /// factory may be null, and ExtendPoolBy then falls back to Activator.
        /// </summary>
        public GenericObjectPool(IFactory<T> factory, int initialSize, bool isFlexible)
        {
            _initialSize = initialSize;
            IsFlexible = isFlexible;

            _freeInstances = new LinkedList<T>();
            _usedInstances = new Dictionary<int, T>();
            _factory = factory;

            ExtendPoolBy(_initialSize);
        }

        #region PoolDefinition / Necessities

        public bool IsFlexible { get; }

        #endregion

        #region Main Impl

        /// <summary>
        /// Returns a free instance.
        /// </summary>
        /// <returns>A free instance to use.</returns>
        public T Get()
        {
            if (_freeInstances.Count <= 0)
            {
                if (!IsFlexible)
                {
                    Debug.LogWarning(
                        "Trying to get objects from non-flexible pool when there are no free objects!");
                    return null;
                }

                ExtendPoolBy(1);
            }

            // Taking the tail makes the most recently returned instance the first one reused.
            var instance = _freeInstances.Last.Value;
            _usedInstances.Add(instance.PoolId, instance);
            _freeInstances.RemoveLast();

            instance.OnInitialize();

            return instance;
        }

        /// <summary>
        /// Returns a used instance to the pool.
        /// </summary>
        /// <param name="usedInstance">The instance to return.</param>
        public void Return(T usedInstance)
        {
            if (usedInstance == null)
            {
                Debug.LogError("Trying to return null to pool!");
                return;
            }
                
            // Rejects instances not handed out by Get, including a second Return of the same
            // instance.
            if (!_usedInstances.ContainsKey(usedInstance.PoolId))
            {
                Debug.LogError("This instance does not belong to this pool!");
                return;
            }

            FreeInstance(usedInstance);
        }

        /// <summary>
        /// Remove instance from used instances and move it to free instances.
        /// </summary>
        /// <param name="usedInstance">Instance to free up.</param>
        private void FreeInstance(T usedInstance)
        {
            _usedInstances.Remove(usedInstance.PoolId);
            // Here OnReset runs after the instance has left the used set, just before it becomes
            // free again.
            usedInstance.OnReset();
            _freeInstances.AddLast(usedInstance);
        }

        private void ExtendPoolBy(int size)
        {
            for (var i = 0; i < size; i++)
            {
                if (_factory != null)
                {
                    // Factory-made instances go into the free list without an OnCreate call from
                    // the pool.
                    _freeInstances.AddLast(_factory.Create());
                    continue;
                }

                // T needs a public parameterless constructor, otherwise Activator throws a
                // MissingMethodException here.
                var obj = Activator.CreateInstance<T>();
                obj.OnCreate();

                _freeInstances.AddLast(obj);
            }

            _poolSize += size;
        }

        #endregion

        #region Disposable Impl

        public void Dispose()
        {
            // The values are copied to an array because Return removes entries from the
            // dictionary, which would otherwise break the enumeration. Each used instance gets
            // OnReset this way.
            foreach (var used in _usedInstances.Values.ToArray())
            {
                Return(used);
            }
            // Clearing drops the pool's references to all instances, including the ones just
            // returned.
            _freeInstances.Clear();
            _poolSize = 0;
        }

        #endregion

        #region Fields

        private readonly int _initialSize;
        private int _poolSize;

        private LinkedList<T> _freeInstances;

        private Dictionary<int, T> _usedInstances;

        private IFactory<T> _factory;

        #endregion
    }
}
