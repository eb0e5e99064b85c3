/*
 * Base class for pooled particle effects. Play finds the ParticleSystem on the same GameObject,
 * forces it to run once without looping, restarts it, and starts a coroutine. The coroutine checks
 * once per main duration until the system is no longer alive, then calls the subclass's
 * ReturnParticleToPool so the concrete type decides which pool receives it.
 */
using System.Collections;
using ObsaRio.Pooling.PublicInterfaces;
using UnityEngine;

namespace TripleRoyale.ParticleEffectSystem.BaseClasses
{
    public abstract class ParticleEffectSystem : MonoBehaviour, IMonoPoolable
    {
        private ParticleSystem _particle;
        private WaitForSeconds waitForParticleDuration;

        public abstract void ReturnParticleToPool();
        public void OnCreate()
        {
           
        }

        public void OnInitialize()
        {
           
        }

        public void OnReset()
        {
            
        }

        /// <summary>
        /// Each instance reports its own hash code as its pool identifier.
        /// </summary>
        public int PoolId => GetHashCode();
        public void SetParent(Transform target)
        {
            this.transform.SetParent(target);
            // SetParent keeps the world transform by default, which changes the local scale, so
            // the scale is reset to one under the new parent.
            gameObject.transform.localScale = Vector3.one;
        }
        
        public void Play()
        {
            _particle = GetComponent<ParticleSystem>();
            if (_particle)
            {
                waitForParticleDuration = new WaitForSeconds(_particle.main.duration);
                // Looping is switched off so that IsAlive can eventually return false; a looping
                // effect would keep the coroutine waiting and never return to the pool. MainModule
                // is a struct, but its setters write through to the particle system.
                if (_particle.main.loop)
                {
                    var main = _particle.main;
                    main.loop = false;
                }

                // Stopping before playing restarts an effect that is reused from the pool from its
                // first frame.
                _particle.Stop();
                _particle.Play();
                StartCoroutine(CheckAndReturnToPool());
            }
            else
            {
                Debug.LogError($"ParticleSystem not found in {gameObject.name}");
            }
        }
        
        private IEnumerator CheckAndReturnToPool()
        {
            while (_particle)
            {
                yield return waitForParticleDuration;
                if (!_particle.IsAlive())
                {
                    ReturnParticleToPool();
                    // Clearing the reference ends the while loop, so the effect is returned only
                    // once per Play.
                    _particle = null;
                }
            }
        }
    }
}
