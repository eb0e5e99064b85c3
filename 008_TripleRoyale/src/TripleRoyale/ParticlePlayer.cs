using UnityEngine;

namespace TripleRoyale
{
    /// <summary>
    /// Plays, stops and tints every particle system under this object, inactive ones included, as
    /// one effect (home screen ambience, leaderboard butterflies, streak flames).
    /// </summary>
    public class ParticlePlayer : MonoBehaviour
    {
        public void PlayParticles()
        {
            foreach (var particle in GetParticleSystems())
            {
                // Stop first so a running effect restarts from its beginning.
                particle.Stop(false);
                particle.Play();
            }
        }

        public void StopParticles()
        {
            foreach (var particle in GetParticleSystems())
            {
                particle.Stop();
            }
        }

        /// <summary>
        /// Sets the start colour of every system; particles emitted from now on take the colour.
        /// </summary>
        public void UpdateColor(Color color)
        {
            foreach (var particle in GetParticleSystems())
            {
                var main = particle.main;
                main.startColor = color;
            }
        }

        private ParticleSystem[] GetParticleSystems()
        {
            return GetComponentsInChildren<ParticleSystem>(true);
        }
    }
}
