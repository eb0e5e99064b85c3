/*
 * Keeps a reusable set of Unity components cloned from one prefab, so callers take active
 * instances with Get and hand them back with Return instead of instantiating and destroying them.
 * Free instances sit inactive in a linked list that is taken from and added to at its tail, while
 * instances in use are tracked in a dictionary keyed by their PoolId. The constructor fills the
 * pool at once through ExtendPoolBy. When no free instance is left, a non-flexible pool returns
 * null and a flexible one grows by one instance. Dispose destroys the tracked objects and the
 * holder object the pool made itself.
 */
using System.Collections.Generic;
using System.Linq;
using ObsaRio.Pooling.PublicInterfaces;
using QuaviVel.DrareMex;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ObsaRio.Pooling
{
    public class GenericMonoPool<T> : IMonoPool<T> where T : Component, IMonoPoolable
    {
        /// <summary>
        /// All initialSize instances are created before the constructor returns, and
        /// surviveSceneUnload keeps the pool's holder object alive across scene loads.
        /// </summary>
        public GenericMonoPool(GameObject prefab, int initialSize, bool isFlexible = false,
            bool surviveSceneUnload = false)
        {
            _initialSize = initialSize;
            IsFlexible = isFlexible;
            Prefab = prefab;
            Initialize(surviveSceneUnload);
        }

        public GameObject Prefab { get; private set; }

        private void Initialize(bool surviveSceneUnload)
        {
            // _ownParent remembers the holder this pool created, so Dispose destroys only that
            // object even after SetTransform has pointed _parent somewhere else.
            _ownParent = _parent = GetDefaultParent(surviveSceneUnload);

            _prefabInstantiater = new PrefabCreatorForComponent<T>();

            _freeInstances = new LinkedList<T>();
            _usedInstances = new Dictionary<int, T>();

            ExtendPoolBy(_initialSize);
        }

        private Transform GetDefaultParent(bool surviveSceneUnload)
        {
            // The holder is named after T's full name with Pool appended, so a pool of Game.Bullet
            // gets an object named Game.BulletPool.
            var parent = new GameObject($"{typeof(T).FullName}Pool").transform;

            if (surviveSceneUnload) Object.DontDestroyOnLoad(parent.gameObject);

            return parent;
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
            // Count is never negative, so this branch means no free instance is left.
            if (_freeInstances.Count <= 0)
            {
                if (!IsFlexible)
                {
                    Debug.LogWarning(
                        "Trying to get objects from non-flexible pool when there are no free objects!");
                    return null;
                }

                // A flexible pool grows by exactly one, so ReadyFreeInstance below always finds an
                // instance at the tail.
                ExtendPoolBy(1);
            }

            return ReadyFreeInstance();
        }

        /// <summary>
        /// Taking the tail makes the most recently returned instance the first one reused.
        /// </summary>
        private T ReadyFreeInstance()
        {
            var instance = _freeInstances.Last.Value;
            // Add throws if an in-use instance already has the same PoolId, so PoolIds must differ
            // across a pool's instances. Because this runs before RemoveLast, a throw leaves the
            // instance in the free list.
            _usedInstances.Add(instance.PoolId, instance);
            _freeInstances.RemoveLast();

            // The GameObject is activated before OnInitialize, so the instance's setup runs on an
            // active object.
            instance.gameObject.SetActive(true);
            instance.OnInitialize();

            return instance;
        }

        /// <summary>
        /// Returns a used instance to the pool.
        /// </summary>
        /// <param name="usedInstance">The instance to return.</param>
        public void Return(T usedInstance)
        {
            // Membership is checked by PoolId only, so an instance not handed out by Get, or one
            // returned twice, is rejected with an error and left untouched.
            if (!_usedInstances.ContainsKey(usedInstance.PoolId))
            {
                Debug.LogError("This instance does not belong to this pool!");
                return;
            }

            // OnReset runs while the object is still active, and the object is deactivated before
            // it is moved back under the pool's parent.
            usedInstance.OnReset();
            usedInstance.gameObject.SetActive(false);
            
            FreeInstance(usedInstance);
        }

        /// <summary>
        /// Remove instance from used instances and move it to free instances.
        /// </summary>
        /// <param name="usedInstance">Instance to free up.</param>
        private void FreeInstance(T usedInstance)
        {
            _usedInstances.Remove(usedInstance.PoolId);
            // Returned instances are reparented to the current _parent, which may differ from the
            // holder after SetTransform.
            usedInstance.SetParent(_parent);
            _freeInstances.AddLast(usedInstance);
        }

        private void ExtendPoolBy(int size)
        {
            for (var i = 0; i < size; i++)
            {
                // When no factory is set, instances are cloned from Prefab under the current
                // _parent.
                var obj = _factory == null
                    ? _prefabInstantiater.GetInstance(Prefab, _parent)
                    : _factory.Create();
                
                // OnCreate runs once per instance, here at creation, and each new instance stays
                // inactive until Get activates it.
                obj.OnCreate();
                obj.gameObject.SetActive(false);
                _freeInstances.AddLast(obj);
            }
            // _poolSize counts every instance created, whether free or in use.
            _poolSize += size;
        }

        /// <summary>
        /// Only instances created or returned after this call go under the new parent, and existing
        /// children are not moved.
        /// </summary>
        public void SetTransform(Transform parentTransform)
        {
            _parent = parentTransform;
        }

        #endregion

        #region Disposable Impl

        public void Dispose()
        {
            var objects = _usedInstances.Values.ToArray();

            foreach (var used in objects)
            {
                // A Unity object destroyed elsewhere compares equal to null, so such entries are
                // logged and skipped instead of being destroyed a second time.
                if (used == null)
                {
                    Debug.LogError("Pooled object is destroyed! Make sure all pooled object are cleaned up by pool. ");
                    continue;
                }
                (used as System.IDisposable)?.Dispose();
                Object.Destroy(used.gameObject);
            }

            foreach (var free in _freeInstances)
            {
                if (free == null)
                {
                    Debug.LogError("Pooled object is destroyed! Make sure all pooled object are cleaned up by pool.");
                    continue;
                }

                (free as System.IDisposable)?.Dispose();
                Object.Destroy(free.gameObject);
            }

            _freeInstances.Clear();
            _poolSize = 0;

            // The Transform converts to false once its object is destroyed, so the holder is
            // destroyed only while it still exists.
            if (_ownParent)
                Object.Destroy(_ownParent.gameObject);
        }

        #endregion

        #region Fields

        private IPrefabInstantiator<T> _prefabInstantiater;
        private ObsaRio.FactoryPattern.IFactory<T> _factory;

        private readonly int _initialSize;
        private int _poolSize;

        /// <summary>
        /// Inactive instances ready to hand out. Get and Return both work at the tail.
        /// </summary>
        private LinkedList<T> _freeInstances;

        /// <summary>
        /// Instances currently handed out, keyed by PoolId.
        /// </summary>
        private Dictionary<int, T> _usedInstances;

        private Transform _parent;

        private Transform _ownParent;

        #endregion
    }
}
