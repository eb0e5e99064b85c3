using System.Threading.Tasks;
using Extensions;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Tile.Overrides.HiddenSymmbol
{
    /// <summary>
    /// Class to control behaviour of Hidden Symbol Override
    /// </summary>
    public class HiddenSymbolOverrideController : OverrideController
    {
        private HiddenSymbolOverride _hiddenSymbolOverrideData;
        private HiddenSymbolUIHandler _hiddenSymbolUIHandler;
        private Transform _obstacleParent;
        private AssetProvider _assetProvider;
        private TileOverrides _tileOverrides;
        private bool _isObstacleInstancePresent = false;
        private TileRegistry _tileRegistry;
        private Tile _tile;

        public HiddenSymbolOverrideController(Tile tile, Transform obstacleParent, IOverrides hiddenSymbolOverride, TileOverrides tileOverrides)
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>() as AssetProvider;
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _tile = tile;
            _obstacleParent = obstacleParent;
            _hiddenSymbolOverrideData = hiddenSymbolOverride as HiddenSymbolOverride;
            _tileOverrides = tileOverrides;
            
        }

        /// <summary>
        /// Called when tile gets initialized to replace existing tile and load override symbol tile on top
        /// </summary>
        public override void OnInitialize()
        {
            LoadOverride();
        }

        /// <summary>
        /// Loads Hidden symbol override
        /// </summary>
        private async void LoadOverride()
        {
            // Runs async, so until this completes the handler is null and the present flag stays
            // false.
            _hiddenSymbolUIHandler = (await _assetProvider.InstantiateAsync("pf_HiddenSymbol", _obstacleParent))
                .GetComponent<HiddenSymbolUIHandler>();
            // Set only after instantiation, so a destroy call that arrives before the load
            // finishes does nothing.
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
            // Assumes the load has completed; a reveal that arrives before the prefab exists would
            // hit a null handler.
            _hiddenSymbolUIHandler.RevealHiddenSymbol();
            // Removal waits so the obstacle stays visible while the reveal plays; the result is
            // not awaited.
            RemoveObstacleInstance().SafeFireAndForget();
            Track.TrackCounter(Core.TrackingUtils.GetPuzzleKingdomTracking(),Core.TrackingUtils.GetPackPuzzleId(),Core.TrackingUtils.GetSeedIdAttemptNumber(),"hidden_tile_reveal",
                _tileRegistry.GetTotalOverridesOfType(OverrideType.HiddenSymbol).ToString(),_tile.TileModel.Tiletype.ToString());
        }

        /// <summary>
        /// Removes Obstacle symbol after sorting animation of the tile is complete
        /// </summary>
        private async Task RemoveObstacleInstance()
        {
            // One second, taken to cover the tile's sorting animation before the obstacle is
            // dropped.
            await Task.Delay(1000);
            // Clears the override entry first, then releases the prefab instance.
            _tileOverrides.RemoveObstacle(OverrideType.HiddenSymbol);
            DestroyObstacleInstance();
        }

        /// <summary>
        /// Used to destroy the Override Obstacle
        /// </summary>
        public override void DestroyObstacleInstance()
        {
            // Guards against releasing twice, since wand paths and the delayed removal can both
            // call this.
            if (_isObstacleInstancePresent)
            {
                _assetProvider.ReleaseInstance(_hiddenSymbolUIHandler.gameObject);
                _isObstacleInstancePresent = false;
            }
        }

        /// <summary>
        /// Used to handle event when this tile is a child tile and gets clicked
        /// </summary>
        public override void HandleParentClick(int parentTileId)
        {
            // The event reports the parent tile's symbol, plus how many of that symbol sit in the
            // rack and in play.
            Tiletype tileType = _tileRegistry.GetTileFromTileId(parentTileId).TileModel.Tiletype;
            // Formatted as "rack_playArea", for example "2_5".
            string symbolCount = _tileRegistry.GetTilesWithSameSymbolInTileRackCount(tileType) +
                                 "_" + _tileRegistry.GetTilesWithSameSymbolInPlayAreaCount(tileType);
            Track.TrackCounter(Core.TrackingUtils.GetPuzzleKingdomTracking(),Core.TrackingUtils.GetPackPuzzleId(),Core.TrackingUtils.GetSeedIdAttemptNumber(),"hidden_tile_dig",tileType.ToString(),symbolCount, _tile.TileModel.Tiletype.ToString());
        }

        /// <summary>
        /// Called when Tile state changes from revealed to Clicked
        /// </summary>
        public override void RevealedToClick()
        {
            
        }

        /// <summary>
        /// Called when Tile state changes from click to tile rack
        /// </summary>
        public override void ClickToTileRack()
        {
            
            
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
            // Always true, so this override always stops the default click handling.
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
            // Wand removal skips the reveal delay and drops the obstacle at once.
            _tileOverrides.RemoveObstacle(OverrideType.HiddenSymbol);
            DestroyObstacleInstance();
        }
        
        /// <summary>
        /// Called when wand powerup is used and hidden tile is swapped to empty
        /// </summary>
        public override void HiddenToTileRackOnWand()
        {
            _tileOverrides.RemoveObstacle(OverrideType.HiddenSymbol);
            DestroyObstacleInstance();
        }
        
        /// <summary>
        /// Called when tile goes from event only to Revealed
        /// </summary>
        public override void InitializeToRevealed()
        {
            
        }
    }
}
