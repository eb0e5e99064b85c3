/*
 * Tile-match particle effect. When the base class detects that playback has ended, this effect
 * returns itself to the PoolManager's tile-match pool.
 */
using Core;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace TripleRoyale.ParticleEffectSystem
{
    public class MatchParticleEffectSystem : BaseClasses.ParticleEffectSystem
    {
        public override void ReturnParticleToPool()
        {
            DependencyProvider.GetInstanceAsSingle<PoolManager>().ReturnTileMatchParticleEffectToPool(this);
        }
    }
}
