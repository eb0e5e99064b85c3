/*
 * Golden tile trail variant of the pooled particle effect; its pool-return step performs no action
 * when playback ends.
 */
namespace TripleRoyale.ParticleEffectSystem
{
    using UnityEngine;
    using BaseClasses;
    
    public class GoldenTileTrailParticleEffectSystem: ParticleEffectSystem
    {
        public override void ReturnParticleToPool()
        {
        }
    }
}
