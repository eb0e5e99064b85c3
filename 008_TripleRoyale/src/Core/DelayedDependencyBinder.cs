using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GoldenTileEvent;

namespace Core
{
    /// <summary>
    /// Binds the services that are first needed later in a player's timeline (the golden-tile
    /// event and purchases), once.
    /// </summary>
    public class DelayedDependencyBinder
    {
        private bool _isDelayedDependenciesLoaded;

        public void BindDelayedDependencies()
        {
            if (_isDelayedDependenciesLoaded)
            {
                return;
            }
            DependencyProvider.BindInstanceAsSingle(new GoldenTileEventManager());
            DependencyProvider.BindInstanceAsSingle(new IAPManager());
            _isDelayedDependenciesLoaded = true;
        }

        public bool GetIsDelayedDependenciesLoaded()
        {
            return _isDelayedDependenciesLoaded;
        }
    }
}
