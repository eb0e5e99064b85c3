/*
 * Tile-tap particle effect. When the base class detects that playback has ended, this effect
 * returns itself to the PoolManager's tile-tap pool.
 */
namespace TripleRoyale.ParticleEffectSystem
{
    using ObsaRio.DependencyManagement;
    using Core;
    using BaseClasses;
    public class TileTapParticleEffectSystem :ParticleEffectSystem
    {
        public override void ReturnParticleToPool()
        {
            DependencyProvider.GetInstanceAsSingle<PoolManager>().ReturnTileTapParticleEffectToPool(this);
        }
    }
}
