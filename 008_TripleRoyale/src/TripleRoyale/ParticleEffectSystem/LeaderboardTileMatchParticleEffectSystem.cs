/*
 * Leaderboard tile-match particle effect. When the base class sees playback finish, this effect
 * hands itself back to the leaderboard pool of the shared PoolManager.
 */
using Core;
using ObsaRio.DependencyManagement;

namespace TripleRoyale.ParticleEffectSystem
{
    public class LeaderboardTileMatchParticleEffectSystem: BaseClasses.ParticleEffectSystem
    {
        public override void ReturnParticleToPool()
        {
            DependencyProvider.GetInstanceAsSingle<PoolManager>().ReturnLeaderboardTileMatchParticleEffectToPool(this);
        }
    }
}
