using System.Threading.Tasks;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GoldenTileEvent;
using static Signals.GameBoardSignals;

namespace Core
{
    /// <summary>
    /// Binds the services that are first needed later in a player's timeline (the golden-tile
    /// event and purchases), once: at start for a returning player, else at the first won level.
    /// </summary>
    public class DelayedDependencyBinder
    {
        private bool _isDelayedDependenciesLoaded;
        private Task _binding;

        public DelayedDependencyBinder()
        {
            DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>().Register<SignalLevelWon>(OnLevelWon);
        }

        private async void OnLevelWon(SignalLevelWon signal)
        {
            await BindDelayedDependencies();
        }

        public Task BindDelayedDependencies()
        {
            return _binding ??= BindAndInitialiseAsync();
        }

        private async Task BindAndInitialiseAsync()
        {
            var goldenTileEventManager = DependencyProvider.BindInstanceAsSingle(new GoldenTileEventManager());
            DependencyProvider.BindInstanceAsSingle(new IAPManager());
            await goldenTileEventManager.InitialiseAsync();
            _isDelayedDependenciesLoaded = true;
        }

        public bool GetIsDelayedDependenciesLoaded()
        {
            return _isDelayedDependenciesLoaded;
        }
    }
}
