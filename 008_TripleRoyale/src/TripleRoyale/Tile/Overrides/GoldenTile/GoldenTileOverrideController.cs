using Core;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using TripleRoyale.GameBoard;
using TripleRoyale.GoldenTileEvent;
using UnityEngine;

namespace TripleRoyale.Tile.Overrides.GoldenTile
{
    public class GoldenTileOverrideController : OverrideController
    {
        private Tile _tile;
        private GoldenTileUIHandler _goldenTileUIHandler;
        private Transform _obstacleParent;
        private Transform _effectsParent;
        private AssetProvider _assetProvider;
        private TileOverrides _tileOverrides;
        private bool _isObstacleInstancePresent;
        private TileRegistry _tileRegistry;
        private SignalBus.SignalBus _signalBus;
        private GoldenTileOverride _goldenTileOverride;
        private GoldenTileEventManager _goldenTileEventManager;
        private GameplayStateCacheManager _gameplayStateCacheManager;

        public GoldenTileOverrideController(Tile tile, Transform obstacleParent, IOverrides goldenTileOverride,
            TileOverrides tileOverrides, Transform effectsParent)
        {
            _tile = tile;
            _obstacleParent = obstacleParent;
            _effectsParent = effectsParent;
            _tileOverrides = tileOverrides;
            _goldenTileOverride = goldenTileOverride as GoldenTileOverride;

            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>() as AssetProvider;
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _goldenTileEventManager = DependencyProvider.GetInstanceAsSingle<GoldenTileEventManager>();
            _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();

            // Registered for the controller's lifetime; no matching unregister appears in this
            // class.
            _signalBus.Register<SignalOnAnyTileClicked>(OnAnyTileClicked);
        }

        private void OnAnyTileClicked(SignalOnAnyTileClicked signalOnTileRackChange)
        {
            // Skip when the tile is not playable, already spent, not yet loaded, or is the tile
            // that was clicked, so only other taps wear it down.
            if (!_tile.IsTilePlayable() || _goldenTileOverride.StateNum < 0 || !_isObstacleInstancePresent ||
                signalOnTileRackChange.Tile.TileId == _tile.TileId)
            {
                return;
            }
            // Play the animation for the current state before decrementing, so with StateNum 2 the
            // states go 2, 1, 0 and then it reads -1.
            _goldenTileUIHandler.ChangeState(_goldenTileOverride.StateNum);
            _goldenTileOverride.StateNum--;
            
            // Logged value is the state after the decrement, for example "17_1".
            Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(), "state_change",
                _tile.TileId.ToString() + "_" + _goldenTileOverride.StateNum.ToString(),
                _tileRegistry.GetTileRackTiles().Count.ToString(),TrackingUtils.GetGoldenTileEventNum());
        }

        private void FireCollectTracking(string trackO)
        {
            Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(),
                trackO, _tile.TileId.ToString() + "_" + _goldenTileOverride.StateNum.ToString(),
                _tileRegistry.GetTileRackTiles().Count.ToString(), TrackingUtils.GetGoldenTileEventNum());
        }

        /// <summary>
        /// Called when tile gets initialized to replace existing tile and load override symbol tile on top
        /// </summary>
        public override void OnInitialize()
        {
            LoadOverride();
        }

        /// <summary>
        /// Loads Golden tile override
        /// </summary>
        private async void LoadOverride()
        {
            // Async load, so clicks before it finishes are ignored through the present flag.
            _goldenTileUIHandler = (await _assetProvider.InstantiateAsync("pf_GoldenTile_States",
                    _obstacleParent))
                .GetComponent<GoldenTileUIHandler>();
            // Moves the particles to the effects layer so they render apart from the tile and
            // survive its release.
            _goldenTileUIHandler.Initialize(_effectsParent);
            _isObstacleInstancePresent = true;
        }

        public override void InitializeToHidden()
        {
        }

        /// <summary>
        /// Called when Tile changes from Hidden to Revealed
        /// </summary>
        public override void HiddenToRevealed()
        {
            FireGoldenTileViewTracking();
        }

        /// <summary>
        /// Called when Tile state changes from revealed to Clicked
        /// </summary>
        public override void RevealedToClick()
        {
            // Only a tile with states left counts as collected; at -1 it is picked silently.
            if (_goldenTileOverride.StateNum >= 0)
            {
                FireCollectTracking("collect");
                _signalBus.Fire(new SignalOnGoldenTileCollected(_tile));
            }
        }

        /// <summary>
        /// Called when Tile state changes from click to tile rack
        /// </summary>
        public override void ClickToTileRack()
        {
            // Once in the rack the golden look is removed for good; undo here does not restore it.
            _tileOverrides.RemoveObstacle(OverrideType.GoldenTile);
            DestroyObstacleInstance();
        }

        /// <summary>
        /// Called when state changes from tile rack to disappear
        /// </summary>
        public override void TileRackToDisappear()
        {
        }

        /// <summary>
        /// Used to handle events before normal click is handled
        /// </summary>
        /// <returns>True if default click mechanic is to be stopped execution</returns>
        public override bool HandlePreClick()
        {
            // Always stops the default click mechanic.
            return true;
        }

        /// <summary>
        /// Used to handle events after normal click is handled
        /// </summary>
        public override void HandlePostClick()
        {
        }


        /// <summary>
        /// Called when undo event is given and the tile state change from Tile Rack to Revealed
        /// </summary>
        public override void TileRackToRevealedOnUndo()
        {
        }

        /// <summary>
        /// Called when undo event is given and the tile state change from revealed to hidden
        /// </summary>
        public override void RevealedToHiddenOnUndo()
        {
        }

        /// <summary>
        /// Called when wand powerup is used and revealed tile is swapped to empty
        /// </summary>
        public override void RevealedToTileRackOnWand()
        {
            HandleOnWandUse();
        }

        /// <summary>
        /// Called when wand powerup is used and hidden tile is swapped to empty
        /// </summary>
        public override void HiddenToTileRackOnWand()
        {
            HandleOnWandUse();
        }

        private void HandleOnWandUse()
        {
            // Collection through the wand follows the same rule as a normal pick but is tracked as
            // "collect_wand".
            if (_goldenTileOverride.StateNum >= 0)
            {
                FireCollectTracking("collect_wand");
                _signalBus.Fire(new SignalOnGoldenTileCollected(_tile));
            }

            _tileOverrides.RemoveObstacle(OverrideType.GoldenTile);
            DestroyObstacleInstance();
        }

        /// <summary>
        /// Called when tile goes from event only to Revealed
        /// </summary>
        public override void InitializeToRevealed()
        {
            FireGoldenTileViewTracking();
        }

        private void FireGoldenTileViewTracking()
        {
            // Value is "tileId_collectedSoFar_targetScore".
            Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(), "view",
                _tile.TileId + "_" + _goldenTileEventManager.GetCurrentLevelGoldenTileCollectedTempWallet() +
                "_" + _gameplayStateCacheManager.CurrentLevelTargetScore,
                _tileRegistry.GetTileRackTiles().Count.ToString(),TrackingUtils.GetGoldenTileEventNum());
        }

        /// <summary>
        /// Used to destroy the Override Obstacle
        /// </summary>
        public override void DestroyObstacleInstance()
        {
            if (_isObstacleInstancePresent)
            {
                // The particle object was reparented, so it is not released with the prefab and
                // must be destroyed here.
                _goldenTileUIHandler.ReleaseParticleEffect();
                _assetProvider.ReleaseInstance(_goldenTileUIHandler.gameObject);
                // Nulled so later use fails loudly instead of touching a released instance.
                _goldenTileUIHandler = null;
                _isObstacleInstancePresent = false;
            }
        }

        public override void HandleParentClick(int parentTileId)
        {
        }
    }
}
