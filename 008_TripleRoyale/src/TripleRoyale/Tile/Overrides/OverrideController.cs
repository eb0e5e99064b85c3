/*
 * Abstract base for one kind of tile override. TileOverrides keeps at most one controller per
 * override type and calls the matching hook on each one as the tile's override state machine
 * changes state. HandlePreClick returns false to stop a tap from being played.
 */
namespace TripleRoyale.Tile.Overrides
{
    public abstract class OverrideController
    {
        public abstract void OnInitialize();
        public abstract void InitializeToHidden();
        public abstract void HiddenToRevealed();
        public abstract void RevealedToClick();
        public abstract void ClickToTileRack();
        public abstract void TileRackToDisappear();
        public abstract bool HandlePreClick();
        public abstract void HandlePostClick();
        public abstract void TileRackToRevealedOnUndo();
        public abstract void RevealedToHiddenOnUndo();
        public abstract void RevealedToTileRackOnWand();
        public abstract void HiddenToTileRackOnWand();
        public abstract void InitializeToRevealed();
        public abstract void DestroyObstacleInstance();
        
        public abstract void HandleParentClick(int parentTileId);
    }
}
