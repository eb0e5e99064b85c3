using UnityEngine;

namespace ObsaRio.Pooling.PublicInterfaces
{
    public interface IPoolable
    {
        /// <summary>
        /// Id of instance for pools internal use.
        /// </summary>
        int PoolId { get; }

        /// <summary>
        /// Use for stuff that only needs to be initialized once, at the time of instantiation.
        /// If you are using pool to spaw and reuse the same object again and again, those will only run once
        /// during the lifetime of an instance.
        /// </summary>
        void OnCreate();
        
        /// <summary>
        /// Use for initializing things that you need when getting objects from pool.
        /// This is called each time you get from the pool.
        /// </summary>
        void OnInitialize();
        
        /// <summary>
        /// Use for resetting your things when returning to pool.
        /// </summary>
        void OnReset();
    }
}
